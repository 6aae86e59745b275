using System;
using System.Data.SqlTypes;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using SelsaRen.Recover;

/// <summary>
/// Helpers for Module1.VariantsAndWriters.cs and Module1.ModuleLoad.cs: the native string types,
/// the boost-style variant visitors and value writer, the exception copies and texts, and the
/// module's start-up and exit state (the C++/CLI start-up: LanguageSupport, DefaultDomain,
/// CurrentDomain, AtExitLock and the onexit tables).
/// </summary>
internal partial class Module1
{
	// ---- Module start-up and exit state ----

	/// <summary>CurrentDomain: Initialized, Uninitialized and IsDefaultDomain.</summary>
	internal static int domainInitialized;
	internal static int domainUninitialized;
	internal static bool isDefaultDomain;

	/// <summary>
	/// CurrentDomain progress of the vtable, native, per-process and per-appdomain steps:
	/// 0 not started, 1 started, 2 finished.
	/// </summary>
	internal static int vtableInitProgress;
	internal static int nativeInitProgress;
	internal static int perProcessInitProgress;
	internal static int perAppDomainInitProgress;

	/// <summary>
	/// DefaultDomain: InitializedPerProcess, Entered, InitializedNative and
	/// InitializedNativeFromCCTOR.
	/// </summary>
	internal static bool defaultDomainPerProcessInitialized;
	internal static bool defaultDomainEntered;
	internal static bool defaultDomainNativeInitialized;
	internal static bool nativeInitializedFromCctor;

	/// <summary>The number of domains that have loaded the module.</summary>
	internal static int loadedDomainCount;

	/// <summary>Native start-up state: 0 uninitialized, 1 initializing, 2 initialized.</summary>
	internal static int nativeStartupState;

	/// <summary>The DllMain and vcclrit reasons; uint.MaxValue means none.</summary>
	internal static uint dllMainReason = uint.MaxValue;
	internal static uint vcclritReason = uint.MaxValue;

	/// <summary>
	/// The per-process and per-appdomain onexit tables: begin, end and slot count of each. Begin
	/// and end are encoded; each slot is a 32-bit encoded function pointer.
	/// </summary>
	internal static unsafe delegate*<void>* processExitTableBegin;
	internal static unsafe delegate*<void>* processExitTableEnd;
	internal static int processExitTableSize;
	internal static unsafe delegate*<void>* appDomainExitTableBegin;
	internal static unsafe delegate*<void>* appDomainExitTableEnd;
	internal static int appDomainExitTableSize;

	/// <summary>The exit lock: a GCHandle kept as a 32-bit int, and its reference count.</summary>
	internal static int exitLockHandle;
	internal static int exitLockCount;

	/// <summary>Points at std::string::npos.</summary>
	internal static unsafe uint* nposPointer = NewNpos();

	/// <summary>
	/// The module's initializer and terminator tables; the helpers of this library start lazily,
	/// so they hold no entries.
	/// </summary>
	private static readonly unsafe delegate*<void>[] vtableInitializers = new delegate*<void>[0];
	private static readonly unsafe delegate*<void>[] nativeInitializers = new delegate*<void>[0];
	private static readonly unsafe delegate*<void>[] perProcessInitializers = new delegate*<void>[0];
	private static readonly unsafe delegate*<void>[] perAppDomainInitializers = new delegate*<void>[0];
	private static readonly unsafe delegate*<void>[] nativeTerminators = new delegate*<void>[0];

	/// <summary>DefaultDomain hasNative and hasPerProcess: -1 true, 0 false, 2 not yet known.</summary>
	private static int hasNativeState = 2;
	private static int hasPerProcessState = 2;

	private static readonly int pointerCookie = Environment.TickCount | 1;

	private unsafe static uint* NewNpos()
	{
		uint* npos = (uint*)AllocateMemory(4u);
		*npos = uint.MaxValue;
		return npos;
	}

	internal unsafe static void* _encode_pointer(void* pointer)
	{
		return (void*)((nint)pointer ^ pointerCookie);
	}

	internal unsafe static void* _decode_pointer(void* pointer)
	{
		return (void*)((nint)pointer ^ pointerCookie);
	}

