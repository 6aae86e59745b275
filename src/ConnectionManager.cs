/*
 * Opens a database connection from a settings object and keeps it reachable from native memory.
 * The constructor stores the settings, then builds the context handle. Building that handle calls
 * back into AllocateContext, which builds the connection string, opens the connection and holds it
 * through a GCHandle. The buffer handle then calls AllocateBuffer for a session record, and Server
 * recovers the connection from the context pointer. Disposing releases the base, then the context,
 * then the buffer.
 */
using System;
using System.Data.Common;
using System.Runtime.InteropServices;
using System.Text;

public sealed partial class ConnectionManager : NativeResourceBase
{
    public class ConnectionSettings
    {
        public string Server;

        public string Database;

        /// <summary>
        /// Defaults to Windows authentication; UserName and Password are read only when this is
        /// false.
        /// </summary>
        public bool IntegratedSecurity = true;

        public string UserName;

        public string Password;

        public string Application;

        public string Provider;

        public bool Pooling = true;
    }

    public class ConnectionLimits
    {
        public int Timeout;

        public int RetryCount;
    }

    public class DatabaseInfo
    {
        public int Id;

        public string Name;

        public string Description;
    }

    public class BackupInfo
    {
        public string Title;

        public string Author;

        public DateTime CreatedDate;

        public string Comment;

        public string Path;

        public string Owner;
    }

    public class ObjectInfo
    {
        public int Code;

        public string Label;
    }

    public delegate void MessageHandler(ConnectionManager sender, string message);

    private readonly ResourceBufferHandle bufferHandle;

    private readonly NativeContextHandle contextHandle;

    private ConnectionSettings settings;

    public ConnectionSettings Settings
    {
        get
        {
            return settings;
        }
    }

    /// <summary>
    /// Opens the connection on the server. A refused login throws CredentialsException; a missing
    /// server or database throws ConnectionException.
    /// </summary>
    public ConnectionManager(ConnectionSettings connectionSettings)
    {
        // Must be set before the context handle is built, because AllocateContext reads these
        // settings while that handle is being constructed.
        settings = connectionSettings;
        // The connection is opened here. If opening throws, NativeContextHandle frees its memory
        // and rethrows, so the buffer handle below is never made.
        contextHandle = new NativeContextHandle(this);
        bufferHandle = new ResourceBufferHandle(this);
    }

    internal unsafe Handle4* GetContextPointer()
    {
        return contextHandle.GetContext();
    }

    /// <summary>
    /// The open connection, held by the context through a GCHandle.
    /// </summary>
    internal unsafe SqlServerConnection Server
    {
        get
        {
            // The context's first pointer-sized slot holds the GCHandle as an IntPtr, which is
            // turned back into the connection object.
            return (SqlServerConnection)GCHandle.FromIntPtr(*(IntPtr*)GetContextPointer()).Target;
        }
    }

    internal override unsafe NativeCounter* AllocateContext(NativeCounter* counter)
    {
        SqlServerConnection connection;
        try
        {
            connection = SqlServerConnection.Open(BuildConnectionString(settings));
        }
        catch (SqlServerException exception)
        {
            // Only a refused login becomes CredentialsException; every other server error becomes
            // ConnectionException with a default server stamp.
            if (exception.Number == SqlServerException.LoginFailed)
            {
                throw new CredentialsException(exception);
            }
            throw new ConnectionException(exception.Message, default(PatchStamp), settings.Database);
        }
        // Reached only after a successful open, so the collations come from the live connection.
        SourceSchema.LearnCollations(connection.Collations());
        // The context block's first slot gets a GCHandle to the connection, which keeps it alive
        // while only native memory refers to it. The counter's first slot then points at that
        // block.
        Handle4* context = (Handle4*)Module1.AllocateMemory((uint)sizeof(Handle4));
        *(IntPtr*)context = GCHandle.ToIntPtr(GCHandle.Alloc(connection));
        *(Handle4**)counter = context;
        return counter;
    }

