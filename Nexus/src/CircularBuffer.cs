namespace Nexus
{
    /// <summary>
    /// Fixed-capacity ring buffer; once full, PushBack overwrites the oldest item. Index 0 is the
    /// oldest item.
    /// </summary>
    public class CircularBuffer<T>
    {
        private readonly T[] _items;
        private int _start;

        public CircularBuffer(int capacity)
        {
            _items = new T[capacity];
        }

        public int Size { get; private set; }

        public bool IsEmpty
        {
            get { return Size == 0; }
        }

        public T this[int index]
        {
            get { return _items[(_start + index) % _items.Length]; }
        }

        public void PushBack(T item)
        {
            if (Size == _items.Length)
            {
                _items[_start] = item;
                _start = (_start + 1) % _items.Length;
            }
            else
            {
                _items[(_start + Size) % _items.Length] = item;
                Size++;
            }
        }

        /// <summary>
        /// Returns the newest item.
        /// </summary>
        public T Back()
        {
            return _items[(_start + Size - 1) % _items.Length];
        }
    }
}
