using System;
using System.Data;
using System.Linq;
using Xunit;

public class DataSourceTests
{
    private readonly TestServer server = new TestServer();

    private DataSource Open(ConnectionManager manager)
    {
        return ComponentFactory.CreateDataSource(manager, new[] { new ConnectionSource { Database = "Shop" } });
    }

    [Fact]
    public void GivesTheTablesWithTheirColumnsAndRowCounts()
    {
        server.Add(TestServer.Shop());
        using (ConnectionManager manager = server.Connect())
        using (DataSource source = Open(manager))
        {
            ColumnSet[] tables = source.GetTables();

            Assert.Equal(new[] { "dbo.Items", "dbo.Notes" }, tables.Select(table => table.ToString()));
            Assert.Equal(new ulong[] { 3, 0 }, tables.Select(table => table.RowCount));
            Assert.Equal(1, source.ResultKind);
            Assert.Equal(2, source.ResultCount);
            Assert.False(tables[0].IsHeap);
            // A string or binary column with max_length -1 counts as LOB data.
            Assert.True(tables[0].HasLobData);
            // Notes has no primary key, so it is a heap.
            Assert.True(tables[1].IsHeap);
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, tables[0].ColumnIds);

            // Columns are indexed by column id, not by position: id 2 has ordinal 1.
            NullColumnValue name = (NullColumnValue)tables[0][2];
            Assert.Equal("Name", name.Name);
            Assert.Equal(1, name.Ordinal);
            Assert.Equal("nvarchar", name.TypeName);
            Assert.Equal(TokenKind.Code231, name.DataType);
            // This is in bytes. nvarchar takes two per character, so the column holds 20
            // characters (20 * 2 = 40).
            Assert.Equal(40, name.MaxLength);
            Assert.True(name.IsNullable);
            Assert.Equal("SQL_Latin1_General_CP1_CI_AS", name.CollationName);

            NullColumnValue id = (NullColumnValue)tables[0][1];
            Assert.Equal(TokenKind.Code56, id.DataType);
            Assert.False(id.IsNullable);
            // Only string columns get a collation, so an int column has none.
            Assert.Null(id.CollationName);
        }
    }

    [Fact]
    public void ColumnIdsMayHaveGapsAndMissingOnesThrow()
    {
        DataSet shop = new DataSet("Shop");
        DataTable table = shop.Tables.Add("Gaps");
        table.Columns.Add("A", typeof(int));
        // The column_id property replaces the ordinal-based id 2, which leaves a gap at 2.
        table.Columns.Add("C", typeof(long)).ExtendedProperties["column_id"] = 3;
        server.Add(shop);
        using (ConnectionManager manager = server.Connect())
        using (DataSource source = Open(manager))
        {
            ColumnSet gaps = source.GetTables().Single();

            Assert.Equal(new[] { 1, 3 }, gaps.ColumnIds);
            Assert.Equal("C", ((NullColumnValue)gaps[3]).Name);
            Assert.Equal(TokenKind.Code127, ((NullColumnValue)gaps[3]).DataType);
            // A gap is not filled in; asking for it throws.
            Assert.Throws<IndexOutOfRangeException>(() => gaps[2]);
        }
    }

    [Fact]
    public void AnAliasTypeReportsItsOwnTokenAndAnUnknownCollationHasNoName()
    {
        // The alias's user type, not its system type 231, picks the token. Its collation id is one
        // no server has named.
        NullColumnValue alias = new NullColumnValue(1, 0, "Login", "sysname", 231, 256, 256, 0, 0, false, 12345);

        Assert.Equal(TokenKind.Code256, alias.DataType);
        Assert.Null(alias.CollationName);
    }

    [Fact]
    public void ATableIsKeptUntilDisposedThenMadeAgain()
    {
        server.Add(TestServer.Shop());
        using (ConnectionManager manager = server.Connect())
        using (DataSource source = Open(manager))
        {
            ColumnSet items = source.GetTables()[0];
            // The table is cached, so asking again gives the same object until it is disposed.
            Assert.Same(items, source.GetTables()[0]);

            items.Dispose();
            ColumnSet again = source.GetTables()[0];
            Assert.NotSame(items, again);
            // The remade table keeps its object id, since the id is derived from the database and
            // table names.
            Assert.Equal(items.ObjectId, again.ObjectId);
        }
    }

    [Fact]
    public void AMissingDatabaseIsAConnectionException()
    {
        using (ConnectionManager manager = server.Connect())
        {
            // No Shop database was added to this server, so opening the source fails.
            Assert.Equal("Shop", Assert.Throws<ConnectionException>(() => Open(manager)).Database);
        }
    }
}
