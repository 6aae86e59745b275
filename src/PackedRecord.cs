/*
 * A 28-byte record with a nested 36-byte header whose release hook treats the header as a native
 * sequence and passes it to Module1.DestroySequence.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct PackedRecord
{
    [StructLayout(LayoutKind.Sequential, Size = 36)]
    [CLSCompliant(false)]
    public struct PackedRecordHeader
    {
        [SpecialName]
        public static unsafe void ReleaseEntry(PackedRecordHeader* header)
        {
            Module1.DestroySequence((NativeSequence*)header);
        }
    }
}
