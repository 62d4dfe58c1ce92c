using System.Collections.Concurrent;

namespace JalveLor.AlleZo
{
    /// <summary>
    /// Thread-safe first-in first-out cache of received events, kept for awaited-event matching.
    /// </summary>
    public class EventCacheQueue<T>
    {
        private readonly ConcurrentQueue<T> _queue = new ConcurrentQueue<T>();

        public void Enqueue(T item) => _queue.Enqueue(item);

        public bool TryDequeue(out T item) => _queue.TryDequeue(out item);

        public void Clear() => _queue.Clear();
    }
}
