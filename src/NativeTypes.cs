/*
 * Fixed-size blank structs: StructLayout gives each a size of 36 or 8 bytes, so pointers and
 * arrays of them step by that size. AssignRef has an empty body.
 */
using System.Runtime.InteropServices;

internal struct NativeRef
{
    public static unsafe void AssignRef( NativeRef* target, NativeRef* source )
    {
    }
}

[StructLayout( LayoutKind.Sequential, Size = 36 )]
internal struct NativeTable2
{
}

[StructLayout( LayoutKind.Sequential, Size = 8 )]
internal struct NativeCursor2
{
}

[StructLayout( LayoutKind.Sequential, Size = 36 )]
internal struct NativeRecord
{
}

[StructLayout( LayoutKind.Sequential, Size = 8 )]
internal struct NativeKey
{
}
