// Stand-in for the networking library's SyncList: server and client share the list in one process, so a
// change raises its callbacks at once.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mirror
{
    public class SyncList<T> : IList<T>, IReadOnlyList<T>
    {
        public enum Operation : byte { OP_ADD, OP_SET, OP_INSERT, OP_REMOVEAT, OP_CLEAR }

        // The item given is the new one for an add or insert, the old one for a set or removal.
        public Action<Operation, int, T> OnChange;
        public Action<Operation, int, T, T> Callback;

        readonly List<T> objects = new List<T>();

        void Changed(Operation op, int index, T oldItem, T newItem)
        {
            OnChange?.Invoke(op, index, op == Operation.OP_ADD || op == Operation.OP_INSERT ? newItem : oldItem);
            Callback?.Invoke(op, index, oldItem, newItem);
        }

        public int Count => objects.Count;
        public bool IsReadOnly => false;

        public T this[int i]
        {
            get => objects[i];
            set
            {
                var old = objects[i];
                if (EqualityComparer<T>.Default.Equals(old, value)) return;
                objects[i] = value;
                Changed(Operation.OP_SET, i, old, value);
            }
        }

        public void Add(T item)
        {
            objects.Add(item);
            Changed(Operation.OP_ADD, objects.Count - 1, default, item);
        }

        public void Insert(int index, T item)
        {
            objects.Insert(index, item);
            Changed(Operation.OP_INSERT, index, default, item);
        }

        public void RemoveAt(int index)
        {
            var old = objects[index];
            objects.RemoveAt(index);
            Changed(Operation.OP_REMOVEAT, index, old, default);
        }

        public bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index < 0) return false;
            RemoveAt(index);
            return true;
        }

        /// <summary>
        /// The list is emptied before the callbacks run, so they see an empty list; Mirror raises
        /// the clear before emptying, so callbacks can still read the items.
        /// </summary>
        public void Clear()
        {
            objects.Clear();
            Changed(Operation.OP_CLEAR, 0, default, default);
        }

        public int IndexOf(T item) => objects.IndexOf(item);
        public bool Contains(T item) => objects.Contains(item);
        public void CopyTo(T[] array, int index) => objects.CopyTo(array, index);
        public T Find(Predicate<T> match) => objects.Find(match);
        public int FindIndex(Predicate<T> match) => objects.FindIndex(match);
        public List<T> FindAll(Predicate<T> match) => objects.FindAll(match);
        public List<T>.Enumerator GetEnumerator() => objects.GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => objects.GetEnumerator();
    }
}
