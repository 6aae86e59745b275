/*
 * A 12-byte descriptor whose copy hook zeroes the target's first int and copies the source's
 * second and third ints unchanged.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct RecordDescriptor
{
    [SpecialName]
    public static unsafe void CopyFromRecord(RecordDescriptor* target, RecordDescriptor* source)
    {
        ((int*)target)[0] = 0;
        ((int*)target)[1] = ((int*)source)[1];
        ((int*)target)[2] = ((int*)source)[2];
    }
}
