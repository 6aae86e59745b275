/*
 * Lets native memory refer to a managed server connection. A GCHandle to the connection is stored
 * in a natively allocated core, and Server turns it back into the object. Disposal destroys and
 * deletes the core.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal class NativeSession : IDisposable
{
    private unsafe NativeSessionCore* sessionCore;

    /// <summary>
    /// The core holds a GCHandle to the server connection in its first word.
    /// </summary>
    internal unsafe NativeSession(ConnectionManager manager)
    {
        sessionCore = (NativeSessionCore*)Module1.AllocateMemory((uint)sizeof(NativeSessionCore));
        *(IntPtr*)sessionCore = GCHandle.ToIntPtr(GCHandle.Alloc(manager.Server));
    }

    internal unsafe SqlServerConnection Server
    {
        get
        {
            // The cast holds because the handle was made from manager.Server.
            return (SqlServerConnection)GCHandle.FromIntPtr(*(IntPtr*)sessionCore).Target;
        }
    }

    private unsafe void ReleaseNative()
    {
        NativeSessionCore* core = sessionCore;
        if (core != null)
        {
            Module1.DestroySessionCore(core);
            Module1.DeleteObject(core);
        }
    }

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
