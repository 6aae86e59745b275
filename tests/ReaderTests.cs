using System;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

public class ReaderTests
{
    private readonly TestServer server = new TestServer();

    public ReaderTests()
    {
        server.Add(TestServer.Shop());
    }

    /// <summary>
    /// The connection and source are disposed when use returns, so use must finish with any reader
    /// first.
    /// </summary>
    private T Read<T>(Func<DataSource, ColumnSet, T> use)
    {
        using (ConnectionManager manager = server.Connect())
        using (DataSource source = ComponentFactory.CreateDataSource(manager, new[] { new ConnectionSource { Database = "Shop" } }))
        {
            return use(source, source.GetTables()[0]);
        }
    }

    [Fact]
    public void ReadsValuesNullsNamesOrdinalsAndBytes()
    {
        Read((source, items) =>
        {
            RecordReader reader = (RecordReader)source.CreateReader(items);
            Assert.True(reader.Read2());
            Assert.Equal(1, ((DbValue)reader[0]).GetValue());
            Assert.Equal("Lamp", ((DbValue)reader["Name"]).GetValue());
            Assert.Equal("Price", reader.GetName(2));
            Assert.Equal(3, reader.GetOrdinal("Photo"));
            byte[] bytes = new byte[3];
            // This reads from field offset 1 of Photo (bytes 1 to 5), giving 2, 3, 4. From offset
            // 3 only 4 and 5 remain, so 2 is returned and the last buffer slot keeps its old 4.
            Assert.Equal(3, reader.GetBytes(3, 1, bytes, 0, 3));
            Assert.Equal(new byte[] { 2, 3, 4 }, bytes);
            Assert.Equal(2, reader.GetBytes(3, 3, bytes, 0, 3));
            Assert.Equal(new byte[] { 4, 5, 4 }, bytes);
            Stream photo = ((SqlBytes)((DbValue)reader[3]).GetValue()).Stream;
            photo.Position = 1;
            Assert.Equal(2, photo.ReadByte());
            // The batch points back to the same ColumnSet the reader was made from.
            Assert.Same(items, ((RecordCollection)reader.CurrentBatch).SourcePageDir);

            Assert.True(reader.Read2());
            Assert.True(((DbValue)reader[2]).IsNull);
            Assert.Null(((DbValue)reader["Photo"]).GetValue());

            Assert.True(reader.Read2());
            // An empty byte array is a non-null SqlBytes of length 0, not NULL.
            SqlBytes empty = (SqlBytes)((DbValue)reader[3]).GetValue();
            Assert.False(empty.IsNull);
            Assert.Equal(0, empty.Length);

            Assert.False(reader.Read2());
            // Reading again after the end runs on another task with a timeout. A hang then fails
            // the test instead of blocking it.
            Task<bool> again = Task.Run(reader.Read2);
            Assert.True(again.Wait(TimeSpan.FromSeconds(30)));
            Assert.False(again.Result);
            Assert.True(reader.IsClosed);
            Assert.Null(reader.CurrentBatch);
            reader.Dispose();
            return 0;
        });
    }

    [Fact]
    public void UnknownOrdinalsAndNamesThrow()
    {
        Read((source, items) =>
        {
            RecordReader reader = (RecordReader)source.CreateReader(items);
            Assert.True(reader.Read2());
            // Ordinals run 0 to 4. Name lookup is case-sensitive: GetOrdinal throws on an unknown
            // name, while the name indexer returns null.
            Assert.Throws<IndexOutOfRangeException>(() => reader[5]);
            Assert.Throws<IndexOutOfRangeException>(() => reader.GetName(-1));
            Assert.Throws<IndexOutOfRangeException>(() => reader.GetOrdinal("name"));
            Assert.Null(reader["Nothing"]);
            reader.Close();
            Assert.True(reader.IsClosed);
            reader.Dispose();
            return 0;
        });
    }