	private unsafe static bool HasEntries(delegate*<void>[] table)
	{
		foreach (delegate*<void> function in table)
		{
			if (function != null)
			{
				return true;
			}
		}
		return false;
	}

	private unsafe static void RunInitializers(delegate*<void>[] table)
	{
		foreach (delegate*<void> function in table)
		{
			if (function != null)
			{
				function();
			}
		}
	}

	/// <summary>DefaultDomain::HasNative.</summary>
	internal unsafe static bool HasNativeInitializers()
	{
		if (hasNativeState == 2)
		{
			hasNativeState = HasEntries(nativeInitializers) ? -1 : 0;
		}
		return hasNativeState == -1;
	}

	/// <summary>DefaultDomain::HasPerProcess.</summary>
	internal unsafe static bool HasPerProcessInitializers()
	{
		if (hasPerProcessState == 2)
		{
			hasPerProcessState = HasEntries(vtableInitializers) || HasEntries(perProcessInitializers) ? -1 : 0;
		}
		return hasPerProcessState == -1;
	}

	/// <summary>
	/// DefaultDomain::Initialize: runs the no-op callback in the default domain, which is the
	/// current one.
	/// </summary>
	internal unsafe static void InitializeDefaultDomain()
	{
		int result = KeepAliveStub(null);
		if (result < 0)
		{
			Marshal.ThrowExceptionForHR(result);
		}
	}

	/// <summary>
	/// LanguageSupport::_Initialize: the vtable, default-domain, native, per-process and
	/// per-appdomain steps, each naming itself in the module's message first, then the unload
	/// handler.
	/// </summary>
	internal unsafe static void InitializeModule(LanguageSupport* module)
	{
		isDefaultDomain = AppDomain.CurrentDomain.IsDefaultAppDomain();
		defaultDomainEntered = isDefaultDomain || defaultDomainEntered;
		if (!IsAnyStateActive())
		{
			throw new InvalidOperationException("The C++ module cannot be initialized under the loader lock.");
		}

		SetHandleTarget((StringHandleSlot*)module, "The C++ module failed to load during vtable initialization.\n");
		vtableInitProgress = 1;
		RunInitializers(vtableInitializers);
		vtableInitProgress = 2;

		// ShouldUnload is DefaultDomain::NeedsInitialization.
		if (ShouldUnload())
		{
			ReportInitFailure(module);
		}

		if (isDefaultDomain && !defaultDomainNativeInitialized)
		{
			SetHandleTarget((StringHandleSlot*)module, "The C++ module failed to load during native initialization.\n");
			nativeInitProgress = 1;
			defaultDomainNativeInitialized = true;
			if (nativeStartupState == 0)
			{
				nativeStartupState = 1;
				RunInitializers(nativeInitializers);
				nativeStartupState = 2;
				nativeInitializedFromCctor = true;
			}
			nativeInitProgress = 2;
		}

		if (isDefaultDomain && !defaultDomainPerProcessInitialized)
		{
			SetHandleTarget((StringHandleSlot*)module, "The C++ module failed to load during process initialization.\n");
			perProcessInitProgress = 1;
			InitEncodedPointerA();
			RunInitializers(perProcessInitializers);
			defaultDomainPerProcessInitialized = true;
			perProcessInitProgress = 2;
		}

		SetHandleTarget((StringHandleSlot*)module, "The C++ module failed to load during appdomain initialization.\n");
		perAppDomainInitProgress = 1;
		InitEncodedPointerB();
		RunInitializers(perAppDomainInitializers);
		perAppDomainInitProgress = 2;

		domainInitialized = 1;
		RegisterUnloadEvents(module);
	}

	/// <summary>ModuleUninitializer::AddHandler: the handler runs when the domain or process ends.</summary>
	internal static void AddUnloadHandler(EventHandler handler)
	{
		AppDomain.CurrentDomain.DomainUnload += handler;
		AppDomain.CurrentDomain.ProcessExit += handler;
	}

	/// <summary>DefaultDomain::UninitializeDefaultDomain, run only once the default domain was entered.</summary>
	internal unsafe static void UninitializeDefaultDomain()
	{
		if (IsShutdownRequested())
		{
			UnloadCleanup(null);
		}
	}

