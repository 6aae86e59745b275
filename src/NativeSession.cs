using System;
using System.Runtime.CompilerServices;

internal class NativeSession : IDisposable
{
    private unsafe NativeSessionCore* sessionCore;

    private unsafe void ReleaseNative()
    {
        NativeSessionCore* core = sessionCore;
        if (core != null)
        {
            Module1.DestroySessionCore(core);
            Module1.DeleteObject(core);
        }
    }

    /// <summary>
    /// Both paths release sessionCore, first with DestroySessionCore and then with DeleteObject.
    /// The pointer is left set afterward.
    /// </summary>
    protected virtual unsafe void DisposeCore(bool disposing)
    {
        if (disposing)
        {
            NativeSessionCore* core = sessionCore;
            if (core != null)
            {
                Module1.DestroySessionCore(core);
                Module1.DeleteObject(core);
            }
        }
        else
        {
            ReleaseNative();
        }
    }

    public void Dispose()
    {
        DisposeCore(true);
        GC.SuppressFinalize(this);
    }
}
