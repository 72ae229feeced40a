/*
 * Renders lists and dictionaries as bracketed text and tests whether an enumerator has any
 * element. A null collection becomes the text "null", as does a null element or dictionary value,
 * and items are joined with ", ". IsEmptyEnumerator probes Current first and falls back to
 * MoveNext followed by Reset, rewinding any enumerator it advanced.
 */
using System;
using System.Collections;
using System.Text;

namespace Antlr.StringTemplate.Collections
{
    internal class CollectionUtils
    {
        public static string ListToString(IList coll)
        {
            StringBuilder buffer = new StringBuilder();
            // Null input gives "null" and no brackets, so the output tells a null list apart from
            // an empty one, which gives "[]".
            if (coll == null)
            {
                buffer.Insert(0, "null");
            }
            else
            {
                buffer.Append("[");

                // Example: a list holding 1, null and "x" yields "[1, null, x]"; the separator is
                // written before every item but the first.
                for (int i = 0; i < coll.Count; i++)
                {
                    if (i > 0)
                    {
                        buffer.Append(", ");
                    }
                    if (coll[i] == null)
                    {
                        buffer.Append("null");
                    }
                    else
                    {
                        buffer.Append(coll[i].ToString());
                    }
                }

                buffer.Append("]");
            }
            return buffer.ToString();
        }

        public static string DictionaryToString(IDictionary dict)
        {
            StringBuilder buffer = new StringBuilder();
            if (dict == null)
            {
                buffer.Insert(0, "null");
            }
            else
            {
                buffer.Append("{");

                int i = 0;
                IDictionaryEnumerator dictEnum = dict.GetEnumerator();
                using (dictEnum as IDisposable)
                    while (dictEnum.MoveNext())
                    {
                        DictionaryEntry de = (DictionaryEntry)dictEnum.Current;
                        if (i > 0)
                        {
                            buffer.Append(", ");
                        }
                        // Each entry is written as key=value, so a map from "a" to 1 and from "b"
                        // to null gives "{a=1, b=null}"; entry order is whatever the dictionary's
                        // enumerator yields.
                        buffer.AppendFormat("{0}={1}", de.Key.ToString(), de.Value == null ? "null" : de.Value.ToString());
                        i++;
                    }

                buffer.Append("}");
            }
            return buffer.ToString();
        }

        public static bool IsEmptyEnumerator(IEnumerator enumerator)
        {
            bool empty;
            try
            {
                // Current throws InvalidOperationException when the enumerator sits before its
                // first element or past its last, so getting a value here means it is on an
                // element.
                object o = enumerator.Current;
                empty = false;
            }
            catch (InvalidOperationException)
            {
                // Can't tell with Current, let's try MoveNext and Reset
                try
                {
                    if (enumerator.MoveNext())
                    {
                        // MoveNext moved the enumerator forward, so Reset puts it back at the
                        // start for the caller.
                        enumerator.Reset();
                        empty = false;
                    }
                    else
                    {
                        empty = true;
                    }
                }
                catch (InvalidOperationException)
                {
                    // An InvalidOperationException from MoveNext or Reset is also reported as
                    // empty.
                    empty = true;
                }
            }

            return empty;
        }
  
    }
}
