using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

internal partial class Module1
{
    /// <summary>
    /// The two values are stored as consecutive 32-bit words, with first at offset 0 and second at
    /// offset 4.
    /// </summary>
    internal static unsafe IntPair* SetIntPair(IntPair* pair, uint first, uint second)
    {
        *(int*)pair = (int)first;
        *(int*)((nint)pair + 4) = (int)second;
        return pair;
    }

    [SpecialName]
    internal static unsafe IntPair* CopyIntPair(IntPair* target, IntPair* source)
    {
        *(int*)target = *(int*)source;
        *(int*)((nint)target + 4) = *(int*)((nint)source + 4);
        return target;
    }

    internal static unsafe string BucketToString(NativeSequence* sequence)
    {
        return new string(GetWideCString(sequence));
    }

    internal static unsafe string CharBufferToString(NativeIterator* iterator)
    {
        return new string(GetCString(iterator));
    }

    [SpecialName]
    internal static unsafe IntCell* CopyIntCell(IntCell* target, IntCell* source)
    {
        *(int*)target = *(int*)source;
        return target;
    }

    [SpecialName]
    internal static unsafe NativeFlag* CopyIntHandle(NativeFlag* target, NativeFlag* source)
    {
        *(int*)target = *(int*)source;
        return target;
    }

    [SpecialName]
    internal static unsafe IntBox* CopyIntBox(IntBox* target, IntBox* source)
    {
        *(int*)target = *(int*)source;
        return target;
    }

    [SpecialName]
    internal static unsafe IntRef* CopyIntRef(IntRef* target, IntRef* source)
    {
        *(int*)target = *(int*)source;
        return target;
    }

    [SpecialName]
    internal static unsafe IntValue* CopyIntValue(IntValue* target, IntValue* source)
    {
        *(int*)target = *(int*)source;
        return target;
    }

    [SpecialName]
    internal static unsafe IntSlot* CopyIntSlot(IntSlot* target, IntSlot* source)
    {
        *(int*)target = *(int*)source;
        return target;
    }

    [SpecialName]
    internal static unsafe ByteCell* CopyByteCell(ByteCell* target, ByteCell* source)
    {
        *(byte*)target = *(byte*)source;
        return target;
    }

    /// <summary>
    /// Stores the handle pointer, then locks it as a mutex. ReleaseHandleRef later unlocks the same
    /// stored pointer.
    /// </summary>
    internal static unsafe Handle.HandleRef* InitHandleRef(Handle.HandleRef* reference, Handle* handle)
    {
        *(int*)reference = (int)handle;
        LockMutex((td*)handle);
        return reference;
    }

    internal static unsafe void ReleaseHandleRef(Handle.HandleRef* reference)
    {
        UnlockMutex((td*)*(int*)reference);
    }

    internal static unsafe void ReleaseHeader(Header* header)
    {
        FreeSmallBuffer((HeaderBlock*)header);
    }

    /// <summary>
    /// A zero handle means nothing is owned, so release is skipped.
    /// </summary>
    internal static unsafe void ReleaseOwnedHandle(OwnedHandle* owned)
    {
        uint handle = (uint)*(int*)owned;
        if (handle != 0u)
        {
            FreeGCHandle(handle);
        }
    }

    [SpecialName]
    internal static unsafe LongCell* CopyLongCell(LongCell* target, LongCell* source)
    {
        *(long*)target = *(long*)source;
        return target;
    }

    [SpecialName]
    internal static unsafe LongHolder* CopyLongHolder(LongHolder* target, LongHolder* source)
    {
        CopyOptional((Optional*)target, (Optional*)source);
        return target;
    }

    internal static unsafe void SetFlagTrue(FlagCell* flag)
    {
        *(sbyte*)flag = 1;
    }

    /// <summary>
    /// Copies the source byte, then sets the source to 1. A pointer pointing to the same cell as
    /// the target ends at 1.
    /// </summary>
    [SpecialName]
    internal static unsafe FlagCell* MoveFlag(FlagCell* target, FlagCell* source)
    {
        *(byte*)target = *(byte*)source;
        *(sbyte*)source = 1;
        return target;
    }

    [SpecialName]
    internal static unsafe EmptyRef* CopyEmptyRef(EmptyRef* target, EmptyRef* source)
    {
        return target;
    }

    internal static unsafe void ReleaseBucket32(Bucket32* bucket)
    {
        DestroyWideString((NativeSequence*)bucket);
    }

    internal static unsafe void ReleaseSlot32(Slot32* slot)
    {
        DestroyWideString((NativeSequence*)slot);
    }

    [SpecialName]
    internal static unsafe ListCursor* CopyListCursor(ListCursor* target, ListCursor* source)
    {
        CopyConstructIntSet((List*)target, (List*)source);
        return target;
    }

    /// <summary>
    /// Each character keeps only its low 8 bits, read as a signed byte. The hex digits are
    /// lowercase and not padded, so 'A' (65) becomes "%41" and '\n' (10) becomes "%a". Null input
    /// throws when Length is read.
    /// </summary>
    internal static string PercentEncode(string text)
    {
        StringBuilder builder = new StringBuilder();
        for (int index = 0; index < text.Length; index++)
        {
            sbyte character = (sbyte)text[index];
            builder.AppendFormat("%{0:x}", (object)(int)character);
        }
        return builder.ToString();
    }

