// Stand-in for SQL Server, which these machines lack. A server is a folder named by the
// connection's Data Source; each database is one file <database>.xml in it, a System.Data DataSet
// written with its schema: each DataTable is a table, each DataColumn a column, each DataRow a row.
// master.xml holds the server's own tables: logins (name, password, sysadmin), components (name,
// logon) and collations (id, name). Every answer is read from those files.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;

/// <summary>
/// An error as the server reports it, with SQL Server's error number.
/// </summary>
internal sealed class SqlServerException : Exception
{
    public const int ServerNotFound = 53;
    public const int CannotOpenDatabase = 4060;
    public const int LoginFailed = 18456;
    public const int PermissionDenied = 15247;
    public const int UnknownLogon = 15007;

    public readonly int Number;

    public SqlServerException(int number, string message) : base(message)
    {
        Number = number;
    }
}

/// <summary>
/// An open connection to the stand-in server, made from the connection string the library built.
/// </summary>
internal sealed class SqlServerConnection
{
    private readonly string folder;
    private readonly string database;
    private readonly bool sysadmin;

    private SqlServerConnection(string folder, string database, bool sysadmin)
    {
        this.folder = folder;
        this.database = database;
        this.sysadmin = sysadmin;
    }

    public string Database
    {
        get { return database; }
    }

    public bool IsSysadmin
    {
        get { return sysadmin; }
    }

    /// <summary>
    /// Integrated security is accepted as a sysadmin; a SQL login must stand in master's logins
    /// with the same password.
    /// </summary>
    public static SqlServerConnection Open(string connectionString)
    {
        DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
        builder.ConnectionString = connectionString;
        string folder = Setting(builder, "Data Source");
        if (folder == null || !Directory.Exists(folder))
        {
            throw new SqlServerException(SqlServerException.ServerNotFound, string.Format("The server '{0}' was not found or was not accessible.", folder));
        }
        string database = Setting(builder, "Initial Catalog") ?? "master";
        DataTable logins = Load(folder, "master").Tables["logins"];
        bool sysadmin = true;
        string integrated = Setting(builder, "Integrated Security");
        if (integrated == null || !(integrated.Equals("SSPI", StringComparison.OrdinalIgnoreCase) || integrated.Equals("true", StringComparison.OrdinalIgnoreCase)))
        {
            string user = Setting(builder, "User ID");
            DataRow login = Find(logins, "name", user);
            if (login == null || !Equals(login["password"], Setting(builder, "Password") ?? string.Empty))
            {
                throw new SqlServerException(SqlServerException.LoginFailed, string.Format("Login failed for user '{0}'.", user));
            }
            sysadmin = login["sysadmin"] is bool && (bool)login["sysadmin"];
        }
        SqlServerConnection connection = new SqlServerConnection(folder, database, sysadmin);
        connection.Load(database);
        return connection;
    }

    public bool HasDatabase(string name)
    {
        return name != null && File.Exists(PathOf(folder, name));
    }

    /// <summary>
    /// The server's collations by id.
    /// </summary>
    public Dictionary<int, string> Collations()
    {
        Dictionary<int, string> names = new Dictionary<int, string>();
        foreach (DataRow row in Load("master").Tables["collations"].Rows)
        {
            names[Convert.ToInt32(row["id"])] = (string)row["name"];
        }
        return names;
    }

    /// <summary>
    /// The catalog of a database's tables: object_id, schema_name, name, is_ms_shipped,
    /// is_partitioned, has_lob_data, is_heap, has_sparse_columns. A table's object id is a hash of
    /// its database's and its own name, so ids differ across databases as SQL Server's mostly do.
    /// </summary>
    public DataTable Tables(string name)
    {
        DataTable catalog = new DataTable("tables");
        catalog.Columns.Add("object_id", typeof(int));
        catalog.Columns.Add("schema_name", typeof(string));
        catalog.Columns.Add("name", typeof(string));
        catalog.Columns.Add("is_ms_shipped", typeof(bool));
        catalog.Columns.Add("is_partitioned", typeof(bool));
        catalog.Columns.Add("has_lob_data", typeof(bool));
        catalog.Columns.Add("is_heap", typeof(bool));
        catalog.Columns.Add("has_sparse_columns", typeof(bool));
        foreach (DataTable table in Load(name).Tables)
        {
            bool lob = false;
            foreach (DataRow column in Columns(table).Rows)
            {
                lob |= (short)column["max_length"] == -1;
            }
            catalog.Rows.Add(ObjectId(name, table.TableName), "dbo", table.TableName, name == "master", false, lob, table.PrimaryKey.Length == 0, false);
        }
        return catalog;
    }

