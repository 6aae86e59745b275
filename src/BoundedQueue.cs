/*
 * Blocking fixed-capacity queue: Enqueue waits while it is full and Dequeue waits while it is
 * empty, both under the monitor of the inner queue through MonitorLock. The waiter counts let each
 * side pulse only when the other side is blocked.
 */
using System;
using System.Collections.Generic;

internal class BoundedQueue<T> : IDisposable
{
    private readonly Queue<T> queue;
    private int waitingReaders;
    private int waitingWriters;
    private int capacity;

    public BoundedQueue(int capacity)
    {
        queue = new Queue<T>();
        waitingReaders = 0;
        waitingWriters = 0;
        this.capacity = capacity;
    }

    public void Enqueue(T item)
    {
        using (MonitorLock monitor = new MonitorLock(queue))
        {
            // A loop rather than an if, because PulseAll wakes every waiter and another thread may
            // fill the queue again first.
            while (queue.Count == capacity)
            {
                waitingWriters++;
                monitor.Wait();
                waitingWriters--;
            }
            queue.Enqueue(item);
            if (waitingReaders > 0)
            {
                // PulseAll rather than Pulse, since readers and writers wait on one monitor and a
                // single pulse could wake the wrong kind.
                monitor.PulseAll();
            }
        }
    }

    public T Dequeue()
    {
        T item;
        using (MonitorLock monitor = new MonitorLock(queue))
        {
            while (queue.Count == 0)
            {
                waitingReaders++;
                monitor.Wait();
                waitingReaders--;
            }
            item = queue.Dequeue();
            if (waitingWriters > 0)
            {
                monitor.PulseAll();
            }
        }
        return item;
    }

    protected virtual void ReleaseResources(bool disposing)
    {
    }

    public void Dispose()
    {
        ReleaseResources(true);
        GC.SuppressFinalize(this);
    }
}
