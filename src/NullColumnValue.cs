/*
 * Describes one column of a table with the values the catalog supplies. Fields outside the public
 * constructor's parameters, such as the offsets, null bit and the sparse and dropped flags, keep
 * their defaults. A private constructor builds one shared empty column, named NULL with every
 * number zero and every flag false; the static constructor creates it once and Instance returns
 * it. Getters only read fields, except DataType, which chooses between the two type ids, and
 * CollationName, which resolves the collation id on each call.
 */
using System;
using System.Runtime.InteropServices;

public sealed partial class NullColumnValue : ColumnMetadata, IDisposable
{
    private static string NullName;
    private static NullColumnValue instance;

    private int column_id;
    private int ordinal;
    private string name;
    private string type_name;
    private bool is_nullable;
    private bool is_computed;
    private byte system_type_id;
    private int user_type_id;
    private int max_length;
    private int precision;
    private int leaf_offset;
    private int null_bit;
    private int scale;
    private int column_offset;
    private int variable_index;
    private int partition_ordinal;
    private int collation_id;
    private bool is_sparse;
    private bool is_filestream;
    private bool is_rowguid;
    private bool is_dropped;

    /// <summary>
    /// A column as the server's catalog gives it; what the catalog does not give stays at its
    /// default.
    /// </summary>
    internal NullColumnValue( int columnId, int columnOrdinal, string columnName, string typeName, byte systemTypeId, int userTypeId, int maxLength, int columnPrecision, int columnScale, bool isNullable, int collationId )
    {
        column_id = columnId;
        ordinal = columnOrdinal;
        name = columnName;
        type_name = typeName;
        system_type_id = systemTypeId;
        user_type_id = userTypeId;
        max_length = maxLength;
        precision = columnPrecision;
        scale = columnScale;
        is_nullable = isNullable;
        collation_id = collationId;
    }

    public override string GetName()
    {
        return name;
    }

    public int ColumnId
    {
        get
        {
            return column_id;
        }
    }

    public int Ordinal
    {
        get
        {
            return ordinal;
        }
    }

    public string Name
    {
        get
        {
            return name;
        }
    }

    public string TypeName
    {
        get
        {
            return type_name;
        }
    }

    /// <summary>
    /// U1 marshals the bool as a single byte when this getter is reached from unmanaged code.
    /// </summary>
    public bool IsNullable
    {
        [return: MarshalAs( UnmanagedType.U1 )]
        get
        {
            return is_nullable;
        }
    }

    public bool IsComputed
    {
        [return: MarshalAs( UnmanagedType.U1 )]
        get
        {
            return is_computed;
        }
    }

    /// <summary>
    /// The user type id wins whenever it differs from the system type id. System 10 with user 10
    /// gives (TokenKind)10; system 10 with user 300 gives (TokenKind)300, a value that names no
    /// TokenKind member.
    /// </summary>
    public TokenKind DataType
    {
        get
        {
            int userType;
            byte systemType = system_type_id;
            userType = user_type_id;
            if ( systemType != userType )
            {
                return ( TokenKind ) userType;
            }

            return ( TokenKind ) systemType;
        }
    }

    public int SystemTypeId
    {
        get
        {
            return system_type_id;
        }
    }

    public int UserTypeId
    {
        get
        {
            return user_type_id;
        }
    }

    public int MaxLength
    {
        get
        {
            return max_length;
        }
    }

    public int Precision
    {
        get
        {
            return precision;
        }
    }

    public int Scale
    {
        get
        {
            return scale;
        }
    }

    public int ColumnOffset
    {
        get
        {
            return column_offset;
        }
    }

    public int CollationId
    {
        get
        {
            return collation_id;
        }
    }

    /// <summary>
    /// Not stored: every read asks the object returned by DisposableGuard.Create to resolve
    /// collation_id.
    /// </summary>
    public string CollationName
    {
        get
        {
            return DisposableGuard.Create().GetCollationName( collation_id );
        }
    }

    /// <summary>
    /// Sets every field to its default except name and type_name, which take NullName.
    /// </summary>
    private NullColumnValue()
    {
        column_id = 0;
        ordinal = 0;
        name = NullName;
        type_name = NullName;
        is_nullable = false;
        is_computed = false;
        system_type_id = 0;
        user_type_id = 0;
        max_length = 0;
        precision = 0;
        leaf_offset = 0;
        null_bit = 0;
        scale = 0;
        column_offset = 0;
        variable_index = 0;
        partition_ordinal = 0;
        collation_id = 0;
        is_sparse = false;
        is_filestream = false;
        is_rowguid = false;
        is_dropped = false;
    }

    internal static NullColumnValue Instance
    {
        get
        {
            return instance;
        }
    }

    protected void Dispose2( [ MarshalAs( UnmanagedType.U1 ) ] bool disposing )
    {
    }

    public void Dispose()
    {
        Dispose2( true );
        GC.SuppressFinalize( this );
    }

    /// <summary>
    /// Order matters: NullName must be assigned before the instance is built, or the shared
    /// column's names would be null.
    /// </summary>
    static NullColumnValue()
    {
        NullName = "NULL";
        instance = new NullColumnValue();
    }
}
