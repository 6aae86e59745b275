using System.IO;
using System.Reflection;
using SelsaRen.Recover;
using Xunit;

public class ConnectionTests
{
    private readonly TestServer server = new TestServer();

    public ConnectionTests()
    {
        server.Add(TestServer.Shop());
    }

    [Fact]
    public void ConnectsAndChecksEachKindOfSource()
    {
        string backup = Path.Combine(server.Folder, "Shop.xml");
        using (ConnectionManager manager = server.Connect(database: "Shop"))
        {
            BulkWriter.WriteAll(manager, new[] { new ConnectionSource { Database = "Shop" }, new ConnectionSource { Database = "master" } });
            BulkWriter.WriteAll(manager, new[] { new LogSource { SourceType = LogSourceType.Online, SourceName = "Shop" }, new LogSource { SourceType = LogSourceType.Backup, SourceName = backup }, new LogSource { SourceType = LogSourceType.Detached, SourceName = backup } });
            Assert.Equal("Shop", manager.Settings.Database);
        }
    }

    [Fact]
    public void TheFirstSourceThatCannotBeReadIsReported()
    {
        using (ConnectionManager manager = server.Connect())
        {
            // Lost is missing too, yet only Gone is reported, because checking stops at the first
            // source that fails, in the order given.
            ConnectionException connection = Assert.Throws<ConnectionException>(() => BulkWriter.WriteAll(manager, new[] { new ConnectionSource { Database = "Shop" }, new ConnectionSource { Server = PatchStamp.Patch20050905, Database = "Gone" }, new ConnectionSource { Database = "Lost" } }));
            Assert.Equal("Gone", connection.Database);
            Assert.Equal(PatchStamp.Patch20050905, connection.Server);

            // No .bak file is ever made, so this backup source cannot be read.
            string missing = Path.Combine(server.Folder, "Shop.bak");
            SourceException source = Assert.Throws<SourceException>(() => BulkWriter.WriteAll(manager, new[] { new LogSource { SourceType = LogSourceType.Backup, SourceName = missing } }));
            Assert.Equal(LogSourceType.Backup, source.SourceType);
            Assert.Equal(missing, source.SourceName);

            source = Assert.Throws<SourceException>(() => BulkWriter.WriteAll(manager, new[] { new LogSource { SourceType = LogSourceType.Online, SourceName = "Gone" } }));
            Assert.Equal(LogSourceType.Online, source.SourceType);
        }
    }

    [Fact]
    public void RefusedLoginsAndMissingPlacesAreTold()
    {
        // The server's own message is kept as the inner exception, and it names the login tried,
        // sa.
        CredentialsException refused = Assert.Throws<CredentialsException>(() => server.Connect(password: "wrong"));
        Assert.Contains("Login failed for user 'sa'", refused.InnerException.Message);
        Assert.Throws<CredentialsException>(() => server.Connect(login: "nobody"));

        Assert.Equal("Gone", Assert.Throws<ConnectionException>(() => server.Connect(database: "Gone")).Database);
        // A Data Source folder that does not exist is the server-not-found error, which surfaces
        // as a ConnectionException.
        Assert.Throws<ConnectionException>(() => new ConnectionManager(new ConnectionManager.ConnectionSettings { Server = server.Folder + "-missing" }));
    }

    [Fact]
    public void IntegratedSecurityNeedsNoPassword()
    {
        // No credentials are set, so this relies on integrated security being the default, as the
        // built string below shows.
        using (ConnectionManager manager = new ConnectionManager(new ConnectionManager.ConnectionSettings { Server = server.Folder, Database = "Shop" }))
        {
            BulkWriter.WriteAll(manager, new[] { new ConnectionSource { Database = "Shop" } });
        }
    }

    [Fact]
    public void EachSettingAddsItsOwnKeyword()
    {
        // BuildConnectionString is private and static, so it is reached by reflection; renaming it
        // breaks this test.
        MethodInfo build = typeof(ConnectionManager).GetMethod("BuildConnectionString", BindingFlags.NonPublic | BindingFlags.Static);
        ConnectionManager.ConnectionSettings settings = new ConnectionManager.ConnectionSettings { Server = "srv", Database = "db", Application = "app" };

        // The keyword order is fixed. Pooling on gives OLE DB Services=-1, and off gives -2.
        Assert.Equal("Provider=sqloledb;Query Timeout=0;KeepConnectionOpen=True;Data Source=srv;Initial Catalog=db;Integrated Security=SSPI;Application Name=app;OLE DB Services=-1", build.Invoke(null, new object[] { settings }));

        settings.IntegratedSecurity = false;
        settings.UserName = "u";
        // The semicolon makes the builder quote the password, so it does not end the keyword.
        settings.Password = "p;w";
        settings.Pooling = false;
        Assert.Equal("Provider=sqloledb;Query Timeout=0;KeepConnectionOpen=True;Data Source=srv;Initial Catalog=db;User ID=u;Password=\"p;w\";Application Name=app;OLE DB Services=-2", build.Invoke(null, new object[] { settings }));
    }
}
