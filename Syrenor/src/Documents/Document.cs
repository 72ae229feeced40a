/*
 * Models a searchable record: an integer id, an ordered list of named fields and a float boost
 * that starts at 1.0. Equality, hashing and ordering look only at Id, so two documents with the
 * same id count as the same, whatever their fields hold. ToDataTable flattens the fields into a
 * one-row table with one column per distinct name, and joins values that share a name into one
 * cell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using Syrenor.Collections;

namespace Syrenor.Documents
{
    [Serializable]
    [DataContract(Namespace = "http://taltaren.com/zendarel/Documents")]
    sealed partial class Document : IComparable
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public IList<Field> Fields { get; private set; }
        [DataMember]
        public float Boost { get; set; }

        /// <summary>
        /// Scans Fields in order and returns the first field whose name matches exactly
        /// (case-sensitive), or null when none does.
        /// </summary>
        private Field this[string fieldname]
        {
            get
            {
                Field rslt = null;
                foreach (Field fld in Fields)
                    if (fld.Name == fieldname)
                    {
                        rslt = fld;
                        break;
                    }
                return rslt;
            }
        }
        public Document()
        {
            // for serialization and desrialization.
            Fields = new UniqueList<Field>("Name");
            Boost = 1.0F;
        }
        internal Document(int docId) : this()
        {
            Id = docId;
        }

        #region IComparable 成员

        /// <summary>
        /// Orders by Id alone, which matches Equals and GetHashCode; ids 3 and 7 give a negative
        /// result.
        /// </summary>
        public int CompareTo(object obj)
        {
            return Id.CompareTo((obj as Document).Id);
        }

        #endregion

        public bool HasField(string fieldname)
        {
            return !(GetField(fieldname) == null);
        }

        public Field this[int fieldindex]
        {
            get { return Fields[fieldindex]; }
        }

        /// <summary>
        /// Converts the document object into System.Data.DataTable
        /// </summary>
        /// <returns>DataTable representation of the document</returns>
        public DataTable ToDataTable()
        {
            DataTable tbl = new DataTable();
            foreach (Field fld in Fields)
            {
                // Repeated names share one column, since adding a name that is already there would
                // make DataColumnCollection.Add throw.
                if (!tbl.Columns.Contains(fld.Name))
                    tbl.Columns.Add(fld.Name);
            }

            DataRow row = tbl.NewRow();
            foreach (Field fld in Fields)
            {
                // An empty cell takes the value as is; a filled cell is joined, so values "a" then
                // "b" give "a / b". A null Value gives an empty text.
                if (row[fld.Name] == null)
                {
                    row[fld.Name] = Convert.ToString(fld.Value);
                    continue;
                }
                // A fresh row's cells hold DBNull, so the first value for each name lands here.
                if (row[fld.Name] == System.DBNull.Value)
                {
                    row[fld.Name] = Convert.ToString(fld.Value);
                    continue;
                }
                // A cell left empty, as by a null Value, is replaced rather than joined: null then
                // "b" gives "b", not " / b".
                if (string.IsNullOrEmpty(row[fld.Name].ToString()))
                {
                    row[fld.Name] = Convert.ToString(fld.Value);
                    continue;
                }
                row[fld.Name] = string.Format("{0} / {1}", row[fld.Name], fld.Value);
            }

            tbl.Rows.Add(row);
            return tbl;
        }

        public override bool Equals(object obj)
        {
            Document other = obj as Document;
            return other != null && Id.Equals(other.Id);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