	/// <summary>The per-appdomain exit callback: runs that onexit table, then drops the exit lock.</summary>
	internal unsafe static void RunAppDomainExitTable()
	{
		if (appDomainExitTableSize == 0)
		{
			return;
		}
		try
		{
			RunExitTable(ref appDomainExitTableBegin, ref appDomainExitTableEnd);
		}
		finally
		{
			FreeExitTable(ref appDomainExitTableBegin, ref appDomainExitTableEnd, ref appDomainExitTableSize);
			DecrementAndRelease();
		}
	}

	/// <summary>The per-process exit callback: runs that onexit table, then drops the exit lock.</summary>
	internal unsafe static void RunProcessExitTable()
	{
		if (processExitTableSize == 0)
		{
			return;
		}
		try
		{
			RunExitTable(ref processExitTableBegin, ref processExitTableEnd);
		}
		finally
		{
			FreeExitTable(ref processExitTableBegin, ref processExitTableEnd, ref processExitTableSize);
			DecrementAndRelease();
		}
	}

	/// <summary>_cexit: runs the native terminators.</summary>
	internal unsafe static void RunNativeTerminators()
	{
		for (int index = nativeTerminators.Length - 1; index >= 0; index--)
		{
			delegate*<void> function = nativeTerminators[index];
			if (function != null)
			{
				function();
			}
		}
	}

	/// <summary>
	/// Calls the table's functions last first. A slot is cleared before its call, and the bounds
	/// are read again after each call, since a call may register more functions.
	/// </summary>
	private unsafe static void RunExitTable(ref delegate*<void>* encodedBegin, ref delegate*<void>* encodedEnd)
	{
		int* begin = (int*)_decode_pointer(encodedBegin);
		int* end = (int*)_decode_pointer(encodedEnd);
		if (begin == (int*)-1 || begin == null || end == null)
		{
			return;
		}
		int encodedNull = (int)_encode_pointer(null);
		int* savedBegin = begin;
		int* savedEnd = end;
		while (true)
		{
			while (--end >= begin && (*end == 0 || *end == encodedNull))
			{
			}
			if (end < begin)
			{
				break;
			}
			delegate*<void> function = (delegate*<void>)_decode_pointer((void*)*end);
			*end = encodedNull;
			function();
			int* newBegin = (int*)_decode_pointer(encodedBegin);
			int* newEnd = (int*)_decode_pointer(encodedEnd);
			if (newBegin != savedBegin || newEnd != savedEnd)
			{
				begin = savedBegin = newBegin;
				end = savedEnd = newEnd;
			}
		}
	}

	private unsafe static void FreeExitTable(ref delegate*<void>* encodedBegin, ref delegate*<void>* encodedEnd, ref int size)
	{
		int* begin = (int*)_decode_pointer(encodedBegin);
		if (begin != (int*)-1 && begin != null)
		{
			Marshal.FreeHGlobal((IntPtr)begin);
		}
		encodedBegin = (delegate*<void>*)_encode_pointer(null);
		encodedEnd = encodedBegin;
		size = 0;
	}

	/// <summary>ThrowModuleLoadException.</summary>
	internal static void ThrowModuleLoadException(string message, Exception innerException)
	{
		throw new FileLoadException(message, innerException);
	}

	/// <summary>ThrowNestedModuleLoadException: the cleanup failure is reported with the original error.</summary>
	internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
	{
		string message = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";
		if (nestedException != null)
		{
			message += nestedException.Message;
		}
		throw new FileLoadException(message, innerException ?? nestedException);
	}

	/// <summary>
	/// AtExitLock::_lock_Set: allocates the handle on first use, later only retargets it. A zero
	/// exitLockHandle means no handle.
	/// </summary>
	internal static void SetExitLock(object value)
	{
		if (exitLockHandle == 0)
		{
			exitLockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToInt32();
		}
		else
		{
			GCHandle handle = GCHandle.FromIntPtr(new IntPtr(exitLockHandle));
			handle.Target = value;
		}
	}

	/// <summary>AtExitLock::_lock_Get.</summary>
	internal static object GetExitLock()
	{
		if (exitLockHandle == 0)
		{
			return null;
		}
		return GCHandle.FromIntPtr(new IntPtr(exitLockHandle)).Target;
	}

