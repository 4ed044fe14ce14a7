/*
 * Keeps an ordered list of OSRecord items on top of the base collection's List, with typed
 * wrappers that pass each add, insert, remove, search and copy straight through to it.
 */
using DeployLX.Licensing.v3;
using System;

namespace DeployLX.Licensing.v3
{
    [Serializable()]
    sealed class OSRecordCollection : WithEventsCollection
    {
        public OSRecordCollection()
        {
        }

        public OSRecord this[int index]
        {
            get
            {
                // The as cast yields null rather than throwing when the stored item is not an
                // OSRecord.
                return List[index] as OSRecord;
            }
            set
            {
                List[index] = value;
            }
        }

        public int AddRecord(OSRecord value)
        {
            // Returns the position List.Add reports for the new item.
            return List.Add(value);
        }


        public void AddRange(OSRecord[] data)
        {
            // A null array adds nothing, but null entries inside it are still passed to AddRecord
            // one by one.
            if (data == null) { return; }
            foreach (var item in data)
                AddRecord(item);
        }

        public void AppendCollection(OSRecordCollection data)
        {
            if (data == null) { return; }
            // Items go in the source's enumeration order, after any already held.
            foreach (OSRecord item in data) {
                AddRecord(item);
            }
        }

        public void InsertRecord(int index, OSRecord value)
        {
            List.Insert(index, value);
        }

        public void RemoveRecord(OSRecord value)
        {
            List.Remove(value);
        }

        public void CopyToArray(OSRecord[] item, int index)
        {
            List.CopyTo(item, index);
        }

        public int IndexOfRecord(OSRecord value)
        {
            return List.IndexOf(value);
        }

        public bool ContainsRecord(OSRecord value)
        {
            return List.Contains(value);
        }
    }
}
