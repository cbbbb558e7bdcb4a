/*
 * Hands each push of one feed to every registered subscriber, in arrival order and one at a time.
 * Add and the snapshot handlers share a one-slot gate, so deliveries never overlap. While any
 * handler made by CreateSnapshot has not yet run, Add parks pushes in a queue. The last pending
 * handler to run delivers its snapshot and then drains that queue. When the last subscriber is
 * removed, Feed is disposed and cleared.
 */
using Modal.OpenApi.Models.Protocols;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Modal.OpenApi.Client.Buffer
{
    /// <summary>
    /// 不依序號的推播緩衝: 依到達順序交給訂閱者；快照未送出前，即時推播先保留，
    /// 待快照送出後再依序送出 (不比對序號，不去除重複)
    /// </summary>
    public class NoSeqNumBuffer<T> : IDisposable
    {
        /// <summary>
        /// Add and the snapshot handlers touch _held only while holding this gate.
        /// </summary>
        private readonly SemaphoreSlim _gate = new SemaphoreSlim(1, 1);
        private readonly List<Func<Transport<T>, Task>> _subscribers = new List<Func<Transport<T>, Task>>();
        private readonly Queue<Transport<T>> _held = new Queue<Transport<T>>();
        /// <summary>
        /// Number of snapshot handlers created but not yet run. Example: two CreateSnapshot calls
        /// make it 2. The first handler delivers its items and drops it to 1, so pushes stay held.
        /// The second drops it to 0 and releases them.
        /// </summary>
        private int _snapshots;
        private long _received;
        private long _delivered;

        /// <summary>
        /// 推播來源: 中樞為此緩衝接上的唯一處理常式，最後一個訂閱者取消時一併移除
        /// </summary>
        public IDisposable Feed { get; set; }

        /// <summary>
        /// 加入訂閱者，回傳的物件取消此訂閱者
        /// </summary>
        public IDisposable Subscribe(Func<Transport<T>, Task> subscriber)
        {
            lock (_subscribers)
                _subscribers.Add(subscriber);
            return new Subscription(this, subscriber);
        }

        public async Task Add(Transport<T> transport)
        {
            await _gate.WaitAsync();
            try
            {
                _received++;
                if (Volatile.Read(ref _snapshots) > 0)
                    _held.Enqueue(transport);
                else
                    await Deliver(transport);
            }
            finally
            {
                _gate.Release();
            }
        }

        /// <summary>
        /// 建立快照處理: 呼叫前的即時推播會被保留，呼叫時先送出快照，最後一個快照送出後再送出保留的推播
        /// </summary>
        public Func<Transport<T>[], Task> CreateSnapshot()
        {
            // Counted when the handler is made, not when it runs, so pushes that arrive before the
            // snapshot itself is handed over are held rather than sent ahead of it.
            Interlocked.Increment(ref _snapshots);
            return async snapshot =>
            {
                await _gate.WaitAsync();
                try
                {
                    foreach (var transport in snapshot)
                        await Deliver(transport);

                    // Only the handler that brings the count to zero drains the held pushes, after
                    // its own snapshot items.
                    if (Interlocked.Decrement(ref _snapshots) == 0)
                        while (_held.Count > 0)
                            await Deliver(_held.Dequeue());
                }
                finally
                {
                    _gate.Release();
                }
            };
        }

        public BufferMetrics GetMetrics()
            => new BufferMetrics { Received = Interlocked.Read(ref _received), Delivered = Interlocked.Read(ref _delivered), Held = _held.Count };

        private async Task Deliver(Transport<T> transport)
        {
            Func<Transport<T>, Task>[] subscribers;
            // The list is copied, so a subscriber added or removed mid-delivery counts from the
            // next transport.
            lock (_subscribers)
                subscribers = _subscribers.ToArray();

            // Counts snapshot items too, and counts a transport even when there are no
            // subscribers.
            _delivered++;
            foreach (var subscriber in subscribers)
                await subscriber(transport);
        }

        public void Dispose()
        {
            lock (_subscribers)
                _subscribers.Clear();
            _held.Clear();
        }

        private sealed class Subscription : IDisposable
        {
            private readonly NoSeqNumBuffer<T> _buffer;
            private readonly Func<Transport<T>, Task> _subscriber;

            public Subscription(NoSeqNumBuffer<T> buffer, Func<Transport<T>, Task> subscriber)
            {
                _buffer = buffer;
                _subscriber = subscriber;
            }

            public void Dispose()
            {
                lock (_buffer._subscribers)
                    if (_buffer._subscribers.Remove(_subscriber) && _buffer._subscribers.Count == 0)
                    {
                        _buffer.Feed?.Dispose();
                        _buffer.Feed = null;
                    }
            }
        }
    }

    /// <summary>
    /// 緩衝計量: 收到的推播數、送出的封包數 (含快照)、目前保留中的推播數
    /// </summary>
    public class BufferMetrics
    {
        public long Received { get; set; }

        public long Delivered { get; set; }

        public int Held { get; set; }
    }
}
