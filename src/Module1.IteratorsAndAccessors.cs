/*
 * Reads and writes raw 32-bit fields of native structures by fixed byte offsets. It builds checked
 * two-word cursors, with the owner pointer in the first word and the position in the second, over
 * ranges bounded by begin and end fields at offsets 4 and 8. It compares and measures such
 * cursors, copies 32-byte elements forward or backward, and destroys or frees native objects.
 * Before cursors are counted or compared, they must carry the same nonzero owner; otherwise
 * InvalidParameter is called. Pointers are stored and read back as int, so every layout here
 * assumes 32-bit addresses.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Builds a cursor in result that points at the table's begin field (offset 4), after checking
    /// that begin does not lie past the end field at offset 8. The owner word is cleared first, so
    /// it holds 0 until the check has been reached; only then are the table and position written.
    /// </summary>
    internal static unsafe u8* CreateRange(Table32* table, u8* result)
    {
        Bucket32* first = (Bucket32*)(*(int*)((nint)table + 4));
        *(int*)result = 0;
        if ((nuint)first > (uint)(*(int*)((nint)table + 8)))
        {
            InvalidParameter();
        }
        *(int*)result = (int)table;
        *(int*)((nint)result + 4) = (int)first;
        return result;
    }

    /// <summary>
    /// Releases the cursor through ReleaseCursor and hands back the same pointer, so a caller can
    /// chain on the released storage.
    /// </summary>
    internal static unsafe List.Cursor2* FinalizeCursor(List.Cursor2* cursor)
    {
        ReleaseCursor(cursor);
        return cursor;
    }

    /// <summary>
    /// Accepts a position only if owner is non-null and begin &lt;= position &lt;= end, using the
    /// owner's fields at offsets 4 and 8; the end itself is allowed. Example: begin 0x1000 and end
    /// 0x1040 accept 0x1040 but reject 0x1060.
    /// </summary>
    internal static unsafe u8* CreateView(u8* view, Bucket32* position, Owner* owner)
    {
        *(int*)view = 0;
        if (owner == null || (uint)(*(int*)((nint)owner + 4)) > (nuint)position || (nuint)position > (uint)(*(int*)((nint)owner + 8)))
        {
            InvalidParameter();
        }
        *(int*)view = (int)owner;
        *(int*)((nint)view + 4) = (int)position;
        return view;
    }

    /// <summary>
    /// Counts the 32-byte elements between two cursors: subtraction binds tighter than &gt;&gt;, so
    /// the code computes (view position - other position) &gt;&gt; 5. Example: 0x1060 - 0x1000 =
    /// 96, and 96 &gt;&gt; 5 = 3. When view lies before other, the arithmetic shift gives a
    /// negative count, such as -96 &gt;&gt; 5 = -3.
    /// </summary>
    internal static unsafe int CountItems(u8* view, Cursor32* other)
    {
        uint owner = (uint)(*(int*)view);
        // A zero owner, or owners that differ, means the two positions belong to different ranges
        // and cannot be subtracted meaningfully.
        if (owner == 0u || (int)owner != *(int*)other)
        {
            InvalidParameter();
        }
        return *(int*)((nint)view + 4) - *(int*)((nint)other + 4) >> 5;
    }

    /// <summary>
    /// Uses the same owner rule and 32-byte division as CountItems, giving left minus right, so the
    /// result is positive when left is the later cursor.
    /// </summary>
    internal static unsafe int CountBetween(Cursor32* left, Cursor32* right)
    {
        uint owner = (uint)(*(int*)left);
        if (owner == 0u || (int)owner != *(int*)right)
        {
            InvalidParameter();
        }
        return *(int*)((nint)left + 4) - *(int*)((nint)right + 4) >> 5;
    }

    /// <summary>
    /// Stores the pointer as a 32-bit value in the wrapper's first word; LoadRange and ReadRange
    /// read it back.
    /// </summary>
    internal static unsafe qb* SetRangeSource(qb* target, Table32* source)
    {
        *(int*)target = (int)source;
        return target;
    }

    internal static unsafe bab* SetBlockSource(bab* target, apf* source)
    {
        *(int*)target = (int)source;
        return target;
    }

    internal static unsafe ab4* SetSliceSource(ab4* target, ListCursor* source)
    {
        *(int*)target = (int)source;
        return target;
    }

    internal static unsafe a6i* SetNodeSource(a6i* target, nd* source)
    {
        *(int*)target = (int)source;
        return target;
    }

    /// <summary>
    /// Fills every 32-byte slot in [first, last) with a copy of value. An empty range writes
    /// nothing. Example: first 0x1000 and last 0x1060 give three copies.
    /// </summary>
    internal static unsafe void CopyItemsForward(Bucket32* first, Bucket32* last, Bucket32* value)
    {
        Bucket32* current = first;
        if (first != last)
        {
            // The address of value's trailing int is taken once outside the loop, because only the
            // destination moves.
            Bucket32* valueTail = (Bucket32*)((nint)value + 28);
            do
            {
                // Each element is copied in two parts: the sequence part goes through
                // CopySequence, and the int at offset 28 is copied by hand on the next line.
                CopySequence((NativeSequence*)current, (NativeSequence*)value);
                *(int*)((nint)current + 28) = *(int*)valueTail;
                current = (Bucket32*)((nint)current + 32);
            }
            while (current != last);
        }
    }

    /// <summary>
    /// Copies [first, last) so that it ends at destEnd, starting from the back. When the
    /// destination overlaps the source at a higher address, each element is therefore read before
    /// it is overwritten.
    /// </summary>
    internal static unsafe Bucket32* CopyItemsBackward(Bucket32* first, Bucket32* last, Bucket32* destEnd)
    {
        // destFirst is destEnd minus the element count times 32. Example: first 0x1000, last
        // 0x1060 and destEnd 0x1080 give a count of 3 and a destFirst of 0x1020.
        Bucket32* destFirst = (Bucket32*)((nint)destEnd - ((nint)last - (nint)first >> 5) * 32);
        Bucket32* current = last;
        if (first != last)
        {
            // The distance between destination and source stays the same for every element, so it
            // is computed once and added to each source address. In the example above it is 0x1080
            // - 0x1060 = 0x20.
            int offset = (int)((nint)destEnd - (nint)last);
            do
            {
                current = (Bucket32*)((nint)current - 32);
                CopySequence((NativeSequence*)(offset + (nint)current), (NativeSequence*)current);
                *(int*)(offset + ((nint)current + 28)) = *(int*)((nint)current + 28);
            }
            while (current != first);
        }
        return destFirst;
    }

    /// <summary>
    /// Makes a cursor whose position is the list's field at offset 4 and whose owner is the list
    /// itself, without any range check.
    /// </summary>
    internal static unsafe List.Cursor2* CreateCursorFrom(List* list, List.Cursor2* cursor)
    {
        *(int*)((nint)cursor + 4) = *(int*)((nint)list + 4);
        *(int*)cursor = (int)list;
        return cursor;
    }

    /// <summary>
    /// Does the same as SetRangeSource: it writes the pointer into the wrapper's first word.
    /// </summary>
    internal static unsafe qb* SetRangeSourceAlt(qb* target, Table32* source)
    {
        *(int*)target = (int)source;
        return target;
    }

    internal static unsafe bab* SetBlockSourceAlt(bab* target, apf* source)
    {
        *(int*)target = (int)source;
        return target;
    }

    internal static unsafe ab4* SetSliceSourceAlt(ab4* target, ListCursor* source)
    {
        *(int*)target = (int)source;
        return target;
    }

    internal static unsafe a6i* SetNodeSourceAlt(a6i* target, nd* source)
    {
        *(int*)target = (int)source;
        return target;
    }

    internal static unsafe o2* SetHandleFromRef(o2* handle, ProgressCore** source)
    {
        *(int*)handle = *(int*)source;
        return handle;
    }

    /// <summary>
    /// The entry holds a NativeIterator 12 bytes in, and its C string is returned through
    /// IteratorCString.
    /// </summary>
    internal static unsafe sbyte* GetNameBuffer(at7* entry)
    {
        return IteratorCString((NativeIterator*)((nint)entry + 12));
    }

    /// <summary>
    /// Looks up the node for index first, then keeps the owner word at 0 until list is known to be
    /// non-null, so a null list never gets recorded as owner.
    /// </summary>
    internal static unsafe List.Cursor2* CreateCursorWithIndex(List* list, List.Cursor2* cursor, int* index)
    {
        IntSetTree.Node* node = FindNode(list, index);
        *(int*)cursor = 0;
        *(int*)((nint)cursor + 4) = (int)node;
        if (list == null)
        {
            InvalidParameter();
        }
        *(int*)cursor = (int)list;
        return cursor;
    }

    internal static unsafe b2* PassThrough(b2* value, bbd* other)
    {
        return value;
    }

    internal static unsafe b2* PassThroughNode(b2* value, nd* node)
    {
        return value;
    }

    internal static unsafe Bucket32* DerefItem(Bucket32** item)
    {
        return *item;
    }

    /// <summary>
    /// Does the same fill as CopyItemsForward, but advances first itself instead of a local copy.
    /// </summary>
    internal static unsafe void CopyItemsAt(Bucket32* first, Bucket32* last, Bucket32* value)
    {
        if (first != last)
        {
            Bucket32* valueTail = (Bucket32*)((nint)value + 28);
            do
            {
                CopySequence((NativeSequence*)first, (NativeSequence*)value);
                *(int*)((nint)first + 28) = *(int*)valueTail;
                first = (Bucket32*)((nint)first + 32);
            }
            while (first != last);
        }
    }

    internal static unsafe bc4* InitIterator(bc4* iterator, Bucket32** first, Bucket32** last)
    {
        return iterator;
    }

    internal static unsafe a5k DefaultKey(Bucket32** item)
    {
        return default(a5k);
    }

    /// <summary>
    /// Performs the same back-to-front copy and returns the same result as CopyItemsBackward, which
    /// is the start of the destination range.
    /// </summary>
    internal static unsafe Bucket32* MoveItemsBackward(Bucket32* first, Bucket32* last, Bucket32* destEnd, bc4 category, a5k key, af8 tag)
    {
        Bucket32* destFirst = (Bucket32*)((nint)destEnd - ((nint)last - (nint)first >> 5) * 32);
        Bucket32* current = last;
        if (first != last)
        {
            int offset = (int)((nint)destEnd - (nint)last);
            do
            {
                current = (Bucket32*)((nint)current - 32);
                CopySequence((NativeSequence*)(offset + (nint)current), (NativeSequence*)current);
                *(int*)(offset + ((nint)current + 28)) = *(int*)((nint)current + 28);
            }
            while (current != first);
        }
        return destFirst;
    }

    internal static unsafe Table32* AsRange(Table32* range)
    {
        return range;
    }

    internal static unsafe apf* AsBlock(apf* block)
    {
        return block;
    }

    internal static unsafe ListCursor* AsSlice(ListCursor* slice)
    {
        return slice;
    }

    internal static unsafe nd* AsNode(nd* node)
    {
        return node;
    }

    /// <summary>
    /// Single-element form of the copy loops: the sequence part goes through CopySequence, then the
    /// int at offset 28 is copied, and dest is returned.
    /// </summary>
    internal static unsafe Bucket32* CopyItem(Bucket32* dest, Bucket32* source)
    {
        CopySequence((NativeSequence*)dest, (NativeSequence*)source);
        *(int*)((nint)dest + 28) = *(int*)((nint)source + 28);
        return dest;
    }

    internal static unsafe void* NullLookup(a1d* source, al4* key)
    {
        return null;
    }

    internal static unsafe Table32* OffsetRange(Table32* range, int offset)
    {
        return range;
    }

    /// <summary>
    /// SetOwnerRange and GetOwnerRange keep the range pointer as a 32-bit value in the owner's
    /// first word.
    /// </summary>
    internal static unsafe acm* SetOwnerRange(acm* owner, Table32* range)
    {
        *(int*)owner = (int)range;
        return owner;
    }

    internal static unsafe Table32* GetOwnerRange(acm* owner)
    {
        return (Table32*)(*(int*)owner);
    }

    internal static unsafe apf* OffsetBlock(apf* block, int offset)
    {
        return block;
    }

    internal static unsafe bcc* SetCursorBlock(bcc* cursor, apf* block)
    {
        *(int*)cursor = (int)block;
        return cursor;
    }

    internal static unsafe apf* GetCursorBlock(bcc* cursor)
    {
        return (apf*)(*(int*)cursor);
    }

    internal static unsafe ListCursor* OffsetSlice(ListCursor* slice, int offset)
    {
        return slice;
    }

    internal static unsafe afu* SetSliceOwner(afu* owner, ListCursor* slice)
    {
        *(int*)owner = (int)slice;
        return owner;
    }

    internal static unsafe ListCursor* GetSliceOwner(afu* owner)
    {
        return (ListCursor*)(*(int*)owner);
    }

    internal static unsafe nd* OffsetNode(nd* node, int offset)
    {
        return node;
    }

    internal static unsafe gx* SetNodeOwner(gx* owner, nd* node)
    {
        *(int*)owner = (int)node;
        return owner;
    }

    internal static unsafe nd* GetNodeOwner(gx* owner)
    {
        return (nd*)(*(int*)owner);
    }

    internal static unsafe an3* Offset(an3* value, int offset)
    {
        return value;
    }

    internal static unsafe au4* Offset(au4* value, int offset)
    {
        return value;
    }

    internal static unsafe bf4* Offset(bf4* value, int offset)
    {
        return value;
    }

    internal static unsafe bfw* Offset(bfw* value, int offset)
    {
        return value;
    }

    internal static unsafe aui* Offset(aui* value, int offset)
    {
        return value;
    }

    internal static unsafe Bucket32* DerefItemWithKey(Bucket32** item, lk key)
    {
        return *item;
    }

    internal static unsafe Bucket32* MoveItemsBackwardK(Bucket32* first, Bucket32* last, Bucket32* destEnd, bc4 category, k5 key, af8 tag)
    {
        Bucket32* destFirst = (Bucket32*)((nint)destEnd - ((nint)last - (nint)first >> 5) * 32);
        Bucket32* current = last;
        if (first != last)
        {
            int offset = (int)((nint)destEnd - (nint)last);
            do
            {
                current = (Bucket32*)((nint)current - 32);
                CopySequence((NativeSequence*)(offset + (nint)current), (NativeSequence*)current);
                *(int*)(offset + ((nint)current + 28)) = *(int*)((nint)current + 28);
            }
            while (current != first);
        }
        return destFirst;
    }

    internal static unsafe ProgressCore** CastHandle(Handle2* handle, o2* target)
    {
        return (ProgressCore**)target;
    }

    internal static unsafe Table32* ReadRange(Handle2* handle, qb* source)
    {
        return (Table32*)(*(int*)source);
    }

    internal static unsafe apf* ReadBlock(Handle2* handle, bab* source)
    {
        return (apf*)(*(int*)source);
    }

    internal static unsafe ListCursor* ReadSlice(Handle2* handle, ab4* source)
    {
        return (ListCursor*)(*(int*)source);
    }

    internal static unsafe nd* ReadNode(Handle2* handle, a6i* source)
    {
        return (nd*)(*(int*)source);
    }

    internal static unsafe Table32* LoadRange(qb* source)
    {
        return (Table32*)(*(int*)source);
    }

    internal static unsafe apf* LoadBlock(bab* source)
    {
        return (apf*)(*(int*)source);
    }

    internal static unsafe ListCursor* LoadSlice(ab4* source)
    {
        return (ListCursor*)(*(int*)source);
    }

    internal static unsafe nd* LoadNode(a6i* source)
    {
        return (nd*)(*(int*)source);
    }

    internal static unsafe ProgressCore** CastHandleRef(o2* handle)
    {
        return (ProgressCore**)handle;
    }

    /// <summary>
    /// Steps source and destination down by 32 bytes together, so the returned destEnd is the start
    /// of the copied block. An empty range returns destEnd unchanged. Example: three elements
    /// copied to end at 0x1080 return 0x1020.
    /// </summary>
    internal static unsafe Bucket32* MoveItemsBackwardA(Bucket32* first, Bucket32* last, Bucket32* destEnd, a49 category, k5 key, af8 tag)
    {
        if (first != last)
        {
            do
            {
                last = (Bucket32*)((nint)last - 32);
                destEnd = (Bucket32*)((nint)destEnd - 32);
                CopySequence((NativeSequence*)destEnd, (NativeSequence*)last);
                *(int*)((nint)destEnd + 28) = *(int*)((nint)last + 28);
            }
            while (last != first);
        }
        return destEnd;
    }

    /// <summary>
    /// Adds the low 32 bits of the 64-bit value at offset 8 to the int at offset 0. Example: 0x1000
    /// at offset 0 and 0x20 at offset 8 give 0x1020.
    /// </summary>
    internal static unsafe int ComputeEnd(mb* block)
    {
        return (int)(*(long*)((nint)block + 8)) + *(int*)block;
    }

    /// <summary>
    /// Hands the value to ReleaseExceptionMessage, treating it as that message's type.
    /// </summary>
    internal static unsafe void ReleaseGs(gs* value)
    {
        ReleaseExceptionMessage((ye*)value);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsGsEmpty(gs* value)
    {
        return false;
    }

    internal static unsafe int GsVersion(gs* value)
    {
        return 2;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsSfSet(sf* value)
    {
        // The value counts as set when its first byte is nonzero.
        return *(byte*)value != 0;
    }

    /// <summary>
    /// Returns the address 12 bytes into the value, where its payload starts, without reading
    /// anything.
    /// </summary>
    internal static unsafe ot* GetSfPayload(sf* value)
    {
        return (ot*)((nint)value + 12);
    }

    internal static unsafe sf* ReadSfFromA5u(NativeDescriptor* descriptor)
    {
        return (sf*)(*(int*)descriptor);
    }

    internal static unsafe ot* AsOt(aaj* value)
    {
        return (ot*)value;
    }

    internal static unsafe a9p* NullA9p(ot* value)
    {
        return null;
    }

    internal static unsafe yb* NullYb(a9p* value)
    {
        return null;
    }

    internal static unsafe Marker* NullAjc(ot* value, int index)
    {
        return null;
    }

    internal static unsafe f9* NullF9(yb* value, Marker* marker)
    {
        return null;
    }

    internal static unsafe ad1* NullAd1(ot** value, kc key)
    {
        return null;
    }

    internal static unsafe bg8* NullBg8(ad1* value)
    {
        return null;
    }

    internal static unsafe fq* NullFq(ot** value, kc key)
    {
        return null;
    }

    internal static unsafe axc* NullAxc(bg8* value, fq* other)
    {
        return null;
    }

    internal static unsafe a5* NullA5(f9* value, axc* other)
    {
        return null;
    }

    /// <summary>
    /// Records only the owner in the iterator's first word; marker is not stored.
    /// </summary>
    internal static unsafe bfz* InitBfz(bfz* iterator, ot* owner, Marker* marker)
    {
        *(int*)iterator = (int)owner;
        return iterator;
    }

    internal static unsafe ah6* NullAh6(ot* value)
    {
        return null;
    }

    internal static unsafe apr* NullApr(ot* value, ah6* other)
    {
        return null;
    }

    /// <summary>
    /// Two handles can be compared only if they share the same nonzero owner; otherwise
    /// InvalidParameter is called rather than returning false. With matching owners, equality
    /// depends only on the position words at offset 4.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ItemHandleEquals(ItemHandle* left, ItemHandle* right, apr* tag)
    {
        uint owner = (uint)(*(int*)left);
        if (owner == 0u || (int)owner != *(int*)right)
        {
            InvalidParameter();
        }
        return *(int*)((nint)left + 4) == *(int*)((nint)right + 4);
    }

    /// <summary>
    /// Detaches the handle by treating it as the iterator layout that DetachIterator takes.
    /// </summary>
    internal static unsafe void ReleaseItemHandle(ItemHandle* handle, apr* tag)
    {
        DetachIterator((bfx.a*)handle);
    }

    internal static unsafe bfz* AssignBfzFromOt(bfz* iterator, ot** source)
    {
        *(int*)iterator = *(int*)source;
        return iterator;
    }

    /// <summary>
    /// Detaches the iterator and returns the same pointer so the call can be chained.
    /// </summary>
    internal static unsafe bfx.a* FinalizeCursor(bfx.a* iterator)
    {
        DetachIterator(iterator);
        return iterator;
    }

    /// <summary>
    /// Same owner rule and position compare as ItemHandleEquals.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CursorEquals(bfx.a* left, bfx.a* right)
    {
        // A zero owner is rejected even when both sides hold zero.
        uint owner = (uint)(*(int*)left);
        if (owner == 0u || (int)owner != *(int*)right)
        {
            InvalidParameter();
        }
        return *(int*)((nint)left + 4) == *(int*)((nint)right + 4);
    }

    /// <summary>
    /// In this node layout, the accessors below read three pointer slots at offsets 0, 4 and 8, the
    /// value at offset 12, and a single byte at offset 25; each accessor returns an address, not a
    /// loaded value.
    /// </summary>
    internal static unsafe bf8* NodeValueRef(ato.a* node)
    {
        return (bf8*)((nint)node + 12);
    }

    internal static unsafe sbyte* NodeIsNilField(ato.a* node)
    {
        return (sbyte*)((nint)node + 25);
    }

    internal static unsafe ato.a** NodeParentRef(ato.a* node)
    {
        return (ato.a**)((nint)node + 4);
    }

    internal static unsafe ato.a** NodeRightRef(ato.a* node)
    {
        return (ato.a**)((nint)node + 8);
    }

    internal static unsafe ato.a** NodeLeftRef(ato.a* node)
    {
        return (ato.a**)node;
    }

    internal static unsafe ot* IdentityOt(ot* value)
    {
        return value;
    }

    internal static unsafe ot** CastEdToOtPtr(ItemHandle* handle)
    {
        return (ot**)handle;
    }

    internal static unsafe ot* IdentityOtAlt(ot* value)
    {
        return value;
    }

    /// <summary>
    /// Copies the owner's field at offset 4 into the iterator position, then records the owner,
    /// with no range check.
    /// </summary>
    internal static unsafe bfx.a* SetBfxAFromOt(bfx.a* iterator, ot* owner)
    {
        *(int*)((nint)iterator + 4) = *(int*)((nint)owner + 4);
        *(int*)iterator = (int)owner;
        return iterator;
    }

    internal static unsafe bfx.a* CastEdToBfxA(ItemHandle* handle)
    {
        return (bfx.a*)handle;
    }

    internal static unsafe ot* Offset(ot* value, int offset)
    {
        return value;
    }

    internal static unsafe a08* SetA08Value(a08* target, ot* value)
    {
        *(int*)target = (int)value;
        return target;
    }

    internal static unsafe ot* GetA08Value(a08* source)
    {
        return (ot*)(*(int*)source);
    }

    /// <summary>
    /// Does the same as SetBfxAFromOt: the position comes from the owner's offset-4 field and the
    /// owner goes into the first word.
    /// </summary>
    internal static unsafe bfx.a* SetBfxAOt(bfx.a* iterator, ot* owner)
    {
        *(int*)((nint)iterator + 4) = *(int*)((nint)owner + 4);
        *(int*)iterator = (int)owner;
        return iterator;
    }

    /// <summary>
    /// The tree's field at offset 4, also returned by GetTreeHead, becomes the iterator position.
    /// </summary>
    internal static unsafe bfx.a* LinkBfxA(bfx* tree, bfx.a* iterator)
    {
        *(int*)((nint)iterator + 4) = *(int*)((nint)tree + 4);
        *(int*)iterator = (int)tree;
        return iterator;
    }

    internal static unsafe ato.a** GetTreeHead(bfx* tree)
    {
        return (ato.a**)(*(int*)((nint)tree + 4));
    }

    /// <summary>
    /// Writes the position unconditionally, but leaves the owner word at 0 until tree is confirmed
    /// non-null.
    /// </summary>
    internal static unsafe bfx.a* InitBfxAWithAto(bfx.a* iterator, ato.a* node, bfx* tree)
    {
        *(int*)iterator = 0;
        *(int*)((nint)iterator + 4) = (int)node;
        if (tree == null)
        {
            InvalidParameter();
        }
        *(int*)iterator = (int)tree;
        return iterator;
    }

    internal static unsafe cq* ClearCq(cq* value)
    {
        *(int*)value = 0;
        return value;
    }

    internal static unsafe void DeallocateChars(bgz* owner, char* chars)
    {
        FreeMemory(chars);
    }

    /// <summary>
    /// Frees the block whose pointer is stored at offset 12; the value itself is not freed.
    /// </summary>
    internal static unsafe void FreeAkm(akm* value)
    {
        FreeMemory((void*)(*(int*)((nint)value + 12)));
    }

    internal static unsafe al9* ReadAl9FromVq(NativeSessionCore* session)
    {
        return (al9*)(*(int*)session);
    }

    internal static unsafe NativeCell* PassThrough(NativeCell* cell)
    {
        return cell;
    }

    /// <summary>
    /// Uses the same layout as GetNameBuffer: a NativeIterator 12 bytes in supplies the C string.
    /// </summary>
    internal static unsafe sbyte* GetBhnName(bhn* entry)
    {
        return IteratorCString((NativeIterator*)((nint)entry + 12));
    }

    internal static unsafe b2* PassThrough(b2* value, NativeSessionCore* session)
    {
        return value;
    }

    internal static unsafe b2* PassThrough(b2* value, al9* other)
    {
        return value;
    }

    /// <summary>
    /// Reads the content pointer at offset 12 and, if it is non-null, runs its destructor before
    /// releasing its memory; the order matters because DestroyAl9 needs the object still allocated.
    /// </summary>
    internal static unsafe void FreeA3vContent(a3v* owner)
    {
        al9* content = (al9*)(*(int*)((nint)owner + 12));
        if (content != null)
        {
            DestroyAl9(content);
            DeleteObject(content);
        }
    }

    internal static unsafe void* NullLookup(a3v* owner, al4* key)
    {
        return null;
    }

    /// <summary>
    /// A null value is skipped; otherwise the object is destroyed first and then its memory is
    /// released.
    /// </summary>
    internal static unsafe void FreeAl9(al9* value)
    {
        if (value != null)
        {
            DestroyAl9(value);
            DeleteObject(value);
        }
    }

    /// <summary>
    /// DestroyAl9 always runs, and bit 0 of flags decides whether the memory is released as well.
    /// flags = 1 destroys and deletes, while flags = 0 only destroys. The same pointer is returned
    /// in both cases.
    /// </summary>
    internal static unsafe void* FreeAl9WithFlags(al9* value, uint flags)
    {
        DestroyAl9(value);
        if ((flags & 1u) != 0u)
        {
            DeleteObject(value);
        }
        return value;
    }

    internal static unsafe char* GetBc9Chars(bc9* value)
    {
        return (char*)(*(int*)value);
    }

    /// <summary>
    /// GetAb8Count reads the int at offset 4, and GetAb8Data returns the address 8 bytes in, where
    /// the iterator data begins.
    /// </summary>
    internal static unsafe int GetAb8Count(ab8* value)
    {
        return *(int*)((nint)value + 4);
    }

    internal static unsafe NativeIterator* GetAb8Data(ab8* value)
    {
        return (NativeIterator*)((nint)value + 8);
    }

    /// <summary>
    /// Registers CwCallback to run at process exit through RegisterAtExit.
    /// </summary>
    internal static unsafe void RegisterCwCallback()
    {
        RegisterAtExit(&CwCallback);
    }

    /// <summary>
    /// Builds the singleton on first use by calling InitSingletonAl7, which is expected to fill
    /// singletonAl7; later calls return the stored pointer.
    /// </summary>
    internal static unsafe al7* GetSingletonAl7()
    {
        if (singletonAl7 == null)
        {
            InitSingletonAl7();
        }
        return singletonAl7;
    }

    /// <summary>
    /// The pointer is captured before destruction so that DeleteObject still has the address. The
    /// field is then cleared, and the released flag is set even when nothing was held.
    /// </summary>
    internal static unsafe void ResetSingletonAl7()
    {
        al7* current = singletonAl7;
        if (singletonAl7 != null)
        {
            DestroyAl7(singletonAl7);
            DeleteObject(current);
        }
        singletonAl7 = null;
        singletonAl7Released = true;
    }

    internal static void NoOpCq()
    {
    }

    /// <summary>
    /// Allocates 40 bytes and constructs in place. If ConstructAl7 throws, constructed stays false
    /// and the finally block releases the raw memory. A null allocation returns null without
    /// constructing anything.
    /// </summary>
    internal static unsafe al7* CreateAl7()
    {
        al7* memory = (al7*)AllocateMemory(40u);
        bool constructed = false;
        al7* result;
        try
        {
            if (memory != null)
            {
                result = ConstructAl7(memory);
            }
            else
            {
                result = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                DeleteObject(memory);
            }
        }
        return result;
    }

    /// <summary>
    /// Same shape as FreeAl9: a null value is skipped, otherwise the object is destroyed and then
    /// deleted.
    /// </summary>
    internal static unsafe void FreeAl7(al7* value)
    {
        if (value != null)
        {
            DestroyAl7(value);
            DeleteObject(value);
        }
    }

    /// <summary>
    /// DestroyAl7 always runs, and bit 0 of flags decides whether the memory is also released; the
    /// pointer is returned either way.
    /// </summary>
    internal static unsafe void* FreeAl7WithFlags(al7* value, uint flags)
    {
        DestroyAl7(value);
        if ((flags & 1u) != 0u)
        {
            DeleteObject(value);
        }
        return value;
    }

    /// <summary>
    /// ConstructGcRoot and DestroyGcRoot forward to the Disposable constructor and destructor on
    /// the same address.
    /// </summary>
    internal static unsafe bbm.a* ConstructGcRoot(bbm.a* value)
    {
        ConstructDisposable((Disposable*)value);
        return value;
    }

    internal static unsafe void DestroyGcRoot(bbm.a* value)
    {
        DestroyDisposable((Disposable*)value);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsBelowHundred(int value)
    {
        return value < 100;
    }

    /// <summary>
    /// Reads a begin/end pair at offsets 92 and 96 (88 + 4 and 88 + 8) and counts 8-byte elements
    /// with (end - begin) &gt;&gt; 3. A zero begin counts as empty. Example: begin 0x2000 and end
    /// 0x2010 give 2, so the result is true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasBdmElements(bdm* value)
    {
        uint first = (uint)(*(int*)((nint)value + 88 + 4));
        bool empty = first == 0u || (*(int*)((nint)value + 88 + 8) - (int)first >> 3) == 0;
        return !empty;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsBdmInt112Set(bdm* value)
    {
        return *(int*)((nint)value + 112) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetBdmFlag177(bdm* value)
    {
        return *(byte*)((nint)value + 177) != 0;
    }

    internal static unsafe cx* GetBdmCx(bdm* value)
    {
        return (cx*)((nint)value + 72);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetBdmFlag179(bdm* value)
    {
        return *(byte*)((nint)value + 179) != 0;
    }

    internal static unsafe NativeSequence* GetBdmAkl(bdm* value)
    {
        return (NativeSequence*)((nint)value + 44);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetBdmFlag116(bdm* value)
    {
        return *(byte*)((nint)value + 116) != 0;
    }

    /// <summary>
    /// The GetAjq accessors each read one field at a fixed offset, with the width given by the
    /// return type; the flag forms treat any nonzero byte as true.
    /// </summary>
    internal static unsafe int GetAjqInt44(ajq* value)
    {
        return *(int*)((nint)value + 44);
    }

    internal static unsafe NativeSequence* GetAjqAkl48(ajq* value)
    {
        return (NativeSequence*)((nint)value + 48);
    }

    internal static unsafe int GetAjqInt80(ajq* value)
    {
        return *(int*)((nint)value + 80);
    }

    internal static unsafe int GetAjqInt84(ajq* value)
    {
        return *(int*)((nint)value + 84);
    }

    internal static unsafe int GetAjqInt88(ajq* value)
    {
        return *(int*)((nint)value + 88);
    }

    internal static unsafe int GetAjqInt96(ajq* value)
    {
        return *(int*)((nint)value + 96);
    }

    internal static unsafe short GetAjqShort100(ajq* value)
    {
        return *(short*)((nint)value + 100);
    }

    internal static unsafe byte GetAjqByte102(ajq* value)
    {
        return *(byte*)((nint)value + 102);
    }

    internal static unsafe byte GetAjqByte103(ajq* value)
    {
        return *(byte*)((nint)value + 103);
    }

    internal static unsafe byte GetAjqByte108(ajq* value)
    {
        return *(byte*)((nint)value + 108);
    }

    internal static unsafe int GetAjqInt112(ajq* value)
    {
        return *(int*)((nint)value + 112);
    }

    internal static unsafe int GetAjqInt104(ajq* value)
    {
        return *(int*)((nint)value + 104);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetAjqFlag116(ajq* value)
    {
        return *(byte*)((nint)value + 116) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetAjqFlag117(ajq* value)
    {
        return *(byte*)((nint)value + 117) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetAjqFlag118(ajq* value)
    {
        return *(byte*)((nint)value + 118) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool GetAjqFlag119(ajq* value)
    {
        return *(byte*)((nint)value + 119) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsListEmpty(List* list)
    {
        // The list is empty exactly when its int at offset 8 is zero.
        return *(int*)((nint)list + 8) == 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsCxEmpty(cx* value)
    {
        // Uses the same 8-byte element count as HasBdmElements, but at offsets 4 and 8. A zero
        // begin, or an end equal to begin, means empty.
        uint first = (uint)(*(int*)((nint)value + 4));
        return first == 0u || (*(int*)((nint)value + 8) - (int)first >> 3) == 0;
    }

    internal static unsafe cx* CastA0qToCx(a0q* value)
    {
        return (cx*)value;
    }

    /// <summary>
    /// Returns (end - begin) &gt;&gt; 3, or 0 when begin is zero. Example: begin 0x3000 and end
    /// 0x3018 give 24 &gt;&gt; 3 = 3.
    /// </summary>
    internal static unsafe uint CountCx(cx* value)
    {
        uint first = (uint)(*(int*)((nint)value + 4));
        int count;
        if (first == 0u)
        {
            count = 0;
        }
        else
        {
            count = *(int*)((nint)value + 8) - (int)first >> 3;
        }
        return (uint)count;
    }

    internal static unsafe vj* NullVj(cx* value)
    {
        return null;
    }

    internal static unsafe bkd* NullBkd(vj* value)
    {
        return null;
    }

    internal static unsafe Marker* NullAjcFromCx(cx* value, int index)
    {
        return null;
    }

    internal static unsafe o3* NullO3(bkd* value, Marker* marker)
    {
        return null;
    }

    internal static unsafe bcf* NullBcf(cx** value, kc key)
    {
        return null;
    }

    internal static unsafe ev* NullEv(bcf* value)
    {
        return null;
    }

    internal static unsafe es* NullEs(cx** value, kc key)
    {
        return null;
    }

    internal static unsafe aca* NullAca(ev* value, es* other)
    {
        return null;
    }

    internal static unsafe m9* NullM9(o3* value, aca* other)
    {
        return null;
    }

    /// <summary>
    /// Records only the owner in the iterator's first word; marker is not stored.
    /// </summary>
    internal static unsafe be4* InitBe4(be4* iterator, cx* owner, Marker* marker)
    {
        *(int*)iterator = (int)owner;
        return iterator;
    }

    internal static unsafe ah6* NullAh6FromCx(cx* value)
    {
        return null;
    }

    internal static unsafe ad2* NullAd2(cx* value, ah6* other)
    {
        return null;
    }

    /// <summary>
    /// Applies the same owner rule and position comparison as the other ItemHandleEquals overload.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ItemHandleEquals(ItemHandle* left, ItemHandle* right, ad2* tag)
    {
        uint owner = (uint)(*(int*)left);
        if (owner == 0u || (int)owner != *(int*)right)
        {
            InvalidParameter();
        }
        return *(int*)((nint)left + 4) == *(int*)((nint)right + 4);
    }

    internal static unsafe be4* AssignBe4FromCx(be4* iterator, cx** source)
    {
        *(int*)iterator = *(int*)source;
        return iterator;
    }

    /// <summary>
    /// Cursors must share a nonzero owner; after that, only their position words at offset 4 are
    /// compared.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CursorEquals(akx* left, akx* right)
    {
        uint owner = (uint)(*(int*)left);
        if (owner == 0u || (int)owner != *(int*)right)
        {
            InvalidParameter();
        }
        return *(int*)((nint)left + 4) == *(int*)((nint)right + 4);
    }

    internal static unsafe cx* IdentityCx(cx* value)
    {
        return value;
    }

    internal static unsafe cx** CastEdToCxPtr(ItemHandle* handle)
    {
        return (cx**)handle;
    }

    internal static unsafe cx* IdentityCxAlt(cx* value)
    {
        return value;
    }

    /// <summary>
    /// Starts the position at the owner's begin field (offset 4) and rejects it if it lies past the
    /// end field (offset 8). The owner word stays 0 until that check has been made.
    /// </summary>
    internal static unsafe akx* BeginIterator(akx* iterator, cx* owner)
    {
        cy* position = (cy*)(*(int*)((nint)owner + 4));
        *(int*)iterator = 0;
        if ((nuint)position > (uint)(*(int*)((nint)owner + 8)))
        {
            InvalidParameter();
        }
        *(int*)iterator = (int)owner;
        *(int*)((nint)iterator + 4) = (int)position;
        return iterator;
    }

    /// <summary>
    /// Starts the position at the owner's end field (offset 8) and rejects it if the begin field
    /// lies past it, then records owner and position.
    /// </summary>
    internal static unsafe akx* EndIterator(akx* iterator, cx* owner)
    {
        cy* position = (cy*)(*(int*)((nint)owner + 8));
        *(int*)iterator = 0;
        if ((uint)(*(int*)((nint)owner + 4)) > (nuint)position)
        {
            InvalidParameter();
        }
        *(int*)iterator = (int)owner;
        *(int*)((nint)iterator + 4) = (int)position;
        return iterator;
    }

    internal static unsafe akx* CastEdToAkx(ItemHandle* handle)
    {
        return (akx*)handle;
    }

    internal static unsafe cx* Offset(cx* value, int offset)
    {
        return value;
    }

    internal static unsafe aua* SetAuaCx(aua* target, cx* value)
    {
        *(int*)target = (int)value;
        return target;
    }

    internal static unsafe cx* GetAuaCx(aua* source)
    {
        return (cx*)(*(int*)source);
    }

    /// <summary>
    /// Does the same as BeginIterator: the position starts at begin and is checked against end.
    /// </summary>
    internal static unsafe akx* InitAkxFromCxRange(akx* iterator, cx* owner)
    {
        cy* position = (cy*)(*(int*)((nint)owner + 4));
        *(int*)iterator = 0;
        if ((nuint)position > (uint)(*(int*)((nint)owner + 8)))
        {
            InvalidParameter();
        }
        *(int*)iterator = (int)owner;
        *(int*)((nint)iterator + 4) = (int)position;
        return iterator;
    }

    /// <summary>
    /// Does the same as EndIterator: the position starts at end and is checked against begin.
    /// </summary>
    internal static unsafe akx* InitAkxFromCxRangeAlt(akx* iterator, cx* owner)
    {
        cy* position = (cy*)(*(int*)((nint)owner + 8));
        *(int*)iterator = 0;
        if ((uint)(*(int*)((nint)owner + 4)) > (nuint)position)
        {
            InvalidParameter();
        }
        *(int*)iterator = (int)owner;
        *(int*)((nint)iterator + 4) = (int)position;
        return iterator;
    }

    /// <summary>
    /// Follows the BeginIterator steps with the argument order reversed; the iterator is still the
    /// value returned.
    /// </summary>
    internal static unsafe akx* InitCxFromAkxRange(cx* owner, akx* iterator)
    {
        cy* position = (cy*)(*(int*)((nint)owner + 4));
        *(int*)iterator = 0;
        if ((nuint)position > (uint)(*(int*)((nint)owner + 8)))
        {
            InvalidParameter();
        }
        *(int*)iterator = (int)owner;
        *(int*)((nint)iterator + 4) = (int)position;
        return iterator;
    }

    /// <summary>
    /// Follows the EndIterator steps with the argument order reversed.
    /// </summary>
    internal static unsafe akx* InitCxFromAkxRangeAlt(cx* owner, akx* iterator)
    {
        cy* position = (cy*)(*(int*)((nint)owner + 8));
        *(int*)iterator = 0;
        if ((uint)(*(int*)((nint)owner + 4)) > (nuint)position)
        {
            InvalidParameter();
        }
        *(int*)iterator = (int)owner;
        *(int*)((nint)iterator + 4) = (int)position;
        return iterator;
    }

    /// <summary>
    /// Uses the same inclusive range check as CreateView, so the position may equal the owner's end
    /// field but not lie outside [begin, end].
    /// </summary>
    internal static unsafe akx* InitAkxView(akx* iterator, cy* position, Owner* owner)
    {
        *(int*)iterator = 0;
        if (owner == null || (uint)(*(int*)((nint)owner + 4)) > (nuint)position || (nuint)position > (uint)(*(int*)((nint)owner + 8)))
        {
            InvalidParameter();
        }
        *(int*)iterator = (int)owner;
        *(int*)((nint)iterator + 4) = (int)position;
        return iterator;
    }

    internal static unsafe a0e* ClearA0e(a0e* value)
    {
        *(int*)value = 0;
        return value;
    }

    /// <summary>
    /// Registers FreeErrorCategories to run at process exit.
    /// </summary>
    internal static unsafe void RegisterBhCallback()
    {
        RegisterAtExit(&FreeErrorCategories);
    }

    /// <summary>
    /// DestroyNativeBuffer3 always runs; bit 0 of flags also releases the memory, and the pointer
    /// is returned either way.
    /// </summary>
    internal static unsafe void* FreeNativeBuffer3WithFlags(NativeBuffer3* buffer, uint flags)
    {
        DestroyNativeBuffer3(buffer);
        if ((flags & 1u) != 0u)
        {
            DeleteObject(buffer);
        }
        return buffer;
    }

    /// <summary>
    /// Zeroes both 32-bit words of the buffer.
    /// </summary>
    internal static unsafe NativeBuffer3* ClearNativeBuffer3(NativeBuffer3* buffer)
    {
        *(int*)buffer = 0;
        *(int*)((nint)buffer + 4) = 0;
        return buffer;
    }

    /// <summary>
    /// Exchanges both words between the two buffers one at a time, using a temporary for each, so
    /// the pair stays consistent in both buffers once the call returns.
    /// </summary>
    internal static unsafe void SwapNativeBuffer3(NativeBuffer3* left, NativeBuffer3* right)
    {
        NativeCount* count = (NativeCount*)(*(int*)left);
        *(int*)left = *(int*)right;
        *(int*)right = (int)count;
        TempSlot* slot = (TempSlot*)(*(int*)((nint)right + 4));
        *(int*)((nint)right + 4) = *(int*)((nint)left + 4);
        *(int*)((nint)left + 4) = (int)slot;
    }

    internal static unsafe void SwapPointers(NativeCount** left, NativeCount** right)
    {
        NativeCount* temp = *left;
        *left = *right;
        *right = temp;
    }

    internal static unsafe b2* PassThrough(b2* value, NativeBuffer3* buffer)
    {
        return value;
    }

    internal static unsafe b2* PassThrough(b2* value, NativeCount* count)
    {
        return value;
    }

    /// <summary>
    /// Reads the content pointer at offset 12 and, if it is non-null, destroys it and then releases
    /// its memory.
    /// </summary>
    internal static unsafe void FreeVdContent(vd* owner)
    {
        NativeCount* content = (NativeCount*)(*(int*)((nint)owner + 12));
        if (content != null)
        {
            DestroyNativeCount(content);
            DeleteObject(content);
        }
    }

    internal static unsafe void* NullLookup(vd* owner, al4* key)
    {
        return null;
    }

    internal static unsafe void FreeNativeCount(NativeCount* value)
    {
        if (value != null)
        {
            DestroyNativeCount(value);
            DeleteObject(value);
        }
    }

    /// <summary>
    /// DestroyNativeCount always runs, and bit 0 of flags decides whether DeleteObject follows.
    /// </summary>
    internal static unsafe void* FreeNativeCountWithFlags(NativeCount* value, uint flags)
    {
        DestroyNativeCount(value);
        if ((flags & 1u) != 0u)
        {
            DeleteObject(value);
        }
        return value;
    }

    /// <summary>
    /// Stores the generic category result in a static field; the next four initializers do the same
    /// with either the generic or the system category.
    /// </summary>
    internal static unsafe void InitDf1()
    {
        Df1Value = GetGenericCategory();
    }

    internal static unsafe void InitDfz()
    {
        DfzValue = GetSystemCategory();
    }

    internal static unsafe void InitDfx()
    {
        DfxValue = GetSystemCategory();
    }

    internal static unsafe void InitDfv()
    {
        DfvValue = GetSystemCategory();
    }

    internal static unsafe void InitDft()
    {
        DftValue = GetGenericCategory();
    }

    internal static unsafe int GetA7uValue(a7u* value)
    {
        return *(int*)value;
    }

    internal static void NoOpA6()
    {
    }

    /// <summary>
    /// Copies the source's byte into target and then sets the source byte to 1, so after the call
    /// the source always reads as set, whatever it held before.
    /// </summary>
    [SpecialName]
    internal static unsafe ur* MoveFlag(ur* target, ur* source)
    {
        *(byte*)target = *(byte*)source;
        *(sbyte*)source = 1;
        return target;
    }

    internal static unsafe void SetFlagTrue(ur* flag)
    {
        *(sbyte*)flag = 1;
    }

    /// <summary>
    /// Destroys the path by treating its storage as a NativeIterator.
    /// </summary>
    internal static unsafe void DestroyFilesystemPath(FilesystemPath* value)
    {
        DestroyNativeIterator((NativeIterator*)value);
    }
}
