/*
 * Exception for a connection that could not be opened, carrying the database name and server stamp
 * of the failed attempt. ConnectionManager.AllocateContext throws it with a default stamp for any
 * server error other than a refused login.
 */
using System.Runtime.InteropServices;

public sealed class ConnectionException : RecoverException
{
    private string database;

    private PatchStamp server;

    public string Database
    {
        get
        {
            return database;
        }
    }

    public PatchStamp Server
    {
        get
        {
            return server;
        }
    }

    internal ConnectionException(string message, PatchStamp serverStamp, string databaseName) : base(message)
    {
        database = databaseName;
        server = serverStamp;
    }

    /// <summary>
    /// Built from a native message, so Database stays null and Server keeps its default.
    /// </summary>
    internal unsafe ConnectionException(NativeSequence* message) : base(message)
    {
    }

    protected override void ReleaseResources([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            try
            {
            }
            finally
            {
                base.ReleaseResources(true);
            }
        }
        else
        {
            try
            {
            }
            finally
            {
                base.ReleaseResources(false);
            }
        }
    }
}
