/// <summary>
/// Base of the engine's resources: what the last command gave back. Only a data source has a
/// command, so the base reports none.
/// </summary>
public abstract class CommandResultBase
{
    public virtual short ResultKind
    {
        get { return 0; }
    }

    public virtual int ResultCount
    {
        get { return 0; }
    }
}
