/*
 * Sorts hits by score, descending unless built with true, and breaks ties on DocId so that
 * ascending order is the exact reverse of descending.
 */
using System;
namespace Syrenor.Search
{
  [Serializable]
  internal class ScoreSorter : IHitsSorter
  {
    private bool m_ASC = true;
    public ScoreSorter()
      : this(false)
    {
    }
    public ScoreSorter(bool ascending)
    {
      this.m_ASC = ascending;
    }
    public void Sort(Hits hits)
    {
      hits.HitDocs.Sort(this);
    }
    public int Compare(HitDoc x, HitDoc y)
    {
      // The field initializer is always overwritten by the constructors, so the default sorter is
      // descending.
      if (this.m_ASC)
      {
        int ascending = x.Score.CompareTo(y.Score);
        if (ascending == 0)
          return y.DocId.CompareTo(x.DocId);
        return ascending;
      }
      // For example, hits (score 2, doc 7), (2, doc 3) and (1, doc 5) come out as docs 3, 7, 5.
      int descending = y.Score.CompareTo(x.Score);
      if (descending == 0)
        return x.DocId.CompareTo(y.DocId);
      return descending;
    }
    public override bool Equals(object obj)
    {
      return obj is ScoreSorter && ((ScoreSorter)obj).m_ASC == this.m_ASC;
    }
    public override int GetHashCode()
    {
      return string.Format("ZENDAREL.SEARCH.SCORESORTER").GetHashCode();
    }
  }
}