    /// <summary>
    /// The catalog of a table's columns: column_id, name, system_type_id, user_type_id, type_name,
    /// max_length, precision, scale, is_nullable, collation_id. A column's msprop column_id,
    /// user_type_id or collation_id, where the file sets one, stands for the catalog's own.
    /// </summary>
    public DataTable Columns(string name, int objectId)
    {
        return Columns(Table(name, objectId));
    }

    public List<object[]> Rows(string name, int objectId)
    {
        List<object[]> rows = new List<object[]>();
        foreach (DataRow row in Table(name, objectId).Rows)
        {
            object[] values = row.ItemArray;
            for (int index = 0; index < values.Length; index++)
            {
                if (values[index] == DBNull.Value)
                {
                    values[index] = null;
                }
            }
            rows.Add(values);
        }
        return rows;
    }

    public ulong RowCount(string name, int objectId)
    {
        return (ulong)Table(name, objectId).Rows.Count;
    }

    /// <summary>
    /// The components installed on the server, with their logons.
    /// </summary>
    public Dictionary<string, string> Components()
    {
        Dictionary<string, string> components = new Dictionary<string, string>();
        foreach (DataRow row in Load("master").Tables["components"].Rows)
        {
            components[(string)row["name"]] = row["logon"] as string;
        }
        return components;
    }

    /// <summary>
    /// Installs a component under a logon; a null logon is the server's default. Only a sysadmin
    /// may, and a given logon must be one of the server's logins, with its password.
    /// </summary>
    public void RequireSysadmin()
    {
        if (!sysadmin)
        {
            throw new SqlServerException(SqlServerException.PermissionDenied, "User does not have permission to perform this action.");
        }
    }

    public void Install(string component, string logon, string password)
    {
        RequireSysadmin();
        DataSet master = Load("master");
        if (logon != null)
        {
            DataRow login = Find(master.Tables["logins"], "name", logon);
            if (login == null || !Equals(login["password"], password ?? string.Empty))
            {
                throw new SqlServerException(SqlServerException.UnknownLogon, string.Format("'{0}' is not a valid login or you do not have permission.", logon));
            }
        }
        DataTable components = master.Tables["components"];
        DataRow row = Find(components, "name", component) ?? components.Rows.Add(component);
        row["logon"] = (object)logon ?? DBNull.Value;
        Save("master", master);
    }

    public void Uninstall(string component)
    {
        RequireSysadmin();
        DataSet master = Load("master");
        DataRow row = Find(master.Tables["components"], "name", component);
        if (row != null)
        {
            row.Delete();
            Save("master", master);
        }
    }

    private DataTable Table(string name, int objectId)
    {
        foreach (DataTable table in Load(name).Tables)
        {
            if (ObjectId(name, table.TableName) == objectId)
            {
                return table;
            }
        }
        throw new SqlServerException(208, string.Format("Invalid object id {0}.", objectId));
    }

    private static int ObjectId(string database, string table)
    {
        uint hash = 2166136261;
        foreach (char character in database + "." + table)
        {
            hash = (hash ^ character) * 16777619;
        }
        return (int)(hash & 0x7FFFFFFF);
    }

