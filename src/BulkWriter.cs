using System;

public sealed partial class BulkWriter : IDisposable
{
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
