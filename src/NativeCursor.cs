/*
 * Wraps a native record pointer inside a native handle block that it allocates itself. Both
 * getters read that pointer, and disposal destroys the block and clears the field.
 */
using System;
using System.Runtime.CompilerServices;

internal class NativeCursor : IDisposable
{
    private unsafe NativeBufferHandle* bufferHandle;

    internal unsafe NativeCursor(NativeBuffer* record)
    {
        // The record pointer sits in the first word of the new block.
        bufferHandle = (NativeBufferHandle*)Module1.AllocateMemory((uint)sizeof(NativeBufferHandle));
        *(NativeBuffer**)bufferHandle = record;
    }

    private unsafe void ReleaseNative()
    {
        NativeBufferHandle* handle = bufferHandle;
        if (handle != null)
        {
            Module1.DestroyBufferHandle(handle);
            Module1.DeleteObject(handle);
            bufferHandle = null;
        }
    }

    /// <summary>
    /// Returns the same pointer as GetCurrentRecord; after disposal bufferHandle is null, so
    /// neither getter may be called then.
    /// </summary>
    public unsafe NativeBuffer* GetRecordHandle()
    {
        return *(NativeBuffer**)bufferHandle;
    }

    public unsafe NativeBuffer* GetCurrentRecord()
    {
        return *(NativeBuffer**)bufferHandle;
    }

    /// <summary>
    /// Dispose and finalization take the same route, DestroyBufferHandle then DeleteObject.
    /// bufferHandle is cleared afterward, so a repeated disposal releases nothing.
    /// </summary>
    protected virtual unsafe void DisposeCore(bool disposing)
    {
        if (disposing)
        {
            NativeBufferHandle* handle = bufferHandle;
            if (handle != null)
            {
                Module1.DestroyBufferHandle(handle);
                Module1.DeleteObject(handle);
                bufferHandle = null;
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
