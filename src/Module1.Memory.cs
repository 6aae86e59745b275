using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// The engine's heap: AllocateMemory and AllocateHeapBlock take a block of the given size, and
	/// FreeMemory, FreeHeapBlock, DeleteObject and DeleteNative give one back. A null block is
	/// skipped.
	/// </summary>
	internal unsafe static void* AllocateMemory(uint size)
	{
		return NativeMemory.AllocZeroed(size == 0U ? 1U : size);
	}

	internal unsafe static void* AllocateHeapBlock(uint size)
	{
		return AllocateMemory(size);
	}

	internal unsafe static void FreeMemory(void* block)
	{
		NativeMemory.Free(block);
	}

	internal unsafe static void FreeHeapBlock(void* block)
	{
		NativeMemory.Free(block);
	}

	internal unsafe static void DeleteObject(void* block)
	{
		NativeMemory.Free(block);
	}

	internal unsafe static void DeleteNative(void* block)
	{
		NativeMemory.Free(block);
	}

	/// <summary>
	/// A context counter holds its Handle4 in its first word, and the Handle4 holds a GCHandle to
	/// the managed connection. Releasing frees both and clears the word.
	/// </summary>
	internal unsafe static void FreeContext(NativeCounter* counter)
	{
		Handle4* context = *(Handle4**)counter;
		if (context != null)
		{
			GCHandle.FromIntPtr(*(IntPtr*)context).Free();
			FreeMemory(context);
			*(Handle4**)counter = null;
		}
	}

	internal unsafe static void SetContext(NativeCounter* counter, Handle4* context)
	{
		if (*(Handle4**)counter != context)
		{
			FreeContext(counter);
			*(Handle4**)counter = context;
		}
	}

	internal unsafe static void ReleaseCounter(NativeCounter* counter)
	{
		FreeContext(counter);
	}

	/// <summary>
	/// A session token holds its session record in its first word.
	/// </summary>
	internal unsafe static void FreeSession(NativeToken* token)
	{
		FreeMemory(*(RawPointer**)token);
		*(RawPointer**)token = null;
	}

	internal unsafe static void SetSession(NativeToken* token, RawPointer* session)
	{
		if (*(RawPointer**)token != session)
		{
			FreeSession(token);
			*(RawPointer**)token = session;
		}
	}

	internal unsafe static void ReleaseToken(NativeToken* token)
	{
		FreeSession(token);
	}

	/// <summary>
	/// A data source's command holds its result in its first word: the count of sources as a
	/// short at 0 and the count of tables as an int at 4.
	/// </summary>
	internal unsafe static short GetResultKind(NativeResult* result)
	{
		return *(short*)result;
	}

	internal unsafe static int GetResultCount(NativeResult* result)
	{
		return *(int*)((byte*)result + 4);
	}

	internal unsafe static void DestroyCommand(NativeCommand* command)
	{
		FreeMemory(*(NativeResult**)command);
		*(NativeResult**)command = null;
	}

	/// <summary>
	/// Each of these handles holds its object in its first word; destroying one releases what
	/// that word holds and clears it, and DeleteObject then frees the handle itself.
	/// </summary>
	internal unsafe static void DestroyNativeBlock(NativeBlock* block)
	{
		FreeMemory(*(NativeRow**)block);
		*(NativeRow**)block = null;
	}

	/// <summary>
	/// A cursor only points at a record that its column owns.
	/// </summary>
	internal unsafe static void DestroyBufferHandle(NativeBufferHandle* handle)
	{
		*(NativeBuffer**)handle = null;
	}

	/// <summary>
	/// A file handle shares its table as a shared pointer: releasing it drops one use.
	/// </summary>
	internal unsafe static void DestroyFileHandle(NativeFileHandle* handle)
	{
		ReleaseSharedPointer(handle);
		*(NativeTable**)handle = null;
	}

	internal unsafe static void DestroyDescriptor(NativeDescriptor* descriptor)
	{
		FreeGCHandle((IntPtr*)descriptor);
	}

	internal unsafe static void DestroySessionCore(NativeSessionCore* core)
	{
		FreeGCHandle((IntPtr*)core);
	}

	private unsafe static void FreeGCHandle(IntPtr* slot)
	{
		if (*slot != IntPtr.Zero)
		{
			GCHandle.FromIntPtr(*slot).Free();
			*slot = IntPtr.Zero;
		}
	}

	/// <summary>
	/// A value's record is null when it has no pointer to bytes at 8.
	/// </summary>
	internal unsafe static bool IsRecordNull(NativeBuffer* record)
	{
		return *(byte**)((byte*)record + 8) == null;
	}

	/// <summary>
	/// A copyable handle holds a GCHandle in its first word; a copy gets a GCHandle of its own to
	/// the same object, so each copy is destroyed on its own.
	/// </summary>
	internal unsafe static void CopyHandleData(CopyableHandle* target, CopyableHandle* source)
	{
		if (target != source)
		{
			DestroyHandleData(target);
			if (*(IntPtr*)source != IntPtr.Zero)
			{
				*(IntPtr*)target = GCHandle.ToIntPtr(GCHandle.Alloc(GCHandle.FromIntPtr(*(IntPtr*)source).Target));
			}
		}
	}

	internal unsafe static void DestroyHandleData(CopyableHandle* handle)
	{
		FreeGCHandle((IntPtr*)handle);
	}

	/// <summary>
	/// The reader's buffer is a shared pointer, an object and its count block, like an item slot.
	/// </summary>
	internal unsafe static void DestroyBuffer3(NativeBuffer3* buffer)
	{
		DestroyItem((ItemSlot*)buffer);
	}

	/// <summary>
	/// The cache core holds, as an int, a table of GC handles kept as ints, one for each kind of
	/// value: each handle is freed, then the table.
	/// </summary>
	internal unsafe static void DestroyCacheCore(NativeCacheCore* cache)
	{
		ValueHandleTable* handles = (ValueHandleTable*)(*(int*)cache);
		if (handles != null)
		{
			for (int offset = 0; offset < sizeof(ValueHandleTable); offset += 4)
			{
				uint handle = (uint)(*(int*)((byte*)handles + offset));
				if (handle != 0U)
				{
					FreeGCHandle(handle);
				}
			}
			FreeMemory(handles);
			*(int*)cache = 0;
		}
	}

	internal unsafe static void DestroySequence(NativeSequence* sequence)
	{
		DestroyWideString(sequence);
	}

	/// <summary>
	/// Shutting the engine down runs now, last first, the teardown that its parts registered to run
	/// at exit.
	/// </summary>
	internal static void ShutdownNative()
	{
		RunExitHandlers();
	}
}
