/*
 * Query that holds one term, prints it as a PREFIX clause, and carries a boost that defaults to 1
 * and is kept by Clone.
 */
using System;
namespace Syrenor.Search
{
  [Serializable]
  internal class PrefixQuery : Query
  {
    private Term _term;
    public Term QueryTerm
    {
      get
      {
        return this._term;
      }
    }
    public PrefixQuery(Term term)
      : this(term, 1f)
    {
    }
    public PrefixQuery(Term term, float boost)
      : base(boost)
    {
      this._term = term;
    }
    internal override Query Clone()
    {
      return new PrefixQuery(this._term, this.Boost);
    }
    public override bool Equals(object obj)
    {
      // Equals and GetHashCode both depend on the term alone, so two queries that differ only in
      // boost compare equal and hash alike.
      if (obj is PrefixQuery)
        return this._term.Equals((obj as PrefixQuery)._term);
      return false;
    }
    public override int GetHashCode()
    {
      return string.Format("ZENDAREL.SEARCH.PREFIXQUERY_{0}", this._term.GetHashCode()).GetHashCode();
    }
    public override string ToString()
    {
      // For example, field title with value abc prints as title PREFIX "abc".
      return string.Format("{0} PREFIX \"{1}\"", this._term.FieldName, this._term.Value);
    }
  }
}
