using System.Collections.Generic;
using Xunit;

public class ProgressTests
{
    private readonly TestServer server = new TestServer();

    public ProgressTests()
    {
        // With ten rows, each row read is 0.1 of the whole.
        server.Add(TestServer.Numbers(10));
    }

    private int ReadAll(DataSource source)
    {
        RecordReader reader = (RecordReader)source.CreateReader(source.GetTables()[0]);
        int rows = 0;
        while (reader.Read2())
        {
            rows++;
        }
        reader.Dispose();
        return rows;
    }

    private DataSource Open(ConnectionManager manager)
    {
        return ComponentFactory.CreateDataSource(manager, new[] { new ConnectionSource { Database = "Numbers" } });
    }

    [Fact]
    public void ProgressRisesToOneOverAWholeRead()
    {
        List<double> shares = new List<double>();
        using (ConnectionManager manager = server.Connect())
        using (DataSource source = Open(manager))
        using (ProgressMonitor monitor = ComponentFactory.CreateMonitor(source))
        {
            // The share times 10 equals the rows read so far; for example, after 3 rows the share
            // is 0.3 and rows is 3. Ordinal 0 is the first table.
            monitor.ProgressChanged += (sender, share, rows, ordinal) => { Assert.Same(monitor, sender); Assert.Equal(0u, ordinal); Assert.Equal(share * 10, rows, 6); shares.Add(share); };

            Assert.Equal(10, ReadAll(source));
        }
        Assert.Equal(10, shares.Count);
        Assert.Equal(0.1, shares[0], 6);
        Assert.Equal(1.0, shares[9], 6);
    }

    [Fact]
    public void ACancelEndsTheReadEarlyAndADisposedMonitorIsNotCalled()
    {
        using (ConnectionManager manager = server.Connect())
        using (DataSource source = Open(manager))
        {
            int calls = 0;
            ProgressMonitor monitor = ComponentFactory.CreateMonitor(source);
            // The handler returns true on its fourth call, and the read stops at 4 rows. So cancel
            // is asked once per row.
            monitor.CancelRequested += () => ++calls == 4;

            Assert.Equal(4, ReadAll(source));

            // After Dispose no handler runs. A second read returns all 10 rows, and calls stays at
            // 4.
            monitor.Dispose();
            Assert.Equal(10, ReadAll(source));
            Assert.Equal(4, calls);
        }
    }
}
