/*
 * Contract for storing, changing and testing values addressed by a HotfixStamp and an integer
 * index together; Contains marshals its bool as one byte.
 */
using System;
using System.Runtime.InteropServices;

public interface IValueStore
{
    void SetUInt64( HotfixStamp stamp, int index, ulong value );
    void Clear( HotfixStamp stamp, int index );
    void Remove( HotfixStamp stamp, int index );
    void SetDate( HotfixStamp stamp, int index, DateTime value );
    void SetText( HotfixStamp stamp, int index, string value );
    void Add( HotfixStamp stamp, int index, ulong value );
    void Reset( HotfixStamp stamp, int index );

    [return: MarshalAs( UnmanagedType.U1 )]
    bool Contains( HotfixStamp stamp, int index );
}
