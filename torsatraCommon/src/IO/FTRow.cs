/*
 * Holds one row's string cells in an ArrayList and exposes them both through typed string members
 * and through the non-generic IList interface. The explicit IList members cast each object to
 * string and forward to the typed members, so a non-string argument throws InvalidCastException.
 * It also offers checks for a row without text and a comma-separated, double-quoted rendering of
 * the row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;

namespace torsatra.Common.IO
{
#pragma warning disable 0659

    [Serializable]
    public class FTRow : IList
    {
        public int Add(string value)
        {
            return m_data.Add(value);
        }
        public void AddRange(string[] values)
        {
            if (values != null)
            {
                m_data.AddRange(values);
            }
        }
        public void Clear()
        {
            m_data.Clear();
        }
        public bool Contains(string value)
        {
            return m_data.Contains(value);
        }
        public void CopyTo(string[] array, int index)
        {
            m_data.CopyTo(array, index);
        }
        /// <summary>
        /// A foreach over an FTRow variable binds to this public method rather than to the
        /// interface enumerator below, which is reached only through IEnumerable.
        /// </summary>
        public StringEnumerator GetEnumerator()
        {
            return new StringEnumerator(this);
        }

        /// <summary>
        /// With ignoreCase set, compares upper-cased copies of each cell and of value and returns
        /// the first matching index, or -1. Every cell and the value must be non-null on this path,
        /// since ToUpper is called on both.
        /// </summary>
        public int IndexOf(string value, bool ignoreCase)
        {
            if (!ignoreCase)
            {
                return IndexOf(value);
            }
            //忽略大小写
            var values = (string[])m_data.ToArray(typeof(string));
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i].ToUpper().Equals(value.ToUpper()))
                {
                    return i;
                }
            }
            return -1;
        }
        /// <returns>-1 if not contains value</returns>
        public int IndexOf(string value)
        {
            return m_data.IndexOf(value);
        }

        public void Insert(int index, string value)
        {
            m_data.Insert(index, value);
        }
        public void Remove(string value)
        {
            m_data.Remove(value);
        }
        public void RemoveAt(int index)
        {
            m_data.RemoveAt(index);
        }
        public string this[int index]
        {
            get
            {
                return (string)m_data[index];
            }
            set
            {
                m_data[index] = value;
            }
        }
        public bool IsFixedSize
        {
            get { return m_data.IsFixedSize; }
        }
        public bool IsReadOnly
        {
            get { return m_data.IsReadOnly; }
        }
        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                this[index] = (string)value;
            }
        }
        int IList.Add(object value)
        {
            return Add((string)value);
        }
        bool IList.Contains(object value)
        {
            return Contains((string)value);
        }
        int IList.IndexOf(object value)
        {
            return IndexOf((string)value);
        }
        void IList.Insert(int index, object value)
        {
            Insert(index, (string)value);
        }
        void IList.Remove(object value)
        {
            Remove((string)value);
        }
        public int Count
        {
            get { return m_data.Count; }
        }
        public bool IsSynchronized
        {
            get { return m_data.IsSynchronized; }
        }
        public object SyncRoot
        {
            get { return m_data.SyncRoot; }
        }
        void ICollection.CopyTo(Array array, int index)
        {
            m_data.CopyTo(array, index);
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_data.GetEnumerator();
        }

        /// <summary>
        /// True when the row has no cells or every cell is null or empty; a row holding "" and null
        /// counts as empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                foreach (var col in this)
                {
                    if (!string.IsNullOrEmpty(col))
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Treats a null row the same as an empty one.
        /// </summary>
        public static bool IsNullOrEmpty(FTRow ftRow)
        {
            if (ftRow == null)
                return true;

            return ftRow.IsEmpty;
        }
        /// <summary>
        /// Backing store; every add and set path in this class takes a string, so the casts in the
        /// indexer hold.
        /// </summary>
        private ArrayList m_data = new ArrayList();

        /// <summary>
        /// Formats the row through FTWriter with a comma delimiter and a double-quote qualifier,
        /// and returns the text written to the StringWriter; AssertDelimiter uses it in its log
        /// messages.
        /// </summary>
        public override string ToString()
        {
            var ftf = new FTFormatter();
            ftf.Delimiter = ",";
            ftf.TextQualifier = "\"";
            var sw = new StringWriter();
            using (var ftw = new FTWriter(sw, ftf))
            {
                ftw.WriteRow(this);
                return sw.ToString();
            }
        }


    }
}
