using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public abstract class NativeResourceBase : CommandResultBase, IDisposable
{
    /// <summary>
    /// Maps integer keys to weak references, so an entry here does not keep its object alive.
    /// </summary>
    private Dictionary<int, WeakReference> handles = new Dictionary<int, WeakReference>();

    /// <summary>
    /// The list of this resource's progress monitors, made with the first and freed with the last.
    /// </summary>
    internal unsafe ProgressCore* progress;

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

    /// <summary>
    /// The live object kept under key, or a new one from make, kept from then on.
    /// </summary>
    internal object GetHandle(int key, Func<object> make)
    {
        using (new MonitorLock(this))
        {
            WeakReference reference;
            object target = handles.TryGetValue(key, out reference) ? reference.Target : null;
            if (target == null)
            {
                target = make();
                handles[key] = new WeakReference(target);
            }
            return target;
        }
    }

    /// <summary>
    /// Tells each monitor of this resource how far a read has come, and says whether any of them
    /// asked to cancel it.
    /// </summary>
    internal unsafe bool ReportProgress(double share, ulong rows, uint source)
    {
        bool cancel = false;
        using (new MonitorLock(this))
        {
            ProgressCore.ProgressCoreEntry* entry = progress == null ? null : *(ProgressCore.ProgressCoreEntry**)progress;
            while (entry != null)
            {
                ProgressCore.ProgressCoreEntry* next = *(ProgressCore.ProgressCoreEntry**)((byte*)entry + 8);
                cancel |= ((ProgressMonitor)GCHandle.FromIntPtr(*(IntPtr*)entry).Target).Report(share, rows, source);
                entry = next;
            }
        }
        return cancel;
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
