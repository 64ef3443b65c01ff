using System.Security.Cryptography;
using System.Text;

namespace osu_common.Helpers
{
    /// <summary>
    /// MD5 digests, as bytes or as 32 lowercase hexadecimal digits.
    /// </summary>
    internal static class CryptoHelper
    {
        internal static byte[] GetMd5ByteArray(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
                return md5.ComputeHash(data);
        }

        /// <summary>
        /// The digest of the text's UTF-8 bytes.
        /// </summary>
        internal static string GetMd5String(string text)
        {
            return GetMd5String(Encoding.UTF8.GetBytes(text));
        }

        internal static string GetMd5String(byte[] data)
        {
            StringBuilder hex = new StringBuilder(32);
            foreach (byte b in GetMd5ByteArray(data))
                hex.Append(b.ToString("x2"));
            return hex.ToString();
        }
    }
}
