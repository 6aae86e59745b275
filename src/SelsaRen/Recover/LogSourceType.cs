/*
 * Three log source kinds, each pinned to an explicit integer value.
 */
namespace SelsaRen.Recover
{
    public enum LogSourceType : int
    {
        Detached = 200505027,
        Backup = 200505026,
        Online = 200505025,
    }
}
