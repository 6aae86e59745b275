using System;
using System.Runtime.CompilerServices;

public sealed partial class ProgressMonitor : IDisposable
{
    public delegate void ProgressHandler(ProgressMonitor p0, double p1, ulong p2, uint p3);

    public delegate bool CancelCheck();

    private ProgressMonitor.ProgressHandler progressHandler;

    private ProgressMonitor.CancelCheck cancelCheck;

    private unsafe ProgressCore* core;

    private unsafe ProgressCore.ProgressCoreEntry* coreEntry;

    private void ReleaseCore()
    {
        DestroyCore();
    }

    /// <summary>
    /// Synchronized accessors lock the instance while combining, so concurrent subscriptions are
    /// not lost.
    /// </summary>
    public event ProgressMonitor.ProgressHandler ProgressChanged { [MethodImpl(MethodImplOptions.Synchronized)] add { progressHandler = (ProgressHandler)(object)Delegate.Combine(progressHandler, value); } [MethodImpl(MethodImplOptions.Synchronized)] remove { progressHandler = (ProgressHandler)(object)Delegate.Remove(progressHandler, value); } }

    [SpecialName]
    protected void OnProgress(ProgressMonitor f, double g, ulong h, uint i)
    {
        // Copying to a local first avoids a race with an unsubscribe between the null check and
        // the call.
        ProgressMonitor.ProgressHandler handler = progressHandler;
        if (handler != null)
        {
            handler(f, g, h, i);
        }
    }

    public event ProgressMonitor.CancelCheck CancelRequested { [MethodImpl(MethodImplOptions.Synchronized)] add { cancelCheck = (CancelCheck)(object)Delegate.Combine(cancelCheck, value); } [MethodImpl(MethodImplOptions.Synchronized)] remove { cancelCheck = (CancelCheck)(object)Delegate.Remove(cancelCheck, value); } }

    [SpecialName]
    protected bool OnCancelRequested()
    {
        // With no subscriber, cancellation is never requested. With several, only the last
        // handler's return value counts.
        ProgressMonitor.CancelCheck check = cancelCheck;
        if (check != null)
        {
            return check();
        }
        return false;
    }

    /// <summary>
    /// Both the disposing path and the finalizer path run the same core teardown.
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
