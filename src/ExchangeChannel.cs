/*
 * Moves items from one producer to one consumer by swapping whole queues under a shared lock
 * rather than copying items. The producer fills its own queue. When the queue reaches capacity,
 * the producer blocks until a consumer swaps in its empty queue; below capacity, the producer
 * hands its items over only to a consumer that is already waiting. A consumer with an empty queue
 * either takes a waiting producer's full queue or blocks until a producer offers one. Each side
 * has a single waiting slot.
 */
using System;
using System.Collections.Generic;
using System.Threading;

internal class ExchangeChannel<T0> : IDisposable
{
    public class Producer
    {
        internal ExchangeChannel<T0> owner;

        internal Queue<T0> queue;

        internal int capacity;

        internal readonly GuidSet signal;

        public void Produce(T0 item)
        {
            queue.Enqueue(item);
            // Equality with capacity means a batch is handed off exactly when it fills; with
            // capacity 3, items 1 and 2 are only offered and item 3 blocks until taken.
            if (queue.Count == capacity)
            {
                owner.HandOffFull(this);
            }
            else
            {
                // Never blocks: with no consumer waiting, the item just stays queued.
                owner.OfferData(this);
            }
        }

        internal Producer(ExchangeChannel<T0> owner, int count)
        {
            this.owner = owner;
            queue = new Queue<T0>();
            capacity = count;
            signal = new GuidSet();
        }
    }

    public class Consumer
    {
        internal ExchangeChannel<T0> owner;

        internal Queue<T0> queue;

        internal readonly GuidSet signal;

        public T0 Consume()
        {
            if (queue.Count == 0)
            {
                // Returns only after a producer's queue has been swapped in, so Dequeue has at
                // least one item.
                owner.RequestData(this);
            }
            return queue.Dequeue();
        }

        internal Consumer(ExchangeChannel<T0> owner)
        {
            this.owner = owner;
            queue = new Queue<T0>();
            signal = new GuidSet();
        }
    }

    private object syncRoot;

    private int capacity;

    private ExchangeChannel<T0>.Producer waitingProducer;

    private ExchangeChannel<T0>.Consumer waitingConsumer;

    public ExchangeChannel(int capacity)
    {
        syncRoot = new object();
        this.capacity = capacity;
    }

    public ExchangeChannel<T0>.Producer CreateProducer()
    {
        return new ExchangeChannel<T0>.Producer(this, capacity);
    }

    public ExchangeChannel<T0>.Consumer CreateConsumer()
    {
        return new ExchangeChannel<T0>.Consumer(this);
    }

    private void RequestData(ExchangeChannel<T0>.Consumer consumer)
    {
        if (waitingProducer != null)
        {
            using (MonitorLock monitor = new MonitorLock(syncRoot))
            {
                // Interlocked.Exchange swaps the queues: the consumer receives the producer's full
                // queue, and the producer gets the consumer's empty one back.
                consumer.queue = Interlocked.Exchange<Queue<T0>>(ref waitingProducer.queue, consumer.queue);
                waitingProducer = null;
                monitor.Pulse();
            }
        }
        else
        {
            using (MonitorLock monitor = new MonitorLock(syncRoot))
            {
                // Re-reads the slot under the lock, since a producer may have started waiting
                // after the first check.
                ExchangeChannel<T0>.Producer producer = waitingProducer;
                if (producer != null)
                {
                    consumer.queue = Interlocked.Exchange<Queue<T0>>(ref producer.queue, consumer.queue);
                    waitingProducer = null;
                    monitor.Pulse();
                    return;
                }
                waitingConsumer = consumer;
                // Loops until a producer clears waitingConsumer, so a Pulse meant for someone else
                // does not end the wait early.
                do
                {
                    monitor.Wait();
                }
                while (waitingConsumer == consumer);
            }
        }
    }

    private void HandOffFull(ExchangeChannel<T0>.Producer producer)
    {
        if (waitingConsumer != null)
        {
            using (MonitorLock monitor = new MonitorLock(syncRoot))
            {
                // The consumer receives the full batch, and the producer continues with the
                // consumer's empty queue.
                producer.queue = Interlocked.Exchange<Queue<T0>>(ref waitingConsumer.queue, producer.queue);
                waitingConsumer = null;
                monitor.Pulse();
            }
        }
        else
        {
            using (MonitorLock monitor = new MonitorLock(syncRoot))
            {
                ExchangeChannel<T0>.Consumer consumer = waitingConsumer;
                if (consumer != null)
                {
                    producer.queue = Interlocked.Exchange<Queue<T0>>(ref consumer.queue, producer.queue);
                    waitingConsumer = null;
                    monitor.Pulse();
                    return;
                }
                waitingProducer = producer;
                // Loops until a consumer clears waitingProducer after taking the batch.
                do
                {
                    monitor.Wait();
                }
                while (waitingProducer == producer);
            }
        }
    }

    /// <summary>
    /// Partial batches move only when a consumer is already waiting; this method never waits.
    /// </summary>
    private void OfferData(ExchangeChannel<T0>.Producer producer)
    {
        if (waitingConsumer != null)
        {
            using (MonitorLock monitor = new MonitorLock(syncRoot))
            {
                producer.queue = Interlocked.Exchange<Queue<T0>>(ref waitingConsumer.queue, producer.queue);
                waitingConsumer = null;
                monitor.Pulse();
            }
        }
    }

    protected virtual void DisposeCore(bool disposing)
    {
    }

    public void Dispose()
    {
        DisposeCore(true);
        GC.SuppressFinalize(this);
    }
}
