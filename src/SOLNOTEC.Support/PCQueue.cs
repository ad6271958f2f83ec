using System;
using System.Collections.Concurrent;
using System.Threading;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// Producer/consumer queue: one worker thread hands the items to onDequeued one at a time, in order.
    /// </summary>
    public class PCQueue<T> : IDisposable
    {
        public event Action<T> onDequeued;

        private readonly BlockingCollection<T> items;
        private readonly CancellationTokenSource stop = new CancellationTokenSource();

        public PCQueue(string name, ThreadPriority priority, int capacity)
        {
            items = new BlockingCollection<T>(capacity);
            new Thread(Work) { Name = name, Priority = priority, IsBackground = true }.Start();
        }

        /// <summary>False when the queue is full or disposed.</summary>
        public bool TryEnqueue(T item)
        {
            try
            {
                return !stop.IsCancellationRequested && items.TryAdd(item);
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        private void Work()
        {
            try
            {
                foreach (T item in items.GetConsumingEnumerable(stop.Token))
                    onDequeued?.Invoke(item);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>Stops the worker; items still waiting are dropped.</summary>
        public void Dispose()
        {
            stop.Cancel();
            items.CompleteAdding();
        }
    }
}
