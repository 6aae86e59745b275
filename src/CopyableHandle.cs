/*
 * An 8-byte native handle whose copy hook and release hook pass straight to Module1.CopyHandleData
 * and Module1.DestroyHandleData.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct CopyableHandle
{
    [SpecialName]
    public static unsafe void CopyHandle(CopyableHandle* target, CopyableHandle* source)
    {
        Module1.CopyHandleData(target, source);
    }

    [SpecialName]
    public static unsafe void ReleaseCopyableHandle(CopyableHandle* handle)
    {
        Module1.DestroyHandleData(handle);
    }
}
