using System;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Threading;
using SelsaRen.Recover;

internal partial class Module1
{
    /// <summary>
    /// Returns the result of IsStringEmpty on the same pointer, viewed as a NativeIterator.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CheckFlag(FilesystemPath* state)
    {
        return IsStringEmpty((NativeIterator*)state);
    }

    /// <summary>
    /// Hands the record to DestroyWideString as a NativeSequence; it has no use after this call.
    /// </summary>
    internal static unsafe void ReleaseNative(PackedRecord* record)
    {
        DestroyWideString((NativeSequence*)record);
    }

    /// <summary>
    /// Copies the handle word from source to target. When that word is non-zero, it also calls
    /// IncrementCount on the field 48 bytes into the handle. A zero handle is copied with no other
    /// effect.
    /// </summary>
    [SpecialName]
    internal static unsafe bkc* AssignHandle(bkc* target, bkc* source)
    {
        int handle = *(int*)source;
        *(int*)target = handle;
        if (handle != 0)
        {
            IncrementCount((int*)(handle + 48));
        }
        return target;
    }

    /// <summary>
    /// Clears two 32-bit words, 8 bytes in all. Returns the same pointer so the call can be
    /// chained.
    /// </summary>
    internal static unsafe aqc* ZeroInit(aqc* value)
    {
        *(int*)value = 0;
        *(int*)((nint)value + 4) = 0;
        return value;
    }

    /// <summary>
    /// Calls IncrementCount on the field at offset 48 of the block, the same offset AssignHandle
    /// uses.
    /// </summary>
    internal static unsafe void AddSlotReference(a12* block)
    {
        IncrementCount((int*)((nint)block + 48));
    }

    internal static unsafe void AddSlotReference(atw* buffer)
    {
        IncrementCount((int*)((nint)buffer + 48));
    }

    internal static unsafe int IncrementHandleCount(int* handle)
    {
        return IncrementCount(handle);
    }

    [SpecialName]
    internal static unsafe NativeRef* AssignRef(NativeRef* target, NativeRef* source)
    {
        return target;
    }

    internal static unsafe void ReleaseRecordHeader(PackedRecord.PackedRecordHeader* header)
    {
        DestroyWideString((NativeSequence*)header);
    }

    [SpecialName]
    internal static unsafe FilesystemPath* CopyState(FilesystemPath* target, FilesystemPath* source)
    {
        CopyConstructString((NativeIterator*)target, (NativeIterator*)source);
        return target;
    }

    /// <summary>
    /// A zero word at offset 76 means there is no detail record, and only the base text is
    /// returned. Otherwise the detail pointer is read from that word, and its parts at offsets 0,
    /// 28 and 56 are combined with the base text.
    /// </summary>
    internal static unsafe sbyte* GetErrorText(FilesystemError* error)
    {
        if (*(int*)((nint)error + 76) == 0)
        {
            return GetSystemErrorText((SystemError*)error);
        }
        FilesystemError.a* detail = (FilesystemError.a*)*(int*)((nint)error + 76);
        return GetFilesystemErrorText(GetSystemErrorText((SystemError*)error), (FilesystemPath*)detail, (FilesystemPath*)((nint)detail + 28), (NativeIterator*)((nint)detail + 56));
    }

    internal static unsafe sbyte* GetMessageText(aym* message)
    {
        if (*(int*)((nint)message + 76) == 0)
        {
            return GetSystemErrorText((SystemError*)message);
        }
        return GetSystemErrorText((SystemError*)message);
    }

    internal static unsafe sbyte* GetStringPtr(a5n* value)
    {
        return GetCString((NativeIterator*)((nint)value + 12));
    }

    /// <summary>
    /// Returns 2 when characters 1 and 2 are ':' and '/'; for example "C:/data" gives 2. For a text
    /// starting with "//" but not "///", it returns the position of the next '/' found from index
    /// 2, provided that position is below the length. A text starting with a single '/' gives 0.
    /// Every other case returns the value stored at nposPointer, including empty text and a lone "//".
    /// </summary>
    internal static unsafe uint GetSchemeLength(NativeIterator* text, uint length)
    {
        if (length > 2u && *GetCharAt(text, 1u) == ':' && *GetCharAt(text, 2u) == '/')
        {
            return 2u;
        }
        if (length == 2u)
        {
            if (*GetCharAt(text, 0u) == '/' && *GetCharAt(text, 1u) == '/')
            {
                return *nposPointer;
            }
        }
        else if (length > 2u && *GetCharAt(text, 0u) == '/' && *GetCharAt(text, 1u) == '/' && *GetCharAt(text, 2u) != '/')
        {
            uint separator = FindChar(text, (sbyte)'/', 2u);
            uint result;
            if (separator < length)
            {
                result = separator;
            }
            else
            {
                result = *nposPointer;
            }
            return result;
        }
        else if (length == 0u)
        {
            return *nposPointer;
        }
        if (*GetCharAt(text, 0u) == '/')
        {
            return 0u;
        }
        return *nposPointer;
    }

