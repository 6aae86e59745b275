using System;
using System.Runtime.InteropServices;

internal class ResourceBufferHandle : IDisposable
{
    private unsafe NativeToken* buffer;

    internal unsafe ResourceBufferHandle(NativeResourceBase owner)
    {
        buffer = owner.AllocateBuffer((NativeToken*)Module1.AllocateMemory((uint)sizeof(NativeToken)));
    }

    /// <summary>
    /// Frees the native buffer's session, then its memory. A null buffer is skipped.
    /// </summary>
    private unsafe void FreeBuffer()
    {
        NativeToken* current = buffer;
        if (current != null)
        {
            Module1.FreeSession(current);
            Module1.FreeHeapBlock((void*)current);
        }
    }

    protected virtual unsafe void DisposeCore([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            NativeToken* current = buffer;
            if (current != null)
            {
                Module1.FreeSession(current);
                Module1.FreeHeapBlock((void*)current);
            }
        }
        else
        {
            FreeBuffer();
        }
    }

    public void Dispose()
    {
        DisposeCore(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The buffer must already be allocated, since its pointer is handed to SetSession unchanged.
    /// </summary>
    public unsafe void SetBuffer(RawPointer* value)
    {
        Module1.SetSession(buffer, value);
    }

    /// <summary>
    /// Reads the first pointer-sized word of the buffer; the buffer must not be null.
    /// </summary>
    public unsafe RawPointer* GetBufferPointer()
    {
        return *(RawPointer**)buffer;
    }
}
