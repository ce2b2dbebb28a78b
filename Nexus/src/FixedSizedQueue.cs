using System.Collections.Concurrent;

namespace Nexus
{
    /// <summary>  
    /// A subclass of  <see cref="ConcurrentQueue{T}"/> that automatically dequeues upon Enqueing after count  
    /// </summary>  
    public class FixedSizedQueue<T> : ConcurrentQueue<T>
    {
        public int Size { get; private set; }

        private readonly object syncObject = new object();

        public FixedSizedQueue(int size)
        {
            Size = size;
        }

        /// <summary>
        /// Hides ConcurrentQueue.Enqueue instead of overriding it, so calls made through a
        /// base-class reference skip the size limit.
        /// </summary>
        new public void Enqueue(T obj)
        {
            base.Enqueue(obj);
            lock (syncObject)
            {
                // Trimming is locked so concurrent enqueuers do not both dequeue for the same
                // overflow; the count can still briefly exceed Size between enqueue and trim.
                while (Count > Size)
                {
                    TryDequeue(out _);
                }
            }
        }

    }
}
