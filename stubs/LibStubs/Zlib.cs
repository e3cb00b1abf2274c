// Stand-in for the managed zlib library (namespace zlib, not served by any registry here): the
// ZOutputStream and zlibConst members that torsatra.Common's Util/ZipUtil.cs calls. It writes and
// reads the zlib format (RFC 1950) over the framework's DeflateStream.
using System;
using System.IO;
using System.IO.Compression;

namespace zlib
{
    public sealed class zlibConst
    {
        public const int Z_DEFAULT_COMPRESSION = -1;
    }

    /// <summary>Compresses what is written (with a level) or inflates it (without one) into the wrapped stream.</summary>
    public class ZOutputStream : Stream
    {
        private readonly Stream _out;
        private readonly bool _compress;
        private readonly MemoryStream _buffer = new MemoryStream();
        private bool _finished;

        public ZOutputStream(Stream output) { _out = output; }

        /// <summary>
        /// The level is ignored here: DeflateStream compresses at its own default level.
        /// </summary>
        public ZOutputStream(Stream output, int level) { _out = output; _compress = true; }

        /// <summary>
        /// Written data is held in memory until finish(), and Close is not overridden, so nothing
        /// reaches the wrapped stream without an explicit finish(); the library's ZOutputStream
        /// works as data is written and calls finish on Close.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count) { _buffer.Write(buffer, offset, count); }

        public virtual void finish()
        {
            if (_finished) return;
            _finished = true;
            byte[] data = _buffer.ToArray();
            if (_compress)
            {
                _out.WriteByte(0x78);
                _out.WriteByte(0x9C);
                using (DeflateStream deflate = new DeflateStream(_out, CompressionMode.Compress, true))
                {
                    deflate.Write(data, 0, data.Length);
                }
                uint adler = Adler32(data);
                _out.Write(new[] { (byte)(adler >> 24), (byte)(adler >> 16), (byte)(adler >> 8), (byte)adler }, 0, 4);
            }
            else
            {
                if (data.Length < 2 || (data[0] & 0x0F) != 8 || ((data[0] << 8) | data[1]) % 31 != 0)
                {
                    throw new IOException("incorrect header check");
                }
                using (DeflateStream inflate = new DeflateStream(new MemoryStream(data, 2, data.Length - 2), CompressionMode.Decompress))
                {
                    inflate.CopyTo(_out);
                }
            }
            _out.Flush();
        }

        private static uint Adler32(byte[] data)
        {
            uint a = 1, b = 0;
            foreach (byte x in data)
            {
                a = (a + x) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override void Flush() { }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
