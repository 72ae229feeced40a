/*
 * Binary-searches a sorted IList with a non-generic IComparer. GetItemIndex returns the match or
 * the insertion point, Search returns the match or the bitwise complement of the insertion point,
 * and GetItemIndexRange widens a GetItemIndex hit into the first and last indices of items equal
 * to the value. Each five-argument form holds the list's monitor while it searches and turns a
 * null comparer into Comparer.Default. The shorter overloads pass the whole list and the default
 * comparer, and every search halves its range through GetMidpoint.
 */
using System;
using System.Collections;

namespace Syrenor.Helpers
{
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

        /// <summary>
        /// Differs from Search only in the result when no item compares equal to value.
        /// </summary>
        public static int GetItemIndex(IList list, int index, int length, object value, IComparer comparer)
        {
            if (list == null)
                throw new ArgumentNullException(nameof(list));
            if (index < 0)
                throw new ArgumentOutOfRangeException(nameof(index), "ArgumentOutOfRange_NeedNonNegNum");
            if (length < 0)
                throw new ArgumentOutOfRangeException(nameof(length), "ArgumentOutOfRange_NeedNonNegNum");
            // Rejects a range running past the end: with Count 5, index 3 and length 3, 5 - 3 = 2
            // is less than 3, so it throws. Subtracting, rather than adding index and length,
            // keeps the check itself from overflowing.
            if (list.Count - index < length)
                throw new ArgumentException("Argument_InvalidOffLen");

            // The list's monitor is held for the whole search, so other code that locks on the
            // same list waits. Monitor is reentrant, so the nested lock taken when
            // GetItemIndexRange calls in here does not block.
            lock (list)
            {
                if (comparer == null)
                    comparer = Comparer.Default;
                var low = index;
                var high = index + length - 1;
                // With length 0, high is below low and the loop is skipped, so index itself comes
                // back as the insertion point.
                var mid = low;
                while (low <= high)
                {
                    mid = GetMidpoint(low, high);
                    int compared = 0;
                    try
                    {
                        compared = comparer.Compare(list[mid], value);
                    }
                    catch (Exception exception)
                    {
                        // A comparer failure, such as Comparer.Default meeting items without
                        // IComparable, surfaces as InvalidOperationException with the original
                        // exception as inner.
                        throw new InvalidOperationException("InvalidOperation_IComparerFailed", exception);
                    }
                    if (compared == 0)
                        return mid;
                    if (compared < 0)
                        low = mid + 1;
                    else
                        high = mid - 1;
                    // The loop ends with mid at the insertion point, unlike Search. For [1,3,5]
                    // and 4, the steps are mid 1 (3<4, low 2), then mid 2 (5>4, high 1), so it
                    // returns 2.
                    mid = low;
                }
                return mid;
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
            lock (list)
            {
                if (comparer == null)
                    comparer = Comparer.Default;
                // hit is the matching index, or the insertion point when nothing matches, so both
                // scans below start from it.
                var hit = GetItemIndex(list, index, length, value, comparer);

                //find lower bound
                var first = hit - 1;
                object item;
                // Walks left while items still equal value, so first stops one position before the
                // run of equal items.
                while (first >= 0)
                {
                    item = list[first];
                    if (comparer.Compare(item, value) != 0)
                        break;
                    first--;
                }

                //find upper bound
                var last = hit;
                // Walks right from hit itself, so last stops one past the run; on a miss it breaks
                // at once.
                while (last < list.Count)
                {
                    item = list[last];
                    if (comparer.Compare(item, value) != 0)
                        break;
                    last++;
                }

                // For [1,3,3,5] and 3, hit is 1, first stops at 0 and last at 3, giving [1,2]. For
                // [1,3,5] and 4, hit is 2 and both loops stop at once, giving [2,1]; first greater
                // than last means no match.
                return new[] { first + 1, last - 1 };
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
            if (list.Count - index < length)
                throw new ArgumentException("Argument_InvalidOffLen");

            lock (list)
            {
                if (comparer == null)
                    comparer = Comparer.Default;
                int compared = 0;
                var low = index;
                var high = index + length - 1;
                var mid = low;
                while (low <= high)
                {
                    mid = GetMidpoint(low, high);
                    try
                    {
                        compared = comparer.Compare(list[mid], value);
                    }
                    catch (Exception exception)
                    {
                        throw new InvalidOperationException("InvalidOperation_IComparerFailed", exception);
                    }
                    if (compared == 0)
                        return mid;
                    if (compared < 0)
                        low = mid + 1;
                    else
                        high = mid - 1;
                }
                // ~low is negative for any low of zero or more, so a miss never looks like a
                // match. For [1,3,5] and 4, low ends at 2 and ~2 is -3; applying ~ again recovers
                // 2.
                return ~low;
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
            // Halving the difference instead of computing (low + hi) / 2 keeps the sum from
            // overflowing int; for low 2 and hi 5, 2 + (3 >> 1) gives 3.
            return low + ((hi - low) >> 1);
        }
    }
}
