/*
 * Lets native memory refer to a managed row of values. A GCHandle to the array is stored in a
 * natively allocated descriptor, and Row resolves it back. Disposal destroys and deletes the
 * descriptor.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal class NativeStructHandle : IDisposable
{
    private unsafe NativeDescriptor* descriptor;

    /// <summary>
    /// The descriptor holds a GCHandle to the row's values in its first word.
    /// </summary>
    internal unsafe NativeStructHandle(object[] row)
    {
        descriptor = (NativeDescriptor*)Module1.AllocateMemory((uint)sizeof(NativeDescriptor));
        *(IntPtr*)descriptor = GCHandle.ToIntPtr(GCHandle.Alloc(row));
    }

    internal unsafe object[] Row
    {
        get
        {
            // Returns the same array that was passed in, so changes made through it are seen by
            // every holder of the handle.
            return (object[])GCHandle.FromIntPtr(*(IntPtr*)descriptor).Target;
        }
    }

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
    /// Both paths destroy and delete the descriptor when it is set.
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
