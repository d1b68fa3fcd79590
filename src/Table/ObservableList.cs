using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DwarfManager.Table
{
    /// <summary>
    /// Wraps an IList and raises Modified after each Add, Clear, Remove, Insert and RemoveAt.
    /// Reads, CopyTo and enumeration go straight to the wrapped list.
    /// </summary>
    public class ObservableList<T> : IList<T>
    {
        public event Action Modified;

        private IList<T> list;

        public ObservableList() : this(new List<T>()) { }

        public ObservableList(IList<T> list)
        {
            // The given list is kept by reference, so edits made directly on it raise no Modified.
            this.list = list;
        }

        public int Count
        {
            get { return this.list.Count; }
        }

        public bool IsReadOnly
        {
            get { return this.list.IsReadOnly; }
        }

        public void Add(T item)
        {
            this.list.Add(item);
            if (this.Modified != null) { this.Modified(); }
        }

        public void Clear()
        {
            this.list.Clear();
            if (this.Modified != null) { this.Modified(); }
        }

        public bool Contains(T item)
        {
            return this.list.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            this.list.CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            bool result = this.list.Remove(item);
            // Raised whether or not the item was found.
            if (this.Modified != null) { this.Modified(); }
            return result;
        }

        public T this[int index]
        {
            get
            {
                return this.list[index];
            }
            set
            {
                this.list[index] = value;
            }
        }

        public int IndexOf(T item)
        {
            return this.list.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            this.list.Insert(index, item);
            if (this.Modified != null) { this.Modified(); }
        }

        public void RemoveAt(int index)
        {
            this.list.RemoveAt(index);
            if (this.Modified != null) { this.Modified(); }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.list.GetEnumerator();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.list.GetEnumerator();
        }
    }
}
