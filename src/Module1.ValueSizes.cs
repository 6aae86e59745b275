using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal partial class Module1
{
    internal static unsafe al7* singletonAl7;
    internal static bool singletonAl7Released;

    internal static unsafe int* DfvValue;
    internal static unsafe int* DftValue;
    internal static unsafe int* DfxValue;
    internal static unsafe int* DfzValue;
    internal static unsafe int* Df1Value;

    private static unsafe int* genericCategory;
    private static unsafe int* systemCategory;

    private static readonly List<nint> exitHandlers = new List<nint>();
    private static bool exitHooked;

    internal static void InvalidParameter()
    {
        throw new ArgumentException("An invalid parameter was passed to a native helper.");
    }

    /// <summary>
    /// atexit: the handlers run once, last registered first, when the process exits.
    /// </summary>
    internal static unsafe void RegisterAtExit(delegate*<void> handler)
    {
        lock (exitHandlers)
        {
            exitHandlers.Add((nint)handler);
            if (!exitHooked)
            {
                exitHooked = true;
                AppDomain.CurrentDomain.ProcessExit += (sender, args) => RunExitHandlers();
            }
        }
    }

    private static unsafe void RunExitHandlers()
    {
        while (true)
        {
            nint handler;
            lock (exitHandlers)
            {
                if (exitHandlers.Count == 0)
                {
                    return;
                }
                handler = exitHandlers[exitHandlers.Count - 1];
                exitHandlers.RemoveAt(exitHandlers.Count - 1);
            }
            ((delegate*<void>)handler)();
        }
    }

    /// <summary>
    /// Exit handler registered by RegisterCwCallback: destroys the al7 singleton.
    /// </summary>
    internal static void CwCallback()
    {
        ResetSingletonAl7();
    }

    /// <summary>
    /// Exit handler registered by RegisterBhCallback: frees the two error category objects and
    /// clears the startup values that refer to them.
    /// </summary>
    internal static unsafe void FreeErrorCategories()
    {
        DfvValue = null;
        DftValue = null;
        DfxValue = null;
        DfzValue = null;
        Df1Value = null;
        if (genericCategory != null)
        {
            FreeMemory(genericCategory);
            genericCategory = null;
        }
        if (systemCategory != null)
        {
            FreeMemory(systemCategory);
            systemCategory = null;
        }
    }

    /// <summary>
    /// The generic error category: one shared native object, made on first use, whose word holds
    /// its category code 1.
    /// </summary>
    internal static unsafe int* GetGenericCategory()
    {
        if (genericCategory == null)
        {
            genericCategory = (int*)AllocateMemory(4u);
            *genericCategory = 1;
        }
        return genericCategory;
    }

    /// <summary>
    /// The system error category, built like GetGenericCategory with category code 2.
    /// </summary>
    internal static unsafe int* GetSystemCategory()
    {
        if (systemCategory == null)
        {
            systemCategory = (int*)AllocateMemory(4u);
            *systemCategory = 2;
        }
        return systemCategory;
    }

    /// <summary>
    /// A released singleton is made again (its released flag is cleared); CwCallback destroys it
    /// at exit.
    /// </summary>
    internal static unsafe void InitSingletonAl7()
    {
        singletonAl7Released = false;
        singletonAl7 = CreateAl7();
    }

    /// <summary>
    /// al7 (40 bytes): a set of ints at offset 0 (the List layout: head node at +4, count at +8),
    /// a gcroot at offset 12 holding the managed object that serves as its lock, and 24 zero bytes
    /// where the native critical section was.
    /// </summary>
    internal static unsafe al7* ConstructAl7(al7* value)
    {
        new Span<byte>(value, 40).Clear();
        IntSetTree.Node* head = (IntSetTree.Node*)AllocateMemory(20u);
        *(int*)head = (int)head;
        *(int*)((nint)head + 4) = (int)head;
        *(int*)((nint)head + 8) = (int)head;
        *(sbyte*)((nint)head + 16) = 1;
        *(sbyte*)((nint)head + 17) = 1;
        *(int*)((nint)value + 4) = (int)head;
        Disposable* root = (Disposable*)((nint)value + 12);
        ConstructDisposable(root);
        GCHandle handle = (GCHandle)new IntPtr(*(int*)root);
        handle.Target = new object();
        return value;
    }

    internal static unsafe void DestroyAl7(al7* value)
    {
        DestroyDisposable((Disposable*)((nint)value + 12));
        IntSetTree.Node* head = (IntSetTree.Node*)(*(int*)((nint)value + 4));
        if (head != null)
        {
            EraseSubtree((IntSetTree.Node*)(*(int*)((nint)head + 4)));
            FreeMemory(head);
        }
        *(int*)((nint)value + 4) = 0;
        *(int*)((nint)value + 8) = 0;
    }

    /// <summary>
    /// Frees a tree node and everything below it; the nil head ends each branch.
    /// </summary>
    private static unsafe void EraseSubtree(IntSetTree.Node* node)
    {
        while (*(byte*)((nint)node + 17) == 0)
        {
            EraseSubtree((IntSetTree.Node*)(*(int*)((nint)node + 8)));
            IntSetTree.Node* left = (IntSetTree.Node*)(*(int*)node);
            FreeMemory(node);
            node = left;
        }
    }

    /// <summary>
    /// set::find on the tree whose head node is at offset 4 (nodes: left 0, parent 4, right 8,
    /// key 12, nil flag 17). Returns the head when no node holds the key.
    /// </summary>
    internal static unsafe IntSetTree.Node* FindNode(List* list, int* key)
    {
        IntSetTree.Node* head = (IntSetTree.Node*)(*(int*)((nint)list + 4));
        IntSetTree.Node* result = head;
        IntSetTree.Node* node = (IntSetTree.Node*)(*(int*)((nint)head + 4));
        while (*(byte*)((nint)node + 17) == 0)
        {
            if (*(int*)((nint)node + 12) < *key)
            {
                node = (IntSetTree.Node*)(*(int*)((nint)node + 8));
            }
            else
            {
                result = node;
                node = (IntSetTree.Node*)(*(int*)node);
            }
        }
        if (result == head || *key < *(int*)((nint)result + 12))
        {
            return head;
        }
        return result;
    }

    /// <summary>
    /// al9 holds a gcroot to its managed session object in its first word.
    /// </summary>
    internal static unsafe void DestroyAl9(al9* value)
    {
        DestroyDisposable((Disposable*)value);
    }

    /// <summary>
    /// gcroot constructor: a GCHandle with no target, kept as a 32-bit int.
    /// </summary>
    internal static unsafe void ConstructDisposable(Disposable* root)
    {
        IntPtr handle = (IntPtr)GCHandle.Alloc(null);
        *(int*)root = (int)handle.ToPointer();
    }

    internal static unsafe void DestroyDisposable(Disposable* root)
    {
        if (*(int*)root != 0)
        {
            ((GCHandle)(IntPtr)(*(int*)root)).Free();
            *(int*)root = 0;
        }
    }

    /// <summary>
    /// Iterator destructors: the iterator lets go of its owner.
    /// </summary>
    internal static unsafe void ReleaseCursor(List.Cursor2* cursor)
    {
        *(int*)cursor = 0;
    }

    internal static unsafe void DetachIterator(bfx.a* iterator)
    {
        *(int*)iterator = 0;
    }

    /// <summary>
    /// Exception base destructor: the message at offset 4 is freed when the flag at offset 8 says
    /// it is owned.
    /// </summary>
    internal static unsafe void ReleaseExceptionMessage(ye* value)
    {
        if (*(int*)((nint)value + 8) != 0)
        {
            FreeMemory((void*)(*(int*)((nint)value + 4)));
            *(int*)((nint)value + 8) = 0;
        }
        *(int*)((nint)value + 4) = 0;
    }

    internal static unsafe sbyte* IteratorCString(NativeIterator* text)
    {
        return GetCString(text);
    }

    internal static unsafe void DestroyNativeIterator(NativeIterator* text)
    {
        DestroyString(text);
    }

    internal static unsafe void DestroyNativeBuffer3(NativeBuffer3* buffer)
    {
        DestroyBuffer3(buffer);
    }

    /// <summary>
    /// The count object starts with a native buffer (length 0, data 4, capacity 8, 64 inline
    /// bytes at 12); only data beyond the inline area is freed.
    /// </summary>
    internal static unsafe void DestroyNativeCount(NativeCount* count)
    {
        if (64u < (uint)(*(int*)((nint)count + 8)))
        {
            FreeMemory((void*)(*(int*)((nint)count + 4)));
        }
        *(int*)((nint)count + 4) = 0;
        *(int*)((nint)count + 8) = 0;
    }

    /// <summary>
    /// Wide string assignment (28 bytes: characters at 4, inline while capacity at 24 is below 8,
    /// otherwise a pointer at 4; length at 20). The target grows when the source does not fit.
    /// </summary>
    internal static unsafe void CopySequence(NativeSequence* target, NativeSequence* source)
    {
        if (target == source)
        {
            return;
        }
        uint length = (uint)(*(int*)((nint)source + 20));
        char* from = (uint)(*(int*)((nint)source + 24)) < 8u ? (char*)((nint)source + 4) : (char*)(*(int*)((nint)source + 4));
        uint capacity = (uint)(*(int*)((nint)target + 24));
        if (length > capacity)
        {
            if (length < 8u)
            {
                // Fits the inline characters of a target that was never given any.
                capacity = 7u;
            }
            else
            {
                uint grown = length | 7u;
                if (grown / 3u < capacity / 2u)
                {
                    grown = capacity + capacity / 2u;
                }
                char* data = (char*)AllocateMemory((grown + 1u) * 2u);
                if (capacity >= 8u)
                {
                    FreeMemory((void*)(*(int*)((nint)target + 4)));
                }
                *(int*)((nint)target + 4) = (int)data;
                capacity = grown;
            }
            *(int*)((nint)target + 24) = (int)capacity;
        }
        char* to = capacity < 8u ? (char*)((nint)target + 4) : (char*)(*(int*)((nint)target + 4));
        Buffer.MemoryCopy(from, to, (long)(capacity + 1u) * 2, (long)length * 2);
        to[length] = '\0';
        *(int*)((nint)target + 20) = (int)length;
    }

    /// <summary>
    /// Character count of a narrow string (length at offset 20), which is also its byte size.
    /// </summary>
    internal static unsafe uint GetStringByteSize(NativeIterator* text)
    {
        return (uint)(*(int*)((nint)text + 20));
    }

    /// <summary>
    /// Byte size of a wide string: two bytes per character of the length at offset 20.
    /// </summary>
    internal static unsafe uint GetWideStringByteSize(NativeSequence* text)
    {
        return (uint)(*(int*)((nint)text + 20)) * 2u;
    }

    /// <summary>
    /// The variable-length values below are a variant (index at 0, storage at 4; a negative index
    /// means the storage holds a pointer to the value) whose first kind is the in-row data and
    /// whose second is a reference to data kept outside the row. Their size is that of the in-row
    /// data, and 0 for the outside reference.
    /// </summary>
    private static unsafe void* VariantStorage(void* variant)
    {
        if (*(int*)variant < 0)
        {
            return (void*)(*(int*)((nint)variant + 4));
        }
        return (void*)((nint)variant + 4);
    }

    internal static unsafe uint GetVarBinarySize(VarBinaryValue* value)
    {
        if (ReadVariantIndex((VarBinaryVariant*)value) != 0)
        {
            return 0u;
        }
        return (uint)(*(int*)GetVarBinaryBuffer(value));
    }

    internal static unsafe uint GetVarCharSize(VarCharValue* value)
    {
        if (ReadVariantIndex((VarCharVariant*)value) != 0)
        {
            return 0u;
        }
        return GetStringByteSize((NativeIterator*)VariantStorage(value));
    }

    internal static unsafe uint GetNVarCharSize(NVarCharValue* value)
    {
        if (ReadVariantIndex((NVarCharVariant*)value) != 0)
        {
            return 0u;
        }
        return GetWideStringByteSize((NativeSequence*)VariantStorage(value));
    }

    internal static unsafe uint GetXmlSize(XmlValue* value)
    {
        if (ReadVariantIndex((XmlVariant*)value) != 0)
        {
            return 0u;
        }
        return (uint)(*(int*)GetXmlBuffer((XmlVariant*)value));
    }

    /// <summary>
    /// The in-row bytes of a binary value; asking for them while the value is kept outside the row
    /// is an error, as with a failed variant get.
    /// </summary>
    internal static unsafe NativeBuffer* GetVarBinaryBuffer(VarBinaryValue* value)
    {
        if (ReadVariantIndex((VarBinaryVariant*)value) != 0)
        {
            throw new InvalidOperationException("The binary value is not held in the row.");
        }
        return (NativeBuffer*)VariantStorage(value);
    }

    /// <summary>
    /// The in-row bytes of an xml value, which start its first kind.
    /// </summary>
    internal static unsafe NativeBuffer* GetXmlBuffer(XmlVariant* value)
    {
        if (ReadVariantIndex(value) != 0)
        {
            throw new InvalidOperationException("The xml value is not held in the row.");
        }
        return (NativeBuffer*)VariantStorage(value);
    }

    /// <summary>
    /// A sql_variant value is its raw bytes in a native buffer, whose length comes first.
    /// </summary>
    internal static unsafe uint GetSqlVariantSize(SqlVariantValue* value)
    {
        return (uint)(*(int*)value);
    }

    /// <summary>
    /// A user-defined type value: two type words, then its bytes in a native buffer at offset 8.
    /// </summary>
    internal static unsafe uint GetUdtSize(UdtValue* value)
    {
        return (uint)(*(int*)((nint)value + 8));
    }

    /// <summary>
    /// A time value: the scale byte, then 3 to 5 little-endian bytes counting units of 10^-scale
    /// seconds. Returns the time as 100-nanosecond ticks.
    /// </summary>
    internal static unsafe long ReadTimeTicks(TimeValue* value)
    {
        byte scale = *(byte*)value;
        int size = scale < 3 ? 3 : (scale < 5 ? 4 : 5);
        long units = 0L;
        for (int index = size - 1; index >= 0; index--)
        {
            units = (units << 8) | *(byte*)((nint)value + 1 + index);
        }
        for (int digits = scale; digits < 7; digits++)
        {
            units *= 10L;
        }
        return units;
    }

    internal static unsafe void DestroyCache(NativeCacheCore* cache)
    {
        DestroyCacheCore(cache);
    }
}
