using System;
using System.Runtime.InteropServices;
using System.Text;

public sealed partial class ConnectionManager : NativeResourceBase
{
    /// <summary>
    /// Integrated security and pooling are on by default. The user name and password apply only
    /// when integrated security is turned off.
    /// </summary>
    public class ConnectionSettings
    {
        public string Server;

        public string Database;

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

    private readonly NativeBufferHandle2 bufferHandle;

    private readonly NativeContextHandle contextHandle;

    private ConnectionSettings settings;

    public ConnectionSettings Settings
    {
        get
        {
            return settings;
        }
    }

    internal unsafe Handle4* GetContextPointer()
    {
        return contextHandle.GetContext();
    }

    /// <summary>
    /// Always starts with the sqloledb provider, no query timeout (0) and a connection kept open.
    /// The five helpers then add their parts in a fixed order after that prefix.
    /// </summary>
    private static string BuildConnectionString(ConnectionSettings connectionSettings)
    {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append("Provider=sqloledb;Query Timeout=0;KeepConnectionOpen=True;");
        e(connectionSettings, stringBuilder);
        d(connectionSettings, stringBuilder);
        c(connectionSettings, stringBuilder);
        b(connectionSettings, stringBuilder);
        a(connectionSettings, stringBuilder);
        return stringBuilder.ToString();
    }

    private static void AppendProviderOptions(StringBuilder builder)
    {
        builder.Append("Provider=sqloledb;Query Timeout=0;KeepConnectionOpen=True;");
    }

    /// <summary>
    /// Each step sits in its own finally, so the base, the context handle and the buffer handle are
    /// all disposed, in that order, even when an earlier step throws. When not disposing, only the
    /// base runs, because the handle objects are managed.
    /// </summary>
    protected override sealed void DisposeResources([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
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
