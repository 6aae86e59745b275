/*
 * Base exception for these errors, and also disposable: Dispose calls the virtual ReleaseResources
 * with true, which does nothing here, then suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;

public class RecoverException : Exception, IDisposable
{
    /// <summary>
    /// Copies the native wide string into the managed message.
    /// </summary>
    internal unsafe RecoverException(NativeSequence* message)
        : base(new string(Module1.GetWideCString(message)))
    {
    }

    public RecoverException(string message, Exception innerException) : base(message, innerException)
    {
    }

    public RecoverException(string message) : base(message)
    {
    }

    protected virtual void ReleaseResources([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
    }

    public void Dispose()
    {
        ReleaseResources(true);
        GC.SuppressFinalize(this);
    }
}
