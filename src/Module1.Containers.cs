using System;
using System.Runtime.InteropServices;
using System.Threading;

internal partial class Module1
{
	internal unsafe static ObjectPool* objectPool;

	internal static bool objectPoolReleased;

	/// <summary>
	/// A native wide string is 28 bytes: its characters sit inline from +4 while the capacity at
	/// +24 is below 8, and in a separate block whose pointer is at +4 otherwise.
	/// </summary>
	internal unsafe static char* GetWideCString(NativeSequence* sequence)
	{
		if ((uint)(*(int*)((byte*)sequence + 24)) < 8U)
		{
			return (char*)((byte*)sequence + 4);
		}
		return (char*)(*(int*)((byte*)sequence + 4));
	}

	/// <summary>
	/// Locks the mutex word (0 free, 1 held), spinning and then yielding while another holder has it.
	/// </summary>
	internal unsafe static void LockMutex(td* mutex)
	{
		SpinWait spin = default(SpinWait);
		while (Interlocked.CompareExchange(ref *(int*)mutex, 1, 0) != 0)
		{
			spin.SpinOnce();
		}
	}

	internal unsafe static void UnlockMutex(td* mutex)
	{
		Volatile.Write(ref *(int*)mutex, 0);
	}

	/// <summary>
	/// Frees the GC handle kept in a 32-bit word.
	/// </summary>
	internal static void FreeGCHandle(uint handle)
	{
		((GCHandle)new IntPtr((int)handle)).Free();
	}

	/// <summary>
	/// Adds one reference to the count and returns the new count.
	/// </summary>
	internal unsafe static int IncrementCount(int* count)
	{
		return Interlocked.Increment(ref *count);
	}

	internal static void ThrowInvalidIterator()
	{
		ReportInvalidIterator();
	}

	internal static void ReportInvalidIterator()
	{
		throw new InvalidOperationException("The iterator is not valid for this container.");
	}

	internal static void ThrowLengthError()
	{
		throw new ArgumentOutOfRangeException("count", "The container would grow past its maximum size.");
	}

	internal static void ThrowTable76TooLong()
	{
		ThrowLengthError();
	}

	internal static void ThrowTable32TooLong()
	{
		ThrowLengthError();
	}

	internal static void ThrowTable32BTooLong()
	{
		ThrowLengthError();
	}

	internal static void ThrowTable28TooLong()
	{
		ThrowLengthError();
	}

	internal static void ThrowTableIntTooLong()
	{
		ThrowLengthError();
	}

	/// <summary>
	/// Raises the failure code as its exception, which carries the code in HResult.
	/// </summary>
	internal static void IssueComError(int code)
	{
		throw Marshal.GetExceptionForHR(code) ?? new COMException(null, code);
	}

	internal static void IssueError(int code)
	{
		IssueComError(code);
	}

	internal unsafe static byte* AllocateBufferStorage(NativeHeader* header, uint size)
	{
		return (byte*)AllocateMemory(size);
	}

	/// <summary>
	/// Copy-constructs a 76-byte buffer: the byte count at +0 and the small-buffer header at +4.
	/// Up to 64 bytes stay inline.
	/// </summary>
	internal unsafe static void CopyConstructBuffer(NativeRange* target, NativeRange* source)
	{
		uint length = (uint)(*(int*)source);
		NativeHeader* header = (NativeHeader*)((byte*)target + 4);
		AllocateSmallBuffer(header, length > 64U ? length : 64U);
		Buffer.MemoryCopy((void*)(*(int*)((byte*)source + 4)), (void*)(*(int*)header), length, length);
		*(int*)target = (int)length;
	}

	/// <summary>
	/// Destroys the 76-byte buffers in [first, last): only a capacity above 64 has its own block.
	/// </summary>
	internal unsafe static void DestroyBufferRange(NativeBuffer* first, NativeBuffer* last, NativeStub* allocator, k5 tag)
	{
		for (NativeBuffer* item = first; item != last; item = (NativeBuffer*)((byte*)item + 76))
		{
			NativeHeader* header = (NativeHeader*)((byte*)item + 4);
			if (64U < (uint)(*(int*)((byte*)header + 4)))
			{
				FreeHeapBlock((void*)(*(int*)header));
			}
		}
	}

