using System;
using System.Runtime.CompilerServices;

internal class NativeBuffer2 : IDisposable
{
    private unsafe NativeBlock* nativeBlock;

    private unsafe void ReleaseNative()
    {
        NativeBlock* block = nativeBlock;
        if (block != null)
        {
            Module1.DestroyNativeBlock(block);
            Module1.DeleteObject(block);
        }
    }

    /// <summary>
    /// Dereferences nativeBlock without a null check, so it is valid only while the block exists.
    /// </summary>
    public unsafe NativeRow* GetNativePointer()
    {
        return *(NativeRow**)nativeBlock;
    }

    /// <summary>
    /// Both paths run the same release, DestroyNativeBlock then DeleteObject. The pointer is not
    /// nulled, so a second Dispose would release it again.
    /// </summary>
    protected virtual unsafe void DisposeCore(bool disposing)
    {
        if (disposing)
        {
            NativeBlock* block = nativeBlock;
            if (block != null)
            {
                Module1.DestroyNativeBlock(block);
                Module1.DeleteObject(block);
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

    /// <summary>
    /// Returns the same value as GetNativePointer.
    /// </summary>
    public unsafe NativeRow* GetNativeData()
    {
        return *(NativeRow**)nativeBlock;
    }
}
