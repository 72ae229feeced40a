using System;
using System.Runtime.Serialization.Formatters;

namespace Syrenor.Search
{
    /// <summary>
    /// A query for a simple term.
    /// <example>
    /// The following creates a new TermQuery for a term-
    /// TermQuery termquery = new TermQuery(new Term("A", "12345"));
    /// </example>
    /// </summary>
	[Serializable]
	internal class TermQuery: Query
	{
		/// <summary>
		/// The term for the query
		/// </summary>
		private Term _term;
		
		public TermQuery(Term term) : this(term, 1.0f)
		{
		}

		public TermQuery(Term term, float boost) : base(boost)
		{
			_term = term;
		}		
		
		/// <summary>
		/// term for the query.
		/// </summary>
		internal Term QueryTerm
		{
			get
			{
				return _term;
			}
		}

		internal override Query Clone()
		{
			// The clone shares the same Term instance and keeps the boost.
			return new TermQuery( QueryTerm, this.Boost);
		}

		public override bool Equals(object obj)
		{
			if (obj is TermQuery)
			{
				// Only the term is compared, so queries that differ only in boost are equal.
				return _term.Equals( ((TermQuery)obj)._term );
			}
			return false;

		}

		public override int GetHashCode()
		{			
			// Only the term's hash is used, which matches Equals ignoring the boost.
			string key = string.Format( "ZENDAREL.SEARCH.TERMQUERY_{0}", _term.GetHashCode() );
            return key.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("{0} = \"{1}\"",_term.FieldName, _term.Value );
		}		
	}
}
