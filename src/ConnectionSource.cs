/// <summary>
/// Names the server and database that a connection is opened against.
/// </summary>
public class ConnectionSource
{
    public PatchStamp Server;

    public string Database;
}