	/// <summary>
	/// Swaps two small-buffer headers (data pointer, capacity, 64 inline bytes). A data pointer
	/// aimed at its own inline area is re-aimed at the inline area of its new header.
	/// </summary>
	internal unsafe static void SwapHeaders(NativeHeader* first, NativeHeader* second)
	{
		bool firstInline = *(int*)first == (int)((byte*)first + 8);
		bool secondInline = *(int*)second == (int)((byte*)second + 8);
		byte* saved = stackalloc byte[72];
		Buffer.MemoryCopy(first, saved, 72, 72);
		Buffer.MemoryCopy(second, first, 72, 72);
		Buffer.MemoryCopy(saved, second, 72, 72);
		if (secondInline)
		{
			*(int*)first = (int)((byte*)first + 8);
		}
		if (firstInline)
		{
			*(int*)second = (int)((byte*)second + 8);
		}
	}

	internal unsafe static NativeBuffer* AllocateItems(NativeStub* allocator, uint count)
	{
		return (NativeBuffer*)AllocateMemory(count * 76U);
	}

	internal unsafe static Bucket32* AllocateItems(NativeSlot* allocator, uint count)
	{
		return (Bucket32*)AllocateMemory(count * 32U);
	}

	internal unsafe static Slot32* AllocateItems(NativeTicket* allocator, uint count)
	{
		return (Slot32*)AllocateMemory(count * 32U);
	}

	internal unsafe static NativeSequence* AllocateItems(NativeCell* allocator, uint count)
	{
		return (NativeSequence*)AllocateMemory(count * 28U);
	}

	internal unsafe static int* AllocateItems(NativeGuard* allocator, uint count)
	{
		return (int*)AllocateMemory(count * 4U);
	}

	/// <summary>
	/// Copy-constructs a tree set of ints (comparator word, head node at +4, size at +8). Nodes
	/// are 20 bytes: left, parent, right, value at +12, colour at +16 (1 black) and nil flag at +17.
	/// </summary>
	internal unsafe static void CopyConstructIntSet(List* target, List* source)
	{
		*(int*)target = *(int*)source;
		byte* head = (byte*)AllocateMemory(20U);
		*(int*)head = (int)head;
		*(int*)(head + 4) = (int)head;
		*(int*)(head + 8) = (int)head;
		head[16] = 1;
		head[17] = 1;
		*(int*)((byte*)target + 4) = (int)head;
		*(int*)((byte*)target + 8) = 0;
		byte* sourceHead = (byte*)(*(int*)((byte*)source + 4));
		byte* root = CloneTreeBranch((byte*)(*(int*)(sourceHead + 4)), head, sourceHead, head);
		*(int*)(head + 4) = (int)root;
		if (root != head)
		{
			byte* node = root;
			while (*(int*)node != (int)head)
			{
				node = (byte*)(*(int*)node);
			}
			*(int*)head = (int)node;
			node = root;
			while (*(int*)(node + 8) != (int)head)
			{
				node = (byte*)(*(int*)(node + 8));
			}
			*(int*)(head + 8) = (int)node;
		}
		*(int*)((byte*)target + 8) = *(int*)((byte*)source + 8);
	}

	private unsafe static byte* CloneTreeBranch(byte* node, byte* parent, byte* sourceHead, byte* head)
	{
		if (node == sourceHead)
		{
			return head;
		}
		byte* copy = (byte*)AllocateMemory(20U);
		*(int*)(copy + 4) = (int)parent;
		*(int*)(copy + 12) = *(int*)(node + 12);
		copy[16] = node[16];
		copy[17] = 0;
		*(int*)copy = (int)CloneTreeBranch((byte*)(*(int*)node), copy, sourceHead, head);
		*(int*)(copy + 8) = (int)CloneTreeBranch((byte*)(*(int*)(node + 8)), copy, sourceHead, head);
		return copy;
	}

	internal unsafe static void DestroyManagedBuffer(NativeCommand* command)
	{
		DestroyCommand(command);
	}

	internal unsafe static void DisposeObject(Disposable* disposable)
	{
		DestroyDisposable(disposable);
	}

	/// <summary>
	/// A string's length in bytes, kept in the word just before its characters.
	/// </summary>
	internal unsafe static uint GetStringByteLength(uint text)
	{
		if (text == 0)
		{
			return 0;
		}
		return *(uint*)(text - 4);
	}

