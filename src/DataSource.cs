/*
 * Wraps a connection manager and a set of sources. On construction it writes each source through
 * BulkWriter and keeps the counts in a native result block, which is reached through a native
 * command pointer. Tables are listed from the server's metadata and handed out as ColumnSet
 * handles keyed by object id. Context and buffer allocation are passed to the connection. Disposal
 * frees the command before the base class releases its own resources.
 */
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;

public sealed partial class DataSource : NativeResourceBase, IDataSource
{
    private ConnectionManager connection;

    private unsafe NativeCommand* command;

    private ConnectionSource[] sources;

    /// <summary>
    /// Opens each source's database on the manager's connection. The command's result counts the
    /// sources opened (ResultKind) and the tables they hold (ResultCount).
    /// </summary>
    private unsafe DataSource(ConnectionManager manager, ConnectionSource[] sources)
    {
        connection = manager;
        this.sources = sources;
        int tables = 0;
        foreach (ConnectionSource source in sources)
        {
            // Rows.Count of each returned table is summed; for example, two sources giving 3 and 5
            // rows store 8.
            tables += BulkWriter.Write(manager, source.Server, source.Database).Rows.Count;
        }
        // The result block holds the source count as a short at offset 0 and the total as an int
        // at offset 4. The (short) cast keeps only the low 16 bits of Length.
        NativeResult* result = (NativeResult*)Module1.AllocateMemory((uint)sizeof(NativeResult));
        *(short*)result = (short)sources.Length;
        *(int*)((byte*)result + 4) = tables;
        // The command's first word points at the result, and ResultKind and ResultCount read
        // through it.
        command = (NativeCommand*)Module1.AllocateMemory((uint)sizeof(NativeCommand));
        *(NativeResult**)command = result;
    }

    internal ConnectionSource[] Sources
    {
        get { return sources; }
    }

    /// <summary>
    /// The tables of the sources, each made once and kept by object id until it is disposed.
    /// </summary>
    public ColumnSet[] GetTables()
    {
        List<ColumnSet> tables = new List<ColumnSet>();
        foreach (ConnectionSource source in sources)
        {
            foreach (DataRow row in connection.Server.Tables(source.Database).Rows)
            {
                // The row must carry an int object_id, or the unboxing cast throws.
                int objectId = (int)row["object_id"];
                // The factory lambda reads the table's columns in a separate Columns query for the
                // same database and object id.
                tables.Add((ColumnSet)GetHandle(objectId, () => new ColumnSet(this, source.Database, row, connection.Server.Columns(source.Database, objectId))));
            }
        }
        return tables.ToArray();
    }

    public ulong GetRowCount(ColumnSet table)
    {
        // The count is queried from the server on every call; nothing is cached.
        return connection.Server.RowCount(table.Database, table.ObjectId);
    }

    /// <summary>
    /// A data source's context and session are its connection's own kind.
    /// </summary>
    internal override unsafe NativeCounter* AllocateContext(NativeCounter* counter)
    {
        return connection.AllocateContext(counter);
    }

    internal override unsafe NativeToken* AllocateBuffer(NativeToken* token)
    {
        return connection.AllocateBuffer(token);
    }

    public ConnectionManager Connection
    {
        get { return connection; }
    }

    public override SourceSchema Schema
    {
        get { return DisposableGuard.Create(); }
    }

    public override unsafe short ResultKind
    {
        // Dereferences command, so this is only valid before disposal sets it to null.
        get { return Module1.GetResultKind(*(NativeResult**)command); }
    }

    public override unsafe int ResultCount
    {
        get { return Module1.GetResultCount(*(NativeResult**)command); }
    }

    public DataReader CreateReader(ReadOptions options)
    {
        return new RecordReader(this, options);
    }

    internal static DataSource Create(ConnectionManager manager, ConnectionSource[] sources)
    {
        return new DataSource(manager, sources);
    }

    /// <summary>
    /// Both paths free the command first. The finally block makes sure the base class still
    /// releases its resources even if that step throws.
    /// </summary>
    protected sealed override void DisposeResources(bool disposing)
    {
        if (disposing)
        {
            try
            {
                ReleaseCommand();
            }
            finally
            {
                base.DisposeResources(true);
            }
        }
        else
        {
            try
            {
                FinalizeCommand();
            }
            finally
            {
                base.DisposeResources(false);
            }
        }
    }

    private unsafe void FinalizeCommand()
    {
        NativeCommand* current = command;
        if (current != null)
        {
            Module1.DestroyCommand(current);
            Module1.DeleteObject(current);
        }
        // Clearing the field makes a second disposal free nothing.
        command = null;
    }

    private unsafe void ReleaseCommand()
    {
        NativeCommand* current = command;
        if (current != null)
        {
            Module1.DestroyCommand(current);
            Module1.DeleteObject(current);
        }
        command = null;
    }
}
