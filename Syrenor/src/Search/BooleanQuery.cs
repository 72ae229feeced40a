using System;

namespace Syrenor.Search
{
    /// <summary>
    /// A query composed of different queries.
    /// <example>
    /// The following creates a new BooleanQuery and combines two queries 
    /// with a logical and-
    /// BooleanQuery boolquery = new BooleanQuery( new TermQuery(new Term("foo", "bar")), new TermQuery(new Term("veg", "pad")), QueryOperationType.AND);
    /// </example>
    /// </summary>
	[Serializable]
	internal class BooleanQuery : Query
	{
		/// <summary>
		/// query property a.
		/// </summary>
		private Query _a;
		/// <summary>
		/// query property b.
		/// </summary>
		private Query _b;
		/// <summary>
		/// operator for this boolean query.
		/// </summary>
		private QueryOperationType _op;
		
		/// <summary>
		/// Constructs a new BooleanQuery. 
		/// </summary>
		/// <param name="a">query a</param>
		/// <param name="b">query b</param>
		/// <param name="op">and or or operator</param>
		/// <param name="boost">this query's boost</param>
		public BooleanQuery(Query a, Query b, QueryOperationType op, float boost) : base(boost)
		{
			_a = a;
			_b = b;
			_op = op;
		}

		public BooleanQuery(Query a, Query b, QueryOperationType op) : this(a, b, op, 1.0f)
		{
		}

		public Query A
		{
			get
			{
				return _a;
			}
		}


		public Query B
		{
			get
			{
				return _b;
			}
		}

		public QueryOperationType OP
		{
			get
			{
				return _op;
			}
		}

		internal override Query Clone()
		{
			// The subqueries are shared with the clone rather than cloned themselves.
			return new BooleanQuery(A, B, OP, this.Boost);
		}

		public override bool Equals(object obj)
		{
			if (obj is BooleanQuery)
			{
				BooleanQuery bq = obj as BooleanQuery;
				// Operand order matters here: (a AND b) does not equal (b AND a). Boost is not
				// compared.
				return this._a.Equals(bq._a)&& this._b.Equals(bq._b) && this._op == bq._op;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// The operator enters the key by its enum name, so AND and OR over the same operands
			// hash differently.
			string key = string.Format("ZENDAREL.SEARCH.BOOLEANQUERY_{0}_{1}_{2}", _a.GetHashCode(), _b.GetHashCode(), _op); 
			return key.GetHashCode() ;
		}

		public override string ToString()
		{
			// Any operator other than AND prints as OR. Nested queries print with their own
			// parentheses, e.g. ((A = "1" AND B = "2") OR C = "3").
			if (_op == QueryOperationType.AND)
				return string.Format("({0} AND {1})" , _a, _b);
			else
				return string.Format("({0} OR {1})", _a, _b);
		}

	}
}
