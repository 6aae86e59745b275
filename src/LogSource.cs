/*
 * Names a log source by its type and its name.
 */
using SelsaRen.Recover;

public class LogSource
{
    public LogSourceType SourceType;

    public string SourceName;
}
