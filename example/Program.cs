using System;
using System.Data;
using System.IO;
using SelsaRen.Recover;

/// <summary>
/// Reads the tables of a stand-in server folder back out: dotnet run --project example -- stubs/server
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        // With no argument, this relative folder resolves against the current working directory.
        string folder = args.Length > 0 ? args[0] : "stubs/server";

        // The engine starts on the first use of ComponentFactory: the handler goes first.
        EngineState.LogMessage += (level, text) => Console.WriteLine("log {0}: {1}", (int)level, text);
        // Levels 1 to 6 match the LogCode members, each cast to ImportMode.
        for (int level = 1; level <= 6; level++)
        {
            ComponentFactory.Logger.Log((ImportMode)level, "a message at level {0}", level);
        }
        // The logging loop has already used ComponentFactory, so this reports the engine after it
        // has started.
        Console.WriteLine("Version {0}, initialized {1}", ComponentFactory.Version, EngineState.IsInitialized);

        ConnectionManager.ConnectionSettings settings = new ConnectionManager.ConnectionSettings
        {
            Server = folder, Database = "Sales", IntegratedSecurity = false, UserName = "sa", Password = "Recover#2008", Application = "example"
        };
        using (ConnectionManager manager = new ConnectionManager(settings))
        {
            Console.WriteLine("Connected to {0} as {1}", folder, settings.UserName);
            // The steps share one manager and run in this order; all of them finish before the
            // using block disposes it.
            CheckSources(manager, Path.Combine(folder, "Sales.xml"));
            Licence(manager);
            Install(manager, folder);
            Tables(manager);
        }
        return 0;
    }

    private static void CheckSources(ConnectionManager manager, string backup)
    {
        BulkWriter.WriteAll(manager, new[] { new ConnectionSource { Database = "Sales" }, new ConnectionSource { Database = "master" } });
        Console.WriteLine("Databases Sales and master can be read");
        BulkWriter.WriteAll(manager, new[] { new LogSource { SourceType = LogSourceType.Online, SourceName = "Sales" }, new LogSource { SourceType = LogSourceType.Backup, SourceName = backup } });
        Console.WriteLine("Online Sales and backup {0} can be read", backup);
        try
        {
            // Only ConnectionException is handled here; any other exception ends the program.
            BulkWriter.WriteAll(manager, new[] { new ConnectionSource { Database = "Archive" } });
        }
        catch (ConnectionException exception)
        {
            Console.WriteLine("Database {0}: {1}", exception.Database, exception.Message);
        }
        try
        {
            // Only SourceException is handled; any other failure propagates out of Main.
            BulkWriter.WriteAll(manager, new[] { new LogSource { SourceType = LogSourceType.Detached, SourceName = "Archive.mdf" } });
        }
        catch (SourceException exception)
        {
            Console.WriteLine("{0} {1}: {2}", exception.SourceType, exception.SourceName, exception.Message);
        }
    }

    private static void Licence(ConnectionManager manager)
    {
        using (LogReader report = ComponentFactory.CreateLoader(manager))
        {
            Console.WriteLine("{0} {1} (product {2}, edition {3}): registered {4}, expired {5}, days left {6}, user '{7}', organization '{8}', expires {9:d}, maintenance until {10:d}",
                report.ProductName, report.ProductYear, report.ProductId, report.EditionCode, report.IsRegistered, report.IsExpired,
                report.DaysRemaining, report.UserName, report.Organization, report.ExpirationDate, report.MaintenanceDate);
        }
    }

    private static void Install(ConnectionManager manager, string folder)
    {
        using (LogInstaller installer = ComponentFactory.CreateInstaller(manager))
        {
            installer.InstallComponents();
            DataSet master = new DataSet();
            master.ReadXml(Path.Combine(folder, "master.xml"), XmlReadMode.ReadSchema);
            foreach (DataRow component in master.Tables["components"].Rows)
            {
                // ReadXml stores a missing logon as DBNull rather than a string, so the
                // default-logon text is printed.
                Console.WriteLine("Installed {0} under {1}", component["name"], component["logon"] is string ? component["logon"] : "the default logon");
            }
            // Components installed above are removed before Tables runs.
            installer.UninstallComponents();
            Console.WriteLine("Uninstalled");
        }
    }

    /// <summary>
    /// The listing loop and the reading loop both call GetTables, so the table list is fetched
    /// twice from the same source.
    /// </summary>
    private static void Tables(ConnectionManager manager)
    {
        using (DataSource source = ComponentFactory.CreateDataSource(manager, new[] { new ConnectionSource { Database = "Sales" } }))
        using (ProgressMonitor monitor = ComponentFactory.CreateMonitor(source))
        {
            foreach (ColumnSet table in source.GetTables())
            {
                Console.WriteLine("Table {0}: {1} rows", table, table.RowCount);
                foreach (NullColumnValue column in table.Columns)
                {
                    Console.WriteLine("  {0} {1}({2}) {3} {4}", column.Name, column.TypeName, column.MaxLength, column.IsNullable ? "null" : "not null", column.CollationName);
                }
            }
            // The handler is attached only after the listing loop, so it can report progress only
            // while rows are read.
            monitor.ProgressChanged += (sender, share, rows, ordinal) => Console.WriteLine("  progress {0:P0}: {1} rows of source {2}", share, rows, ordinal);
            foreach (ColumnSet table in source.GetTables())
            {
                // The direct cast throws InvalidCastException if CreateReader hands back any
                // DataReader other than a RecordReader.
                RecordReader reader = (RecordReader)source.CreateReader(table);
                while (reader.Read2())
                {
                    string record = " ";
                    for (int ordinal = 0; ordinal < table.Columns.Count; ordinal++)
                    {
                        record += string.Format(" {0}={1}", reader.GetName(ordinal), reader[ordinal]);
                    }
                    Console.WriteLine(record);
                    // Only the Orders table is checked, and the Receipt value must be a DbValue,
                    // or the cast throws.
                    if (table.TableName == "Orders" && !((DbValue)reader["Receipt"]).IsNull)
                    {
                        byte[] receipt = new byte[2];
                        // GetBytes may return fewer than two bytes, so only the count it returns
                        // is printed; 1 prints a single byte.
                        long read = reader.GetBytes(reader.GetOrdinal("Receipt"), 0, receipt, 0, 2);
                        Console.WriteLine("  first {0} bytes of the receipt: {1}", read, BitConverter.ToString(receipt, 0, (int)read));
                    }
                }
                // Each reader is disposed before the loop creates the next table's reader.
                reader.Dispose();
            }
        }
    }
}