    /// <summary>
    /// Both forward and back slashes count, so paths written either way are split alike.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsSeparator(sbyte value)
    {
        return value == '/' || value == '\\';
    }

    internal static unsafe void FreeBinding(NativeTable2* binding)
    {
        DestroyString((NativeIterator*)binding);
    }

    internal static unsafe void ReleaseStream(NativeCursor2* cursor)
    {
        ReleaseSharedPointer((NativeLayout*)cursor);
    }

    internal static unsafe void ReleaseContext(NativeRecord* record)
    {
        DestroyWideString((NativeSequence*)record);
    }

    internal static unsafe void ReleaseSession(NativeKey* key)
    {
        ReleaseSharedPointer((NativeIndex*)key);
    }

    /// <summary>
    /// Allocates 108 bytes and builds the object from the source, moved back 104 bytes to its
    /// enclosing object. If the build throws, the finally frees the memory so nothing leaks. When
    /// the allocation gives null, the result is null. On success the returned pointer is the part
    /// 104 bytes into the new object.
    /// </summary>
    internal static unsafe b9* AllocateOffset(st* source)
    {
        st* created;
        st* memory = (st*)AllocateHeapBlock(108u);
        bool constructed = false;
        try
        {
            if (memory != null)
            {
                created = CopyClonedError(memory, (st*)((nint)source - 104));
            }
            else
            {
                created = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                FreeHeapBlock(memory);
            }
        }
        if (created != null)
        {
            return (b9*)((nint)created + 104);
        }
        return null;
    }

    /// <summary>
    /// Same steps as AllocateOffset for the by type: 108 bytes, the object shifted by 104, and the
    /// memory freed if the build throws.
    /// </summary>
    internal static unsafe b9* AllocateOffsetBy(by* source)
    {
        by* created;
        by* memory = (by*)AllocateHeapBlock(108u);
        bool constructed = false;
        try
        {
            if (memory != null)
            {
                created = CopyClonedError(memory, (by*)((nint)source - 104));
            }
            else
            {
                created = null;
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                FreeHeapBlock(memory);
            }
        }
        if (created != null)
        {
            return (b9*)((nint)created + 104);
        }
        return null;
    }

    /// <summary>
    /// Wraps the native file in a stream so SqlXml reads it as it goes, without copying it first.
    /// </summary>
    internal static unsafe void SetXmlStream(ValueWriter* target, NativeFileHandle* file)
    {
        SqlXml xml = new SqlXml(new BinaryStream(file));
        WriteValue(target, xml);
    }

