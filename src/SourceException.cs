/*
 * Exception tied to a log source, carrying that source's name and type. It is built either from a
 * message with both values or from a native message, and its release override only forwards to
 * RecoverException.
 */
using SelsaRen.Recover;
using System.Runtime.InteropServices;

public sealed class SourceException : RecoverException
{
    private string sourceName;

    private LogSourceType sourceType;

    public string SourceName
    {
        get
        {
            return sourceName;
        }
    }

    public LogSourceType SourceType
    {
        get
        {
            return sourceType;
        }
    }

    internal SourceException(string message, LogSourceType type, string name) : base(message)
    {
        sourceName = name;
        sourceType = type;
    }

    /// <summary>
    /// When built from a native message, SourceName stays null and SourceType keeps its default.
    /// </summary>
    internal unsafe SourceException(NativeSequence* message) : base(message)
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
