/// <summary>
/// A value held in a batch of records.
/// </summary>
public abstract class DbObjectBase
{
}
