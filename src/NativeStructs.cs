using System.Runtime.InteropServices;

/// <summary>
/// With no fields and no declared Size, the runtime still gives this type a size of 1, so it
/// describes no layout. A pointer to it has to be cast to another type before any read.
/// </summary>
internal struct AllocatorView
{
}

internal struct Box
{
}

internal struct Box2
{
}

internal struct Box28
{
}

internal struct Box4
{
}

internal struct Box76
{
}

/// <summary>
/// Sequential layout with an explicit Size and no fields reserves exactly that many bytes. Here
/// sizeof and pointer steps both use 32, and changing the number moves every offset computed from
/// it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct Bucket32
{
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
internal struct BufferView
{
}

/// <summary>
/// An empty struct already gets size 1 by default. The attribute states that size outright but does
/// not change it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct ByteCell
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct CallResult
{
}

internal struct CellArray
{
}

internal struct CellNode
{
}

internal struct CellRef
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ColumnRef
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ComponentInfo
{
}

/// <summary>
/// Every by-value copy of this type moves all 1656 bytes, because the declared size is reserved
/// even with no fields.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 1656)]
internal struct Config
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct Counter
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct Cursor28
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct Cursor32
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct Cursor32B
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct Cursor76
{
}

internal struct CursorBound
{
}

internal struct CursorInfo
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct CursorInt
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct CursorRef
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct Disposable
{
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct ElementHolder
{
}

internal struct EmptyRef
{
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct EntryArray
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct EntryCollection
{
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct EntryRef
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct Flag
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct FlagCell
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct FlagHolder
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct GcHandleSlot
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct GcHandleSlotB
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct HalfFloat
{
}

/// <summary>
/// HandleRef is a nested type, not a field, so Handle stays 4 bytes. HandleRef is a separate 4-byte
/// type that only shares the name scope.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct Handle
{
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct HandleRef
    {
    }
}

internal struct Handle2
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct Handle4
{
}

internal struct Header
{
}

/// <summary>
/// HeaderBlock and NativeHeader are both 72 bytes but are distinct types, so a pointer to one must
/// be cast to read it as the other.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 72)]
internal struct HeaderBlock
{
}

internal struct IndexNode
{
}

internal struct IndexRef
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct Int64Box
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct IntBox
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct IntCell
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct IntPair
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct IntRef
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct IntSlot
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct IntValue
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ItemCollection
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ItemHandle
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct ItemList
{
}

internal struct ItemListView
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ItemRange
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ItemSlot
{
}

/// <summary>
/// The nested cursor types are not fields, so List keeps its 12 bytes whatever size they declare.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct List
{
    internal struct Cursor
    {
    }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct Cursor2
    {
    }
}

internal struct ListCursor
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ListRef
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct ListIterator
    {
    }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct ListKey
    {
    }
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct LongCell
{
}

[StructLayout(LayoutKind.Sequential, Size = 80)]
internal struct LongHolder
{
}

internal struct LookupKey
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ManagedString
{
}

internal struct Marker
{
}

/// <summary>
/// NativeByteBuffer allocates sizeof(NativeBlock) and writes a NativeRow pointer into its first 8
/// bytes, so this size must stay at least as wide as a pointer.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeBlock
{
}

[StructLayout(LayoutKind.Sequential, Size = 76)]
internal struct NativeBuffer
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeBuffer3
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeBufferHandle
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeCacheCore
{
}

internal struct NativeCell
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeCommand
{
}

[StructLayout(LayoutKind.Sequential, Size = 76)]
internal struct NativeCount
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeCounter
{
    /// <summary>
    /// The pointer goes to FreeContext as is, with no null check here. Release leaves the caller's
    /// pointer unchanged, so the caller must stop using it afterwards.
    /// </summary>
    internal static unsafe void Release(NativeCounter* counter)
    {
        Module1.FreeContext(counter);
    }
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeFileHandle
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct NativeFlag
{
}

internal struct NativeGuard
{
}

[StructLayout(LayoutKind.Sequential, Size = 72)]
internal struct NativeHeader
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeIndex
{
}

[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct NativeIterator
{
}

internal struct NativeLabel
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeLayout
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeLink
{
}

internal struct NativeMarker
{
}

internal struct NativeObject
{
}

[StructLayout(LayoutKind.Sequential, Size = 76)]
internal struct NativeRange
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct NativeRecord2
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeResult
{
}

/// <summary>
/// NativeByteBuffer sizes each record as 16 plus the byte count and reads it at offsets 0 and 8,
/// never through sizeof(NativeRow), so this 8 is smaller than any record it builds.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeRow
{
}

[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct NativeSequence
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeSessionCore
{
}

internal struct NativeSlot
{
}

internal struct NativeStub
{
}

[StructLayout(LayoutKind.Sequential, Size = 184)]
internal struct NativeTable
{
}

internal struct NativeTicket
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeToken
{
    /// <summary>
    /// The pointer goes to FreeSession as is, with no null check here. Release leaves the caller's
    /// pointer unchanged, so the caller must stop using it afterwards.
    /// </summary>
    internal static unsafe void Release(NativeToken* token)
    {
        Module1.FreeSession(token);
    }
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct NodeArray
{
}

internal struct NodeArrayView
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NodeCollection
{
}

internal struct NodeLink
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NodeRef
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NodeIterator
    {
    }
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NodeKey
    {
    }
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct ObjectHeader
{
}

/// <summary>
/// Every by-value copy of this type moves all 2144 bytes, because the declared size is reserved
/// even with no fields.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 2144)]
internal struct ObjectPool
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct OffsetRef
{
}

/// <summary>
/// Optional and OptionalStorage are both 80 bytes but are distinct types. C# converts between them
/// only through a pointer cast.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 80)]
internal struct Optional
{
}

[StructLayout(LayoutKind.Sequential, Size = 80)]
internal struct OptionalStorage
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct OwnedHandle
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct OwnedPointer
{
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct Owner
{
}

internal struct Pinned
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct PointerOffset
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ProgressCore
{
    /// <summary>
    /// ProgressCoreEntry is 16 bytes, more than ProgressCore's 8. That works because a nested type
    /// is never stored inside its outer type.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct ProgressCoreEntry
    {
    }
}

internal struct QueueLink
{
}

internal struct QueueNode
{
}

internal struct QueueRef
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct RangeRef
{
}

internal struct RawHandle
{
}

[StructLayout(LayoutKind.Sequential, Size = 232)]
internal struct RawPointer
{
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct RecordArray
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct RecordHolder
{
}

internal struct RecordView
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ReferenceSlot
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ReleasableA
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ReleasableB
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct ReleaseHolder
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ReleaseTarget
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct Resource
{
}

internal struct RowBound
{
}

internal struct RowRef
{
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct SegmentRef
{
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct Slot32
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct SmartPointer
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct Table32
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct Table32B
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct Table76
{
}

internal struct TableBound
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct TableInt
{
}

internal struct TableLink
{
}

internal struct TableLinkInfo
{
}

internal struct TableNode
{
}

internal struct TableRef
{
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct TempSlot
{
}

/// <summary>
/// Text2, TextBlock and TextView are all 40 bytes yet distinct, so passing one where another is
/// expected needs a pointer cast.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 40)]
internal struct Text2
{
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
internal struct TextBlock
{
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
internal struct TextView
{
}

internal struct TreeNode
{
}

internal struct TreeRef
{
}

internal struct ValueCopy
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ValueSlot
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct VariantValue
{
}

internal struct DecimalColumn
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct a08
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct a0e
{
}

internal struct a0q
{
}

[StructLayout(LayoutKind.Sequential, Size = 52)]
internal struct a12
{
}

internal struct VarBinaryColumn
{
}

internal struct a1d
{
}

internal struct a1m
{
}

internal struct a23
{
}

internal struct a2r
{
}

internal struct SqlVariantColumn
{
}

internal struct a3d
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct a3v
{
}

internal struct a49
{
}

[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct VarCharValue
{
}

internal struct a4q
{
}

internal struct a5
{
}

internal struct MoneyColumn
{
}

internal struct a5j
{
}

internal struct a5k
{
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
internal struct a5n
{
}

internal struct a5o
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct a6i
{
}

[StructLayout(LayoutKind.Sequential, Size = 80)]
internal struct FilesystemError
{
    internal struct a
    {
    }
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct DateTimeValue
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct a7u
{
}

[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct XmlValue
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct a8y
{
}

internal struct a9g
{
}

internal struct a9p
{
}

internal struct aaj
{
}

internal struct aat
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ab1
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ab4
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ab8
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct abq
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct UniqueIdentifierValue
{
}

internal struct NTextColumn
{
}

internal struct aca
{
}

internal struct acf
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct acm
{
}

internal struct ad1
{
}

internal struct ad2
{
}

internal struct adx
{
}

internal struct IntColumn
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct af
{
}

internal struct af8
{
}

internal struct afl
{
}

internal struct DateColumn
{
}

internal struct afs
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct afu
{
}

internal struct ah6
{
}

internal struct aha
{
}

internal struct ahj
{
}

internal struct BigIntColumn
{
}

internal struct ahv
{
}

internal struct DbNullColumn
{
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
internal struct aj2
{
}

[StructLayout(LayoutKind.Sequential, Size = 120)]
internal struct ajq
{
}

internal struct XmlColumn
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ak1
{
}

internal struct akc
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ValueWriter
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct akm
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct akx
{
}

[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct VarBinaryValue
{
}

internal struct al4
{
}

internal struct al5
{
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
internal struct al7
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct al9
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct all
{
}

internal struct an3
{
}

internal struct FloatColumn
{
}

internal struct anc
{
}

internal struct anj
{
}

internal struct SmallDateTimeColumn
{
}

internal struct aoz
{
}

internal struct apa
{
}

internal struct apf
{
}

internal struct aph
{
}

internal struct UdtColumn
{
}

internal struct apr
{
}

internal struct apy
{
}

internal struct DateTime2Column
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct aqc
{
}

internal struct aqi
{
}

internal struct aqu
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ObjectHandleSlot
{
}

internal struct TextColumn
{
}

[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct NVarCharValue
{
}

[StructLayout(LayoutKind.Sequential, Size = 76)]
internal struct ByteBuffer
{
}

internal struct CharColumn
{
}

internal struct asa
{
}

internal struct ase
{
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
internal struct at7
{
}

/// <summary>
/// ato declares no size and so is 1 byte, although its nested a is 28 bytes.
/// </summary>
internal struct ato
{
    [StructLayout(LayoutKind.Sequential, Size = 28)]
    internal struct a
    {
    }
}

[StructLayout(LayoutKind.Sequential, Size = 52)]
internal struct atw
{
}

internal struct au4
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct aua
{
}

internal struct NVarCharColumn
{
}

internal struct aui
{
}

internal struct aun
{
}

internal struct av0
{
}

internal struct NCharColumn
{
}

internal struct av4
{
}

internal struct avy
{
}

internal struct ImageColumn
{
}

internal struct awg
{
}

[StructLayout(LayoutKind.Sequential, Size = 80)]
internal struct XmlVariant
{
    internal struct b
    {
    }
}

[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct FilesystemPath
{
}

internal struct axc
{
}

internal struct axx
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct DbValueHandleSlot
{
}

[StructLayout(LayoutKind.Sequential, Size = 80)]
internal struct aym
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct az1
{
}

internal struct az9
{
}

[StructLayout(LayoutKind.Sequential, Size = 80)]
internal struct VarBinaryVariant
{
    internal struct c
    {
    }
}

internal struct b2
{
}

internal struct b9
{
}

internal struct SmallIntColumn
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct bab
{
}

internal struct bbd
{
}

internal struct bbj
{
}

internal struct bbm
{
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct a
    {
    }
}

internal struct UniqueIdentifierColumn
{
}

internal struct bc4
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct bc9
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct bcc
{
}

internal struct bcf
{
}

internal struct bck
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct bda
{
}

internal struct bdd
{
}

[StructLayout(LayoutKind.Sequential, Size = 180)]
internal struct bdm
{
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct VarCharVariant
{
    internal struct b
    {
    }
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct be4
{
}

internal struct bf4
{
}

internal struct bf8
{
}

internal struct bfs
{
}

internal struct bfw
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct bfx
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct a
    {
    }
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct bfz
{
}

internal struct bg8
{
}

internal struct bgu
{
}

/// <summary>
/// With no fields the alignment is 1, so this 3-byte size is kept exactly and arrays of it step by
/// 3 with no padding.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 3)]
internal struct DateValue
{
}

internal struct bgz
{
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
internal struct bhn
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct MoneyValue
{
}

internal struct biv
{
}

internal struct biw
{
}

internal struct BinaryColumn
{
}

internal struct bja
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct bkc
{
}

internal struct bkd
{
}

[StructLayout(LayoutKind.Sequential, Size = 136)]
internal struct ValueHandleTable
{
}

internal struct bki
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct bli
{
}

internal struct bll
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct blx
{
}

/// <summary>
/// As with DateValue, alignment is 1, so the 9 bytes are not rounded up and sizeof stays 9.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 9)]
internal struct DateTime2Value
{
}

internal struct bu
{
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct NVarCharVariant
{
    internal struct c
    {
    }
}

[StructLayout(LayoutKind.Sequential, Size = 108)]
internal struct by
{
}

internal struct c2
{
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct cp
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct cq
{
}

internal struct cs
{
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct cx
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct cy
{
}

internal struct d6
{
}

internal struct e0
{
}

internal struct TimeColumn
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct LanguageSupport
{
}

internal struct es
{
}

internal struct ev
{
}

internal struct f6
{
}

internal struct f9
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct fa
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct fh
{
}

internal struct DateTimeColumn
{
}

internal struct fq
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct OutOfRowValueRef
{
}

internal struct fy
{
}

[StructLayout(LayoutKind.Sequential, Size = 52)]
internal struct g6
{
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct gs
{
}

internal struct RealColumn
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct gx
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct gy
{
}

[StructLayout(LayoutKind.Sequential, Size = 76)]
internal struct SqlVariantValue
{
}

internal struct ha
{
}

internal struct DateTimeOffsetColumn
{
}

internal struct id
{
}

internal struct ij
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct iu
{
}

internal struct iy
{
}

internal struct BitColumn
{
}

internal struct k5
{
}

internal struct kc
{
}

internal struct kl
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ku
{
}

internal struct l3
{
}

internal struct lk
{
}

internal struct m9
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct mb
{
}

internal struct mg
{
}

[StructLayout(LayoutKind.Sequential, Size = 84)]
internal struct UdtValue
{
}

internal struct nd
{
}

internal struct ne
{
}

[StructLayout(LayoutKind.Sequential, Size = 52)]
internal struct nz
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct o2
{
}

internal struct o3
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ot
{
}

internal struct pl
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct qb
{
}

/// <summary>
/// Kept at exactly 6 bytes with alignment 1; no padding rounds it to 8.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 6)]
internal struct TimeValue
{
}

internal struct rl
{
}

internal struct rp
{
}

[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct sf
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct SmallDateTimeValue
{
}

[StructLayout(LayoutKind.Sequential, Size = 108)]
internal struct st
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct sw
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct td
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct u8
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct StringHandleSlot
{
}

internal struct NumericColumn
{
}

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct ur
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct vd
{
}

internal struct vj
{
}

/// <summary>
/// Kept at exactly 11 bytes with alignment 1; sizeof and array steps are both 11.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 11)]
internal struct DateTimeOffsetValue
{
}

internal struct vz
{
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct w2
{
}

internal struct TimestampColumn
{
}

internal struct xb
{
}

internal struct VarCharColumn
{
}

internal struct xk
{
}

internal struct yb
{
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct ye
{
}

internal struct SmallMoneyColumn
{
}

internal struct TinyIntColumn
{
}

[StructLayout(LayoutKind.Sequential, Size = 76)]
internal struct SystemError
{
}

/// <summary>
/// IntSetTree declares no size and so is 1 byte. Its nested Node, 20 bytes, is a separate type.
/// </summary>
internal struct IntSetTree
{
    [StructLayout(LayoutKind.Sequential, Size = 20)]
    internal struct Node
    {
    }
}
