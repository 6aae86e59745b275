using System;

public sealed partial class DbValue : DbObjectBase, IDisposable
{
    /// <summary>
    /// ThreadStatic gives each thread its own cache, so it is not shared across threads.
    /// </summary>
    [ThreadStatic]
    private static NativeCache cache;

    private static string NullText = "NULL";

    private static string InvalidValueText = "NULL/*INVALID VALUE*/";

    private readonly NativeBuffer2 buffer;

    private ColumnMetadata column;

    private RecordCollection records;

    private object value;

    private bool isNull;

    public static bool NotEquals(DbValue i, DbValue j)
    {
        return !AreEqual(i, j);
    }

    public bool IsNull
    {
        get { return isNull; }
    }

    public ColumnMetadata Column
    {
        get { return column; }
    }

    public object GetValue()
    {
        return value;
    }

    /// <summary>
    /// The pointer belongs to buffer and is invalid after Dispose.
    /// </summary>
    internal unsafe NativeRow* GetBufferPointer()
    {
        return buffer.GetNativePointer();
    }

    internal RecordCollection Records
    {
        get { return records; }
    }

    /// <summary>
    /// Only the managed buffer is released here. The finalizer path does nothing because buffer is
    /// a managed object with its own cleanup.
    /// </summary>
    protected void DisposeCore(bool disposing)
    {
        if (disposing)
        {
            ((IDisposable)buffer).Dispose();
        }
    }

    public void Dispose()
    {
        DisposeCore(true);
        GC.SuppressFinalize(this);
    }
}
