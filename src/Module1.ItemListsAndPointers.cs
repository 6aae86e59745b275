/*
 * Gives typed access to fixed-layout native memory: headers, 8-byte item lists, fixed-stride
 * arrays, owning and reference-counted pointers, variant results and GC handles for managed
 * objects. Every pointer is stored in a 4-byte int field, so all offsets assume 32-bit addresses.
 * Growable arrays share one layout: start at +4, end at +8 and, for item lists, capacity end at
 * +12. Element count is (end − start) divided by the element size, and 0 when start is null.
 * Iterator pairs hold an owner at +0 and a position at +4; comparing them first checks that both
 * share one non-null owner. The object pool is created lazily by GetObjectPool and torn down by
 * ShutdownObjectPool.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Reads the base pointer stored at +4 of the range and adds the byte offset. A base of 0x1000
	/// and offset 12 give 0x100C.
	/// </summary>
	internal unsafe static byte* GetDataPointer(NativeRange* range, uint offset)
	{
		return (byte*)(*(int*)((byte*)range + 4) + (int)offset);
	}

	internal unsafe static bool IsSlotEmpty(NativeBuffer* slot)
	{
		return *(int*)slot == 0;
	}

	internal unsafe static bool IsBufferEmpty(NativeRange* range)
	{
		return *(int*)range == 0;
	}

	internal unsafe static uint GetSlotValue(NativeBuffer* slot)
	{
		return (uint)(*(int*)slot);
	}

	/// <summary>
	/// Exchanges the header at +4 through SwapHeaders and then swaps the leading int, so both parts
	/// of the two slots move together.
	/// </summary>
	internal unsafe static void SwapSlots(NativeBuffer* first, NativeBuffer* second)
	{
		SwapHeaders((NativeHeader*)((byte*)first + 4), (NativeHeader*)((byte*)second + 4));
		uint num = (uint)(*(int*)first);
		*(int*)first = *(int*)second;
		*(int*)second = (int)num;
	}

	internal unsafe static void SwapBuffers(NativeRange* first, NativeRange* second)
	{
		SwapHeaders((NativeHeader*)((byte*)first + 4), (NativeHeader*)((byte*)second + 4));
		uint num = (uint)(*(int*)first);
		*(int*)first = *(int*)second;
		*(int*)second = (int)num;
	}

	/// <summary>
	/// Returns the data pointer held at +4 of the slot. The same offset holds the header that
	/// SwapSlots exchanges.
	/// </summary>
	internal unsafe static byte* GetSlotDataPointer(NativeBuffer* slot)
	{
		return (byte*)(*(int*)((byte*)slot + 4));
	}

	/// <summary>
	/// Divides the first uint by 300 and adds the second int times 86400. For example, 600 and 2
	/// give 2 + 172800 = 172802.
	/// </summary>
	internal unsafe static double ToDayTimestamp(NativeLink* link)
	{
		return (double)(uint)(*(int*)link) / 300.0 + (double)(uint)(*(int*)((byte*)link + 4) * 86400);
	}

	internal unsafe static uint GetComponentFlags(ComponentInfo* info)
	{
		return (uint)(*(int*)info);
	}

	internal unsafe static ushort GetComponentMajor(ComponentInfo* info)
	{
		return *(ushort*)((byte*)info + 4);
	}

	internal unsafe static ushort GetComponentMinor(ComponentInfo* info)
	{
		return *(ushort*)((byte*)info + 6);
	}

	/// <summary>
	/// The byte at +229 being nonzero counts as connected. The session state is a separate int at
	/// +176.
	/// </summary>
	internal unsafe static bool IsSessionConnected(RawPointer* session)
	{
		return *((byte*)session + 229) != 0;
	}

	internal unsafe static SessionState GetSessionState(RawPointer* session)
	{
		return (SessionState)(*(int*)((byte*)session + 176));
	}

	internal unsafe static Handle2* GetHandleIdentity(Handle2* handle)
	{
		return handle;
	}

	/// <summary>
	/// Always destroys the contents, but frees the memory only when bit 0 of flags is set. The
	/// returned pointer is then no longer valid to dereference.
	/// </summary>
	internal unsafe static void* ReleaseManagedBuffer(NativeCommand* command, uint flags)
	{
		DestroyManagedBuffer(command);
		if ((flags & 1U) != 0U)
		{
			FreeMemory(command);
		}
		return command;
	}

	internal unsafe static Counter* SetCounterValue(Counter* counter, int value)
	{
		*(int*)counter = value;
		return counter;
	}

	internal unsafe static int DisposeResource(Resource* resource)
	{
		DisposeObject((Disposable*)resource);
		return 0;
	}

	/// <summary>
	/// A null source yields a null target. Otherwise the string data is copied using the byte
	/// length of the source.
	/// </summary>
	internal unsafe static ManagedString* AssignManagedString(ManagedString* target, ManagedString* source)
	{
		if (*(int*)source == 0)
		{
			*(int*)target = 0;
		}
		else
		{
			*(int*)target = (int)CopyStringData(*(int*)source, GetStringByteLength((uint)(*(int*)source)));
		}
		// A non-null source that produced a null copy means the copy failed, and the error code
		// raised is the same one ThrowOutOfMemory issues.
		if (*(int*)source != 0 && *(int*)target == 0)
		{
			IssueComError(-2147024882);
		}
		return target;
	}

	/// <summary>
	/// Returns a new copy of the string data, not the original pointer, or null for a null string.
	/// </summary>
	internal unsafe static char* ToCharPointer(ManagedString* text)
	{
		if (*(int*)text == 0)
		{
			return null;
		}
		return CopyStringData(*(int*)text, GetStringByteLength((uint)(*(int*)text)));
	}

	internal unsafe static bool IsNullManagedString(ManagedString* text)
	{
		return *(int*)text == 0;
	}

	/// <summary>
	/// The type tag is zeroed first so CopyVariant sees an empty target and does not try to release
	/// stale contents.
	/// </summary>
	internal unsafe static CallResult* AssignCallResult(CallResult* target, CallResult* source)
	{
		*(short*)target = 0;
		int num = CopyVariant((VariantValue*)target, (VariantValue*)source);
		// On a negative code the target becomes an error variant carrying that code at +8 before
		// the error is raised. The caller therefore still holds a well-formed value.
		if (num < 0)
		{
			*(short*)target = (short)VarEnum.VT_ERROR;
			*(int*)((byte*)target + 8) = num;
			IssueComError(num);
		}
		return target;
	}

	/// <summary>
	/// Returns the CopyVariant code without raising anything, unlike AssignCallResult and
	/// CheckCallResult.
	/// </summary>
	internal unsafe static int TryCopyCallResult(CallResult* target, VariantValue* source)
	{
		return CopyVariant((VariantValue*)target, source);
	}

	/// <summary>
	/// Same failure handling as AssignCallResult, but the target's type tag is not cleared first.
	/// The target must already be a valid variant.
	/// </summary>
	internal unsafe static void CheckCallResult(CallResult* target, VariantValue* source)
	{
		int num = CopyVariant((VariantValue*)target, source);
		if (num < 0)
		{
			*(short*)target = (short)VarEnum.VT_ERROR;
			*(int*)((byte*)target + 8) = num;
			IssueComError(num);
		}
	}

	/// <summary>
	/// Transfers ownership by reading the source, nulling it and then storing into the target. When
	/// target and source are the same slot, the value survives, because the read happens before the
	/// clear.
	/// </summary>
	internal unsafe static OwnedPointer* MoveOwnedPointer(OwnedPointer* target, OwnedPointer* source)
	{
		void* ptr = (void*)(*(int*)source);
		*(int*)source = 0;
		*(int*)target = (int)ptr;
		return target;
	}

	internal unsafe static void SetOwnedPointer(OwnedPointer* owner, void* pointer)
	{
		*(int*)owner = (int)pointer;
	}

	/// <summary>
	/// Returns the held pointer and leaves the owner null, so the caller becomes responsible for
	/// it.
	/// </summary>
	internal unsafe static void* TakeOwnedPointer(OwnedPointer* owner)
	{
		int num = *(int*)owner;
		*(int*)owner = 0;
		return (void*)num;
	}

	internal unsafe static Pinned* GetPinnedSelf(Pinned* pinned)
	{
		return pinned;
	}

	internal unsafe static void RegisterNativeCallback()
	{
		RegisterExitHandler(&OnNativeExit);
	}

	/// <summary>
	/// Same move semantics as MoveOwnedPointer, for smart pointers to native objects.
	/// </summary>
	internal unsafe static SmartPointer* MoveSmartPointer(SmartPointer* target, SmartPointer* source)
	{
		NativeObject* ptr = (NativeObject*)(*(int*)source);
		*(int*)source = 0;
		*(int*)target = (int)ptr;
		return target;
	}

	internal unsafe static NativeObject* TakeSmartPointer(SmartPointer* pointer)
	{
		int num = *(int*)pointer;
		*(int*)pointer = 0;
		return (NativeObject*)num;
	}

	internal unsafe static void SetSmartPointer(SmartPointer* pointer, NativeObject* value)
	{
		*(int*)pointer = (int)value;
	}

	/// <summary>
	/// Object bodies begin 16 bytes after their header. The reference count lives at +12 of the
	/// header.
	/// </summary>
	internal unsafe static void* GetObjectBody(ObjectHeader* header)
	{
		return (void*)((byte*)header + 16);
	}

	/// <summary>
	/// Drops one reference on the count at +12. A negative count is what IsObjectHeaderNegative
	/// reports.
	/// </summary>
	internal unsafe static void ReleaseObjectHeader(ObjectHeader* header)
	{
		DecrementReference((int*)((byte*)header + 12));
	}

	internal unsafe static bool IsObjectHeaderNegative(ObjectHeader* header)
	{
		return *(int*)((byte*)header + 12) < 0;
	}

	internal unsafe static Int64Box* AssignInt64(Int64Box* target, Int64Box* source)
	{
		*(long*)target = *(long*)source;
		return target;
	}

	internal unsafe static void DisposeReleaseHolder(ReleaseHolder* holder)
	{
		ReleaseToken((NativeToken*)((byte*)holder + 8));
	}

	internal unsafe static void ReleaseTarget(ReleaseTarget* target)
	{
		ReleaseToken((NativeToken*)target);
	}

	internal unsafe static void ReleaseToken(ReleasableA* value)
	{
		ReleaseToken((NativeToken*)value);
	}

	internal unsafe static void ReleaseToken(ReleasableB* value)
	{
		ReleaseToken((NativeToken*)value);
	}

	internal unsafe static void ReleaseToken(ReleasableHandle* value)
	{
		ReleaseToken((NativeToken*)value);
	}

	internal unsafe static ReferenceSlot* AssignReference(ReferenceSlot* slot, NodeRef** node)
	{
		*(int*)slot = *(int*)node;
		return slot;
	}

	/// <summary>
	/// Iterators from different containers, or with no container, are reported as invalid before
	/// their positions at +4 are compared.
	/// </summary>
	internal unsafe static bool NodeKeyEquals(NodeRef.NodeKey* first, NodeRef.NodeKey* second)
	{
		if (*(int*)first == 0 || *(int*)first != *(int*)second)
		{
			ReportInvalidIterator();
		}
		return *(int*)((byte*)first + 4) == *(int*)((byte*)second + 4);
	}

	internal unsafe static ValueSlot* AssignValueSlot(ValueSlot* slot, ListRef** list)
	{
		*(int*)slot = *(int*)list;
		return slot;
	}

	internal unsafe static bool ListKeyEquals(ListRef.ListKey* first, ListRef.ListKey* second)
	{
		if (*(int*)first == 0 || *(int*)first != *(int*)second)
		{
			ReportInvalidIterator();
		}
		return *(int*)((byte*)first + 4) == *(int*)((byte*)second + 4);
	}

	/// <summary>
	/// Creates the pool on first use. Later calls return the same instance until ShutdownObjectPool
	/// clears it.
	/// </summary>
	internal unsafe static ObjectPool* GetObjectPool()
	{
		if (objectPool == null)
		{
			CreateObjectPool();
		}
		return objectPool;
	}

	internal unsafe static NativeSequence* GetElementRef(ElementHolder* holder)
	{
		return (NativeSequence*)((byte*)holder + 4);
	}

	internal unsafe static bool IsSegmentNonZero(SegmentRef* segment)
	{
		return *(byte*)segment != 0;
	}

	internal unsafe static void ClearItemArray(NativeRecord2* record)
	{
		ClearTable28(record);
	}

	/// <summary>
	/// Items are 28 bytes apart. The valid index range is 0 to (end − start) / 28 − 1, and a null
	/// start counts as out of range. With start 0x100 and end 0x154 there are 3 items, and index 2
	/// resolves to 0x138.
	/// </summary>
	internal unsafe static NativeSequence* GetItemAt(NativeRecord2* record, uint index)
	{
		uint start = (uint)(*(int*)((byte*)record + 4));
		if (start == 0 || index >= (uint)((*(int*)((byte*)record + 8) - (int)start) / 28))
		{
			ReportInvalidIterator();
		}
		return (NativeSequence*)(*(int*)((byte*)record + 4) + (int)(index * 28));
	}

	/// <summary>
	/// Performs exactly the same bounds check and address arithmetic as GetItemAt.
	/// </summary>
	internal unsafe static NativeSequence* GetItemAtChecked(NativeRecord2* record, uint index)
	{
		uint start = (uint)(*(int*)((byte*)record + 4));
		if (start == 0 || index >= (uint)((*(int*)((byte*)record + 8) - (int)start) / 28))
		{
			ReportInvalidIterator();
		}
		return (NativeSequence*)(*(int*)((byte*)record + 4) + (int)(index * 28));
	}

	/// <summary>
	/// Any nonzero error raises a fixed error code before the flag is read. Returns true when the
	/// flag is set, the opposite sense of CheckFlagHolderStatus.
	/// </summary>
	internal unsafe static bool CheckFlagHolder(FlagHolder* holder, int error)
	{
		if (error != 0)
		{
			IssueError(-2147467261);
		}
		return *(int*)holder != 0;
	}

	internal unsafe static ItemSlot* ResetItemSlot(ItemSlot* slot)
	{
		*(int*)slot = 0;
		*(int*)((byte*)slot + 4) = 0;
		return slot;
	}

	internal unsafe static NativeResult* GetCommandResult(NativeCommand* command)
	{
		return (NativeResult*)(*(int*)command);
	}

	/// <summary>
	/// The source holds a body pointer, so subtracting 16 reaches the header. That header gains a
	/// reference, and the target stores the body pointer again.
	/// </summary>
	internal unsafe static OffsetRef* AssignOffsetRef(OffsetRef* target, OffsetRef* source)
	{
		ObjectHeader* header = AddReference((ObjectHeader*)(*(int*)source - 16));
		*(int*)target = (int)((byte*)header + 16);
		return target;
	}

	internal unsafe static ItemCollection* ResetItemCollection(ItemCollection* collection)
	{
		*(int*)collection = 0;
		*(int*)((byte*)collection + 4) = 0;
		return collection;
	}

	/// <summary>
	/// Reads the same first field as GetCollectionItemsEnd.
	/// </summary>
	internal unsafe static NativeRecord2* GetCollectionItems(ItemCollection* collection)
	{
		return (NativeRecord2*)(*(int*)collection);
	}

	internal unsafe static NativeRecord2* GetCollectionItemsEnd(ItemCollection* collection)
	{
		return (NativeRecord2*)(*(int*)collection);
	}

	internal unsafe static NodeCollection* ResetNodeCollection(NodeCollection* collection)
	{
		*(int*)collection = 0;
		*(int*)((byte*)collection + 4) = 0;
		return collection;
	}

	internal unsafe static NodeArray* GetNodeArray(NodeCollection* collection)
	{
		return (NodeArray*)(*(int*)collection);
	}

	internal unsafe static NodeArray* GetNodeArrayEnd(NodeCollection* collection)
	{
		return (NodeArray*)(*(int*)collection);
	}

	/// <summary>
	/// Node entries are 60 bytes each; 120 bytes between start and end means 2 nodes.
	/// </summary>
	internal unsafe static uint GetNodeCount(NodeArray* array)
	{
		int result;
		if ((uint)(*(int*)((byte*)array + 4)) == 0)
		{
			result = 0;
		}
		else
		{
			result = (*(int*)((byte*)array + 8) - *(int*)((byte*)array + 4)) / 60;
		}
		return (uint)result;
	}

	internal unsafe static NodeArray* CastToNodeArray(NodeArrayView* view)
	{
		return (NodeArray*)view;
	}

	internal unsafe static EntryCollection* ResetEntryCollection(EntryCollection* collection)
	{
		*(int*)collection = 0;
		*(int*)((byte*)collection + 4) = 0;
		return collection;
	}

	internal unsafe static EntryArray* GetEntryArray(EntryCollection* collection)
	{
		return (EntryArray*)(*(int*)collection);
	}

	internal unsafe static EntryArray* GetEntryArrayEnd(EntryCollection* collection)
	{
		return (EntryArray*)(*(int*)collection);
	}

	/// <summary>
	/// Entries are 32 bytes, and the shift by 5 divides by 32. Subtraction binds tighter than the
	/// shift, so the whole difference is shifted.
	/// </summary>
	internal unsafe static uint GetEntryCount(EntryArray* array)
	{
		int result;
		if ((uint)(*(int*)((byte*)array + 4)) == 0)
		{
			result = 0;
		}
		else
		{
			result = *(int*)((byte*)array + 8) - *(int*)((byte*)array + 4) >> 5;
		}
		return (uint)result;
	}

	/// <summary>
	/// Bounds-checks against the entry count from the same formula as GetEntryCount, then steps 32
	/// bytes per index.
	/// </summary>
	internal unsafe static EntryRef* GetEntryAt(EntryArray* array, uint index)
	{
		uint start = (uint)(*(int*)((byte*)array + 4));
		if (start == 0 || index >= (uint)(*(int*)((byte*)array + 8) - (int)start >> 5))
		{
			ReportInvalidIterator();
		}
		return (EntryRef*)(*(int*)((byte*)array + 4) + (int)(index * 32));
	}

	internal unsafe static RecordArray* GetRecordArray(RecordHolder* holder)
	{
		return (RecordArray*)(*(int*)holder);
	}

	internal unsafe static RecordArray* GetRecordArrayEnd(RecordHolder* holder)
	{
		return (RecordArray*)(*(int*)holder);
	}

	/// <summary>
	/// Record entries are 156 bytes each.
	/// </summary>
	internal unsafe static uint GetRecordCount(RecordArray* array)
	{
		int result;
		if ((uint)(*(int*)((byte*)array + 4)) == 0)
		{
			result = 0;
		}
		else
		{
			result = (*(int*)((byte*)array + 8) - *(int*)((byte*)array + 4)) / 156;
		}
		return (uint)result;
	}

	internal unsafe static RecordArray* CastToRecordArray(RecordView* view)
	{
		return (RecordArray*)view;
	}

	/// <summary>
	/// Zeroes start, end and capacity without releasing anything. Use it only on uninitialised
	/// memory, since an existing buffer would be lost.
	/// </summary>
	internal unsafe static ItemList* ResetItemList(ItemList* list)
	{
		*(int*)((byte*)list + 4) = 0;
		*(int*)((byte*)list + 8) = 0;
		*(int*)((byte*)list + 12) = 0;
		return list;
	}

	internal unsafe static void ClearItemList(ItemList* list)
	{
		ReleaseItemList(list);
	}

	/// <summary>
	/// Copies element by element, in three cases chosen by the source count against the target's
	/// current count and capacity. Self-assignment does nothing, and an empty source simply erases
	/// the target.
	/// </summary>
	internal unsafe static ItemList* AssignItemList(ItemList* target, ItemList* source)
	{
		if (target != source)
		{
			uint sourceStart = (uint)(*(int*)((byte*)source + 4));
			int sourceEnd = *(int*)((byte*)source + 8);
			// Items are 8 bytes, so the byte span shifted right by 3 gives the count.
			int sourceCount = sourceStart == 0 ? 0 : (sourceEnd - (int)sourceStart) >> 3;
			if (sourceCount == 0)
			{
				EraseItems(target);
				return target;
			}
			uint targetStart = (uint)(*(int*)((byte*)target + 4));
			int targetCount = targetStart == 0 ? 0 : (*(int*)((byte*)target + 8) - (int)targetStart) >> 3;
			// Case where the source fits in the live elements. For example, source 3 and target 5:
			// three are copied over, the last two are destroyed, and end becomes start + 24.
			if ((uint)sourceCount <= (uint)targetCount)
			{
				ItemSlot* copyEnd = CopyItems((ItemSlot*)sourceStart, (ItemSlot*)sourceEnd, (ItemSlot*)targetStart);
				ItemSlot* oldEnd = (ItemSlot*)(*(int*)((byte*)target + 8));
				ItemSlot* item = copyEnd;
				// Destroys target elements past the copied range. The new end is written only
				// after this loop.
				if (item != oldEnd)
				{
					do
					{
						DestroyItem(item);
						item = (ItemSlot*)((byte*)item + 8);
					}
					while (item != oldEnd);
				}
				*(int*)((byte*)target + 8) = (int)GetItemListCount(source) * 8 + *(int*)((byte*)target + 4);
			}
			else
			{
				// Case where the source exceeds the live elements but fits the capacity. For
				// example, source 5, target 3 and capacity 8: three are assigned over, two are
				// constructed at the old end.
				int capacity = targetStart == 0 ? 0 : (*(int*)((byte*)target + 12) - (int)targetStart) >> 3;
				if ((uint)sourceCount <= (uint)capacity)
				{
					// Points at the source element whose index equals the target's old count.
					// Elements before it are assigned over, and the rest are constructed in place.
					ItemSlot* middle = (ItemSlot*)(GetItemListCount(target) * 8 + sourceStart);
					CopyItems((ItemSlot*)sourceStart, middle, (ItemSlot*)targetStart);
					*(int*)((byte*)target + 8) = (int)ConstructItems(target, middle, (ItemSlot*)(*(int*)((byte*)source + 8)), (ItemSlot*)(*(int*)((byte*)target + 8)));
				}
				else
				{
					// Case where capacity is too small: all old elements are destroyed and the
					// block is freed before a fresh one is reserved. For example, source 10 with
					// capacity 8 takes this path.
					if (targetStart != 0)
					{
						ItemSlot* end = (ItemSlot*)(*(int*)((byte*)target + 8));
						ItemSlot* item = (ItemSlot*)targetStart;
						if (item != end)
						{
							do
							{
								DestroyItem(item);
								item = (ItemSlot*)((byte*)item + 8);
							}
							while (item != end);
						}
						FreeMemory((void*)(*(int*)((byte*)target + 4)));
					}
					// ReserveItemList zeroes the fields first, so the freed pointer is never
					// reused. A false result leaves the target empty.
					if (ReserveItemList(target, GetItemListCount(source)))
					{
						*(int*)((byte*)target + 8) = (int)ConstructItems(target, (ItemSlot*)(*(int*)((byte*)source + 4)), (ItemSlot*)(*(int*)((byte*)source + 8)), (ItemSlot*)(*(int*)((byte*)target + 4)));
					}
				}
			}
		}
		return target;
	}

	internal unsafe static ItemList* CastToItemList(ItemListView* view)
	{
		return (ItemList*)view;
	}

	/// <summary>
	/// GCHandle.Alloc creates a normal handle that keeps the manager alive until FreeGcHandle frees
	/// it. The handle value is stored in the slot.
	/// </summary>
	internal unsafe static GcHandleSlot* AllocateGcHandle(GcHandleSlot* slot, ConnectionManager manager)
	{
		*(int*)slot = (int)((IntPtr)GCHandle.Alloc(manager)).ToPointer();
		return slot;
	}

	/// <summary>
	/// Allocates a second, independent handle to the same target. Each slot must be freed on its
	/// own.
	/// </summary>
	internal unsafe static GcHandleSlot* CopyGcHandle(GcHandleSlot* target, GcHandleSlot* source)
	{
		*(int*)target = (int)((IntPtr)GCHandle.Alloc(((GCHandle)new IntPtr(*(int*)source)).Target)).ToPointer();
		return target;
	}

	/// <summary>
	/// Frees the handle and nulls the slot. Calling it again on the zeroed slot would hand Free a
	/// zero handle.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void FreeGcHandle(GcHandleSlot* slot)
	{
		((GCHandle)new IntPtr(*(int*)slot)).Free();
		*(int*)slot = 0;
	}

	/// <summary>
	/// Resolves the handle's target back to the managed manager instance.
	/// </summary>
	internal unsafe static ConnectionManager GetManagedObject(GcHandleSlot* slot)
	{
		return (ConnectionManager)((GCHandle)new IntPtr(*(int*)slot)).Target;
	}

	internal unsafe static GcHandleSlotB* AllocateGcHandleB(GcHandleSlotB* slot, ConnectionManager.MessageHandler handler)
	{
		*(int*)slot = (int)((IntPtr)GCHandle.Alloc(handler)).ToPointer();
		return slot;
	}

	internal unsafe static GcHandleSlotB* CopyGcHandleB(GcHandleSlotB* target, GcHandleSlotB* source)
	{
		*(int*)target = (int)((IntPtr)GCHandle.Alloc(((GCHandle)new IntPtr(*(int*)source)).Target)).ToPointer();
		return target;
	}

	[DebuggerStepThrough]
	internal unsafe static void FreeGcHandleB(GcHandleSlotB* slot)
	{
		((GCHandle)new IntPtr(*(int*)slot)).Free();
		*(int*)slot = 0;
	}

	internal unsafe static ConnectionManager.MessageHandler GetManagedObjectB(GcHandleSlotB* slot)
	{
		return (ConnectionManager.MessageHandler)((GCHandle)new IntPtr(*(int*)slot)).Target;
	}

	/// <summary>
	/// Follows the same pattern as ReleaseManagedBuffer: the session core is always destroyed and
	/// freed only when bit 0 of flags is set.
	/// </summary>
	internal unsafe static void* ReleaseSessionCoreWithFlags(NativeSessionCore* core, uint flags)
	{
		DestroySessionCore(core);
		if ((flags & 1U) != 0U)
		{
			FreeMemory(core);
		}
		return core;
	}

	internal unsafe static NativeSequence* GetSegmentItems(SegmentRef* segment)
	{
		return (NativeSequence*)((byte*)segment + 4);
	}

	internal unsafe static RawPointer* GetComObjectRecord(NativeToken* token)
	{
		return (RawPointer*)(*(int*)token);
	}

	/// <summary>
	/// Identical to CheckFlagHolder except that it returns true when the flag is zero.
	/// </summary>
	internal unsafe static bool CheckFlagHolderStatus(FlagHolder* holder, int error)
	{
		if (error != 0)
		{
			IssueError(-2147467261);
		}
		return *(int*)holder == 0;
	}

	/// <summary>
	/// Swaps both 4-byte fields of the two slots, first the value at +0 and then the one at +4.
	/// </summary>
	internal unsafe static void SwapItemSlots(ItemSlot* first, ItemSlot* second)
	{
		void* ptr = (void*)(*(int*)first);
		*(int*)first = *(int*)second;
		*(int*)second = (int)ptr;
		TempSlot* ptr2 = (TempSlot*)(*(int*)((byte*)second + 4));
		*(int*)((byte*)second + 4) = *(int*)((byte*)first + 4);
		*(int*)((byte*)first + 4) = (int)ptr2;
	}

	/// <summary>
	/// Same header arithmetic as AssignOffsetRef: step back 16 bytes, add a reference, store the
	/// body address.
	/// </summary>
	internal unsafe static PointerOffset* AssignPointerOffset(PointerOffset* target, PointerOffset* source)
	{
		ObjectHeader* ptr = (ObjectHeader*)(*(int*)source - 16);
		*(int*)target = (int)((byte*)AddReference(ptr) + 16);
		return target;
	}

	internal unsafe static ObjectHeader* GetPointerOffsetHeader(PointerOffset* offset)
	{
		return (ObjectHeader*)(*(int*)offset - 16);
	}

	internal unsafe static void SwapCollections(ItemCollection* first, ItemCollection* second)
	{
		void* ptr = (void*)(*(int*)first);
		*(int*)first = *(int*)second;
		*(int*)second = (int)ptr;
		TempSlot* ptr2 = (TempSlot*)(*(int*)((byte*)second + 4));
		*(int*)((byte*)second + 4) = *(int*)((byte*)first + 4);
		*(int*)((byte*)first + 4) = (int)ptr2;
	}

	internal unsafe static void SwapNodeCollections(NodeCollection* first, NodeCollection* second)
	{
		void* ptr = (void*)(*(int*)first);
		*(int*)first = *(int*)second;
		*(int*)second = (int)ptr;
		TempSlot* ptr2 = (TempSlot*)(*(int*)((byte*)second + 4));
		*(int*)((byte*)second + 4) = *(int*)((byte*)first + 4);
		*(int*)((byte*)first + 4) = (int)ptr2;
	}

	internal unsafe static void SwapEntryCollections(EntryCollection* first, EntryCollection* second)
	{
		void* ptr = (void*)(*(int*)first);
		*(int*)first = *(int*)second;
		*(int*)second = (int)ptr;
		TempSlot* ptr2 = (TempSlot*)(*(int*)((byte*)second + 4));
		*(int*)((byte*)second + 4) = *(int*)((byte*)first + 4);
		*(int*)((byte*)first + 4) = (int)ptr2;
	}

	/// <summary>
	/// Capacity uses the end of storage at +12 rather than the end of the live elements at +8.
	/// </summary>
	internal unsafe static uint GetItemListCapacity(ItemList* list)
	{
		int result;
		if ((uint)(*(int*)((byte*)list + 4)) == 0)
		{
			result = 0;
		}
		else
		{
			result = *(int*)((byte*)list + 12) - *(int*)((byte*)list + 4) >> 3;
		}
		return (uint)result;
	}

	internal unsafe static uint GetItemListCount(ItemList* list)
	{
		int result;
		if ((uint)(*(int*)((byte*)list + 4)) == 0)
		{
			result = 0;
		}
		else
		{
			result = *(int*)((byte*)list + 8) - *(int*)((byte*)list + 4) >> 3;
		}
		return (uint)result;
	}

	/// <summary>
	/// Clears all three fields and then allocates exactly count slots. Start and end both point at
	/// the new block, and the capacity end is at start + count × 8. Returns false for a count of 0
	/// without allocating.
	/// </summary>
	internal unsafe static bool ReserveItemList(ItemList* list, uint count)
	{
		*(int*)((byte*)list + 4) = 0;
		*(int*)((byte*)list + 8) = 0;
		*(int*)((byte*)list + 12) = 0;
		if (count == 0)
		{
			return false;
		}
		// 536870911 × 8 = 4294967288, so any larger count would overflow a 32-bit byte size.
		if (count > 536870911U)
		{
			ThrowLengthError();
		}
		ItemSlot* ptr = AllocateItems((AssignableHandle*)list, count);
		*(int*)((byte*)list + 4) = (int)ptr;
		*(int*)((byte*)list + 8) = (int)ptr;
		*(int*)((byte*)list + 12) = (int)count * 8 + (int)ptr;
		return true;
	}

	/// <summary>
	/// Destroys each 8-byte item in the half-open range [first, last). The memory itself is not
	/// freed.
	/// </summary>
	internal unsafe static void DestroyItemRange(ItemList* list, ItemSlot* first, ItemSlot* last)
	{
		ItemSlot* ptr = first;
		if (ptr != last)
		{
			do
			{
				DestroyItem(ptr);
				ptr = (ItemSlot*)((byte*)ptr + 8);
			}
			while (ptr != last);
		}
	}

	/// <summary>
	/// Destroys every live item, frees the block and zeroes the fields. When start is null, only
	/// the fields are zeroed.
	/// </summary>
	internal unsafe static void ReleaseItemList(ItemList* list)
	{
		uint start = (uint)(*(int*)((byte*)list + 4));
		if (start != 0)
		{
			int end = *(int*)((byte*)list + 8);
			ItemSlot* item = (ItemSlot*)start;
			if ((int)item != end)
			{
				do
				{
					DestroyItem(item);
					item = (ItemSlot*)((byte*)item + 8);
				}
				while ((int)item != end);
			}
			FreeMemory((void*)(*(int*)((byte*)list + 4)));
		}
		*(int*)((byte*)list + 4) = 0;
		*(int*)((byte*)list + 8) = 0;
		*(int*)((byte*)list + 12) = 0;
	}

	internal unsafe static AllocatorView* CastAllocator(AllocatorView* view, AssignableHandle* allocator)
	{
		return view;
	}

	internal unsafe static AssignableHandle* GetAllocator(AssignableHandle* allocator)
	{
		return allocator;
	}

	internal unsafe static AssignableHandle* AssignAllocator(AssignableHandle* target, AssignableHandle* source)
	{
		return target;
	}

	internal unsafe static void DeallocateItems(AssignableHandle* allocator, ItemSlot* items, uint count)
	{
		FreeMemory(items);
	}

	/// <summary>
	/// Frees the pool, nulls it and records that it was released. A later GetObjectPool call would
	/// create a new pool, since only the null check guards creation.
	/// </summary>
	internal unsafe static void ShutdownObjectPool()
	{
		ObjectPool* ptr = objectPool;
		if (objectPool != null)
		{
			DestroyObjectPool(objectPool);
			FreeMemory(ptr);
		}
		objectPool = null;
		objectPoolReleased = true;
	}

	internal unsafe static NativeSequence* GetSegmentRef(SegmentRef* segment)
	{
		return (NativeSequence*)((byte*)segment + 4);
	}

	internal unsafe static NativeSequence* GetSegmentPosition(SegmentRef* segment, NativeSequence* position, Marker marker)
	{
		return position;
	}

	internal unsafe static void SetPointerOffset(PointerOffset* offset, ObjectHeader* header)
	{
		*(int*)offset = (int)((byte*)header + 16);
	}

	/// <summary>
	/// Builds a range pointing at the list start after checking that start does not exceed end.
	/// </summary>
	internal unsafe static ItemRange* GetItemRangeStart(ItemList* list, ItemRange* range)
	{
		ItemSlot* ptr = (ItemSlot*)(*(int*)((byte*)list + 4));
		*(int*)range = 0;
		if ((uint)ptr > (uint)(*(int*)((byte*)list + 8)))
		{
			ReportInvalidIterator();
		}
		*(int*)range = (int)list;
		*(int*)((byte*)range + 4) = (int)ptr;
		return range;
	}

	/// <summary>
	/// Builds a range pointing at the list end, using the same start-not-past-end check as
	/// GetItemRangeStart.
	/// </summary>
	internal unsafe static ItemRange* GetItemRangeEnd(ItemList* list, ItemRange* range)
	{
		ItemSlot* ptr = (ItemSlot*)(*(int*)((byte*)list + 8));
		*(int*)range = 0;
		if ((uint)(*(int*)((byte*)list + 4)) > (uint)ptr)
		{
			ReportInvalidIterator();
		}
		*(int*)range = (int)list;
		*(int*)((byte*)range + 4) = (int)ptr;
		return range;
	}

	/// <summary>
	/// Matches the element limit that ReserveItemList enforces.
	/// </summary>
	internal unsafe static uint GetItemListMaxSize(ItemList* list)
	{
		return 536870911U;
	}

	internal static void NoOpCallback()
	{
	}

	/// <summary>
	/// Allocates the fixed-size pool block and constructs it in place. A null allocation returns
	/// null without constructing anything.
	/// </summary>
	internal unsafe static ObjectPool* NewObjectPool()
	{
		ObjectPool* ptr = (ObjectPool*)AllocateMemory(2144U);
		try
		{
			if (ptr != null)
			{
				return ConstructObjectPool(ptr);
			}
			return null;
		}
		catch
		{
			// If construction throws, the raw block is freed and the exception is rethrown, so no
			// half-built pool leaks.
			FreeMemory(ptr);
			throw;
		}
	}

	internal unsafe static void* GetRawHandle(RawHandle* handle)
	{
		return handle;
	}

	/// <summary>
	/// Char counts are doubled into byte counts because a char is 2 bytes. The destination length
	/// is the buffer capacity in chars.
	/// </summary>
	internal unsafe static void CopyCharRange(char* destination, uint destinationLength, char* source, int count)
	{
		CopyMemory((void*)destination, destinationLength << 1, (void*)source, (uint)(count << 1));
	}

	internal static void ThrowOutOfMemory()
	{
		IssueComError(-2147024882);
	}

	internal unsafe static uint GetAllocatorMaxSize(AssignableHandle* allocator)
	{
		return 536870911U;
	}

	/// <summary>
	/// The item must lie within the owner's [start, end] span, and end itself is allowed. With
	/// start 0x100 and end 0x118, an item at 0x118 passes but one at 0x120 is reported.
	/// </summary>
	internal unsafe static ItemRange* InitRangeBounds(ItemRange* range, ItemSlot* item, Owner* owner)
	{
		*(int*)range = 0;
		if (owner == null || (uint)(*(int*)((byte*)owner + 4)) > (uint)item || (uint)item > (uint)(*(int*)((byte*)owner + 8)))
		{
			ReportInvalidIterator();
		}
		*(int*)range = (int)owner;
		*(int*)((byte*)range + 4) = (int)item;
		return range;
	}

	/// <summary>
	/// The owner check matches RangeEquals, but the result is the negated position comparison.
	/// </summary>
	internal unsafe static bool RangeKeyDiffers(RangeRef* first, RangeRef* second)
	{
		if (*(int*)first == 0 || *(int*)first != *(int*)second)
		{
			ReportInvalidIterator();
		}
		return *(int*)((byte*)first + 4) != *(int*)((byte*)second + 4);
	}

	/// <summary>
	/// Null-tolerant release: it destroys and frees the pool only when the pointer is non-null.
	/// </summary>
	internal unsafe static void ReleaseObjectPool(ObjectPool* pool)
	{
		if (pool != null)
		{
			DestroyObjectPool(pool);
			FreeMemory(pool);
		}
	}

	/// <summary>
	/// The pool is always destroyed and freed only when bit 0 of flags is set. Unlike
	/// ReleaseObjectPool, there is no null check.
	/// </summary>
	internal unsafe static void* ReleaseObjectPoolBlock(ObjectPool* pool, uint flags)
	{
		DestroyObjectPool(pool);
		if ((flags & 1U) != 0U)
		{
			FreeMemory(pool);
		}
		return pool;
	}

	/// <summary>
	/// Applies the same bounds rule as InitRangeBounds but fills a RangeRef.
	/// </summary>
	internal unsafe static RangeRef* InitRange(RangeRef* range, ItemSlot* item, Owner* owner)
	{
		*(int*)range = 0;
		if (owner == null || (uint)(*(int*)((byte*)owner + 4)) > (uint)item || (uint)item > (uint)(*(int*)((byte*)owner + 8)))
		{
			ReportInvalidIterator();
		}
		*(int*)range = (int)owner;
		*(int*)((byte*)range + 4) = (int)item;
		return range;
	}

	internal unsafe static bool RangeEquals(RangeRef* first, RangeRef* second)
	{
		if (*(int*)first == 0 || *(int*)first != *(int*)second)
		{
			ReportInvalidIterator();
		}
		return *(int*)((byte*)first + 4) == *(int*)((byte*)second + 4);
	}

	internal unsafe static Flag* ClearFlag(Flag* flag)
	{
		*(int*)flag = 0;
		return flag;
	}

	internal unsafe static NodeRef* GetNodeRefSelf(NodeRef* node)
	{
		return node;
	}

	internal unsafe static NodeRef** CastToNodeRefPointer(ItemHandle* handle)
	{
		return (NodeRef**)handle;
	}

	internal unsafe static NodeRef* GetNodeRefIdentity(NodeRef* node)
	{
		return node;
	}

	/// <summary>
	/// Copies the node's field at +4 into the iterator's position and stores the node itself as the
	/// owner.
	/// </summary>
	internal unsafe static NodeRef.NodeIterator* AssignNodeIterator(NodeRef.NodeIterator* iterator, NodeRef* node)
	{
		*(int*)((byte*)iterator + 4) = *(int*)((byte*)node + 4);
		*(int*)iterator = (int)node;
		return iterator;
	}

	internal unsafe static NodeRef.NodeIterator* CastToNodeIterator(ItemHandle* handle)
	{
		return (NodeRef.NodeIterator*)handle;
	}

	internal unsafe static ListRef* GetListRefSelf(ListRef* list)
	{
		return list;
	}

	internal unsafe static ListRef** CastToListRefPointer(ItemHandle* handle)
	{
		return (ListRef**)handle;
	}

	internal unsafe static ListRef* GetListRefIdentity(ListRef* list)
	{
		return list;
	}

	/// <summary>
	/// Fills the iterator the same way as AssignNodeIterator: the list's field at +4 becomes the
	/// position and the list becomes the owner.
	/// </summary>
	internal unsafe static ListRef.ListIterator* AssignListIterator(ListRef.ListIterator* iterator, ListRef* list)
	{
		*(int*)((byte*)iterator + 4) = *(int*)((byte*)list + 4);
		*(int*)iterator = (int)list;
		return iterator;
	}

	internal unsafe static ListRef.ListIterator* CastToListIterator(ItemHandle* handle)
	{
		return (ListRef.ListIterator*)handle;
	}

	/// <summary>
	/// This and the similar helpers below return null whatever their arguments, so callers receive
	/// no node, link or bound from them.
	/// </summary>
	internal unsafe static QueueRef* GetNullNodeLink(NodeArray* array)
	{
		return null;
	}

	internal unsafe static QueueNode* GetNullQueueNode(QueueRef* queue)
	{
		return null;
	}

	internal unsafe static Marker* GetNullPosition(NodeArray* array, int index)
	{
		return null;
	}

	internal unsafe static QueueLink* GetNullQueueLink(QueueNode* node, Marker* marker)
	{
		return null;
	}

	internal unsafe static IndexRef* GetNullIndex(NodeArray** array, LookupKey key)
	{
		return null;
	}

	internal unsafe static IndexNode* GetNullIndexNode(IndexRef* index)
	{
		return null;
	}

	internal unsafe static TreeRef* GetNullTree(NodeArray** array, LookupKey key)
	{
		return null;
	}

	internal unsafe static TreeNode* GetNullTreeNode(IndexNode* node, TreeRef* tree)
	{
		return null;
	}

	internal unsafe static NodeLink* GetNullNodeLinkInfo(QueueLink* link, TreeNode* node)
	{
		return null;
	}

	/// <summary>
	/// Stores only the array. The marker argument is not used.
	/// </summary>
	internal unsafe static ColumnRef* AssignColumnRef(ColumnRef* column, NodeArray* array, Marker* marker)
	{
		*(int*)column = (int)array;
		return column;
	}

	internal unsafe static RowRef* GetNullRowRef(NodeArray* array)
	{
		return null;
	}

	internal unsafe static RowBound* GetNullRowBound(NodeArray* array, Marker* marker)
	{
		return null;
	}

	/// <summary>
	/// The bound argument takes no part in the comparison. Only the owner check and the position at
	/// +4 matter.
	/// </summary>
	internal unsafe static bool RowHandleEquals(ItemHandle* first, ItemHandle* second, RowBound* bound)
	{
		if (*(int*)first == 0 || *(int*)first != *(int*)second)
		{
			ReportInvalidIterator();
		}
		return *(int*)((byte*)first + 4) == *(int*)((byte*)second + 4);
	}

	internal unsafe static CellRef* GetNullCellRef(RecordArray* array)
	{
		return null;
	}

	internal unsafe static CellArray* GetNullCellArray(CellRef* cell)
	{
		return null;
	}

	internal unsafe static Marker* GetNullCellPosition(RecordArray* array, int index)
	{
		return null;
	}

	internal unsafe static CellNode* GetNullCellNode(CellArray* cells, Marker* marker)
	{
		return null;
	}

	internal unsafe static TableRef* GetNullTableRef(RecordArray** array, LookupKey key)
	{
		return null;
	}

	internal unsafe static TableNode* GetNullTableNode(TableRef* table)
	{
		return null;
	}

	internal unsafe static TableBound* GetNullTableBound(RecordArray** array, LookupKey key)
	{
		return null;
	}

	internal unsafe static TableLink* GetNullTableLink(TableNode* node, TableBound* bound)
	{
		return null;
	}

	internal unsafe static TableLinkInfo* GetNullTableLinkInfo(CellNode* node, TableLink* link)
	{
		return null;
	}

	/// <summary>
	/// Like AssignColumnRef, it keeps the array and ignores the marker.
	/// </summary>
	internal unsafe static CursorRef* AssignCursorRef(CursorRef* cursor, RecordArray* array, Marker* marker)
	{
		*(int*)cursor = (int)array;
		return cursor;
	}

	internal unsafe static CursorInfo* GetNullCursorInfo(RecordArray* array)
	{
		return null;
	}

	internal unsafe static CursorBound* GetNullCursorBound(RecordArray* array, Marker* marker)
	{
		return null;
	}

	/// <summary>
	/// Follows the same rule as RowHandleEquals, and the bound argument is likewise unused.
	/// </summary>
	internal unsafe static bool CursorHandleEquals(ItemHandle* first, ItemHandle* second, CursorBound* bound)
	{
		if (*(int*)first == 0 || *(int*)first != *(int*)second)
		{
			ReportInvalidIterator();
		}
		return *(int*)((byte*)first + 4) == *(int*)((byte*)second + 4);
	}
}
