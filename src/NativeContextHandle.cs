using System;
using System.Runtime.InteropServices;

internal class NativeContextHandle : IDisposable
{
    private unsafe NativeCounter* counter;

    /// <summary>
    /// The owner fills the counter's memory with its context; if it throws, the memory is freed.
    /// </summary>
    internal unsafe NativeContextHandle(NativeResourceBase owner)
    {
        NativeCounter* memory = (NativeCounter*)Module1.AllocateMemory((uint)sizeof(NativeCounter));
        try
        {
            counter = owner.AllocateContext(memory);
        }
        catch
        {
            Module1.FreeHeapBlock((void*)memory);
            throw;
        }
    }

    /// <summary>
    /// Frees the native counter's context, then its memory. A null counter is skipped.
    /// </summary>
    private unsafe void FreeCounter()
    {
        NativeCounter* current = counter;
        if (current != null)
        {
            Module1.FreeContext(current);
            Module1.FreeHeapBlock((void*)current);
        }
    }

    /// <summary>
    /// Reads the first pointer-sized word of the counter; the counter must not be null.
    /// </summary>
    public unsafe Handle4* GetContext()
    {
        return *(Handle4**)counter;
    }

    protected virtual unsafe void DisposeCore([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            NativeCounter* current = counter;
            if (current != null)
            {
                Module1.FreeContext(current);
                Module1.FreeHeapBlock((void*)current);
            }
        }
        else
        {
            FreeCounter();
        }
    }

    public void Dispose()
    {
        DisposeCore(true);
        GC.SuppressFinalize(this);
    }

    public unsafe void SetContext(Handle4* context)
    {
        Module1.SetContext(counter, context);
    }
}
