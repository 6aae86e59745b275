/// <summary>
/// One column of a table.
/// </summary>
public abstract class ColumnMetadata
{
    public abstract string GetName();
}