	/// <summary>AtExitLock::_lock_Destruct.</summary>
	internal static void FreeExitLock()
	{
		if (exitLockHandle != 0)
		{
			GCHandle.FromIntPtr(new IntPtr(exitLockHandle)).Free();
			exitLockHandle = 0;
		}
	}

	// ---- Native strings (VC9 layout, 28 bytes) ----
	// std::string (NativeIterator, FilesystemPath) and std::wstring (NativeSequence): the 16-byte buffer or
	// the 32-bit heap pointer at +4, the length at +20 and the capacity at +24. The text is inline
	// while the capacity is below 16 bytes' worth of characters.

	private unsafe static uint InlineCapacity(int charSize)
	{
		return (uint)(16 / charSize - 1);
	}

	private unsafe static byte* StringData(void* text, int charSize)
	{
		if (*(uint*)((byte*)text + 24) <= InlineCapacity(charSize))
		{
			return (byte*)text + 4;
		}
		return (byte*)(*(int*)((byte*)text + 4));
	}

	private unsafe static void StringInit(void* text, int charSize)
	{
		*(uint*)((byte*)text + 24) = InlineCapacity(charSize);
		*(uint*)((byte*)text + 20) = 0u;
		new Span<byte>((byte*)text + 4, charSize).Clear();
	}

	private unsafe static void StringRelease(void* text, int charSize)
	{
		if (*(uint*)((byte*)text + 24) > InlineCapacity(charSize))
		{
			FreeHeapBlock((void*)(*(int*)((byte*)text + 4)));
		}
		StringInit(text, charSize);
	}

	/// <summary>Appends count characters, growing the heap block by half its capacity or more.</summary>
	private unsafe static void StringAppend(void* text, byte* data, uint count, int charSize)
	{
		uint size = *(uint*)((byte*)text + 20);
		uint capacity = *(uint*)((byte*)text + 24);
		uint maxSize = charSize == 1 ? 0xFFFFFFFEu : 0x7FFFFFFEu;
		if (count > maxSize - size)
		{
			ThrowLengthError();
		}
		uint newSize = size + count;
		if (newSize > capacity)
		{
			uint newCapacity = newSize | InlineCapacity(charSize);
			if (newCapacity < capacity + capacity / 2 && capacity + capacity / 2 <= maxSize)
			{
				newCapacity = capacity + capacity / 2;
			}
			byte* block = (byte*)AllocateHeapBlock((newCapacity + 1) * (uint)charSize);
			Buffer.MemoryCopy(StringData(text, charSize), block, (newCapacity + 1) * (uint)charSize, (size + 1) * (uint)charSize);
			if (capacity > InlineCapacity(charSize))
			{
				FreeHeapBlock((void*)(*(int*)((byte*)text + 4)));
			}
			*(int*)((byte*)text + 4) = (int)block;
			*(uint*)((byte*)text + 24) = newCapacity;
		}
		byte* target = StringData(text, charSize);
		Buffer.MemoryCopy(data, target + size * (uint)charSize, (long)count * charSize, (long)count * charSize);
		new Span<byte>(target + newSize * (uint)charSize, charSize).Clear();
		*(uint*)((byte*)text + 20) = newSize;
	}

	private unsafe static void StringAppend(NativeIterator* text, sbyte* value)
	{
		StringAppend(text, (byte*)value, (uint)MemoryMarshal.CreateReadOnlySpanFromNullTerminated((byte*)value).Length, 1);
	}

