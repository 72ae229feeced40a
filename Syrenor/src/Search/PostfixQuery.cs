using System;

namespace Syrenor.Search
{
    /// <summary>
    /// Represents queries match documents that contain terms of which values have specified suffix.
    /// </summary>
    [Serializable]
    class PostfixQuery : Query
    {
        private Term _term;

        /// <summary>
        /// Gets the queried term.
        /// </summary>
        public Term QueryTerm
        {
            get
            {
                return _term;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PostfixQuery"/> class.
        /// </summary>
        /// <param name="term">A term to match the field name and the suffix of the value.</param>
        public PostfixQuery(Term term)
            :this(term, 1f)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PostfixQuery"/> class.
        /// </summary>
        /// <param name="term">A term to match the field name and the suffix of the value.</param>
        /// <param name="boost">A boosting factor for relevance.</param>
        public PostfixQuery(Term term, float boost)
            :base(boost)
        {
            _term = term;
        }

        internal override Query Clone()
        {
            // The clone shares the term and copies the boost; IsNOT is not carried over.
            return new PostfixQuery(_term, Boost);
        }

        public override bool Equals(object obj)
        {
            if (obj is PostfixQuery)
            {
                // Only the term is compared, so boost and negation make no difference to equality.
                return _term.Equals((obj as PostfixQuery)._term);
            }
            return false;
        }

        public override int GetHashCode()
        {
            string seed = string.Format("ZENDAREL.SEARCH.POSTFIXQUERY_{0}", _term.GetHashCode());
            return seed.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0} POSTFIX \"{1}\"", _term.FieldName, _term.Value);
        }
    }
}
