// Stand-in for the ObservableImmutable package (not served here): a thread-safe list that raises
// CollectionChanged and PropertyChanged, with the members the project calls.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace ObservableImmutable
{
    public class ObservableImmutableList<T> : IEnumerable<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly object _lock = new object();
        private List<T> _items;
        // Changes are announced on the thread that made the list (the UI thread in the program),
        // whichever thread changes it.
        private readonly SynchronizationContext _context = SynchronizationContext.Current;

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableImmutableList() : this(new T[0]) { }

        public ObservableImmutableList(IEnumerable<T> items)
        {
            _items = new List<T>(items);
        }

        public int Count { get { lock (_lock) return _items.Count; } }

        public T this[int index] { get { lock (_lock) return _items[index]; } }

        public void Add(T item)
        {
            Insert(item, null);
        }

        public void Insert(int index, T item)
        {
            Insert(item, index);
        }

        private void Insert(T item, int? at)
        {
            int index;
            lock (_lock)
            {
                // Readers enumerate a snapshot, so each change swaps in a new list.
                var copy = new List<T>(_items);
                index = at ?? copy.Count;
                copy.Insert(index, item);
                _items = copy;
            }
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public bool Remove(T item)
        {
            int index;
            lock (_lock)
            {
                index = _items.IndexOf(item);
                if (index < 0) return false;
                var copy = new List<T>(_items);
                copy.RemoveAt(index);
                _items = copy;
            }
            Raise(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            return true;
        }

        public IEnumerator<T> GetEnumerator()
        {
            List<T> snapshot;
            lock (_lock) snapshot = _items;
            return snapshot.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        private void Raise(NotifyCollectionChangedEventArgs e)
        {
            if (_context != null && SynchronizationContext.Current != _context)
                _context.Send(_ => RaiseHere(e), null);
            else
                RaiseHere(e);
        }

        private void RaiseHere(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Count"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }
    }
}
