/*
 * Read-only seekable stream over a value's bytes, drawn from a native buffer, a native file handle
 * or a DbValue. Each source implements IBinarySource and reads at an absolute position; the stream
 * keeps that position and moves it by the bytes each read returns. Every source goes through Copy,
 * which bounds a read to the source's length. Disposing the stream disposes the source when the
 * source is disposable.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SelsaRen.Recover
{
    public partial class BinaryStream : ByteStreamBase
    {
        private IBinarySource m_pImpl;
        private long m_iPosition;

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void Flush()
        {
        }

        public override long Length
        {
            // Asked of the source on each call, and used by seeks from the end.
            get { return m_pImpl.GetLength(); }
        }

        public override long Position
        {
            get { return m_iPosition; }
            set { Seek(value, SeekOrigin.Begin); }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int readed = m_pImpl.ReadAt(buffer, offset, m_iPosition, count);
            // Moves only by the bytes read: with Length 10, Position 8 and count 5, Copy gives 2,
            // Position becomes 10, and the next Read returns 0.
            Seek(readed, SeekOrigin.Current);
            return readed;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // Positions are stored as given, with no check against Length; an unknown origin
            // leaves the position unchanged.
            switch (origin)
            {
                case SeekOrigin.Begin:
                    m_iPosition = offset;
                    break;
                case SeekOrigin.Current:
                    m_iPosition = m_iPosition + offset;
                    break;
                case SeekOrigin.End:
                    // End is relative to the current Length, so Seek(-4, SeekOrigin.End) on a
                    // length of 10 yields 6.
                    m_iPosition = Length + offset;
                    break;
                default:
                    break;
            }
            return m_iPosition;
        }

        public override void SetLength(long length)
        {
            // Changing the length and writing are both refused with NotSupportedException, in line
            // with CanWrite being false.
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override bool IsNull
        {
            get { return m_pImpl.IsNull2(); }
        }

        /// <summary>
        /// Each constructor picks the source and starts at position 0.
        /// </summary>
        internal unsafe BinaryStream(NativeBuffer* segment)
        {
            m_pImpl = new MemorySource(segment);
            m_iPosition = 0;
        }

        internal unsafe BinaryStream(NativeFileHandle* file)
        {
            m_pImpl = new HandleSource(file);
            m_iPosition = 0;
        }

        internal BinaryStream(DbValue value)
        {
            m_pImpl = new ReaderSource(value);
            m_iPosition = 0;
        }

        protected override void Dispose(bool disposing)
        {
            // Only the source is disposed here; a ReaderSource is not IDisposable, so its DbValue
            // is left as it is.
            if (disposing)
            {
                (m_pImpl as IDisposable)?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Copies up to count bytes from position on into buffer at offset, and says how many.
        /// </summary>
        private static unsafe int Copy(byte* data, long length, byte[] buffer, int offset, long position, int count)
        {
            // A position at or past the end, or a count that is not positive, copies nothing.
            if (position >= length || count <= 0)
            {
                return 0;
            }
            // The count is capped by the bytes left, so the cast to int cannot overflow: length
            // 100, position 95 and count 10 give 5.
            int copied = (int)Math.Min(count, length - position);
            Marshal.Copy((IntPtr)(data + position), buffer, offset, copied);
            return copied;
        }

        private partial class MemorySource : IBinarySource, IDisposable
        {
            public readonly NativeCursor handle;

            internal unsafe MemorySource(NativeBuffer* record)
            {
                handle = new NativeCursor(record);
            }

            /// <summary>
            /// The record's bytes are pointed to from 8, after their length at 0.
            /// </summary>
            public virtual unsafe int ReadAt(byte[] buffer, int offset, long position, int count)
            {
                return Copy(*(byte**)((byte*)handle.GetRecordHandle() + 8), GetLength(), buffer, offset, position, count);
            }

            public virtual unsafe long GetLength()
            {
                // The length is a 32-bit unsigned field, so these records report at most
                // uint.MaxValue bytes.
                return *(uint*)handle.GetRecordHandle();
            }

            public virtual unsafe bool IsNull2()
            {
                return Module1.IsRecordNull(handle.GetRecordHandle());
            }

            protected virtual void ReleaseResources(bool disposing)
            {
                if (disposing)
                {
                    ((IDisposable)handle).Dispose();
                }
            }

            public void Dispose()
            {
                ReleaseResources(true);
                GC.SuppressFinalize(this);
            }
        }

        private partial class HandleSource : IBinarySource, IDisposable
        {
            public readonly NativeStream handle;

            internal unsafe HandleSource(NativeFileHandle* file)
            {
                handle = new NativeStream(file);
            }

            /// <summary>
            /// The table points to its bytes from 0; their length is at 168.
            /// </summary>
            public virtual unsafe int ReadAt(byte[] buffer, int offset, long position, int count)
            {
                // With no table, reads return 0, the length is 0 and IsNull2 is false, so the
                // stream looks empty but not null.
                if (handle.GetTable() == null)
                {
                    return 0;
                }
                return Copy(*(byte**)handle.GetTable(), GetLength(), buffer, offset, position, count);
            }

            public virtual unsafe long GetLength()
            {
                NativeStream stream = handle;
                if (stream.GetTable() == null)
                {
                    return 0L;
                }
                // The length here is a 64-bit field, unlike the 32-bit length of the buffer-backed
                // sources.
                return *(long*)((byte*)stream.GetTable() + 168);
            }

            public virtual unsafe bool IsNull2()
            {
                NativeStream stream = handle;
                if (stream.GetTable() == null)
                {
                    return false;
                }
                // A nonzero byte at offset 176 of the table marks the value as null.
                return *((byte*)stream.GetTable() + 176) != 0;
            }

            protected virtual void ReleaseResources(bool disposing)
            {
                if (disposing)
                {
                    ((IDisposable)handle).Dispose();
                }
            }

            public void Dispose()
            {
                ReleaseResources(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Reads the bytes of a value from the value's own native buffer.
        /// </summary>
        private class ReaderSource : IBinarySource
        {
            private readonly DbValue value;

            internal ReaderSource(DbValue value)
            {
                this.value = value;
            }

            public unsafe int ReadAt(byte[] buffer, int offset, long position, int count)
            {
                // Uses the same layout as MemorySource: the length at offset 0 and the data
                // pointer at offset 8 of the value's buffer.
                return Copy(*(byte**)((byte*)value.GetBufferPointer() + 8), GetLength(), buffer, offset, position, count);
            }

            public unsafe long GetLength()
            {
                return *(uint*)value.GetBufferPointer();
            }

            public bool IsNull2()
            {
                // Nullness comes from the DbValue itself rather than from its buffer.
                return value.IsNull;
            }
        }

        private interface IBinarySource
        {
            /// <summary>
            /// The position is absolute within the value, and each implementation returns how many
            /// bytes it copied, which may be 0.
            /// </summary>
            int ReadAt(byte[] buffer, int offset, long position, int count);
            long GetLength();
            bool IsNull2();
        }
    }
}
