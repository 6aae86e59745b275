/*
 * Exception for a bad connection monitor configuration, built either from a plain message or by
 * wrapping an inner exception under a fixed message key. Its release override only calls the base
 * in finally blocks behind empty try blocks, so that call always runs.
 */
using System;
using System.Runtime.InteropServices;

public sealed class ConnectionMonitorConfigException : RecoverException
{
    internal ConnectionMonitorConfigException(string message) : base(message)
    {
    }

    internal ConnectionMonitorConfigException(Exception innerException) : base("BadConnectionMonitorConfigurationException", innerException)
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