    /// <summary>
    /// Zeroes the two 32-bit counters at offsets 1648 and 1652.
    /// </summary>
    internal static unsafe Config* ResetConfigCounters(Config* config)
    {
        *(int*)((nint)config + 1648) = 0;
        *(int*)((nint)config + 1648 + 4) = 0;
        return config;
    }

    /// <summary>
    /// Sizes up to 64 bytes use the inline area starting 8 bytes into the header, and only larger
    /// sizes get separate storage. The reset methods depend on this same 64 threshold to decide
    /// whether to free.
    /// </summary>
    internal static unsafe NativeHeader* AllocateSmallBuffer(NativeHeader* header, uint size)
    {
        byte* data;
        if (64u < size)
        {
            data = AllocateBufferStorage(header, size);
        }
        else
        {
            data = (byte*)((nint)header + 8);
        }
        *(int*)header = (int)data;
        // A failed allocation leaves the recorded capacity at 0, so the data pointer and capacity
        // always agree. That keeps the 64-byte test in the reset methods from freeing a null
        // block.
        uint capacity = data != null ? size : 0u;
        *(int*)((nint)header + 4) = (int)capacity;
        return header;
    }

    internal static unsafe uint SmallBufferCapacity(NativeHeader* header)
    {
        return (uint)*(int*)((nint)header + 4);
    }

    internal static unsafe sbyte* BufferViewText(BufferView* view)
    {
        return GetCString((NativeIterator*)((nint)view + 12));
    }

    internal static unsafe sbyte* TextViewText(TextView* view)
    {
        return GetCString((NativeIterator*)((nint)view + 12));
    }

    /// <summary>
    /// Tests the top bit of the first 16-bit word. For example, 0x8000 gives true and 0x7FFF gives
    /// false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsHalfNegative(HalfFloat* value)
    {
        return (byte)(*(ushort*)value >> 15) != 0;
    }

    internal static unsafe sbyte* TextBlockText(TextBlock* block)
    {
        return GetCString((NativeIterator*)((nint)block + 12));
    }

