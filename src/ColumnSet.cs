/*
 * Holds one table's catalog description. The constructor copies the table row's fields and turns
 * each row of the column table into a NullColumnValue keyed by column id; after that the getters
 * only read those fields. Lookups by column id go through the indexer, which GetColumn also uses,
 * so an unknown id ends in IndexOutOfRangeException. The row count is not stored but asked of the
 * resources object on every read, and disposal removes this table's object id from that same
 * object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;

public sealed partial class ColumnSet : ReadOptions, IDisposable
{
    /// <summary>
    /// Schema name used when the catalog row has none; the static constructor sets it before any
    /// instance is built.
    /// </summary>
    private static string UnknownName;

    private NativeResourceBase resources;
    private string database;
    private int object_id;
    private string schema_name;
    private string table_name;
    private string full_name;
    private bool is_system;
    private bool is_partitioned;
    private bool has_lob_data;
    private bool is_dropped;
    private bool is_heap;
    private bool has_sparse_columns;
    /// <summary>
    /// Maps column id to metadata. Ids need not be contiguous, and a Dictionary does not promise
    /// any enumeration order, so callers that need id order sort the keys.
    /// </summary>
    private Dictionary<int, ColumnMetadata> columns = new Dictionary<int, ColumnMetadata>();

    /// <summary>
    /// A table as the server's catalog gives it, with its columns keyed by column id. A table
    /// without a schema is named under UnknownName.
    /// </summary>
    internal ColumnSet( NativeResourceBase source, string databaseName, DataRow table, DataTable tableColumns )
    {
        resources = source;
        database = databaseName;
        object_id = ( int ) table[ "object_id" ];
        // The as-cast turns a DBNull or null schema into UnknownName: schema null with name orders
        // gives full_name UNKNOWN.orders. The other fields use direct casts, so a DBNull in any of
        // them throws InvalidCastException.
        schema_name = table[ "schema_name" ] as string ?? UnknownName;
        table_name = ( string ) table[ "name" ];
        full_name = schema_name + "." + table_name;
        is_system = ( bool ) table[ "is_ms_shipped" ];
        is_partitioned = ( bool ) table[ "is_partitioned" ];
        has_lob_data = ( bool ) table[ "has_lob_data" ];
        is_heap = ( bool ) table[ "is_heap" ];
        has_sparse_columns = ( bool ) table[ "has_sparse_columns" ];
        // The row index becomes the column's ordinal while column_id is the key, so ids 1, 4, 7 in
        // rows 0, 1, 2 get ordinals 0, 1, 2. Add throws ArgumentException if two rows share an id.
        for ( int index = 0; index < tableColumns.Rows.Count; index++ )
        {
            DataRow column = tableColumns.Rows[ index ];
            int columnId = ( int ) column[ "column_id" ];
            // max_length arrives as short and precision and scale as byte; the NullColumnValue
            // constructor widens them to int.
            columns.Add( columnId, new NullColumnValue( columnId, index, ( string ) column[ "name" ], ( string ) column[ "type_name" ],
                ( byte ) column[ "system_type_id" ], ( int ) column[ "user_type_id" ], ( short ) column[ "max_length" ],
                ( byte ) column[ "precision" ], ( byte ) column[ "scale" ], ( bool ) column[ "is_nullable" ], ( int ) column[ "collation_id" ] ) );
        }
    }

    internal string Database
    {
        get
        {
            return database;
        }
    }

    internal override ColumnMetadata GetColumn( int columnId )
    {
        return this[ columnId ];
    }

    /// <summary>
    /// Removes the entry registered under this table's object id from the resources object; only
    /// Dispose3 calls it.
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
    /// Not cached: each read asks the resources object, which must implement IDataSource, so the
    /// value can change between reads.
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
    /// The parameter is a column id, not a position: with ids 1 and 3, this[2] throws.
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
    /// Work happens only on the disposing path, where the handle is released.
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
