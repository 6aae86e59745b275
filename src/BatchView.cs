/// <summary>
/// The batch of records that a reader stands on.
/// </summary>
public abstract class BatchView
{
}