    /// <summary>
    /// The target's presence byte is cleared before copying. If the copy throws, the target reads
    /// as empty instead of holding a partly built value.
    /// </summary>
    [SpecialName]
    internal static unsafe Optional* CopyOptional(Optional* target, Optional* source)
    {
        *(sbyte*)target = 0;
        if (*(byte*)source != 0)
        {
            void* value = (void*)((nint)target + 4);
            NativeBuffer* buffer = (NativeBuffer*)value;
            bool constructed = false;
            try
            {
                if (value != null)
                {
                    CopyConstructBuffer((NativeRange*)value, (NativeRange*)((nint)source + 4));
                }
                // This is set only after the copy returns. The finally block therefore cleans up
                // only when the copy threw.
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    PlacementDelete((void*)buffer, value);
                }
            }
            *(sbyte*)target = 1;
        }
        return target;
    }

    /// <summary>
    /// The stored value is freed only when its capacity is above 64. At 64 or below it lives
    /// inline, so there is nothing separate to free. The presence byte is cleared afterwards, which
    /// makes a second reset do nothing.
    /// </summary>
    internal static unsafe void ResetOptional(Optional* optional)
    {
        if (*(byte*)optional != 0)
        {
            NativeBuffer* buffer = (NativeBuffer*)((nint)optional + 4);
            NativeHeader* header = (NativeHeader*)((nint)buffer + 4);
            if (64u < (uint)*(int*)((nint)header + 4))
            {
                FreeHeapBlock((void*)*(int*)header);
            }
            *(sbyte*)optional = 0;
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasOptionalValue(OptionalStorage* storage)
    {
        return *(byte*)storage != 0;
    }

    internal static unsafe sbyte* Text2Text(Text2* text)
    {
        return GetCString((NativeIterator*)((nint)text + 12));
    }

    internal static unsafe RawPointer* GetTokenSession(NativeToken* token)
    {
        return (RawPointer*)*(int*)token;
    }

    internal static unsafe iy* PassThrough(iy* value)
    {
        return value;
    }

    internal static unsafe ha* PassThrough(ha* value)
    {
        return value;
    }

    internal static unsafe a3d* PassThrough(a3d* value)
    {
        return value;
    }

    internal static unsafe cs* PassThrough(cs* value)
    {
        return value;
    }

    internal static unsafe a23* PassThrough(a23* value)
    {
        return value;
    }

    internal static unsafe aat* PassThrough(aat* value)
    {
        return value;
    }

    internal static unsafe ne* PassThrough(ne* value)
    {
        return value;
    }

    internal static unsafe d6* PassThrough(d6* value)
    {
        return value;
    }

    internal static unsafe bbj* PassThrough(bbj* value)
    {
        return value;
    }

    /// <summary>
    /// A zero start means the table was never allocated, and it counts as 0. Otherwise the count is
    /// the byte span divided by 28, so a 56-byte span gives 2.
    /// </summary>
    internal static unsafe uint CountTable28(NativeRecord2* table)
    {
        uint start = (uint)*(int*)((nint)table + 4);
        int count;
        if (start == 0u)
        {
            count = 0;
        }
        else
        {
            count = (*(int*)((nint)table + 8) - (int)start) / 28;
        }
        return (uint)count;
    }

    /// <summary>
    /// Runs the release step first. The memory itself is freed only when bit 0 of flags is set, and
    /// the pointer is returned either way.
    /// </summary>
    internal static unsafe void* ReleaseTokenWithFlags(NativeToken* token, uint flags)
    {
        NativeToken.Release(token);
        if ((flags & 1u) != 0u)
        {
            FreeHeapBlock(token);
        }
        return token;
    }

    /// <summary>
    /// Same pattern as ReleaseTokenWithFlags: release always runs, and the memory is freed only
    /// when flag bit 0 is set.
    /// </summary>
    internal static unsafe void* ReleaseCounterWithFlags(NativeCounter* counter, uint flags)
    {
        NativeCounter.Release(counter);
        if ((flags & 1u) != 0u)
        {
            FreeHeapBlock(counter);
        }
        return counter;
    }

    /// <summary>
    /// A set top bit sorts before a clear one. When both top bits match, the two values are
    /// compared as 8 unsigned 16-bit words, in order.
    /// </summary>
    internal static unsafe int CompareHalf(HalfFloat* left, HalfFloat* right)
    {
        if ((byte)(*(ushort*)left >> 15) != 0)
        {
            if ((byte)(*(ushort*)right >> 15) != 0)
            {
                return CompareCharsOrdinal((ushort*)left, (ushort*)right, 8);
            }
            return -1;
        }
        if ((byte)(*(ushort*)right >> 15) != 0)
        {
            return 1;
        }
        return CompareCharsOrdinal((ushort*)left, (ushort*)right, 8);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HalfsEqual(HalfFloat* left, HalfFloat* right)
    {
        return CompareHalf(left, right) == 0;
    }

    [SpecialName]
    internal static unsafe NativeMarker* CopyNativeMarker(NativeMarker* target, NativeMarker* source)
    {
        return target;
    }

    /// <summary>
    /// The cursor position is read from the word at +4 and must not be past the word at +8. The
    /// owner is zeroed first, so if the check fails the cursor is left with no owner.
    /// </summary>
    internal static unsafe Cursor76* BeginCursor76(Table76* table, Cursor76* cursor)
    {
        NativeBuffer* position = (NativeBuffer*)*(int*)((nint)table + 4);
        *(int*)cursor = 0;
        if ((uint)position > (uint)*(int*)((nint)table + 8))
        {
            ThrowInvalidIterator();
        }
        *(int*)cursor = (int)table;
        *(int*)((nint)cursor + 4) = (int)position;
        return cursor;
    }

    /// <summary>
    /// The cursor position is read from the word at +8, and the check requires the word at +4 not
    /// to exceed it.
    /// </summary>
    internal static unsafe Cursor76* EndCursor76(Table76* table, Cursor76* cursor)
    {
        NativeBuffer* position = (NativeBuffer*)*(int*)((nint)table + 8);
        *(int*)cursor = 0;
        if ((uint)*(int*)((nint)table + 4) > (uint)position)
        {
            ThrowInvalidIterator();
        }
        *(int*)cursor = (int)table;
        *(int*)((nint)cursor + 4) = (int)position;
        return cursor;
    }

    /// <summary>
    /// The count is the byte span divided by 76, so 152 bytes between start and end gives 2. A zero
    /// start gives 0.
    /// </summary>
    internal static unsafe uint CountTable76(Table76* table)
    {
        uint start = (uint)*(int*)((nint)table + 4);
        int count;
        if (start == 0u)
        {
            count = 0;
        }
        else
        {
            count = (*(int*)((nint)table + 8) - (int)start) / 76;
        }
        return (uint)count;
    }

    /// <summary>
    /// All three pointers are zeroed before any check, so a zero count or a too-large count leaves
    /// an empty table. A zero count returns false and allocates nothing.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool InitTable76(Table76* table, uint count)
    {
        *(int*)((nint)table + 4) = 0;
        *(int*)((nint)table + 8) = 0;
        *(int*)((nint)table + 12) = 0;
        if (count == 0u)
        {
            return false;
        }
        // This limit keeps count * 76 within 32 bits: 56512727 * 76 = 4294967252, which is just
        // under 2^32.
        if (56512727u < count)
        {
            ThrowTable76TooLong();
        }
        NativeBuffer* items = AllocateItems((NativeStub*)table, count);
        *(int*)((nint)table + 4) = (int)items;
        *(int*)((nint)table + 8) = (int)items;
        *(int*)((nint)table + 12) = (int)items + (int)count * 76;
        return true;
    }

    /// <summary>
    /// Each live record from start to end is torn down first, and then the block is freed. All
    /// three pointers are then zeroed, so clearing twice is harmless because the zero start skips
    /// the release.
    /// </summary>
    internal static unsafe void ClearTable76(Table76* table)
    {
        uint start = (uint)*(int*)((nint)table + 4);
        if (start != 0u)
        {
            DestroyBufferRange((NativeBuffer*)start, (NativeBuffer*)*(int*)((nint)table + 8), (NativeStub*)table, default(k5));
            FreeHeapBlock((void*)*(int*)((nint)table + 4));
        }
        *(int*)((nint)table + 4) = 0;
        *(int*)((nint)table + 8) = 0;
        *(int*)((nint)table + 12) = 0;
    }

    internal static unsafe Box76* BoxFromRegion(Box76* box, NativeStub* region)
    {
        return box;
    }

    [SpecialName]
    internal static unsafe NativeStub* PassThroughRegion(NativeStub* target, NativeStub* source)
    {
        return target;
    }

    /// <summary>
    /// Follows the same rules as CopyOptional. The target is marked present only after the value
    /// copy finishes, and a throwing copy is cleaned up in the finally block.
    /// </summary>
    [SpecialName]
    internal static unsafe OptionalStorage* CopyOptionalStorage(OptionalStorage* target, OptionalStorage* source)
    {
        *(sbyte*)target = 0;
        if (*(byte*)source != 0)
        {
            void* value = (void*)((nint)target + 4);
            NativeBuffer* buffer = (NativeBuffer*)value;
            bool constructed = false;
            try
            {
                if (value != null)
                {
                    CopyConstructBuffer((NativeRange*)value, (NativeRange*)((nint)source + 4));
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    PlacementDelete((void*)buffer, value);
                }
            }
            *(sbyte*)target = 1;
        }
        return target;
    }

    internal static unsafe void ResetOptionalStorage(OptionalStorage* storage)
    {
        if (*(byte*)storage != 0)
        {
            NativeBuffer* buffer = (NativeBuffer*)((nint)storage + 4);
            NativeHeader* header = (NativeHeader*)((nint)buffer + 4);
            if (64u < (uint)*(int*)((nint)header + 4))
            {
                FreeHeapBlock((void*)*(int*)header);
            }
            *(sbyte*)storage = 0;
        }
    }

    internal static unsafe NativeBuffer* OptionalStoragePointer(OptionalStorage* storage)
    {
        return (NativeBuffer*)((nint)storage + 4);
    }

    [SpecialName]
    internal static unsafe NativeGuard* PassThroughPtr(NativeGuard* target, NativeGuard* source)
    {
        return target;
    }

    /// <summary>
    /// The node fields are at fixed byte offsets: 0, 4, 8, 12 (count), 16 and 17.
    /// </summary>
    internal static unsafe sbyte* NodeIsNilField(IntSetTree.Node* node)
    {
        return (sbyte*)((nint)node + 17);
    }

    internal static unsafe IntSetTree.Node** NodeLeftRef(IntSetTree.Node* node)
    {
        return (IntSetTree.Node**)node;
    }

    internal static unsafe IntSetTree.Node** NodeRightRef(IntSetTree.Node* node)
    {
        return (IntSetTree.Node**)((nint)node + 8);
    }

    internal static unsafe NativeGuard* ListReturnPtr(List* list, NativeGuard* result)
    {
        return result;
    }

    internal static unsafe ValueCopy* ListReturnValue(List* list, ValueCopy* result)
    {
        return result;
    }

    /// <summary>
    /// Reads the pointer at +4 in the list, then points 4 bytes into the node it refers to.
    /// </summary>
    internal static unsafe IntSetTree.Node** ListRootRef(List* list)
    {
        return (IntSetTree.Node**)(*(int*)((nint)list + 4) + 4);
    }

    internal static unsafe f6* FrameCopyValue(f6* frame, ValueCopy* value, NativeGuard* guard)
    {
        ValueCopy copy = *value;
        return frame;
    }

    internal static unsafe void AddSlotReference(nz* slot)
    {
        IncrementCount((int*)((nint)slot + 48));
    }

    /// <summary>
    /// The 32-bit pointer value is copied as is. When it is non-zero, IncrementCount is then called
    /// on the field 48 bytes into the pointed-to object.
    /// </summary>
    [SpecialName]
    internal static unsafe ak1* AssignHandle(ak1* target, ak1* source)
    {
        int value = *(int*)source;
        *(int*)target = value;
        if (value != 0)
        {
            IncrementCount((int*)(value + 48));
        }
        return target;
    }

    [SpecialName]
    internal static unsafe NativeCell* PassThroughRegion28(NativeCell* target, NativeCell* source)
    {
        return target;
    }

    internal static unsafe Handle4* GetCounterContext(NativeCounter* counter)
    {
        return (Handle4*)*(int*)counter;
    }

    internal static unsafe Cursor32* BeginCursor32(Table32* table, Cursor32* cursor)
    {
        Bucket32* position = (Bucket32*)*(int*)((nint)table + 4);
        *(int*)cursor = 0;
        if ((uint)position > (uint)*(int*)((nint)table + 8))
        {
            ThrowInvalidIterator();
        }
        *(int*)cursor = (int)table;
        *(int*)((nint)cursor + 4) = (int)position;
        return cursor;
    }

    internal static unsafe Cursor32* EndCursor32(Table32* table, Cursor32* cursor)
    {
        Bucket32* position = (Bucket32*)*(int*)((nint)table + 8);
        *(int*)cursor = 0;
        if ((uint)*(int*)((nint)table + 4) > (uint)position)
        {
            ThrowInvalidIterator();
        }
        *(int*)cursor = (int)table;
        *(int*)((nint)cursor + 4) = (int)position;
        return cursor;
    }

    internal static unsafe uint CountTable32(Table32* table)
    {
        uint start = (uint)*(int*)((nint)table + 4);
        int count;
        if (start == 0u)
        {
            count = 0;
        }
        else
        {
            // The shift by 5 divides by the 32-byte record size, so a 96-byte span gives 3.
            count = *(int*)((nint)table + 8) - (int)start >> 5;
        }
        return (uint)count;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool InitTable32(Table32* table, uint count)
    {
        *(int*)((nint)table + 4) = 0;
        *(int*)((nint)table + 8) = 0;
        *(int*)((nint)table + 12) = 0;
        if (count == 0u)
        {
            return false;
        }
        // 134217727 * 32 = 4294967264, so the byte size cannot overflow a 32-bit value.
        if (134217727u < count)
        {
            ThrowTable32TooLong();
        }
        Bucket32* items = AllocateItems((NativeSlot*)table, count);
        *(int*)((nint)table + 4) = (int)items;
        *(int*)((nint)table + 8) = (int)items;
        *(int*)((nint)table + 12) = (int)items + (int)count * 32;
        return true;
    }

    /// <summary>
    /// Every 32-byte record is released one by one before the block itself is freed. Freeing the
    /// block first would leave the records' own storage unreleased.
    /// </summary>
    internal static unsafe void ClearTable32(Table32* table)
    {
        uint start = (uint)*(int*)((nint)table + 4);
        if (start != 0u)
        {
            Bucket32* end = (Bucket32*)*(int*)((nint)table + 8);
            Bucket32* item = (Bucket32*)start;
            while (item != end)
            {
                DestroyWideString((NativeSequence*)item);
                item = (Bucket32*)((nint)item + 32);
            }
            FreeHeapBlock((void*)*(int*)((nint)table + 4));
        }
        *(int*)((nint)table + 4) = 0;
        *(int*)((nint)table + 8) = 0;
        *(int*)((nint)table + 12) = 0;
    }

    internal static unsafe Box* BoxFromRegion32(Box* box, NativeSlot* region)
    {
        return box;
    }

    [SpecialName]
    internal static unsafe NativeSlot* PassThroughRegion32(NativeSlot* target, NativeSlot* source)
    {
        return target;
    }

    internal static unsafe Cursor32B* BeginCursor32B(Table32B* table, Cursor32B* cursor)
    {
        Slot32* position = (Slot32*)*(int*)((nint)table + 4);
        *(int*)cursor = 0;
        if ((uint)position > (uint)*(int*)((nint)table + 8))
        {
            ThrowInvalidIterator();
        }
        *(int*)cursor = (int)table;
        *(int*)((nint)cursor + 4) = (int)position;
        return cursor;
    }

    internal static unsafe Cursor32B* EndCursor32B(Table32B* table, Cursor32B* cursor)
    {
        Slot32* position = (Slot32*)*(int*)((nint)table + 8);
        *(int*)cursor = 0;
        if ((uint)*(int*)((nint)table + 4) > (uint)position)
        {
            ThrowInvalidIterator();
        }
        *(int*)cursor = (int)table;
        *(int*)((nint)cursor + 4) = (int)position;
        return cursor;
    }

    internal static unsafe uint CountTable32B(Table32B* table)
    {
        uint start = (uint)*(int*)((nint)table + 4);
        int count;
        if (start == 0u)
        {
            count = 0;
        }
        else
        {
            count = *(int*)((nint)table + 8) - (int)start >> 5;
        }
        return (uint)count;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool InitTable32B(Table32B* table, uint count)
    {
        *(int*)((nint)table + 4) = 0;
        *(int*)((nint)table + 8) = 0;
        *(int*)((nint)table + 12) = 0;
        if (count == 0u)
        {
            return false;
        }
        if (134217727u < count)
        {
            ThrowTable32BTooLong();
        }
        Slot32* items = AllocateItems((NativeTicket*)table, count);
        *(int*)((nint)table + 4) = (int)items;
        *(int*)((nint)table + 8) = (int)items;
        *(int*)((nint)table + 12) = (int)items + (int)count * 32;
        return true;
    }

    internal static unsafe void ClearTable32B(Table32B* table)
    {
        uint start = (uint)*(int*)((nint)table + 4);
        if (start != 0u)
        {
            Slot32* end = (Slot32*)*(int*)((nint)table + 8);
            Slot32* item = (Slot32*)start;
            while (item != end)
            {
                DestroyWideString((NativeSequence*)item);
                item = (Slot32*)((nint)item + 32);
            }
            FreeHeapBlock((void*)*(int*)((nint)table + 4));
        }
        *(int*)((nint)table + 4) = 0;
        *(int*)((nint)table + 8) = 0;
        *(int*)((nint)table + 12) = 0;
    }

    internal static unsafe Box2* BoxFromRegion2(Box2* box, NativeTicket* region)
    {
        return box;
    }

    [SpecialName]
    internal static unsafe NativeTicket* PassThroughRegion2(NativeTicket* target, NativeTicket* source)
    {
        return target;
    }

    internal static unsafe Cursor28* BeginCursor28(NativeRecord2* table, Cursor28* cursor)
    {
        NativeSequence* position = (NativeSequence*)*(int*)((nint)table + 4);
        *(int*)cursor = 0;
        if ((uint)position > (uint)*(int*)((nint)table + 8))
        {
            ThrowInvalidIterator();
        }
        *(int*)cursor = (int)table;
        *(int*)((nint)cursor + 4) = (int)position;
        return cursor;
    }

    internal static unsafe Cursor28* EndCursor28(NativeRecord2* table, Cursor28* cursor)
    {
        NativeSequence* position = (NativeSequence*)*(int*)((nint)table + 8);
        *(int*)cursor = 0;
        if ((uint)*(int*)((nint)table + 4) > (uint)position)
        {
            ThrowInvalidIterator();
        }
        *(int*)cursor = (int)table;
        *(int*)((nint)cursor + 4) = (int)position;
        return cursor;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool InitTable28(NativeRecord2* table, uint count)
    {
        *(int*)((nint)table + 4) = 0;
        *(int*)((nint)table + 8) = 0;
        *(int*)((nint)table + 12) = 0;
        if (count == 0u)
        {
            return false;
        }
        // 153391689 * 28 = 4294967292, which is the largest multiple of 28 that fits in 32 bits.
        if (153391689u < count)
        {
            ThrowTable28TooLong();
        }
        NativeSequence* items = AllocateItems((NativeCell*)table, count);
        *(int*)((nint)table + 4) = (int)items;
        *(int*)((nint)table + 8) = (int)items;
        *(int*)((nint)table + 12) = (int)items + (int)count * 28;
        return true;
    }

    internal static unsafe void ClearTable28(NativeRecord2* table)
    {
        uint start = (uint)*(int*)((nint)table + 4);
        if (start != 0u)
        {
            NativeSequence* end = (NativeSequence*)*(int*)((nint)table + 8);
            NativeSequence* item = (NativeSequence*)start;
            while (item != end)
            {
                DestroyWideString(item);
                item = (NativeSequence*)((nint)item + 28);
            }
            FreeHeapBlock((void*)*(int*)((nint)table + 4));
        }
        *(int*)((nint)table + 4) = 0;
        *(int*)((nint)table + 8) = 0;
        *(int*)((nint)table + 12) = 0;
    }

    internal static unsafe Box28* BoxFromRegion28(Box28* box, NativeCell* region)
    {
        return box;
    }

    internal static unsafe CursorInt* BeginCursorInt(TableInt* table, CursorInt* cursor)
    {
        int* position = (int*)*(int*)((nint)table + 4);
        *(int*)cursor = 0;
        if ((uint)position > (uint)*(int*)((nint)table + 8))
        {
            ThrowInvalidIterator();
        }
        *(int*)cursor = (int)table;
        *(int*)((nint)cursor + 4) = (int)position;
        return cursor;
    }

    internal static unsafe CursorInt* EndCursorInt(TableInt* table, CursorInt* cursor)
    {
        int* position = (int*)*(int*)((nint)table + 8);
        *(int*)cursor = 0;
        if ((uint)*(int*)((nint)table + 4) > (uint)position)
        {
            ThrowInvalidIterator();
        }
        *(int*)cursor = (int)table;
        *(int*)((nint)cursor + 4) = (int)position;
        return cursor;
    }

    internal static unsafe uint CountTableInt(TableInt* table)
    {
        uint start = (uint)*(int*)((nint)table + 4);
        int count;
        if (start == 0u)
        {
            count = 0;
        }
        else
        {
            // The shift by 2 divides by 4 bytes per int.
            count = *(int*)((nint)table + 8) - (int)start >> 2;
        }
        return (uint)count;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool InitTableInt(TableInt* table, uint count)
    {
        *(int*)((nint)table + 4) = 0;
        *(int*)((nint)table + 8) = 0;
        *(int*)((nint)table + 12) = 0;
        if (count == 0u)
        {
            return false;
        }
        // 1073741823 * 4 = 4294967292, so the byte size of the int block fits in 32 bits.
        if (1073741823u < count)
        {
            ThrowTableIntTooLong();
        }
        int* items = AllocateItems((NativeGuard*)table, count);
        *(int*)((nint)table + 4) = (int)items;
        *(int*)((nint)table + 8) = (int)items;
        *(int*)((nint)table + 12) = (int)items + (int)count * 4;
        return true;
    }

    /// <summary>
    /// Int records need no per-item teardown, so only the block is freed.
    /// </summary>
    internal static unsafe void ClearTableInt(TableInt* table)
    {
        uint start = (uint)*(int*)((nint)table + 4);
        if (start != 0u)
        {
            FreeHeapBlock((void*)start);
        }
        *(int*)((nint)table + 4) = 0;
        *(int*)((nint)table + 8) = 0;
        *(int*)((nint)table + 12) = 0;
    }

    internal static unsafe Box4* BoxFromPtr(Box4* box, NativeGuard* guard)
    {
        return box;
    }

    /// <summary>
    /// The node is stored before the null check, but the owner stays 0 unless a list is given.
    /// </summary>
    internal static unsafe List.Cursor* InitCursorNode(List.Cursor* cursor, IntSetTree.Node* node, List* list)
    {
        *(int*)cursor = 0;
        *(int*)((nint)cursor + 4) = (int)node;
        if (list == null)
        {
            ThrowInvalidIterator();
        }
        *(int*)cursor = (int)list;
        return cursor;
    }

    /// <summary>
    /// Both cursors must share the same non-null owner before their positions are compared. Cursors
    /// from different lists fail the check.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CursorEquals(List.Cursor2* left, List.Cursor2* right)
    {
        uint owner = (uint)*(int*)left;
        if (owner == 0u || (int)owner != *(int*)right)
        {
            ThrowInvalidIterator();
        }
        return *(int*)((nint)left + 4) == *(int*)((nint)right + 4);
    }

    internal static unsafe IntSetTree.Node* CursorNode(List.Cursor2* cursor)
    {
        return (IntSetTree.Node*)*(int*)((nint)cursor + 4);
    }

    /// <summary>
    /// Compares up to count unsigned 16-bit units and returns -1, 0 or 1 at the first difference.
    /// Identical pointers and a count of 0 both return 0 without reading memory.
    /// </summary>
    internal static unsafe int CompareCharsOrdinal(ushort* left, ushort* right, int count)
    {
        if (left != right)
        {
            for (int remaining = count - 1; remaining >= 0; remaining--)
            {
                ushort leftChar = *left;
                ushort rightChar = *right;
                left++;
                right++;
                if (leftChar != rightChar)
                {
                    return leftChar <= rightChar ? -1 : 1;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Matches the overflow limit checked in InitTable76.
    /// </summary>
    internal static unsafe uint Table76MaxCount(Table76* table)
    {
        return 56512727u;
    }

    internal static unsafe void ReleaseRange76(Table76* table, NativeBuffer* first, NativeBuffer* last)
    {
        DestroyBufferRange(first, last, (NativeStub*)table, default(k5));
    }

    internal static unsafe void ReleaseBlock76(NativeStub* stub, NativeBuffer* block, uint count)
    {
        FreeHeapBlock(block);
    }

    /// <summary>
    /// Marks the storage present only after the copy succeeds. A throwing copy leaves the presence
    /// byte as it was before the call.
    /// </summary>
    internal static unsafe void CopyIntoOptional(OptionalStorage* storage, NativeBuffer* source)
    {
        void* value = (void*)((nint)storage + 4);
        NativeBuffer* buffer = (NativeBuffer*)value;
        bool constructed = false;
        try
        {
            if (value != null)
            {
                CopyConstructBuffer((NativeRange*)value, (NativeRange*)source);
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                PlacementDelete((void*)buffer, value);
            }
        }
        *(sbyte*)storage = 1;
    }

    internal static unsafe void ResetOptionalValue(OptionalStorage* storage)
    {
        if (*(byte*)storage != 0)
        {
            NativeBuffer* buffer = (NativeBuffer*)((nint)storage + 4);
            NativeHeader* header = (NativeHeader*)((nint)buffer + 4);
            if (64u < (uint)*(int*)((nint)header + 4))
            {
                FreeHeapBlock((void*)*(int*)header);
            }
            *(sbyte*)storage = 0;
        }
    }

    internal static unsafe NativeBuffer* OptionalStorageAddress(OptionalStorage* storage)
    {
        return (NativeBuffer*)((nint)storage + 4);
    }

    internal static unsafe NativeBuffer* PassThroughStorage(OptionalStorage* storage, NativeBuffer* buffer, Marker marker)
    {
        return buffer;
    }

    internal static unsafe void ReleasePtrBlock(NativeGuard* guard, int* block, uint count)
    {
        FreeHeapBlock(block);
    }

    internal static unsafe sbyte* NodeColorField(IntSetTree.Node* node)
    {
        return (sbyte*)((nint)node + 16);
    }

    internal static unsafe IntSetTree.Node** NodeParentRef(IntSetTree.Node* node)
    {
        return (IntSetTree.Node**)((nint)node + 4);
    }

    internal static unsafe int* NodeKeyField(IntSetTree.Node* node)
    {
        return (int*)((nint)node + 12);
    }

    /// <summary>
    /// Stores the list's word at +4 as the cursor's node, then the list itself as the owner.
    /// </summary>
    internal static unsafe List.Cursor* CopyCursorLink(List* list, List.Cursor* cursor)
    {
        *(int*)((nint)cursor + 4) = *(int*)((nint)list + 4);
        *(int*)cursor = (int)list;
        return cursor;
    }

    /// <summary>
    /// The element count is stored directly at +8, so no walk is needed.
    /// </summary>
    internal static unsafe uint ListCount(List* list)
    {
        return (uint)*(int*)((nint)list + 8);
    }

    internal static unsafe IntSetTree.Node** ListFirstSlot(List* list)
    {
        return (IntSetTree.Node**)*(int*)((nint)list + 4);
    }

    internal static unsafe IntSetTree.Node** ListRightSlot(List* list)
    {
        return (IntSetTree.Node**)(*(int*)((nint)list + 4) + 8);
    }

    internal static unsafe e0* FrameCopyValue2(e0* frame, ValueCopy* value, NativeGuard* guard)
    {
        ValueCopy copy = *value;
        return frame;
    }

    internal static unsafe void ReleaseNode(bfs* owner, IntSetTree.Node* node, uint count)
    {
        FreeHeapBlock(node);
    }

    internal static unsafe void TouchNodeSlots(vz* slots, IntSetTree.Node** nodes)
    {
    }

    internal static unsafe void AddSlotReference(g6* slot)
    {
        IncrementCount((int*)((nint)slot + 48));
    }

    [SpecialName]
    internal static unsafe NativeLabel* CopyNativeLabel(NativeLabel* target, NativeLabel* source)
    {
        return target;
    }

    internal static unsafe void ReleaseBlock28(NativeCell* cell, NativeSequence* block, uint count)
    {
        FreeHeapBlock(block);
    }

    internal static unsafe uint Table32MaxCount(Table32* table)
    {
        return 134217727u;
    }

    /// <summary>
    /// Releases each 32-byte record in the half-open range [first, last) but does not free the
    /// block. Passing equal pointers does nothing.
    /// </summary>
    internal static unsafe void DestroyRange32(Table32* table, Bucket32* first, Bucket32* last)
    {
        Bucket32* item = first;
        while (item != last)
        {
            DestroyWideString((NativeSequence*)item);
            item = (Bucket32*)((nint)item + 32);
        }
    }

    internal static unsafe void ReleaseBlock32(NativeSlot* slot, Bucket32* block, uint count)
    {
        FreeHeapBlock(block);
    }

    internal static unsafe uint Table32BMaxCount(Table32B* table)
    {
        return 134217727u;
    }

    internal static unsafe void DestroyRange32B(Table32B* table, Slot32* first, Slot32* last)
    {
        Slot32* item = first;
        while (item != last)
        {
            DestroyWideString((NativeSequence*)item);
            item = (Slot32*)((nint)item + 32);
        }
    }

    internal static unsafe void ReleaseBlock32B(NativeTicket* ticket, Slot32* block, uint count)
    {
        FreeHeapBlock(block);
    }

    /// <summary>
    /// Matches the limit in InitTable28.
    /// </summary>
    internal static unsafe uint Table28MaxCount(NativeRecord2* table)
    {
        return 153391689u;
    }

    /// <summary>
    /// Releases each 28-byte record in [first, last). The block itself stays allocated.
    /// </summary>
    internal static unsafe void DestroyRange28(NativeRecord2* table, NativeSequence* first, NativeSequence* last)
    {
        NativeSequence* item = first;
        while (item != last)
        {
            DestroyWideString(item);
            item = (NativeSequence*)((nint)item + 28);
        }
    }

    internal static unsafe uint TableIntMaxCount(TableInt* table)
    {
        return 1073741823u;
    }

    internal static unsafe void DestroyRangeInt(TableInt* table, int* first, int* last)
    {
    }

    internal static unsafe List.Cursor2* InitCursorNode2(List.Cursor2* cursor, IntSetTree.Node* node, List* list)
    {
        *(int*)cursor = 0;
        *(int*)((nint)cursor + 4) = (int)node;
        if (list == null)
        {
            ThrowInvalidIterator();
        }
        *(int*)cursor = (int)list;
        return cursor;
    }

    /// <summary>
    /// The position must lie in the owner's range, from the word at +4 to the word at +8 inclusive.
    /// A null owner also fails the check. The owner is written only after the check passes.
    /// </summary>
    internal static unsafe Cursor76* InitCursor76Owner(Cursor76* cursor, NativeBuffer* position, Owner* owner)
    {
        *(int*)cursor = 0;
        if (owner == null || (uint)*(int*)((nint)owner + 4) > (uint)position || (uint)position > (uint)*(int*)((nint)owner + 8))
        {
            ThrowInvalidIterator();
        }
        *(int*)cursor = (int)owner;
        *(int*)((nint)cursor + 4) = (int)position;
        return cursor;
    }

    internal static unsafe Cursor32* InitCursor32Owner(Cursor32* cursor, Bucket32* position, Owner* owner)
    {
        *(int*)cursor = 0;
        if (owner == null || (uint)*(int*)((nint)owner + 4) > (uint)position || (uint)position > (uint)*(int*)((nint)owner + 8))
        {
            ThrowInvalidIterator();
        }
        *(int*)cursor = (int)owner;
        *(int*)((nint)cursor + 4) = (int)position;
        return cursor;
    }

    internal static unsafe Cursor32B* InitCursor32BOwner(Cursor32B* cursor, Slot32* position, Owner* owner)
    {
        *(int*)cursor = 0;
        if (owner == null || (uint)*(int*)((nint)owner + 4) > (uint)position || (uint)position > (uint)*(int*)((nint)owner + 8))
        {
            ThrowInvalidIterator();
        }
        *(int*)cursor = (int)owner;
        *(int*)((nint)cursor + 4) = (int)position;
        return cursor;
    }

    internal static unsafe Cursor28* InitCursor28Owner(Cursor28* cursor, NativeSequence* position, Owner* owner)
    {
        *(int*)cursor = 0;
        if (owner == null || (uint)*(int*)((nint)owner + 4) > (uint)position || (uint)position > (uint)*(int*)((nint)owner + 8))
        {
            ThrowInvalidIterator();
        }
        *(int*)cursor = (int)owner;
        *(int*)((nint)cursor + 4) = (int)position;
        return cursor;
    }
}
