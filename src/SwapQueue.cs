using System;
using System.Collections.Generic;

/// <summary>
/// Writers fill writeQueue under the lock. The reader drains readQueue without the lock and takes
/// all of writeQueue in one swap when readQueue runs dry, so only one thread may call Dequeue.
/// </summary>
internal class SwapQueue<T> : IDisposable
{
    private Queue<T> readQueue;
    private readonly GuidSet guids;
    private object syncRoot;
    private Queue<T> writeQueue;
    private int capacity;
    private volatile bool released;

    public SwapQueue(int capacity)
    {
        readQueue = new Queue<T>();
        guids = new GuidSet();
        syncRoot = new object();
        writeQueue = new Queue<T>();
        this.capacity = capacity;
    }

    /// <summary>
    /// False once the queue has been released: the item is disposed instead of queued.
    /// </summary>
    public bool Enqueue(T item)
    {
        using (MonitorLock monitor = new MonitorLock(syncRoot))
        {
            // The item is queued even after release, so Release disposes it along with the rest.
            writeQueue.Enqueue(item);
            if (released)
            {
                Release(writeQueue);
            }
            else if (writeQueue.Count == 1)
            {
                // The reader waits only while writeQueue is empty, so a pulse is needed only when
                // the first item arrives.
                monitor.Pulse();
            }
            else if (writeQueue.Count == capacity)
            {
                // A full writer waits until a swap or a release pulses. It does not recheck, and
                // its item is already queued.
                monitor.Wait();
            }
            return !released;
        }
    }

    /// <summary>
    /// Once the queue has been released, disposes what the reader still holds and returns the default.
    /// </summary>
    public T Dequeue()
    {
        // Because released is volatile, the reader sees a release without taking the lock and
        // stops handing out items.
        if (readQueue.Count == 0 || released)
        {
            using (MonitorLock monitor = new MonitorLock(syncRoot))
            {
                while (writeQueue.Count == 0 && !released)
                {
                    monitor.Wait();
                }
                if (released)
                {
                    Release(readQueue);
                    return default(T);
                }
                // Swapping hands the reader every pending item at once and gives writers a fresh
                // queue. The pulse frees a writer waiting at capacity.
                readQueue = writeQueue;
                writeQueue = new Queue<T>();
                monitor.Pulse();
            }
        }
        return readQueue.Dequeue();
    }

    /// <summary>
    /// Disposes the items not yet swapped to the reader and wakes both sides for good.
    /// </summary>
    protected virtual void ReleaseResources(bool disposing)
    {
        using (MonitorLock monitor = new MonitorLock(syncRoot))
        {
            // Set under the lock and before PulseAll, so every woken waiter sees it on its next
            // check.
            released = true;
            Release(writeQueue);
            monitor.PulseAll();
        }
    }

    private static void Release(Queue<T> items)
    {
        // Items that are not IDisposable are simply dropped.
        while (items.Count > 0)
        {
            (items.Dequeue() as IDisposable)?.Dispose();
        }
    }

    public void Dispose()
    {
        ReleaseResources(true);
        GC.SuppressFinalize(this);
    }
}
