using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public sealed partial class ColumnSet : ReadOptions, IDisposable
{
    /// <summary>
    /// Removes this table's entry, keyed by object_id, from the shared resource registry.
    /// </summary>
    private void ReleaseHandle()
    {
        resources.RemoveHandle( object_id );
    }

    public string SchemaName
    {
        get
        {
            return schema_name;
        }
    }

    public string TableName
    {
        get
        {
            return table_name;
        }
    }

    public string FullName
    {
        get
        {
            return full_name;
        }
    }

    public int ObjectId
    {
        get
        {
            return object_id;
        }
    }

    public bool IsSystemObject
    {
        [return: MarshalAs( UnmanagedType.U1 )]
        get
        {
            return is_system;
        }
    }

    public bool IsPartitioned
    {
        [return: MarshalAs( UnmanagedType.U1 )]
        get
        {
            return is_partitioned;
        }
    }

    public bool HasLobData
    {
        [return: MarshalAs( UnmanagedType.U1 )]
        get
        {
            return has_lob_data;
        }
    }

    public bool IsDropped
    {
        [return: MarshalAs( UnmanagedType.U1 )]
        get
        {
            return is_dropped;
        }
    }

    public bool IsHeap
    {
        [return: MarshalAs( UnmanagedType.U1 )]
        get
        {
            return is_heap;
        }
    }

    public bool HasSparseColumns
    {
        [return: MarshalAs( UnmanagedType.U1 )]
        get
        {
            return has_sparse_columns;
        }
    }

    /// <summary>
    /// Computed by the data source on every read, not stored, so repeated calls may cost a query
    /// each.
    /// </summary>
    public ulong RowCount
    {
        get
        {
            return ( resources as IDataSource ).GetRowCount( this );
        }
    }

    public sealed override string ToString()
    {
        return full_name;
    }

    public Dictionary<int, ColumnMetadata>.KeyCollection ColumnIds
    {
        get
        {
            return columns.Keys;
        }
    }

    public Dictionary<int, ColumnMetadata>.ValueCollection Columns
    {
        get
        {
            return columns.Values;
        }
    }

    /// <summary>
    /// Keys are column ids rather than positions, so gaps in the ids are possible and any missing
    /// key throws.
    /// </summary>
    public ColumnMetadata this[ int index ]
    {
        get
        {
            if ( columns.ContainsKey( index ) )
            {
                return columns[ index ];
            }

            throw new IndexOutOfRangeException( String.Format( "Column {0} is out of range.", index ) );
        }
    }

    internal NativeResourceBase Resources
    {
        get
        {
            return resources;
        }
    }

    /// <summary>
    /// The handle is released only on explicit disposal; the finalizer path leaves the registry
    /// untouched.
    /// </summary>
    protected void Dispose3( [ MarshalAs( UnmanagedType.U1 ) ] bool disposing )
    {
        if ( disposing )
        {
            ReleaseHandle();
        }
    }

    public void Dispose()
    {
        Dispose3( true );
        GC.SuppressFinalize( this );
    }

    static ColumnSet()
    {
        UnknownName = "UNKNOWN";
    }
}
