/*
 * Schema object made only through Create, since its constructor is private; the static constructor
 * runs ComponentFactory.EnsureInitialized before first use.
 */
using System;
using System.Runtime.InteropServices;

public sealed class DisposableGuard : SourceSchema, IDisposable
{
    public static DisposableGuard Create()
    {
        return new DisposableGuard();
    }

    static DisposableGuard()
    {
        ComponentFactory.EnsureInitialized();
    }

    private DisposableGuard()
    {
    }

    protected void DisposeCore([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
    }

    public void Dispose()
    {
        // DisposeCore has no body, so disposing only suppresses finalization.
        DisposeCore(true);
        GC.SuppressFinalize(this);
    }
}
