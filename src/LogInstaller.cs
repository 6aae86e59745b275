using System;

public sealed partial class LogInstaller : IDisposable
{
    private ConnectionManager connection;

    private readonly NativeSession session;

    private string[] components;

    /// <summary>
    /// The legacy and current install entry points run the same steps: preparation first, then
    /// install with the default logon.
    /// </summary>
    [Obsolete("SelsaRen.Log.InstallComponents() has been deprecated. Use InstallComponentsWithDefaultServerLogon() or InstallComponentsWithServerLogon() instead.", false)]
    public void InstallComponentsLegacy()
    {
        PrepareInstall();
        InstallWithDefaultLogon();
    }

    /// <summary>
    /// Uninstall runs in the reverse order to install. The logon-specific removal comes first, then
    /// FinishUninstall.
    /// </summary>
    [Obsolete("SelsaRen.Log.UninstallComponents() has been deprecated. Use UninstallComponentsWithDefaultServerLogon() or UninstallComponentsWithServerLogon() instead.", false)]
    public void UninstallComponentsLegacy()
    {
        UninstallWithDefaultLogon();
        FinishUninstall();
    }

    public void InstallComponents()
    {
        PrepareInstall();
        InstallWithDefaultLogon();
    }

    public void UninstallComponents()
    {
        UninstallWithDefaultLogon();
        FinishUninstall();
    }

    /// <summary>
    /// j, k and l are passed through unchanged to InstallWithLogon, after PrepareInstall.
    /// </summary>
    public void InstallComponentsWithServerLogon2(string j, string k, string l)
    {
        PrepareInstall();
        InstallWithLogon(j, k, l);
    }

    public void UninstallComponentsWithServerLogon2(string j, string k, string l)
    {
        UninstallWithLogon(j, k, l);
        FinishUninstall();
    }

    public void Prepare()
    {
    }

    /// <summary>
    /// Only the managed session is disposed here. The finalizer path leaves it to the session's own
    /// finalizer.
    /// </summary>
    protected void DisposeCore(bool disposing)
    {
        if (disposing)
        {
            ((IDisposable)session).Dispose();
        }
    }

    public void Dispose()
    {
        DisposeCore(true);
        GC.SuppressFinalize(this);
    }
}
