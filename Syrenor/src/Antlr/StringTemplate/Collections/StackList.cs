/*
 * Uses an ArrayList as a stack whose top is the last element: Push appends, and Pop and Peek both
 * read index Count-1, so on an empty list they fail in the indexer.
 */
using System.Collections;

namespace Antlr.StringTemplate.Collections
{
    internal class StackList : ArrayList
    {
        public StackList()
        {
        }

        public void Push(object item)
        {
            Add(item);
        }

        public object Pop()
        {
            object o = this[Count-1];
            RemoveAt(Count-1);
            return o;
        }

        public object Peek()
        {
            object o = this[Count-1];
            return o;
        }
    }
}
