using System;
using System.Collections.Generic;

internal class SwapQueue<T> : IDisposable
{
    private Queue<T> readQueue;
    private readonly GuidSet guids;
    private object syncRoot;
    private Queue<T> writeQueue;
    private int capacity;

    public SwapQueue(int capacity)
    {
        readQueue = new Queue<T>();
        guids = new GuidSet();
        syncRoot = new object();
        writeQueue = new Queue<T>();
        this.capacity = capacity;
    }

    public void Enqueue(T item)
    {
        using (MonitorLock monitor = new MonitorLock(syncRoot))
        {
            writeQueue.Enqueue(item);
            if (writeQueue.Count == 1)
            {
                monitor.Pulse();
            }
            else if (writeQueue.Count == capacity)
            {
                monitor.Wait();
            }
        }
    }

    public T Dequeue()
    {
        if (readQueue.Count == 0)
        {
            using (MonitorLock monitor = new MonitorLock(syncRoot))
            {
                while (writeQueue.Count == 0)
                {
                    monitor.Wait();
                }
                readQueue = writeQueue;
                writeQueue = new Queue<T>();
                monitor.Pulse();
            }
        }
        return readQueue.Dequeue();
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
