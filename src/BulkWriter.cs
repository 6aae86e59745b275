using System;
using System.Data;
using System.IO;
using SelsaRen.Recover;

public sealed partial class BulkWriter : IDisposable
{
    /// <summary>
    /// Sources are checked in order. The first failure ends the loop with its exception, and the
    /// remaining sources go unchecked.
    /// </summary>
    public static void WriteAll(ConnectionManager manager, ConnectionSource[] sources)
    {
        foreach (ConnectionSource source in sources)
        {
            Write(manager, source.Server, source.Database);
        }
    }

    public static void WriteAll(ConnectionManager manager, LogSource[] sources)
    {
        foreach (LogSource source in sources)
        {
            Write(manager, source.SourceType, source.SourceName);
        }
    }

    /// <summary>
    /// The database must be readable on the manager's server; its catalog of tables is returned.
    /// </summary>
    internal static DataTable Write(ConnectionManager manager, PatchStamp server, string database)
    {
        try
        {
            // Reading the catalog proves the database is reachable. The callers here discard the
            // table.
            return manager.Server.Tables(database);
        }
        catch (SqlServerException exception)
        {
            // The server error is rewrapped so the caller learns which server and database failed.
            throw new ConnectionException(exception.Message, server, database);
        }
    }

    /// <summary>
    /// An online source names a database on the manager's server; a backup or a detached file
    /// names a file on this machine, which must be readable.
    /// </summary>
    private static void Write(ConnectionManager manager, LogSourceType type, string name)
    {
        try
        {
            if (type == LogSourceType.Online)
            {
                manager.Server.Tables(name);
            }
            else
            {
                // Opening and closing at once proves the file exists and is readable without
                // keeping it open.
                File.OpenRead(name).Dispose();
            }
        }
        catch (Exception exception) when (exception is SqlServerException || exception is IOException || exception is UnauthorizedAccessException)
        {
            throw new SourceException(exception.Message, type, name);
        }
    }

    private BulkWriter()
    {
    }

    protected void ReleaseResources(bool disposing)
    {
    }

    public void Dispose()
    {
        ReleaseResources(true);
        GC.SuppressFinalize(this);
    }
}
