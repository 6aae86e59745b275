using System;

public sealed partial class LogInstaller : IDisposable
{
    private ConnectionManager connection;

    private readonly NativeSession session;

    private string[] components;

    /// <summary>
    /// The components that the library installs on a server.
    /// </summary>
    private static readonly string[] ComponentNames = { "SelsaRen.Recover.LogReader", "SelsaRen.Recover.PageReader" };

    internal LogInstaller(ConnectionManager manager)
    {
        connection = manager;
        session = new NativeSession(manager);
        components = ComponentNames;
    }

    /// <summary>
    /// Only a login that may install passes.
    /// </summary>
    private void PrepareInstall()
    {
        Run(() => session.Server.RequireSysadmin());
    }

    private void InstallWithDefaultLogon()
    {
        InstallWithLogon(null, null, null);
    }

    /// <summary>
    /// Installs every component under a logon: its name, password and domain, which prefixes the
    /// name as domain\name where given.
    /// </summary>
    private void InstallWithLogon(string name, string password, string domain)
    {
        string logon = string.IsNullOrEmpty(domain) || name == null ? name : domain + "\\" + name;
        foreach (string component in components)
        {
            Run(() => session.Server.Install(component, logon, password));
        }
    }

    private void UninstallWithDefaultLogon()
    {
        foreach (string component in components)
        {
            Run(() => session.Server.Uninstall(component));
        }
    }

    /// <summary>
    /// Components are removed whatever logon they run under, so the logon is not needed here.
    /// </summary>
    private void UninstallWithLogon(string name, string password, string domain)
    {
        UninstallWithDefaultLogon();
    }

    /// <summary>
    /// Ends the removal by asking the server what it still holds: none of the library's components
    /// may be left.
    /// </summary>
    private void FinishUninstall()
    {
        foreach (string component in components)
        {
            if (session.Server.Components().ContainsKey(component))
            {
                throw new ServerComponentInstallException(new InvalidOperationException(component + " is still installed."));
            }
        }
    }

    /// <summary>
    /// A refusal for want of the right is an InstallPermissionException; any other refusal is a
    /// ServerComponentInstallException. Each wraps the server's own answer.
    /// </summary>
    private static void Run(Action step)
    {
        try
        {
            step();
        }
        catch (SqlServerException exception)
        {
            if (exception.Number == SqlServerException.PermissionDenied)
            {
                throw new InstallPermissionException(exception);
            }
            throw new ServerComponentInstallException(exception);
        }
    }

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
    /// The name, password and domain are passed through unchanged to InstallWithLogon, after
    /// PrepareInstall.
    /// </summary>
    public void InstallComponentsWithServerLogon2(string name, string password, string domain)
    {
        PrepareInstall();
        InstallWithLogon(name, password, domain);
    }

    public void UninstallComponentsWithServerLogon2(string name, string password, string domain)
    {
        UninstallWithLogon(name, password, domain);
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
