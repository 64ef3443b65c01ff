// Stand-in for the LZMA helper of the 7-Zip SDK (SevenZip.Compression.LZMA): it hands on to
// SharpCompress's LZMA coder. Data is in the .lzma ("alone") layout: the 5 bytes of coder
// properties, the uncompressed length (Int64, little-endian), then the compressed stream.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip.Compression.LZMA
{
    public static class SevenZipHelper
    {
        public static byte[] Compress(byte[] input)
        {
            MemoryStream output = new MemoryStream();
            using (LzmaStream encoder = new LzmaStream(new LzmaEncoderProperties(), false, output))
            {
                output.Write(encoder.Properties, 0, encoder.Properties.Length);
                output.Write(BitConverter.GetBytes((long)input.Length), 0, 8);
                encoder.Write(input, 0, input.Length);
            }
            return output.ToArray();
        }

        public static byte[] Decompress(byte[] input)
        {
            byte[] properties = new byte[5];
            Array.Copy(input, properties, 5);
            long length = BitConverter.ToInt64(input, 5);
            MemoryStream source = new MemoryStream(input, 13, input.Length - 13);
            byte[] output = new byte[length];
            using (LzmaStream decoder = new LzmaStream(properties, source, input.Length - 13, length))
            {
                int read = 0;
                while (read < length)
                {
                    int n = decoder.Read(output, read, (int)(length - read));
                    if (n == 0)
                        break;
                    read += n;
                }
            }
            return output;
        }
    }
}
