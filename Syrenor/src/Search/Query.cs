using System;
using System.Linq;

namespace Syrenor.Search
{
    /// <summary>
    /// Represents abstracts of queries.
    /// </summary>
    [Serializable]
    abstract class Query
    {
        /// <summary>
        /// Represents empty queries.
        /// </summary>
        public static readonly Query Empty;

        private float _boost;

        private bool _isnot;

        /// <summary>
        /// Gets or sets a boosting factor for relevance.
        /// </summary>
        public float Boost
        {
            get
            {
                return _boost;
            }
            set
            {
                _boost = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating that results have to exclude hit documents that match this query.
        /// </summary>
        public bool IsNOT
        {
            get
            {
                return _isnot;
            }
            set
            {
                _isnot = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Query"/> class.
        /// </summary>
        public Query()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Query"/> class.
        /// </summary>
        /// <param name="boost">A boosting factor for relevance.</param>
        public Query(float boost)
        {
            _boost = boost;
        }

        /// <summary>
        /// Returns a new <see cref="Syrenor.Search.Query"/> object which represents the logical intersection of two queries.
        /// </summary>
        /// <param name="a">A query to operate the logical intersection.</param>
        /// <param name="b">A query to operate the logical intersection.</param>
        /// <returns>A new <see cref="Syrenor.Search.Query"/> object which represents the logical intersection of <paramref name="a"/> and <paramref name="b"/>.</returns>
        public static Query operator +(Query a, Query b) 
        {
            // Query.Empty is never assigned, so it holds null and these checks only catch null
            // operands; a null side yields the other operand unchanged, and null plus null gives
            // null.
            if (a == Query.Empty)
                return b;
            if (b == Query.Empty)
                return a;
            
            // Boosts multiply, so 2 and 1.5 give 3, and a zero boost on either side makes the
            // combined boost zero.
            return new BooleanQuery(a, b, QueryOperationType.AND, a.Boost * b.Boost);
        }

        /// <summary>
        /// Returns a new <see cref="Syrenor.Search.Query"/> object which represents the logical subtraction of <paramref name="b"/> from <paramref name="a"/>.
        /// </summary>
        /// <param name="a">A query to be subtracted.</param>
        /// <param name="b">A query to subtract.</param>
        /// <returns>A new <see cref="Syrenor.Search.Query"/> object which represents the logical subtraction of <paramref name="b"/> from <paramref name="a"/>.</returns>
        public static Query operator -(Query a, Query b)
        {
            // A null left side returns the right side as it is, without negating it, so Empty
            // minus b is b, not "not b".
            if (a == Query.Empty)
                return b;
            if (b == Query.Empty)
                return a;
            
            // Subtraction is an AND with a negated clone of b, and it keeps only a's boost; b's
            // boost plays no part in the result.
            return new BooleanQuery(a, !b, QueryOperationType.AND, a.Boost);
        }

        /// <summary>
        /// Returns a new <see cref="Syrenor.Search.Query"/> object which represents the logical negation of a query.
        /// </summary>
        /// <param name="a">A query to negate.</param>
        /// <returns>A new <see cref="Syrenor.Search.Query"/> object which represents the negation of <paramref name="a"/>.</returns>
        public static Query operator !(Query a)
        {
            // Negating null returns null rather than throwing.
            if (a == Query.Empty)
                return a;

            // The operand is cloned so that flipping IsNOT never changes a query that other
            // expressions still hold; a double negation gives back the original flag.
            Query q = a.Clone();
            q.IsNOT = !a.IsNOT;
            return q;
        }

        /// <summary>
        /// Returns a new <see cref="Syrenor.Search.Query"/> object which represents the logical disjunction of two queries.
        /// </summary>
        /// <param name="a">A query to operate the logical disjunction.</param>
        /// <param name="b">A query to operate the logical disjunction.</param>
        /// <returns>A new <see cref="Syrenor.Search.Query"/> object which represents the logical disjunction of <paramref name="a"/> and <paramref name="b"/>.</returns>
        public static Query operator |(Query a, Query b) 
        {
            if (a == Query.Empty)
                return b;
            if (b == Query.Empty)
                return a;
            
            // OR keeps the larger of the two boosts, so 2 and 0.5 give 2; if they are equal, b's
            // boost is used.
            return new BooleanQuery(a, b, QueryOperationType.OR, a.Boost > b.Boost ? a.Boost : b.Boost);
        }

        /// <summary>
        /// Returns a new <see cref="Syrenor.Search.Query"/> object which represents the logical intersection of two queries.
        /// </summary>
        /// <param name="a">A query to operate the logical intersection.</param>
        /// <param name="b">A query to operate the logical intersection.</param>
        /// <returns>A new <see cref="Syrenor.Search.Query"/> object which represents the logical intersection of <paramref name="a"/> and <paramref name="b"/>.</returns>
        public static Query operator &(Query a, Query b) 
        {
            // This is the same AND as the plus operator, with the same null handling and product
            // of boosts.
            if (a == Query.Empty)
                return b;
            if (b == Query.Empty)
                return a;
            
            return new BooleanQuery(a, b, QueryOperationType.AND, a.Boost * b.Boost);
        }

        /// <summary>
        /// When overridden in a derived class, returns a new query with the same data from this instance.
        /// </summary>
        /// <returns>A new query with the same data from this instance.</returns>
        internal abstract Query Clone();
    }

    /// <summary>
    /// Represents queries for regular expressions.
    /// </summary>
    [Serializable]
    class RegexQuery : Query
    {
        private Term _term;

        private System.Text.RegularExpressions.RegexOptions _options;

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
        /// Gets a combination of <see cref="System.Text.RegularExpressions.Regex"/> options.
        /// </summary>
        public System.Text.RegularExpressions.RegexOptions Options
        {
            get
            {
                return _options;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegexQuery"/> class.
        /// </summary>
        /// <param name="term">A term to overlay as a regular expression.</param>
        public RegexQuery(Term term)
            : this(term, 1f, System.Text.RegularExpressions.RegexOptions.Compiled)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegexQuery"/> class.
        /// </summary>
        /// <param name="term">A term to overlay as a regular expression.</param>
        /// <param name="boost">A boosting factor for relevance.</param>
        public RegexQuery(Term term, float boost)
            : this(term, boost, System.Text.RegularExpressions.RegexOptions.Compiled)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegexQuery"/> class.
        /// </summary>
        /// <param name="term">A term to overlay as a regular expression.</param>
        /// <param name="boost">A boosting factor for relevance.</param>
        /// <param name="options">A combination of <see cref="System.Text.RegularExpressions.Regex"/> options.</param>
        public RegexQuery(Term term, float boost, System.Text.RegularExpressions.RegexOptions options)
            :base(boost)
        {
            _term = term;
            _options = options;
        }

        internal override Query Clone()
        {
            // The clone shares the same Term instance and copies the boost, the options and
            // IsNOT's default only; IsNOT is reset to false, and the negation operator sets it
            // afterwards.
            return new RegexQuery(_term, Boost, Options);
        }

        public override bool Equals(object obj)
        {
            if (obj is RegexQuery)
            {
                RegexQuery r = obj as RegexQuery;
                // Equality compares term and options only; boost and IsNOT are ignored, so a query
                // and its negation compare equal. The term must not be null, or this throws.
                return _term.Equals(r._term) && _options == r.Options;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // The hash comes from the term's hash alone, which stays consistent with Equals
            // because equal queries have equal terms.
            string seed = string.Format("ZENDAREL.SEARCH.REGEXQUERY_{0}", _term.GetHashCode());
            return seed.GetHashCode();
        }
        
        public override string ToString()
        {
            // Options, boost and negation do not appear in the text form.
            return string.Format("{0} REGEX {1}", _term.FieldName, _term.Value);
        }
    }
}
