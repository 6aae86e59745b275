using System;
using System.Collections.Generic;
using Xunit;

public class InstallerTests
{
    private readonly TestServer server = new TestServer();

    /// <summary>
    /// A fresh connection reads the components table as the server holds it, apart from the
    /// installer's own connection.
    /// </summary>
    private Dictionary<string, string> Installed()
    {
        using (ConnectionManager manager = server.Connect())
        {
            return manager.Server.Components();
        }
    }

    [Fact]
    public void InstallsForANewConnectionToSeeAndUninstalls()
    {
        using (ConnectionManager manager = server.Connect())
        using (LogInstaller installer = ComponentFactory.CreateInstaller(manager))
        {
            installer.InstallComponents();
            Dictionary<string, string> installed = Installed();
            // Two components are installed. The plain install stores no logon, so every value is
            // null.
            Assert.Equal(2, installed.Count);
            Assert.All(installed.Values, Assert.Null);

            installer.UninstallComponents();
            Assert.Empty(Installed());
        }
    }

    [Fact]
    public void GivenLogonIsKeptAndMustBeALogin()
    {
        using (ConnectionManager manager = server.Connect())
        using (LogInstaller installer = ComponentFactory.CreateInstaller(manager))
        {
            // With a logon given, both component rows record the login name.
            installer.InstallComponentsWithServerLogon2("reader", TestServer.Password, null);
            Assert.All(Installed().Values, logon => Assert.Equal("reader", logon));

            // A wrong password is refused. The message names the logon as domain, backslash, user
            // name.
            ServerComponentInstallException refused = Assert.Throws<ServerComponentInstallException>(() => installer.InstallComponentsWithServerLogon2("reader", "wrong", "CORP"));
            Assert.Contains("CORP\\reader", refused.InnerException.Message);

            installer.UninstallComponentsWithServerLogon2("reader", TestServer.Password, null);
            Assert.Empty(Installed());
        }
    }

    [Fact]
    public void ALoginWithoutTheRightIsRefused()
    {
        // The reader login is not sysadmin. The server error is wrapped in
        // InstallPermissionException.
        using (ConnectionManager manager = server.Connect("reader"))
        using (LogInstaller installer = ComponentFactory.CreateInstaller(manager))
        {
            Assert.IsType<SqlServerException>(Assert.Throws<InstallPermissionException>(() => installer.InstallComponents()).InnerException);
            Assert.Throws<InstallPermissionException>(() => installer.UninstallComponents());
        }
        // After both refusals, no component rows are left.
        Assert.Empty(Installed());
    }

    [Fact]
    public void LegacyNamesRunTheSameSteps()
    {
        using (ConnectionManager manager = server.Connect())
        using (LogInstaller installer = ComponentFactory.CreateInstaller(manager))
        {
            // The legacy names must give the same two rows and the same permission check.
            installer.InstallComponentsLegacy();
            Assert.Equal(2, Installed().Count);
            installer.UninstallComponentsLegacy();
            Assert.Empty(Installed());
        }
        using (ConnectionManager manager = server.Connect("reader"))
        using (LogInstaller installer = ComponentFactory.CreateInstaller(manager))
        {
            Assert.Throws<InstallPermissionException>(() => installer.InstallComponentsLegacy());
        }
    }
}
