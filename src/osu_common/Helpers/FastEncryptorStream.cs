using System;
using System.IO;

namespace osu_common.Helpers
{
    /// <summary>
    /// Encrypts what is written through it and decrypts what is read through it, with one key
    /// stream that runs from the stream's start; use an instance either for reading or for
    /// writing, from the beginning on. Writes go straight through to the inner stream, which stays
    /// open when this stream is closed.
    /// </summary>
    internal class FastEncryptorStream : Stream
    {
        private readonly Stream inner;
        private readonly FastEncryptionProvider.KeyStream keyStream;

        internal FastEncryptorStream(Stream inner, EncryptionMethod method, byte[] key)
        {
            this.inner = inner;
            keyStream = new FastEncryptionProvider.KeyStream(key, method);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = inner.Read(buffer, offset, count);
            keyStream.Apply(buffer, offset, read);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] encrypted = new byte[count];
            Buffer.BlockCopy(buffer, offset, encrypted, 0, count);
            keyStream.Apply(encrypted, 0, count);
            inner.Write(encrypted, 0, count);
        }

        public override void Flush()
        {
            inner.Flush();
        }

        public override bool CanRead => inner.CanRead;

        public override bool CanWrite => inner.CanWrite;

        public override bool CanSeek => false;

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }
    }
}