    /// <summary>
    /// The session record of the open connection: connected, in the open state.
    /// </summary>
    internal override unsafe NativeToken* AllocateBuffer(NativeToken* token)
    {
        // The state value goes at offset 176 and a flag byte of 1 at offset 229, and the token's
        // first slot then points at the block.
        RawPointer* session = (RawPointer*)Module1.AllocateMemory((uint)sizeof(RawPointer));
        *(int*)((byte*)session + 176) = (int)SessionState.Open;
        *((byte*)session + 229) = 1;
        *(RawPointer**)token = session;
        return token;
    }

    private static void AppendServer(ConnectionSettings connectionSettings, StringBuilder builder)
    {
        // DbConnectionStringBuilder.AppendKeyValuePair writes keyword and value as one pair,
        // quoting the value where connection string syntax needs it.
        DbConnectionStringBuilder.AppendKeyValuePair(builder, "Data Source", connectionSettings.Server);
    }

    private static void AppendDatabase(ConnectionSettings connectionSettings, StringBuilder builder)
    {
        DbConnectionStringBuilder.AppendKeyValuePair(builder, "Initial Catalog", connectionSettings.Database);
    }

    private static void AppendCredentials(ConnectionSettings connectionSettings, StringBuilder builder)
    {
        // With integrated security only Integrated Security=SSPI is written, and any user name or
        // password in the settings is ignored.
        if (connectionSettings.IntegratedSecurity)
        {
            DbConnectionStringBuilder.AppendKeyValuePair(builder, "Integrated Security", "SSPI");
        }
        else
        {
            DbConnectionStringBuilder.AppendKeyValuePair(builder, "User ID", connectionSettings.UserName);
            DbConnectionStringBuilder.AppendKeyValuePair(builder, "Password", connectionSettings.Password);
        }
    }

    private static void AppendApplicationName(ConnectionSettings connectionSettings, StringBuilder builder)
    {
        DbConnectionStringBuilder.AppendKeyValuePair(builder, "Application Name", connectionSettings.Application);
    }

    /// <summary>
    /// OLE DB Services -1 keeps every service, pooling among them; -2 leaves pooling out.
    /// </summary>
    private static void AppendServices(ConnectionSettings connectionSettings, StringBuilder builder)
    {
        DbConnectionStringBuilder.AppendKeyValuePair(builder, "OLE DB Services", connectionSettings.Pooling ? "-1" : "-2");
    }

    /// <summary>
    /// Fixed provider options come first, then server, database, credentials, application name and
    /// services, in that order. For example, Server srv and Database db with integrated security
    /// and pooling give the prefix, then Data Source=srv, Initial Catalog=db, Integrated
    /// Security=SSPI, the application name and OLE DB Services=-1.
    /// </summary>
    private static string BuildConnectionString(ConnectionSettings connectionSettings)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append("Provider=sqloledb;Query Timeout=0;KeepConnectionOpen=True;");
        AppendServer(connectionSettings, stringBuilder);
        AppendDatabase(connectionSettings, stringBuilder);
        AppendCredentials(connectionSettings, stringBuilder);
        AppendApplicationName(connectionSettings, stringBuilder);
        AppendServices(connectionSettings, stringBuilder);
        return stringBuilder.ToString();
    }

    private static void AppendProviderOptions(StringBuilder builder)
    {
        builder.Append("Provider=sqloledb;Query Timeout=0;KeepConnectionOpen=True;");
    }

    protected override sealed void DisposeResources([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // Each release sits in a finally block, so the base goes first and the context and buffer
        // handles are still freed, in that order, even if an earlier step throws.
        if (disposing)
        {
            try
            {
            }
            finally
            {
                try
                {
                    base.DisposeResources(true);
                }
                finally
                {
                    try
                    {
                        contextHandle.Dispose();
                    }
                    finally
                    {
                        bufferHandle.Dispose();
                    }
                }
            }
        }
        else
        {
            // When not disposing, only the base is released and both handles are left as they are.
            try
            {
            }
            finally
            {
                base.DisposeResources(false);
            }
        }
    }
}
