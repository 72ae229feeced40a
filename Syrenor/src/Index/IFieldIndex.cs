namespace Syrenor.Index
{
    /// <summary>
    /// The keywords of one field, each with its posting list.
    /// </summary>
    interface IFieldIndex
    {
        bool ContainsKey(string keyword);

        IFieldKeywordIndex OpenOrCreate(string keyword);
    }
}
