using System;
using System.Collections;

namespace Syrenor.Helpers
{
    /// <summary>
    /// Binary searches over an IList that the caller keeps sorted by the comparer in use. Each
    /// search locks the list itself, so callers that lock the same list are serialized with it.
    /// </summary>
    internal static class BinarySearchHelper
    {

        public static int GetItemIndex(IList list, object value)
        {
            return GetItemIndex(list, 0, list.Count, value, Comparer.Default);
        }

        public static int GetItemIndex(IList list, int index, int length, object value)
        {
            return GetItemIndex(list, index, length, value, Comparer.Default);
        }

        public static int GetItemIndex(IList list, int index, int length, object value, IComparer comparer)
        {
            if (list == null)
                throw new ArgumentNullException(nameof(list));
            if (index < 0)
                throw new ArgumentOutOfRangeException(nameof(index), "ArgumentOutOfRange_NeedNonNegNum");
            if (length < 0)
                throw new ArgumentOutOfRangeException(nameof(length), "ArgumentOutOfRange_NeedNonNegNum");
            // The range index..index+length-1 must lie inside the list. For example, Count 5 with
            // index 3 allows a length of at most 2.
            if (list.Count - (index - 0) < length)
                throw new ArgumentException("Argument_InvalidOffLen");

            // The null comparer is swapped for Comparer.Default inside the lock, after the bounds
            // checks.
            lock (list)
            {
                if (comparer == null)
                    comparer = Comparer.Default;
                var key = index;
                var high = index + length - 1;
                var num3 = key;
                while (key <= high)
                {
                    // Using GetMidpoint keeps low+hi from overflowing on large indices.
                    num3 = GetMidpoint(key, high);
                    int num = 0;
                    try
                    {
                        num = comparer.Compare(list[num3], value);
                    }
                    catch (Exception exception)
                    {
                        // Any comparer failure reaches the caller as InvalidOperationException,
                        // with the original as the inner exception.
                        throw new InvalidOperationException("InvalidOperation_IComparerFailed", exception);
                    }
                    if (num == 0)
                        return num3;
                    if (num < 0)
                        key = num3 + 1;
                    else
                        high = num3 - 1;
                    // The loop ends with num3 at the insertion point, unlike Search. For [1,3,5]
                    // and 4, the steps are mid 1 (3<4, key 2), then mid 2 (5>4, high 1), so it
                    // returns 2.
                    num3 = key;
                }
                return num3;
            }
        }

        public static int[] GetItemIndexRange(IList list, object value)
        {
            return GetItemIndexRange(list, 0, list.Count, value, Comparer.Default);
        }

        public static int[] GetItemIndexRange(IList list, int index, int length, object value)
        {
            return GetItemIndexRange(list, index, length, value, Comparer.Default);
        }

        public static int[] GetItemIndexRange(IList list, int index, int length, object value, IComparer comparer)
        {
            // Monitor locks are re-entrant, so the nested lock in GetItemIndex on the same list
            // does not block this thread.
            lock (list)
            {
                if (comparer == null)
                    comparer = Comparer.Default;
                var num = GetItemIndex(list, index, length, value, comparer);

                //find lower bound
                var num2 = num - 1;
                object obj2;
                // This walks left while items still compare equal, stopping at index 0.
                while (num2 >= 0)
                {
                    obj2 = list[num2];
                    if (comparer.Compare(obj2, value) != 0)
                        break;
                    num2--;
                }

                //find upper bound
                var num3 = num;
                // This walks right from the hit, stopping at list.Count.
                while (num3 < list.Count)
                {
                    obj2 = list[num3];
                    if (comparer.Compare(obj2, value) != 0)
                        break;
                    num3++;
                }

                // The result is {first, last}, both inclusive. When value is absent, both walks
                // stop at once and the result is {p, p-1} for insertion point p. For example,
                // [1,3,5] and 4 give {2, 1}, with first greater than last.
                return new[] { num2 + 1, num3 - 1 };
            }
        }

        public static int Search(IList list, object value)
        {
            return Search(list, 0, list.Count, value, Comparer.Default);
        }
        public static int Search(IList list, int index, int length, object value)
        {
            return Search(list, index, length, value, Comparer.Default);
        }
        public static int Search(IList list, int index, int length, object value, IComparer comparer)
        {
            if (list == null)
                throw new ArgumentNullException(nameof(list));
            if (index < 0)
                throw new ArgumentOutOfRangeException(nameof(index), "ArgumentOutOfRange_NeedNonNegNum");
            if (length < 0)
                throw new ArgumentOutOfRangeException(nameof(length), "ArgumentOutOfRange_NeedNonNegNum");
            if (list.Count - (index - 0) < length)
                throw new ArgumentException("Argument_InvalidOffLen");

            lock (list)
            {
                if (comparer == null)
                    comparer = Comparer.Default;
                int num = 0;
                var num2 = index;
                var high = index + length - 1;
                var num4 = num2;
                while (num2 <= high)
                {
                    num4 = GetMidpoint(num2, high);
                    try
                    {
                        num = comparer.Compare(list[num4], value);
                    }
                    catch (Exception exception)
                    {
                        throw new InvalidOperationException("InvalidOperation_IComparerFailed", exception);
                    }
                    if (num == 0)
                        return num4;
                    if (num < 0)
                        num2 = num4 + 1;
                    else
                        high = num4 - 1;
                }
                // A miss returns the bitwise complement of the insertion point, which is always
                // negative. For [1,3,5] and 4 the result is ~2, which is -3.
                return ~num2;
            }
        }

        /// <summary>
        /// Getting the index between lower and upper bound.
        /// </summary>
        /// <param name="low">Lower index</param>
        /// <param name="hi">Higher index</param>
        /// <returns>Index that between lower and upper index</returns>
        private static int GetMidpoint(int low, int hi)
        {
            // Computed as low plus half the gap, so the result stays within low..hi. For example,
            // low 2 and hi 7 give 4.
            return low + ((hi - low) >> 1);
        }
    }
}
