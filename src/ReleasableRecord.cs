/*
 * An 8-byte record whose release hook reinterprets it as a NativeCounter and passes it to
 * Module1.ReleaseCounter.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ReleasableRecord
{
    [SpecialName]
    public static unsafe void ReleaseRecord(ReleasableRecord* record)
    {
        Module1.ReleaseCounter((NativeCounter*)record);
    }
}
