/// <summary>
/// What DataSource.CreateReader hands out; RecordReader is its one kind.
/// </summary>
public abstract class DataReader
{
}