	/// <summary>
	/// Makes a string of byteLength bytes copied from source (left zero if source is 0): a length
	/// word, the bytes, then a zero terminator. Returns its characters.
	/// </summary>
	internal unsafe static char* CopyStringData(int source, uint byteLength)
	{
		byte* block = (byte*)AllocateMemory(byteLength + 6U);
		if (block == null)
		{
			return null;
		}
		*(uint*)block = byteLength;
		if (source != 0)
		{
			Buffer.MemoryCopy((void*)source, block + 4, byteLength, byteLength);
		}
		return (char*)(block + 4);
	}

	private unsafe static void FreeStringData(int text)
	{
		if (text != 0)
		{
			FreeMemory((void*)(text - 4));
		}
	}

	/// <summary>
	/// Copies a 16-byte variant (type at +0, value at +8) after clearing the target, and returns
	/// an HRESULT. Strings are duplicated, interfaces get a reference, by-reference values are
	/// copied as they are, and arrays and records held by value are refused (DISP_E_BADVARTYPE).
	/// </summary>
	internal unsafe static int CopyVariant(VariantValue* target, VariantValue* source)
	{
		if (target == source)
		{
			return 0;
		}
		ushort type = *(ushort*)source;
		if ((type & 0x4000) == 0 && ((type & 0x2000) != 0 || type == 36))
		{
			return -2147352568;
		}
		ClearVariant(target);
		Buffer.MemoryCopy(source, target, 16, 16);
		int value = *(int*)((byte*)source + 8);
		if (type == 8)
		{
			int copy = (int)CopyStringData(value, GetStringByteLength((uint)value));
			*(int*)((byte*)target + 8) = copy;
			if (value != 0 && copy == 0)
			{
				*(short*)target = 0;
				return -2147024882;
			}
		}
		else if ((type == 9 || type == 13) && value != 0)
		{
			int* vtable = (int*)(*(int*)value);
			((delegate* unmanaged[Stdcall]<void*, uint>)(void*)vtable[1])((void*)value);
		}
		return 0;
	}

	private unsafe static void ClearVariant(VariantValue* variant)
	{
		ushort type = *(ushort*)variant;
		int value = *(int*)((byte*)variant + 8);
		if (type == 8)
		{
			FreeStringData(value);
		}
		else if ((type == 9 || type == 13) && value != 0)
		{
			int* vtable = (int*)(*(int*)value);
			((delegate* unmanaged[Stdcall]<void*, uint>)(void*)vtable[2])((void*)value);
		}
		*(short*)variant = 0;
	}

	/// <summary>
	/// Copies byteCount bytes into a destination of destinationSize bytes; a copy that does not
	/// fit throws ArgumentOutOfRangeException.
	/// </summary>
	internal unsafe static void CopyMemory(void* destination, uint destinationSize, void* source, uint byteCount)
	{
		Buffer.MemoryCopy(source, destination, destinationSize, byteCount);
	}

	/// <summary>
	/// A string header is 16 bytes with the reference count at +12 and its characters (2 bytes
	/// each, length at +4) from +16. A negative count marks a locked string: the new holder gets
	/// its own copy with one reference instead of sharing it.
	/// </summary>
	internal unsafe static ObjectHeader* AddReference(ObjectHeader* header)
	{
		int* references = (int*)((byte*)header + 12);
		if (*references >= 0)
		{
			Interlocked.Increment(ref *references);
			return header;
		}
		int length = *(int*)((byte*)header + 4);
		uint bytes = (uint)(length + 1) * 2U;
		ObjectHeader* copy = (ObjectHeader*)AllocateMemory(16U + bytes);
		*(int*)copy = *(int*)header;
		*(int*)((byte*)copy + 4) = length;
		*(int*)((byte*)copy + 8) = length;
		*(int*)((byte*)copy + 12) = 1;
		Buffer.MemoryCopy((byte*)header + 16, (byte*)copy + 16, bytes, bytes);
		return copy;
	}

	/// <summary>
	/// Drops one reference from a string header's count (header offset 12); the last one frees
	/// the header block that starts 12 bytes before the count.
	/// </summary>
	internal unsafe static void DecrementReference(int* references)
	{
		if (Interlocked.Decrement(ref *references) <= 0)
		{
			FreeMemory((byte*)references - 12);
		}
	}