    /// <summary>
    /// uint.MaxValue in dllMainReason means the state is unset.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsStateSet()
    {
        return dllMainReason != uint.MaxValue;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsStateOne()
    {
        return dllMainReason == 1u;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsStateZero()
    {
        return dllMainReason == 0u;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsSecondStateSet()
    {
        return vcclritReason != uint.MaxValue;
    }

    /// <summary>
    /// True when dllMainReason is unset, when vcclritReason is set, or when dllMainReason holds a
    /// value other than 0 or 1.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsAnyStateActive()
    {
        if (dllMainReason == uint.MaxValue)
        {
            return true;
        }
        if (vcclritReason != uint.MaxValue)
        {
            return true;
        }
        return dllMainReason != 1u && dllMainReason != 0u;
    }

    internal static unsafe int KeepAliveStub(void* value)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True when there are per-process initializers and the default domain has not run them, or
    /// when there are native initializers, the default domain has not run them and the native
    /// start-up has not begun.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ShouldUnload()
    {
        return HasPerProcessInitializers() && !defaultDomainPerProcessInitialized || HasNativeInitializers() && !defaultDomainNativeInitialized && nativeStartupState == 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsShutdownRequested()
    {
        return defaultDomainEntered;
    }

    internal static void ResetDomainInitialized()
    {
        domainInitialized = 0;
    }

    internal static void ResetDomainUninitialized()
    {
        domainUninitialized = 0;
    }

    internal static void ClearIsDefaultDomain()
    {
        isDefaultDomain = false;
    }

    internal static void ResetVtableInitProgress()
    {
        vtableInitProgress = 0;
    }

    internal static void ResetNativeInitProgress()
    {
        nativeInitProgress = 0;
    }

    internal static void ResetPerProcessInitProgress()
    {
        perProcessInitProgress = 0;
    }

    internal static void ResetPerAppDomainInitProgress()
    {
        perAppDomainInitProgress = 0;
    }

    internal static unsafe void ReportInitFailure(LanguageSupport* module)
    {
        SetHandleTarget((StringHandleSlot*)module, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        InitializeDefaultDomain();
    }

    [DebuggerStepThrough]
    internal static unsafe void RegisterUnloadEvents(LanguageSupport* module)
    {
        SetHandleTarget((StringHandleSlot*)module, "The C++ module failed to load during registration for the unload events.\n");
        AddUnloadHandler(new EventHandler(OnDomainUnload));
    }

    internal static void ReleaseGuard()
    {
        RunAppDomainExitTable();
    }

    /// <summary>
    /// Runs the process exit table first. The native terminators run only once per start-up that
    /// the class constructor made, which then resets the native start-up state.
    /// </summary>
    internal static unsafe int UnloadCleanup(void* context)
    {
        RunProcessExitTable();
        defaultDomainPerProcessInitialized = false;
        if (nativeInitializedFromCctor)
        {
            RunNativeTerminators();
            nativeStartupState = 0;
            nativeInitializedFromCctor = false;
        }
        defaultDomainNativeInitialized = false;
        return 0;
    }

    /// <summary>
    /// The Exchange on domainUninitialized lets only the first unload event run the body, even if
    /// it fires more than once. Only the caller that brings loadedDomainCount to zero uninitializes
    /// the default domain.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    internal static void OnDomainUnload(object sender, EventArgs args)
    {
        if (domainInitialized != 0 && Interlocked.Exchange(ref domainUninitialized, 1) == 0)
        {
            bool last = Interlocked.Decrement(ref loadedDomainCount) == 0;
            RunAppDomainExitTable();
            if (last)
                UninitializeDefaultDomain();
        }
    }

    /// <summary>
    /// Undoes the increment made by RegisterModule. A cleanup failure is passed on together with
    /// the original error instead of hiding it.
    /// </summary>
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void OnRegistrationError(LanguageSupport* module, Exception error)
    {
        try
        {
            bool last = Interlocked.Decrement(ref loadedDomainCount) == 0;
            ReleaseGuard();
            if (last)
                UninitializeDefaultDomain();
        }
        catch (Exception cleanupError)
        {
            ThrowNestedModuleLoadException(error, cleanupError);
        }
        catch
        {
            ThrowNestedModuleLoadException(error, null);
        }
    }

    /// <summary>
    /// The stage message is stored in the handle first, so a failure reports where loading stopped.
    /// The increment and the flag are set inside a finally in a constrained region. A thread abort
    /// therefore cannot leave the count raised with the flag unset, and the catch blocks undo the
    /// increment only when it really happened.
    /// </summary>
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void RegisterModule(LanguageSupport* module)
    {
        bool registered = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetHandleTarget((StringHandleSlot*)module, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref loadedDomainCount);
                registered = true;
            }
            InitializeModule(module);
        }
        catch (Exception error)
        {
            if (registered)
                OnRegistrationError(module, error);
            ThrowModuleLoadException(GetHandleTarget((StringHandleSlot*)module), error);
        }
        catch
        {
            if (registered)
                OnRegistrationError(module, null);
            ThrowModuleLoadException(GetHandleTarget((StringHandleSlot*)module), null);
        }
    }

    internal static unsafe LanguageSupport* AllocHandleFor(LanguageSupport* module)
    {
        AllocGCHandle((StringHandleSlot*)module);
        return module;
    }

    internal static unsafe void FreeModuleHandle(LanguageSupport* module)
    {
        FreeGCHandle((StringHandleSlot*)module);
    }

    /// <summary>
    /// The GCHandle is stored as a 32-bit int, so this layout holds only while pointers are 32 bits
    /// wide.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe StringHandleSlot* AllocGCHandle(StringHandleSlot* handle)
    {
        IntPtr pointer = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        *(int*)handle = pointer.ToInt32();
        return handle;
    }

    /// <summary>
    /// Frees the handle and zeroes the slot, so the stored value is never used again as a live
    /// handle.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void FreeGCHandle(StringHandleSlot* handle)
    {
        IntPtr pointer = new IntPtr(*(int*)handle);
        GCHandle gcHandle = (GCHandle)pointer;
        gcHandle.Free();
        *(int*)handle = 0;
    }

    /// <summary>
    /// Replaces the string the handle points at; the error paths later read it back with
    /// GetHandleTarget.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe StringHandleSlot* SetHandleTarget(StringHandleSlot* handle, string target)
    {
        IntPtr pointer = new IntPtr(*(int*)handle);
        GCHandle gcHandle = (GCHandle)pointer;
        gcHandle.Target = target;
        return handle;
    }

    internal static unsafe string GetHandleTarget(StringHandleSlot* handle)
    {
        IntPtr pointer = new IntPtr(*(int*)handle);
        GCHandle gcHandle = (GCHandle)pointer;
        return ((string)gcHandle.Target);
    }

    [DebuggerStepThrough]
    internal static unsafe ValueType GetStoredValue()
    {
        if (exitLockHandle != 0)
        {
            IntPtr pointer = new IntPtr(exitLockHandle);
            return GCHandle.FromIntPtr(pointer);
        }
        return null;
    }

    [DebuggerStepThrough]
    internal static unsafe void SetStoredValue(object value)
    {
        exitLockHandle = 0;
        SetExitLock(value);
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasLock()
    {
        return GetExitLock() != null;
    }

    /// <summary>
    /// exitLockCount counts nested scopes. The first caller creates the lock object and resets the
    /// count to 0 before the shared increment, so the first scope leaves exitLockCount at 1.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe void EnsureLockObject()
    {
        if (!HasLock())
        {
            object lockObject = new object();
            exitLockHandle = 0;
            SetExitLock(lockObject);
            exitLockCount = 0;
        }
        exitLockCount = exitLockCount + 1;
    }

    /// <summary>
    /// The lock object is freed only when the last nested scope exits.
    /// </summary>
    [DebuggerStepThrough]
    internal static void ExitLockScope()
    {
        exitLockCount = exitLockCount - 1;
        if (exitLockCount == 0)
        {
            FreeExitLock();
        }
    }

    [DebuggerStepThrough]
    internal static void EnterMonitor()
    {
        System.Threading.Monitor.Enter(GetExitLock());
    }

    [DebuggerStepThrough]
    internal static void ExitMonitor()
    {
        System.Threading.Monitor.Exit(GetExitLock());
    }

    /// <summary>
    /// Returns false and takes no lock when no lock object exists. Callers should exit only when
    /// this returned true.
    /// </summary>
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterMonitor()
    {
        bool entered = false;
        if (HasLock())
        {
            System.Threading.Monitor.Enter(GetExitLock());
            entered = true;
        }
        return entered;
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitMonitor()
    {
        bool exited = false;
        if (HasLock())
        {
            System.Threading.Monitor.Exit(GetExitLock());
            exited = true;
        }
        return exited;
    }

    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool EnsureAndCheckLock()
    {
        {
            EnsureLockObject();
            return (HasLock());
        }
    }

    [DebuggerStepThrough]
    internal static void DecrementAndRelease()
    {
        exitLockCount = exitLockCount - 1;
        if (exitLockCount == 0)
            FreeExitLock();
    }

    /// <summary>
    /// 0x80 bytes give 0x20 slots of 4 bytes each. The start and current pointers both begin at the
    /// encoded block. Returns 0 when no lock object could be ensured.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe int InitEncodedPointerA()
    {
        bool flag = true;
        int retVal = 0;
        if (EnsureAndCheckLock() == flag)
        {
            IntPtr ptr2 = Marshal.AllocHGlobal(0x80);
            processExitTableBegin = (delegate*<void>*)_encode_pointer(ptr2.ToPointer());
            processExitTableEnd = processExitTableBegin;
            processExitTableSize = 0x20;
            retVal = 1;
        }
        return retVal;
    }

    /// <summary>
    /// Sets up the second table of 0x20 four-byte slots. It returns 1 whether or not the setup ran.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe int InitEncodedPointerB()
    {
        bool flag = true;
        if (EnsureAndCheckLock() == flag)
        {
            IntPtr ptr2 = Marshal.AllocHGlobal(0x80);
            appDomainExitTableBegin = (delegate*<void>*)_encode_pointer(ptr2.ToPointer());
            appDomainExitTableEnd = appDomainExitTableBegin;
            appDomainExitTableSize = 0x20;
        }
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetModuleHandleOfType()
    {
        return (typeof(bki).Module).ModuleHandle;
    }

    /// <summary>
    /// The value passed in is used as a metadata token for this module and is resolved to the
    /// method's real entry point.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveFunctionPointer(delegate*<void*> function)
    {
        ModuleHandle module = GetModuleHandleOfType();
        RuntimeMethodHandle method = module.ResolveMethodHandle((int)function);
        IntPtr functionPointer = method.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }
}
