/*
 * Wraps an inner exception under the fixed message key InsufficientInstallPermissionsException,
 * keeping the original as the inner exception. Release only forwards to RecoverException.
 */
using System;
using System.Runtime.InteropServices;

public sealed class InstallPermissionException : RecoverException
{
    internal InstallPermissionException(Exception innerException) : base("InsufficientInstallPermissionsException", innerException)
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
