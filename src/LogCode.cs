/// <summary>
/// The level of a native log message. EngineState casts it to ImportMode, so the numbers are
/// ImportMode's.
/// </summary>
internal enum LogCode : int
{
    Option1 = 1,
    Option2 = 2,
    Option3 = 3,
    Option4 = 4,
    Option5 = 5,
    Option6 = 6,
}
