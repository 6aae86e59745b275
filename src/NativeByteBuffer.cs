using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal class NativeByteBuffer : IDisposable
{
    private unsafe NativeBlock* nativeBlock;

    /// <summary>
    /// The block holds a record of the value's bytes: their length at 0 and a pointer to them at
    /// 8, which is null for a null value. The bytes follow the record's 16-byte head.
    /// </summary>
    internal unsafe NativeByteBuffer(byte[] bytes)
    {
        int length = bytes == null ? 0 : bytes.Length;
        NativeRow* row = (NativeRow*)Module1.AllocateMemory((uint)(16 + length));
        *(uint*)row = (uint)length;
        if (bytes != null)
        {
            Marshal.Copy(bytes, 0, (IntPtr)((byte*)row + 16), length);
            *(byte**)((byte*)row + 8) = (byte*)row + 16;
        }
        nativeBlock = (NativeBlock*)Module1.AllocateMemory((uint)sizeof(NativeBlock));
        *(NativeRow**)nativeBlock = row;
    }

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
