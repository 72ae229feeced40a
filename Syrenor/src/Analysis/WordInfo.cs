using System;

namespace Syrenor.Analysis
{
    /// <summary>
    /// Word found in text, ordered by position and then by keyword length.
    /// </summary>
    [Serializable()]
    internal struct WordInfo : IComparable
    {
        public Int32 Start;
        public String Keyword;

        public WordInfo(Int32 start, String keyword)
        {
            Start = start;
            Keyword = keyword;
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
            WordInfo info;
            // Casting throws if obj is not a WordInfo or is null.
            return Start == (info = (WordInfo)obj).Start && Keyword == info.Keyword;
        }

        public Int32 CompareTo(Object obj)
        {
            Int32 startCompared = this.Start.CompareTo(((WordInfo)obj).Start);

            if (startCompared != 0)
                return startCompared;
            // Operands are swapped so that at the same start the longer keyword sorts first, e.g.
            // "newyork" before "new".
            return ((WordInfo)obj).Keyword.Length.CompareTo(this.Keyword.Length);
        }
    }
}
