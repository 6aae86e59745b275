using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public abstract class NativeResourceBase : v2
{
    /// <summary>
    /// Maps integer keys to weak references, so an entry here does not keep its object alive.
    /// </summary>
    private Dictionary<int, WeakReference> handles = new Dictionary<int, WeakReference>();

    internal NativeResourceBase()
    {
    }

    internal abstract unsafe NativeCounter* AllocateContext(NativeCounter* counter);

    internal abstract unsafe NativeToken* AllocateBuffer(NativeToken* token);

    /// <summary>
    /// Each call returns a new guard rather than a shared one.
    /// </summary>
    public virtual SourceSchema Schema
    {
        get
        {
            return DisposableGuard.Create();
        }
    }

    /// <summary>
    /// Takes the instance lock, so removals cannot run at the same time as other locked access to
    /// the map.
    /// </summary>
    internal void RemoveHandle(int key)
    {
        using (new MonitorLock(this))
        {
            handles.Remove(key);
        }
    }

    protected virtual void DisposeResources([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
    }

    public void Dispose()
    {
        DisposeResources(true);
        GC.SuppressFinalize(this);
    }
}