	/// <summary>
	/// Items are 8-byte shared pointers: the object at +0 and its count block at +4 (vtable with
	/// destroy and delete-self, use count at +4, weak count at +8).
	/// </summary>
	private unsafe static void SharedCountIncrement(int counts)
	{
		if (counts != 0)
		{
			Interlocked.Increment(ref *(int*)(counts + 4));
		}
	}

	private unsafe static void SharedCountRelease(int counts)
	{
		if (counts != 0 && Interlocked.Decrement(ref *(int*)(counts + 4)) == 0)
		{
			int* vtable = (int*)(*(int*)counts);
			((delegate* unmanaged[Thiscall]<void*, void>)(void*)vtable[0])((void*)counts);
			if (Interlocked.Decrement(ref *(int*)(counts + 8)) == 0)
			{
				((delegate* unmanaged[Thiscall]<void*, void>)(void*)vtable[1])((void*)counts);
			}
		}
	}

	internal unsafe static void DestroyItem(ItemSlot* item)
	{
		SharedCountRelease(*(int*)((byte*)item + 4));
	}

	/// <summary>
	/// Assigns [first, last) over the live items from destination on and returns the end of the
	/// assigned items.
	/// </summary>
	internal unsafe static ItemSlot* CopyItems(ItemSlot* first, ItemSlot* last, ItemSlot* destination)
	{
		for (; first != last; first = (ItemSlot*)((byte*)first + 8), destination = (ItemSlot*)((byte*)destination + 8))
		{
			int counts = *(int*)((byte*)first + 4);
			SharedCountIncrement(counts);
			int previous = *(int*)((byte*)destination + 4);
			*(int*)destination = *(int*)first;
			*(int*)((byte*)destination + 4) = counts;
			SharedCountRelease(previous);
		}
		return destination;
	}

	/// <summary>
	/// Copy-constructs [first, last) into raw storage from destination on and returns its end.
	/// </summary>
	internal unsafe static ItemSlot* ConstructItems(ItemList* list, ItemSlot* first, ItemSlot* last, ItemSlot* destination)
	{
		for (; first != last; first = (ItemSlot*)((byte*)first + 8), destination = (ItemSlot*)((byte*)destination + 8))
		{
			int counts = *(int*)((byte*)first + 4);
			*(int*)destination = *(int*)first;
			*(int*)((byte*)destination + 4) = counts;
			SharedCountIncrement(counts);
		}
		return destination;
	}

	/// <summary>
	/// Destroys every item and moves the end back to the start; the storage is kept.
	/// </summary>
	internal unsafe static void EraseItems(ItemList* list)
	{
		ItemSlot* first = (ItemSlot*)(*(int*)((byte*)list + 4));
		DestroyItemRange(list, first, (ItemSlot*)(*(int*)((byte*)list + 8)));
		*(int*)((byte*)list + 8) = (int)first;
	}

	internal unsafe static ItemSlot* AllocateItems(AssignableHandle* allocator, uint count)
	{
		return (ItemSlot*)AllocateMemory(count * 8U);
	}

	/// <summary>
	/// The pool caches up to 534 free blocks: the count at +0, the capacity at +4 and the block
	/// pointers from +8 (8 + 534 * 4 = 2144 bytes).
	/// </summary>
	internal unsafe static ObjectPool* ConstructObjectPool(ObjectPool* pool)
	{
		*(int*)pool = 0;
		*(int*)((byte*)pool + 4) = 534;
		new Span<byte>((byte*)pool + 8, 2136).Clear();
		return pool;
	}

	internal unsafe static void DestroyObjectPool(ObjectPool* pool)
	{
		int count = *(int*)pool;
		int* blocks = (int*)((byte*)pool + 8);
		for (int index = 0; index < count; index++)
		{
			FreeMemory((void*)blocks[index]);
			blocks[index] = 0;
		}
		*(int*)pool = 0;
	}

	/// <summary>
	/// Builds the pool and schedules its teardown at exit. A pool already torn down is built
	/// again, and the released flag cleared, so a late user still gets one.
	/// </summary>
	internal unsafe static void CreateObjectPool()
	{
		objectPool = NewObjectPool();
		objectPoolReleased = false;
		RegisterNativeCallback();
	}

	internal static void OnNativeExit()
	{
		ShutdownObjectPool();
	}

	internal unsafe static void RegisterExitHandler(delegate*<void> handler)
	{
		RegisterAtExit(handler);
	}
}
