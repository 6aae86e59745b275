/*
 * Wraps an inner exception under a fixed message key for connection monitor errors. Its release
 * override only forwards both paths to RecoverException.
 */
using System;
using System.Runtime.InteropServices;

public sealed class ConnectionMonitorException : RecoverException
{
    internal ConnectionMonitorException(Exception innerException) : base("ConnectionMonitorErrorException", innerException)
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
