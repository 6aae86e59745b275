using System.Runtime.CompilerServices;

public sealed partial class DataSource : NativeResourceBase, IDataSource
{
    private ConnectionManager connection;

    private unsafe NativeCommand* command;

    public ConnectionManager Connection
    {
        get { return connection; }
    }

    public override SourceSchema Schema
    {
        get { return DisposableGuard.Create(); }
    }

    /// <summary>
    /// Both properties dereference command. After disposal command is null, so they are valid only
    /// before Dispose.
    /// </summary>
    public override unsafe short ResultKind
    {
        get { return Module1.GetResultKind(*(NativeResult**)command); }
    }

    public override unsafe int ResultCount
    {
        get { return Module1.GetResultCount(*(NativeResult**)command); }
    }

    public DataReader CreateReader(ReadOptions e)
    {
        return new RecordReader(this, e);
    }

    internal static DataSource Create(ConnectionManager e, ConnectionSource[] f)
    {
        return new DataSource(e, f);
    }

    /// <summary>
    /// The finally block ensures the base class resources are released even if releasing the
    /// command throws.
    /// </summary>
    protected sealed override void DisposeResources(bool disposing)
    {
        if (disposing)
        {
            try
            {
                ReleaseCommand();
            }
            finally
            {
                base.DisposeResources(true);
            }
        }
        else
        {
            try
            {
                FinalizeCommand();
            }
            finally
            {
                base.DisposeResources(false);
            }
        }
    }

    private unsafe void FinalizeCommand()
    {
        NativeCommand* current = command;
        if (current != null)
        {
            Module1.DestroyCommand(current);
            Module1.DeleteObject(current);
        }
        // Nulling command makes a repeated dispose skip the native release.
        command = null;
    }

    private unsafe void ReleaseCommand()
    {
        NativeCommand* current = command;
        if (current != null)
        {
            Module1.DestroyCommand(current);
            Module1.DeleteObject(current);
        }
        command = null;
    }
}
