using System.IO;

namespace SelsaRen.Recover
{
    /// <summary>
    /// A read-only stream of a value's bytes that can tell a null value from an empty one.
    /// </summary>
    public abstract class ByteStreamBase : Stream
    {
        public abstract bool IsNull { get; }
    }
}
