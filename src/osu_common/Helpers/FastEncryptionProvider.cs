using System;

namespace osu_common.Helpers
{
    /// <summary>
    /// Encrypts and decrypts whole buffers in place with the key and method given to SetKey. Every
    /// call starts the key stream afresh, so Decrypt undoes Encrypt.
    /// </summary>
    internal class FastEncryptionProvider
    {
        private byte[] key = new byte[1];
        private EncryptionMethod method;

        /// <summary>
        /// Takes the key's words as little-endian bytes. An empty key acts as a single zero byte.
        /// </summary>
        internal void SetKey(uint[] words, EncryptionMethod method)
        {
            byte[] bytes = new byte[words.Length * 4];
            Buffer.BlockCopy(words, 0, bytes, 0, bytes.Length);
            if (!BitConverter.IsLittleEndian)
            {
                for (int i = 0; i < bytes.Length; i += 4)
                    Array.Reverse(bytes, i, 4);
            }
            key = bytes;
            this.method = method;
        }

        internal void Encrypt(byte[] data)
        {
            new KeyStream(key, method).Apply(data, 0, data.Length);
        }

        internal void Decrypt(byte[] data)
        {
            Encrypt(data);
        }

        /// <summary>
        /// The RC4 key stream of a key and method (see EncryptionMethod).
        /// </summary>
        internal sealed class KeyStream
        {
            private readonly byte[] state = new byte[256];
            private int i, j;

            internal KeyStream(byte[] key, EncryptionMethod method)
            {
                if (key == null || key.Length == 0)
                    key = new byte[1];
                for (int n = 0; n < 256; n++)
                    state[n] = (byte)n;
                for (int n = 0, m = 0; n < 256; n++)
                {
                    m = (m + state[n] + key[n % key.Length]) & 255;
                    Swap(n, m);
                }
                if (method == EncryptionMethod.Two)
                {
                    for (int n = 0; n < 768; n++)
                        Next();
                }
            }

            /// <summary>
            /// XORs the next count bytes of the key stream over data from offset on.
            /// </summary>
            internal void Apply(byte[] data, int offset, int count)
            {
                for (int n = offset; n < offset + count; n++)
                    data[n] ^= Next();
            }

            private byte Next()
            {
                i = (i + 1) & 255;
                j = (j + state[i]) & 255;
                Swap(i, j);
                return state[(state[i] + state[j]) & 255];
            }

            private void Swap(int a, int b)
            {
                byte t = state[a];
                state[a] = state[b];
                state[b] = t;
            }
        }
    }
}
