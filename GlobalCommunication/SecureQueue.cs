/*
 * Items pushed from any thread are handed to one background worker. The worker moves each item
 * into a ready queue and then calls the subclass's DataAvailable, so the Pop made inside that call
 * returns the item. Stop or Dispose ends the worker after the items already queued.
 */
using System.Collections.Concurrent;

namespace GlobalCommunication
{
    /// <summary>
    /// A queue with its own worker thread: each pushed item makes the worker call DataAvailable
    /// once, in push order; DataAvailable takes the item with Pop.
    /// </summary>
    public abstract class SecureQueue : IDisposable
    {
        private readonly BlockingCollection<object> _items = new BlockingCollection<object>();
        private readonly ConcurrentQueue<object> _ready = new ConcurrentQueue<object>();
        private readonly Thread _worker;

        protected SecureQueue()
        {
            _worker = new Thread(Run) { IsBackground = true, Name = GetType().Name };
            _worker.Start();
        }

        protected abstract void DataAvailable();

        public void Push(object item)
        {
            if (!_items.IsAddingCompleted)
                _items.Add(item);
        }

        public object Pop()
        {
            return _ready.TryDequeue(out object item) ? item : null;
        }

        public void Stop()
        {
            // Once adding is completed, the consuming loop in Run ends after draining the items
            // already queued.
            _items.CompleteAdding();
        }

        public void Dispose()
        {
            Stop();
            // The join is skipped on the worker itself, because a thread cannot wait for its own
            // end; otherwise it waits at most one second.
            if (Thread.CurrentThread != _worker)
                _worker.Join(1000);
        }

        private void Run()
        {
            foreach (object item in _items.GetConsumingEnumerable())
            {
                // The item is enqueued before DataAvailable runs so that Pop finds it, and
                // exceptions are swallowed so one failure doesn't end the worker.
                _ready.Enqueue(item);
                try { DataAvailable(); }
                catch (Exception) { }
            }
        }
    }
}
