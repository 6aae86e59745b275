/*
 * Wraps a server error under a fixed message key. ConnectionManager throws it when the error
 * number equals SqlServerException.LoginFailed, and its release override only forwards to the
 * base.
 */
using System;
using System.Runtime.InteropServices;

public sealed class CredentialsException : RecoverException
{
    internal CredentialsException(Exception innerException) : base("InsufficientCredentialsException", innerException)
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
