/// <summary>
/// Counts a table's rows where they are kept.
/// </summary>
internal interface IDataSource
{
    ulong GetRowCount(ColumnSet table);
}
