/*
 * A progress listener attached to a native resource. Each monitor links a native entry, holding a
 * GCHandle to itself, into a singly linked list that is kept on the resource and guarded by
 * locking the resource. Report raises ProgressChanged and then returns the answer of the
 * CancelRequested handlers. Disposal unlinks the entry, and the last monitor to leave frees the
 * list head.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

public sealed partial class ProgressMonitor : IDisposable
{
    public delegate void ProgressHandler(ProgressMonitor monitor, double share, ulong rows, uint source);

    public delegate bool CancelCheck();

    private ProgressMonitor.ProgressHandler progressHandler;

    private ProgressMonitor.CancelCheck cancelCheck;

    private unsafe ProgressCore* core;

    private unsafe ProgressCore.ProgressCoreEntry* coreEntry;

    private NativeResourceBase resource;

    /// <summary>
    /// Joins the resource's list of monitors: the core is the list, the entry holds a GCHandle to
    /// this monitor at 0 and the next entry at 8.
    /// </summary>
    internal unsafe ProgressMonitor(NativeResourceBase resource)
    {
        this.resource = resource;
        // Any code that walks or changes resource.progress must lock the same resource object.
        using (new MonitorLock(resource))
        {
            // The first monitor on a resource allocates the list head.
            if (resource.progress == null)
            {
                resource.progress = (ProgressCore*)Module1.AllocateMemory((uint)sizeof(ProgressCore));
            }
            core = resource.progress;
            coreEntry = (ProgressCore.ProgressCoreEntry*)Module1.AllocateMemory((uint)sizeof(ProgressCore.ProgressCoreEntry));
            *(IntPtr*)coreEntry = GCHandle.ToIntPtr(GCHandle.Alloc(this));
            *(ProgressCore.ProgressCoreEntry**)((byte*)coreEntry + 8) = *(ProgressCore.ProgressCoreEntry**)core;
            *(ProgressCore.ProgressCoreEntry**)core = coreEntry;
        }
    }

    /// <summary>
    /// Leaves the resource's list and frees the entry, and the list when it is left empty.
    /// </summary>
    private unsafe void DestroyCore()
    {
        using (new MonitorLock(resource))
        {
            // A repeated disposal finds no entry and returns.
            if (coreEntry == null)
            {
                return;
            }
            // Walking by link address lets the same code remove the first entry or a later one;
            // the entry must be in the list.
            ProgressCore.ProgressCoreEntry** link = (ProgressCore.ProgressCoreEntry**)core;
            while (*link != coreEntry)
            {
                link = (ProgressCore.ProgressCoreEntry**)((byte*)*link + 8);
            }
            *link = *(ProgressCore.ProgressCoreEntry**)((byte*)coreEntry + 8);
            // Freeing the handle lets this monitor be collected.
            GCHandle.FromIntPtr(*(IntPtr*)coreEntry).Free();
            Module1.FreeMemory(coreEntry);
            coreEntry = null;
            // With no entries left, the head is freed and resource.progress is cleared, so the
            // next monitor allocates a new head.
            if (*(ProgressCore.ProgressCoreEntry**)core == null)
            {
                Module1.FreeMemory(core);
                resource.progress = null;
            }
            core = null;
        }
    }

    /// <summary>
    /// Returns false when no CancelRequested handler is attached.
    /// </summary>
    internal bool Report(double share, ulong rows, uint source)
    {
        OnProgress(this, share, rows, source);
        return OnCancelRequested();
    }

    private void ReleaseCore()
    {
        DestroyCore();
    }

    /// <summary>
    /// The Synchronized accessors lock on this monitor while combining or removing delegates.
    /// </summary>
    public event ProgressMonitor.ProgressHandler ProgressChanged { [MethodImpl(MethodImplOptions.Synchronized)] add { progressHandler = (ProgressHandler)Delegate.Combine(progressHandler, value); } [MethodImpl(MethodImplOptions.Synchronized)] remove { progressHandler = (ProgressHandler)Delegate.Remove(progressHandler, value); } }

    [SpecialName]
    protected void OnProgress(ProgressMonitor monitor, double share, ulong rows, uint source)
    {
        // Copying to a local keeps a concurrent unsubscribe from nulling the field between the
        // check and the call.
        ProgressMonitor.ProgressHandler handler = progressHandler;
        if (handler != null)
        {
            handler(monitor, share, rows, source);
        }
    }

    public event ProgressMonitor.CancelCheck CancelRequested { [MethodImpl(MethodImplOptions.Synchronized)] add { cancelCheck = (CancelCheck)Delegate.Combine(cancelCheck, value); } [MethodImpl(MethodImplOptions.Synchronized)] remove { cancelCheck = (CancelCheck)Delegate.Remove(cancelCheck, value); } }

    [SpecialName]
    protected bool OnCancelRequested()
    {
        ProgressMonitor.CancelCheck check = cancelCheck;
        if (check != null)
        {
            // With several handlers, the multicast call returns only the last handler's answer.
            return check();
        }
        return false;
    }

    /// <summary>
    /// Both paths unlink the entry, since the list lives in native memory.
    /// </summary>
    protected void DisposeCore(bool disposing)
    {
        if (disposing)
        {
            ReleaseCore();
        }
        else
        {
            ReleaseCore();
        }
    }

    public void Dispose()
    {
        DisposeCore(true);
        GC.SuppressFinalize(this);
    }
}
