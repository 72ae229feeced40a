using System.Collections;

namespace Syrenor.Index
{
    /// <summary>
    /// The values of one sort field, kept in order.
    /// </summary>
    interface IFieldSeq
    {
        int Count { get; }

        IList InnerList { get; }

        void Insert(int index, SeqDocInfo docInfo);

        SeqDocInfo Single(int index);
    }
}