	private unsafe static void StringAppend(NativeIterator* text, string value)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(value);
		fixed (byte* data = bytes)
		{
			StringAppend(text, data, (uint)bytes.Length, 1);
		}
	}

	private unsafe static bool StringEquals(void* left, void* right, int charSize)
	{
		uint size = *(uint*)((byte*)left + 20);
		if (size != *(uint*)((byte*)right + 20))
		{
			return false;
		}
		return new ReadOnlySpan<byte>(StringData(left, charSize), (int)size * charSize).SequenceEqual(new ReadOnlySpan<byte>(StringData(right, charSize), (int)size * charSize));
	}

	/// <summary>~wstring.</summary>
	internal unsafe static void DestroyWideString(NativeSequence* text)
	{
		StringRelease(text, 2);
	}

	/// <summary>wstring copy constructor.</summary>
	internal unsafe static void CopyConstructWideString(NativeSequence* target, NativeSequence* source)
	{
		StringInit(target, 2);
		StringAppend(target, StringData(source, 2), *(uint*)((byte*)source + 20), 2);
	}

	/// <summary>~string.</summary>
	internal unsafe static void DestroyString(NativeIterator* text)
	{
		StringRelease(text, 1);
	}

	/// <summary>string copy constructor.</summary>
	internal unsafe static void CopyConstructString(NativeIterator* target, NativeIterator* source)
	{
		StringInit(target, 1);
		StringAppend(target, StringData(source, 1), *(uint*)((byte*)source + 20), 1);
	}

	/// <summary>string::c_str.</summary>
	internal unsafe static sbyte* GetCString(NativeIterator* text)
	{
		return (sbyte*)StringData(text, 1);
	}

	/// <summary>string::empty.</summary>
	internal unsafe static bool IsStringEmpty(NativeIterator* text)
	{
		return *(uint*)((byte*)text + 20) == 0u;
	}

	/// <summary>string::operator[]; a position past the length is an invalid parameter.</summary>
	internal unsafe static sbyte* GetCharAt(NativeIterator* text, uint position)
	{
		if (*(uint*)((byte*)text + 20) < position)
		{
			InvalidParameter();
		}
		return (sbyte*)StringData(text, 1) + position;
	}

	/// <summary>string::find(char, position); npos when not found.</summary>
	internal unsafe static uint FindChar(NativeIterator* text, sbyte value, uint position)
	{
		uint size = *(uint*)((byte*)text + 20);
		sbyte* data = (sbyte*)StringData(text, 1);
		for (uint index = position; index < size; index++)
		{
			if (data[index] == value)
			{
				return index;
			}
		}
		return *nposPointer;
	}

	// ---- Exceptions ----

	/// <summary>
	/// system_error::what: the runtime_error text (the string at +12), then ": " and the message
	/// of the error code at +40, kept in the string at +48. If building it fails, the plain
	/// runtime_error text is returned.
	/// </summary>
	internal unsafe static sbyte* GetSystemErrorText(SystemError* error)
	{
		NativeIterator* what = (NativeIterator*)((byte*)error + 48);
		sbyte* baseText = GetCString((NativeIterator*)((byte*)error + 12));
		if (IsStringEmpty(what))
		{
			try
			{
				StringAppend(what, baseText);
				if (!IsStringEmpty(what))
				{
					StringAppend(what, ": ");
				}
				StringAppend(what, Marshal.GetPInvokeErrorMessage(*(int*)((byte*)error + 40)));
			}
			catch (Exception)
			{
				return baseText;
			}
		}
		return GetCString(what);
	}

	/// <summary>
	/// filesystem_error::what: the base text followed by the quoted first and second paths, kept
	/// in what. If building it fails, the base text is returned.
	/// </summary>
	internal unsafe static sbyte* GetFilesystemErrorText(sbyte* baseText, FilesystemPath* path1, FilesystemPath* path2, NativeIterator* what)
	{
		try
		{
			if (IsStringEmpty(what))
			{
				StringAppend(what, baseText);
				if (!IsStringEmpty((NativeIterator*)path1))
				{
					StringAppend(what, ": \"");
					StringAppend(what, GetCString((NativeIterator*)path1));
					StringAppend(what, "\"");
				}
				if (!IsStringEmpty((NativeIterator*)path2))
				{
					StringAppend(what, ", \"");
					StringAppend(what, GetCString((NativeIterator*)path2));
					StringAppend(what, "\"");
				}
			}
			return GetCString(what);
		}
		catch (Exception)
		{
			return baseText;
		}
	}

	/// <summary>
	/// Copy-constructs a 108-byte cloned exception: the filesystem error (std::exception words,
	/// runtime_error string at +12, error code at +40, what string at +48, shared detail pointer at
	/// +76), the boost::exception part at +84 (error-info pointer at +88, thrown function, file and
	/// line) and the clone_base at +104.
	/// </summary>
	private unsafe static void CopyClonedError(byte* target, byte* source)
	{
		*(int*)target = *(int*)source;
		int doFree = *(int*)(source + 8);
		int message = *(int*)(source + 4);
		if (doFree != 0 && message != 0)
		{
			int length = MemoryMarshal.CreateReadOnlySpanFromNullTerminated((byte*)message).Length;
			byte* copy = (byte*)AllocateHeapBlock((uint)length + 1u);
			Buffer.MemoryCopy((byte*)message, copy, length + 1, length + 1);
			message = (int)copy;
		}
		*(int*)(target + 4) = message;
		*(int*)(target + 8) = doFree;
		CopyConstructString((NativeIterator*)(target + 12), (NativeIterator*)(source + 12));
		*(long*)(target + 40) = *(long*)(source + 40);
		CopyConstructString((NativeIterator*)(target + 48), (NativeIterator*)(source + 48));
		CopySharedPointer(target + 76, source + 76);
		*(int*)(target + 84) = *(int*)(source + 84);
		AssignHandle((bkc*)(target + 88), (bkc*)(source + 88));
		*(int*)(target + 92) = *(int*)(source + 92);
		*(int*)(target + 96) = *(int*)(source + 96);
		*(int*)(target + 100) = *(int*)(source + 100);
		*(int*)(target + 104) = *(int*)(source + 104);
	}

	internal unsafe static st* CopyClonedError(st* target, st* source)
	{
		CopyClonedError((byte*)target, (byte*)source);
		return target;
	}

	internal unsafe static by* CopyClonedError(by* target, by* source)
	{
		CopyClonedError((byte*)target, (byte*)source);
		return target;
	}

	// ---- Shared pointers: the object at +0, the count block at +4 (vtable, uses, weak uses) ----

	private unsafe static void CopySharedPointer(byte* target, byte* source)
	{
		*(int*)target = *(int*)source;
		int counts = *(int*)(source + 4);
		*(int*)(target + 4) = counts;
		if (counts != 0)
		{
			Interlocked.Increment(ref *(int*)(counts + 4));
		}
	}

	/// <summary>
	/// Drops one use; the last use frees the object, and the last weak use the count block.
	/// </summary>
	private unsafe static void ReleaseSharedPointer(void* pointer)
	{
		int counts = *(int*)((byte*)pointer + 4);
		if (counts == 0)
		{
			return;
		}
		if (Interlocked.Decrement(ref *(int*)(counts + 4)) == 0)
		{
			FreeHeapBlock((void*)(*(int*)pointer));
			if (Interlocked.Decrement(ref *(int*)(counts + 8)) == 0)
			{
				FreeHeapBlock((void*)counts);
			}
		}
	}

	internal unsafe static void ReleaseSharedPointer(NativeLayout* stream)
	{
        ReleaseSharedPointer((void*)stream);
	}

	internal unsafe static void ReleaseSharedPointer(NativeIndex* session)
	{
        ReleaseSharedPointer((void*)session);
	}

	/// <summary>~OutOfRowValueRef: a shared reference to a large value kept outside the row.</summary>
	internal unsafe static void ReleaseOutOfRowValue(OutOfRowValueRef* value)
	{
		ReleaseSharedPointer(value);
	}

	/// <summary>
	/// ~ByteBuffer: a byte buffer (length, data pointer, capacity, 64 inline bytes at +12); only a
	/// capacity above 64 owns a heap block.
	/// </summary>
	internal unsafe static void DestroyByteBuffer(ByteBuffer* value)
	{
		if (64u < *(uint*)((byte*)value + 8))
		{
			FreeHeapBlock((void*)(*(int*)((byte*)value + 4)));
		}
	}

	/// <summary>The small-buffer header: data pointer, capacity, 64 inline bytes.</summary>
	internal unsafe static void FreeSmallBuffer(HeaderBlock* header)
	{
		if (64u < *(uint*)((byte*)header + 4))
		{
			FreeHeapBlock((void*)(*(int*)header));
		}
	}

	/// <summary>
	/// Placement delete: called when a construction in place throws. The memory belongs to the
	/// enclosing object, so there is nothing to free.
	/// </summary>
	internal unsafe static void PlacementDelete(void* block, void* place)
	{
	}

	// ---- Variants: the index at +0 (negative for a heap backup), the content at +4 ----

	/// <summary>The visitor reached an alternative that the variant cannot hold.</summary>
	internal static void ThrowInvalidVariant()
	{
		throw new InvalidOperationException("The variant holds no valid alternative.");
	}

	private unsafe static void* VariantContent(void* variant)
	{
		if (*(int*)variant >= 0)
		{
			return (byte*)variant + 4;
		}
		return (void*)(*(int*)((byte*)variant + 4));
	}

	private unsafe static void* VisitedContent(int which, void* storage)
	{
		if (which >= 0)
		{
			return storage;
		}
		return (void*)(*(int*)storage);
	}

	private unsafe static bool SharedEquals(void* left, void* right)
	{
		return *(int*)left == *(int*)right;
	}

	private unsafe static bool BufferEquals(void* left, void* right)
	{
		uint length = *(uint*)left;
		if (length != *(uint*)right)
		{
			return false;
		}
		byte* leftData = (byte*)(*(int*)((byte*)left + 4));
		byte* rightData = (byte*)(*(int*)((byte*)right + 4));
		return new ReadOnlySpan<byte>(leftData, (int)length).SequenceEqual(new ReadOnlySpan<byte>(rightData, (int)length));
	}

	/// <summary>
	/// The equality visitor: owner refers to the comparer, which refers to the left variant. Both
	/// sides hold the same alternative: 0 a wide string, 1 a shared large value.
	/// </summary>
	internal unsafe static bool VariantEquals(int which, all* owner, void* storage, int tag, NVarCharVariant.c kind, int flag)
	{
		NVarCharVariant* left = (NVarCharVariant*)(*(int*)(*(int*)owner));
		void* right = VisitedContent(which, storage);
		if (ReadVariantIndex(left) == 0)
		{
			return StringEquals(VariantContent(left), right, 2);
		}
		return SharedEquals(VariantContent(left), right);
	}

	/// <summary>Alternatives: 0 a byte buffer, 1 a shared large value.</summary>
	internal unsafe static bool VariantEquals(int which, ku* owner, void* storage, int tag, VarBinaryVariant.c kind, int flag)
	{
		VarBinaryVariant* left = (VarBinaryVariant*)(*(int*)(*(int*)owner));
		void* right = VisitedContent(which, storage);
		if (ReadVariantIndex(left) == 0)
		{
			return BufferEquals(VariantContent(left), right);
		}
		return SharedEquals(VariantContent(left), right);
	}

	/// <summary>Alternatives: 0 a narrow string, 1 a shared large value.</summary>
	internal unsafe static bool VariantEquals(int which, abq* owner, void* storage, int tag, VarCharVariant.b kind, int flag)
	{
		VarCharVariant* left = (VarCharVariant*)(*(int*)(*(int*)owner));
		void* right = VisitedContent(which, storage);
		if (ReadVariantIndex(left) == 0)
		{
			return StringEquals(VariantContent(left), right, 1);
		}
		return SharedEquals(VariantContent(left), right);
	}

	/// <summary>Alternatives: 0 a byte buffer, 1 a shared large value.</summary>
	internal unsafe static bool VariantEquals(int which, blx* owner, void* storage, int tag, XmlVariant.b kind, int flag)
	{
		XmlVariant* left = (XmlVariant*)(*(int*)(*(int*)owner));
		void* right = VisitedContent(which, storage);
		if (ReadVariantIndex(left) == 0)
		{
			return BufferEquals(VariantContent(left), right);
		}
		return SharedEquals(VariantContent(left), right);
	}

	// ---- The value writer: a GCHandle (32-bit) whose target receives the managed value ----

	private unsafe static void SetWriterValue(ValueWriter* writer, object value)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)writer);
		handle.Target = value;
	}

	private unsafe static DateTime ReadDate(byte* value)
	{
		int days = value[0] | value[1] << 8 | value[2] << 16;
		return new DateTime(1, 1, 1).AddDays(days);
	}

	/// <summary>date: a 3-byte day number from 0001-01-01.</summary>
	internal unsafe static void WriteValue(ValueWriter* writer, DateValue* value)
	{
		SetWriterValue(writer, ReadDate((byte*)value));
	}

	/// <summary>datetime2: the date, then the time at +3.</summary>
	internal unsafe static void WriteValue(ValueWriter* writer, DateTime2Value* value)
	{
		SetWriterValue(writer, ReadDate((byte*)value).AddTicks(ReadTimeTicks((TimeValue*)((byte*)value + 3))));
	}

	/// <summary>time.</summary>
	internal unsafe static void WriteValue(ValueWriter* writer, TimeValue* value)
	{
		SetWriterValue(writer, TimeSpan.FromTicks(ReadTimeTicks(value)));
	}

	/// <summary>datetimeoffset: the UTC datetime2, then the offset in minutes at +9.</summary>
	internal unsafe static void WriteValue(ValueWriter* writer, DateTimeOffsetValue* value)
	{
		DateTime utc = ReadDate((byte*)value).AddTicks(ReadTimeTicks((TimeValue*)((byte*)value + 3)));
		TimeSpan offset = TimeSpan.FromMinutes(*(short*)((byte*)value + 9));
		SetWriterValue(writer, new DateTimeOffset(utc.Add(offset), offset));
	}

	/// <summary>smalldatetime: minutes since midnight, then days since 1900-01-01.</summary>
	internal unsafe static void WriteValue(ValueWriter* writer, SmallDateTimeValue* value)
	{
		DateTime day = new DateTime(1900, 1, 1).AddDays(*(ushort*)((byte*)value + 2));
		SetWriterValue(writer, day.AddMinutes(*(ushort*)value));
	}

	internal unsafe static void WriteValue(ValueWriter* writer, long value)
	{
		SetWriterValue(writer, value);
	}

	internal unsafe static void WriteValue(ValueWriter* writer, bool value)
	{
		SetWriterValue(writer, value);
	}

	internal unsafe static void WriteValue(ValueWriter* writer, int value)
	{
		SetWriterValue(writer, value);
	}

	internal unsafe static void WriteValue(ValueWriter* writer, short value)
	{
		SetWriterValue(writer, value);
	}

	/// <summary>money: ten-thousandths, the high 32 bits first.</summary>
	internal unsafe static void WriteValue(ValueWriter* writer, MoneyValue* value)
	{
		long units = (long)*(int*)value << 32 | *(uint*)((byte*)value + 4);
		SetWriterValue(writer, units / 10000m);
	}

	/// <summary>datetime: 1/300 second ticks since midnight, then days since 1900-01-01.</summary>
	internal unsafe static void WriteValue(ValueWriter* writer, DateTimeValue* value)
	{
		DateTime day = new DateTime(1900, 1, 1).AddDays(*(int*)((byte*)value + 4));
		SetWriterValue(writer, day.AddTicks(*(uint*)value * TimeSpan.TicksPerSecond / 300));
	}

	/// <summary>uniqueidentifier.</summary>
	internal unsafe static void WriteValue(ValueWriter* writer, UniqueIdentifierValue* value)
	{
		SetWriterValue(writer, new Guid(new ReadOnlySpan<byte>(value, 16)));
	}

	internal unsafe static void WriteValue(ValueWriter* writer, NativeSequence* value)
	{
		SetWriterValue(writer, new string((char*)StringData(value, 2), 0, *(int*)((byte*)value + 20)));
	}

	/// <summary>Binary data, copied out of the byte buffer.</summary>
	internal unsafe static void WriteValue(ValueWriter* writer, ByteBuffer* value)
	{
		byte[] bytes = new ReadOnlySpan<byte>((byte*)(*(int*)((byte*)value + 4)), *(int*)value).ToArray();
		SetWriterValue(writer, bytes);
	}

	internal unsafe static void WriteValue(ValueWriter* writer, SqlXml value)
	{
		SetWriterValue(writer, value);
	}

	/// <summary>
	/// A large value kept outside the row is written as a stream over its own file handle, which
	/// shares the reference and is released when the stream is disposed.
	/// </summary>
	internal unsafe static void WriteOutOfRowValue(OutOfRowValueRef* value, ValueWriter* writer)
	{
		NativeFileHandle* file = (NativeFileHandle*)AllocateMemory(8u);
		CopySharedPointer((byte*)file, (byte*)value);
		SetWriterValue(writer, new SqlBytes(new BinaryStream(file)));
	}
}
