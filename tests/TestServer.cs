using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.CompilerServices;

/// <summary>
/// A stand-in server folder made for one test: master.xml with a sysadmin (sa), a plain login
/// (reader) and two collations, and the databases the test adds.
/// </summary>
internal sealed class TestServer
{
    public const string Password = "secret";

    public static readonly List<KeyValuePair<ImportMode, string>> Logged = new List<KeyValuePair<ImportMode, string>>();

    public readonly string Folder = Path.Combine(Path.GetTempPath(), "recover-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// The engine starts once per process, so the log handler is added before any test runs.
    /// </summary>
    [ModuleInitializer]
    internal static void ListenToLog()
    {
        EngineState.LogMessage += (level, text) => { lock (Logged) { Logged.Add(new KeyValuePair<ImportMode, string>(level, text)); } };
    }

    public TestServer()
    {
        DataSet master = new DataSet("master");
        DataTable logins = master.Tables.Add("logins");
        logins.Columns.Add("name", typeof(string));
        logins.Columns.Add("password", typeof(string));
        logins.Columns.Add("sysadmin", typeof(bool));
        logins.Rows.Add("sa", Password, true);
        logins.Rows.Add("reader", Password, false);
        DataTable components = master.Tables.Add("components");
        components.Columns.Add("name", typeof(string));
        components.Columns.Add("logon", typeof(string));
        DataTable collations = master.Tables.Add("collations");
        collations.Columns.Add("id", typeof(int));
        collations.Columns.Add("name", typeof(string));
        collations.Rows.Add(872468488, "SQL_Latin1_General_CP1_CI_AS");
        Add(master);
    }

    public void Add(DataSet database)
    {
        Directory.CreateDirectory(Folder);
        database.WriteXml(Path.Combine(Folder, database.DataSetName + ".xml"), XmlWriteMode.WriteSchema);
    }

    /// <summary>
    /// Shop: Items (Id, Name, Price, Photo, Added) with three rows, and an empty Notes table.
    /// </summary>
    public static DataSet Shop()
    {
        DataSet shop = new DataSet("Shop");
        DataTable items = shop.Tables.Add("Items");
        items.Columns.Add("Id", typeof(int)).AllowDBNull = false;
        items.Columns.Add("Name", typeof(string)).MaxLength = 20;
        items.Columns.Add("Price", typeof(decimal));
        items.Columns.Add("Photo", typeof(byte[]));
        items.Columns.Add("Added", typeof(DateTime));
        items.PrimaryKey = new[] { items.Columns[0] };
        items.Rows.Add(1, "Lamp", 12.5m, new byte[] { 1, 2, 3, 4, 5 }, new DateTime(2008, 6, 1));
        items.Rows.Add(2, "Desk's", null, null, new DateTime(2008, 6, 2, 10, 30, 0));
        items.Rows.Add(3, null, 7m, new byte[0], null);
        DataTable notes = shop.Tables.Add("Notes");
        notes.Columns.Add("Text", typeof(string));
        return shop;
    }

    /// <summary>
    /// Numbers: one table, Counts, with an int column N holding 0 to count - 1.
    /// </summary>
    public static DataSet Numbers(int count)
    {
        DataSet numbers = new DataSet("Numbers");
        DataTable table = numbers.Tables.Add("Counts");
        table.Columns.Add("N", typeof(int));
        for (int n = 0; n < count; n++)
        {
            table.Rows.Add(n);
        }
        return numbers;
    }

    public ConnectionManager Connect(string login = "sa", string password = Password, string database = "master")
    {
        return new ConnectionManager(new ConnectionManager.ConnectionSettings { Server = Folder, Database = database, IntegratedSecurity = false, UserName = login, Password = password });
    }
}
