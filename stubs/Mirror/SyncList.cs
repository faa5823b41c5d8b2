// Stand-in for the networking library's SyncList: a list that raises Callback(op, index, old, new)
// at once on every change.
using System.Collections;
using System.Collections.Generic;

namespace Mirror
{
    public class SyncList<T> : IList<T>, IReadOnlyList<T>
    {
        public enum Operation : byte { OP_ADD, OP_CLEAR, OP_INSERT, OP_REMOVEAT, OP_SET }
        public delegate void SyncListChanged(Operation op, int itemIndex, T oldItem, T newItem);
        public event SyncListChanged Callback;
        readonly List<T> _items = new List<T>();

        public int Count => _items.Count;
        public bool IsReadOnly => false;
        public T this[int i]
        {
            get => _items[i];
            // Raises OP_SET even when the new value equals the old one, unlike Mirror's SyncList,
            // which compares them and neither writes nor calls back when they are equal.
            set { T old = _items[i]; _items[i] = value; Callback?.Invoke(Operation.OP_SET, i, old, value); }
        }
        public void Add(T item) { _items.Add(item); Callback?.Invoke(Operation.OP_ADD, _items.Count - 1, default, item); }
        public void AddRange(IEnumerable<T> items) { foreach (var i in items) Add(i); }
        public void Insert(int i, T item) { _items.Insert(i, item); Callback?.Invoke(Operation.OP_INSERT, i, default, item); }
        public void RemoveAt(int i) { T old = _items[i]; _items.RemoveAt(i); Callback?.Invoke(Operation.OP_REMOVEAT, i, old, default); }
        public bool Remove(T item) { int i = IndexOf(item); if (i < 0) return false; RemoveAt(i); return true; }
        public void Clear() { _items.Clear(); Callback?.Invoke(Operation.OP_CLEAR, 0, default, default); }
        public int IndexOf(T item) => _items.IndexOf(item);
        public bool Contains(T item) => _items.Contains(item);
        public void CopyTo(T[] array, int index) => _items.CopyTo(array, index);
        public int FindIndex(System.Predicate<T> match) => _items.FindIndex(match);
        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }
}
