using System;
using System.Runtime.CompilerServices;

internal class NativeStructHandle : IDisposable
{
    private unsafe NativeDescriptor* descriptor;

    private unsafe void ReleaseNative()
    {
        NativeDescriptor* current = descriptor;
        if (current != null)
        {
            Module1.DestroyDescriptor(current);
            Module1.DeleteObject(current);
        }
    }

    /// <summary>
    /// Both paths call DestroyDescriptor then DeleteObject. descriptor is not cleared, so the
    /// instance must be disposed once.
    /// </summary>
    protected virtual unsafe void DisposeCore(bool disposing)
    {
        if (disposing)
        {
            NativeDescriptor* current = descriptor;
            if (current != null)
            {
                Module1.DestroyDescriptor(current);
                Module1.DeleteObject(current);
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