    private DataTable Columns(DataTable table)
    {
        DataTable catalog = new DataTable("columns");
        catalog.Columns.Add("column_id", typeof(int));
        catalog.Columns.Add("name", typeof(string));
        catalog.Columns.Add("system_type_id", typeof(byte));
        catalog.Columns.Add("user_type_id", typeof(int));
        catalog.Columns.Add("type_name", typeof(string));
        catalog.Columns.Add("max_length", typeof(short));
        catalog.Columns.Add("precision", typeof(byte));
        catalog.Columns.Add("scale", typeof(byte));
        catalog.Columns.Add("is_nullable", typeof(bool));
        catalog.Columns.Add("collation_id", typeof(int));
        int defaultCollation = 0;
        foreach (int id in Collations().Keys)
        {
            defaultCollation = id;
            break;
        }
        foreach (DataColumn column in table.Columns)
        {
            string typeName;
            byte typeId;
            short length;
            byte precision = 0;
            byte scale = 0;
            int collation = 0;
            switch (Type.GetTypeCode(column.DataType))
            {
                case TypeCode.Boolean: typeName = "bit"; typeId = 104; length = 1; precision = 1; break;
                case TypeCode.Byte: typeName = "tinyint"; typeId = 48; length = 1; precision = 3; break;
                case TypeCode.Int16: typeName = "smallint"; typeId = 52; length = 2; precision = 5; break;
                case TypeCode.Int32: typeName = "int"; typeId = 56; length = 4; precision = 10; break;
                case TypeCode.Int64: typeName = "bigint"; typeId = 127; length = 8; precision = 19; break;
                case TypeCode.Single: typeName = "real"; typeId = 59; length = 4; precision = 24; break;
                case TypeCode.Double: typeName = "float"; typeId = 62; length = 8; precision = 53; break;
                case TypeCode.Decimal: typeName = "decimal"; typeId = 106; length = 9; precision = 18; scale = 4; break;
                case TypeCode.DateTime: typeName = "datetime"; typeId = 61; length = 8; precision = 23; scale = 3; break;
                case TypeCode.String:
                    typeName = "nvarchar";
                    typeId = 231;
                    length = (short)(column.MaxLength > 0 && column.MaxLength <= 4000 ? column.MaxLength * 2 : -1);
                    collation = defaultCollation;
                    break;
                default:
                    if (column.DataType == typeof(Guid))
                    {
                        typeName = "uniqueidentifier"; typeId = 36; length = 16;
                    }
                    else if (column.DataType == typeof(byte[]))
                    {
                        typeName = "varbinary"; typeId = 165; length = -1;
                    }
                    else
                    {
                        throw new SqlServerException(2715, string.Format("Column '{0}' has a type the server does not know.", column.ColumnName));
                    }
                    break;
            }
            catalog.Rows.Add(Property(column, "column_id", column.Ordinal + 1), column.ColumnName, typeId,
                Property(column, "user_type_id", typeId), typeName, length, precision, scale, column.AllowDBNull,
                Property(column, "collation_id", collation));
        }
        return catalog;
    }

    private static int Property(DataColumn column, string name, int otherwise)
    {
        object value = column.ExtendedProperties[name];
        return value == null ? otherwise : Convert.ToInt32(value);
    }

    private DataSet Load(string name)
    {
        return Load(folder, name);
    }

    private static DataSet Load(string folder, string name)
    {
        string path = PathOf(folder, name);
        if (!File.Exists(path))
        {
            throw new SqlServerException(SqlServerException.CannotOpenDatabase, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", name));
        }
        DataSet data = new DataSet();
        lock (typeof(SqlServerConnection))
        {
            data.ReadXml(path, XmlReadMode.ReadSchema);
        }
        return data;
    }

    private void Save(string name, DataSet data)
    {
        lock (typeof(SqlServerConnection))
        {
            data.WriteXml(PathOf(folder, name), XmlWriteMode.WriteSchema);
        }
    }

    private static string PathOf(string folder, string name)
    {
        return Path.Combine(folder, name + ".xml");
    }

    private static string Setting(DbConnectionStringBuilder builder, string key)
    {
        object value;
        return builder.TryGetValue(key, out value) && (string)value != string.Empty ? (string)value : null;
    }

    private static DataRow Find(DataTable table, string column, string value)
    {
        foreach (DataRow row in table.Rows)
        {
            if (row.RowState != DataRowState.Deleted && Equals(row[column], value))
            {
                return row;
            }
        }
        return null;
    }
}
