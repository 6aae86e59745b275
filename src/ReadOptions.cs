/// <summary>
/// What a reader reads: a table and its columns, looked up by column id.
/// </summary>
public abstract class ReadOptions
{
    internal abstract ColumnMetadata GetColumn( int columnId );
}
