/*
 * Takes ownership of a native file handle it is given. The table pointer is read from the handle's
 * first word, and disposal destroys and deletes the handle.
 */
using System;
using System.Runtime.CompilerServices;

internal class NativeStream : IDisposable
{
    private unsafe NativeFileHandle* fileHandle;

    internal unsafe NativeStream(NativeFileHandle* file)
    {
        // The pointer is stored as given, not copied; disposal later destroys it.
        fileHandle = file;
    }

    private unsafe void ReleaseNative()
    {
        NativeFileHandle* handle = fileHandle;
        if (handle != null)
        {
            Module1.DestroyFileHandle(handle);
            Module1.DeleteObject(handle);
            fileHandle = null;
        }
    }

    /// <summary>
    /// Reads the same word as GetCurrentTable. Neither may be called after disposal, which sets
    /// fileHandle to null.
    /// </summary>
    public unsafe NativeTable* GetTable()
    {
        return *(NativeTable**)fileHandle;
    }

    public unsafe NativeTable* GetCurrentTable()
    {
        return *(NativeTable**)fileHandle;
    }

    /// <summary>
    /// Either path destroys and deletes fileHandle, then clears the field.
    /// </summary>
    protected virtual unsafe void DisposeCore(bool disposing)
    {
        if (disposing)
        {
            NativeFileHandle* handle = fileHandle;
            if (handle != null)
            {
                Module1.DestroyFileHandle(handle);
                Module1.DeleteObject(handle);
                fileHandle = null;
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
