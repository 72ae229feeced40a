using System;

namespace Syrenor.Analysis
{
    /// <summary>
    /// Token of text, with End one past its last character: start 3 and length 4 give End 7.
    /// </summary>
    [Serializable()]
    internal sealed class Token : IComparable
    {
        internal String _keyword;
        private Int32 _start;
        private Int32 _length;

        public String Keyword { get { return _keyword; } }
        public Int32 Start { get { return _start; } }
        public Int32 Length { get { return _length; } }
        public Int32 End { get { return _start + _length; } }

        public Token(String keyword, Int32 start, Int32 length)
        {
            _keyword = keyword;
            _start = start;
            _length = length;
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
        /// <returns>
        /// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
        /// </returns>
        public override Boolean Equals(Object obj)
        {
            // Only Start decides equality, so two tokens with different keywords at the same start
            // are equal; HashSet and Dictionary keep just one of them. Null or a non-Token throws.
            return Start.Equals((obj as Token).Start);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="M:System.Object.GetHashCode"/> must be overridden when <see cref="M:System.Object.Equals(System.Object)"/> is overridden.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override Int32 GetHashCode()
        {
            // Hash matches Equals by using only Start.
            return Start.GetHashCode();
        }
        public Int32 CompareTo(Object obj)
        {
            // Sorting by Start keeps tokens in text order; ties between equal starts keep no set
            // order.
            return Start.CompareTo((obj as Token).Start);
        }
    }
}
