/*
 * An 8-byte native descriptor whose release hook passes it to Module1.DestroyDescriptor.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeDescriptor
{
    [SpecialName]
    public static unsafe void ReleaseDescriptor(NativeDescriptor* descriptor)
    {
        Module1.DestroyDescriptor(descriptor);
    }
}
