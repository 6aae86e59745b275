/*
 * Wraps an inner exception under the fixed message key InsufficientExecPermissionsException,
 * keeping the original as the inner exception. Release only forwards to RecoverException.
 */
using System;
using System.Runtime.InteropServices;

public sealed class ExecPermissionException : RecoverException
{
    internal ExecPermissionException(Exception innerException) : base("InsufficientExecPermissionsException", innerException)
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
