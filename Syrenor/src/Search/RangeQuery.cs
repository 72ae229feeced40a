using System;
using System.Linq;

namespace Syrenor.Search
{
    /// <summary>
    /// Represents queries match documents to which terms within a range apply.
    /// </summary>
    [Serializable]
    class RangeQuery : Query
    {
        /// <summary>
        /// This is the default direction the shorter constructors pass on.
        /// </summary>
        private const bool ASC = true;

        /// <summary>
        /// This equals int.MaxValue and acts as "no limit" on how many terms the range may apply.
        /// </summary>
        private const int LENGTH = 2147483647;

        private Term _minterm;

        private Term _maxterm;

        private int _length;

        private bool _asc;

        internal Term MinTerm
        {
            get
            {
                return _minterm;
            }
        }

        internal Term MaxTerm
        {
            get
            {
                return _maxterm;
            }
        }

        internal int Length
        {
            get
            {
                return _length;
            }
        }

        internal bool Asc
        {
            get
            {
                return _asc;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RangeQuery"/> class.
        /// </summary>
        /// <param name="min">A term to identify the min field name and value of following terms to apply.</param>
        /// <param name="max">A term to identify the max field name and value of following terms to apply.</param>
        /// <param name="length">Up to how many instances of term to apply.</param>
        /// <param name="boost">A boosting factor for relevance.</param>
        public RangeQuery(Term min, Term max, int length, float boost)
            : this(min, max, length, true, boost)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RangeQuery"/> class.
        /// </summary>
        /// <param name="min">A term to identify the min field name and value of following terms to apply.</param>
        /// <param name="max">A term to identify the max field name and value of following terms to apply.</param>
        /// <param name="asc">Whether terms must be matched from head in order to be applied.</param>
        /// <param name="boost">A boosting factor for relevance.</param>
        public RangeQuery(Term min, Term max, bool asc, float boost)
            : this(min, max, LENGTH, asc, boost)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RangeQuery"/> class.
        /// </summary>
        /// <param name="min">A term to identify the min field name and value of following terms to apply.</param>
        /// <param name="max">A term to identify the max field name and value of following terms to apply.</param>
        /// <param name="boost">A boosting factor for relevance.</param>
        public RangeQuery(Term min, Term max, float boost)
            : this(min, max, LENGTH, true, boost)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RangeQuery"/> class.
        /// </summary>
        /// <param name="min">A term to identify the min field name and value of following terms to apply.</param>
        /// <param name="max">A term to identify the max field name and value of following terms to apply.</param>
        /// <param name="length">Up to how many instances of term to apply.</param>
        /// <param name="asc">Whether terms must be matched from head in order to be applied.</param>
        /// <param name="boost">A boosting factor for relevance.</param>
        public RangeQuery(Term min, Term max, int length, bool asc, float boost)
            : base(boost)
        {
            _minterm = min;
            _maxterm = max;
            _length = length;
            _asc = asc;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RangeQuery"/> class.
        /// </summary>
        /// <param name="min">A term to identify the min field name and value of following terms to apply.</param>
        /// <param name="max">A term to identify the max field name and value of following terms to apply.</param>
        public RangeQuery(Term min, Term max)
            : this(min, max, 1f)
        {
        }

        internal override Query Clone()
        {
            // The clone keeps bounds, length, direction and boost, but IsNOT starts as false.
            return new RangeQuery(MinTerm, MaxTerm, Length, Asc, Boost);
        }

        public override bool Equals(object obj)
        {
            if (obj is RangeQuery)
            {
                RangeQuery r = obj as RangeQuery;
                // Boost and IsNOT take no part in equality; both bounds must not be null.
                return _minterm.Equals(r._minterm) && _maxterm.Equals(r._maxterm) && _asc.Equals(r._asc) && _length.Equals(r._length);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // The hash covers the same four values as Equals, so equal range queries always hash
            // alike.
            string seed = string.Format("ZENDAREL.SEARCH.RANGEQUERY_{0}_{1}_{2}_{3}", _minterm.GetHashCode(), _maxterm.GetHashCode(), _asc, _length);
            return seed.GetHashCode();
        }

        public override string ToString()
        {
            // Only the min term's field name is printed, so a max term on another field is hidden;
            // length and direction are not shown.
            return string.Format("{0} IN [\"{1}\", \"{2}\"]", _minterm.FieldName, _minterm.Value, _maxterm.Value);
        }
    }
}