    [Fact]
    public void DisposingBeforeTheLastRowEndsBothWorkers()
    {
        // 4000 rows keeps both workers busy when Dispose comes after the first row.
        server.Add(TestServer.Numbers(4000));
        using (ConnectionManager manager = server.Connect())
        using (DataSource source = ComponentFactory.CreateDataSource(manager, new[] { new ConnectionSource { Database = "Numbers" } }))
        {
            RecordReader reader = (RecordReader)source.CreateReader(source.GetTables()[0]);
            Assert.True(reader.Read2());
            // The worker threads are read by reflection, so these strings must match
            // RecordReader's private field names.
            Thread[] workers = new[] { "provider_thread", "sequence_thread" }.Select(name => (Thread)typeof(RecordReader).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(reader)).ToArray();
            reader.Dispose();
            Assert.All(workers, worker => Assert.True(worker.Join(TimeSpan.FromSeconds(30))));
        }
    }

    [Fact]
    public void ALockTakenAgainIsHeldOnceAndAQueueOfOneTakesItsItem()
    {
        object syncRoot = new object();
        using (MonitorLock monitor = new MonitorLock(syncRoot))
        {
            // The lock is taken a second time while already held. After Dispose the monitor is no
            // longer entered, so the lock was held once.
            monitor.TryAcquire();
        }
        Assert.False(Monitor.IsEntered(syncRoot));

        BoundedQueue<int> queue = new BoundedQueue<int>(1);
        // A queue of capacity 1 takes one item without blocking.
        Assert.True(Task.Run(() => queue.Enqueue(7)).Wait(TimeSpan.FromSeconds(30)));
        Assert.Equal(7, queue.Dequeue());
    }

    [Fact]
    public void AWorkersErrorComesOutOfRead()
    {
        Read((source, items) =>
        {
            // The data file is deleted after the source is open. The worker's failure comes out of
            // Read2 as a SqlServerException naming the database.
            File.Delete(Path.Combine(server.Folder, "Shop.xml"));
            RecordReader reader = (RecordReader)source.CreateReader(items);
            Assert.Contains("Shop", Assert.Throws<SqlServerException>(() => reader.Read2()).Message);
            return 0;
        });
    }

    [Fact]
    public void ValuesReadBackAsLiterals()
    {
        string[][] rows = Read((source, items) =>
        {
            RecordReader reader = (RecordReader)source.CreateReader(items);
            string[][] all = Enumerable.Range(0, 3).Select(row => { reader.Read2(); return Enumerable.Range(0, 5).Select(ordinal => reader[ordinal].ToString()).ToArray(); }).ToArray();
            reader.Dispose();
            return all;
        });

        // Strings become N'...' with quotes doubled, bytes become 0x followed by hex (an empty
        // array gives "0x"), and dates carry milliseconds.
        Assert.Equal(new[] { "1", "N'Lamp'", "12.5", "0x0102030405", "'2008-06-01T00:00:00.000'" }, rows[0]);
        Assert.Equal(new[] { "2", "N'Desk''s'", "NULL", "NULL", "'2008-06-02T10:30:00.000'" }, rows[1]);
        Assert.Equal(new[] { "3", "NULL", "7", "0x", "NULL" }, rows[2]);
    }

    [Fact]
    public void ADateItsTypeCannotHoldIsInvalidAndEqualityIsOnValues()
    {
        NullColumnValue datetime = new NullColumnValue(1, 0, "When", "datetime", 61, 61, 8, 23, 3, true, 0);
        RecordCollection row = new RecordCollection(null);

        // The year 1600 is earlier than datetime can hold, so it prints as NULL with a marker.
        Assert.Equal("NULL/*INVALID VALUE*/", new DbValue(datetime, row, new DateTime(1600, 1, 1)).ToString());
        // Equality is on values: equal numbers and equal byte contents are not unequal, while a
        // value against null is.
        Assert.False(DbValue.NotEquals(new DbValue(datetime, row, 5), new DbValue(datetime, row, 5)));
        Assert.True(DbValue.NotEquals(new DbValue(datetime, row, 5), new DbValue(datetime, row, null)));
        Assert.False(DbValue.NotEquals(new DbValue(datetime, row, new byte[] { 1 }), new DbValue(datetime, row, new byte[] { 1 })));
    }
}
