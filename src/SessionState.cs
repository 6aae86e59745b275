/// <summary>
/// The state word of a native session, read as an int.
/// </summary>
internal enum SessionState : int
{
    Closed = 0,
    Open = 1,
}
