/*
 * An 8-byte handle whose release hook reinterprets it as a NativeToken and passes it to
 * Module1.ReleaseToken.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ReleasableHandle
{
    [SpecialName]
    public static unsafe void ReleaseHandle(ReleasableHandle* handle)
    {
        Module1.ReleaseToken((NativeToken*)handle);
    }
}
