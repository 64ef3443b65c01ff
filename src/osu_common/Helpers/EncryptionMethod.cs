namespace osu_common.Helpers
{
    /// <summary>
    /// Ciphers of FastEncryptionProvider and FastEncryptorStream. Both are RC4 key streams that
    /// are XORed over the data: ARCFOUR uses the key stream from its start, Two first discards
    /// 768 bytes of it.
    /// </summary>
    internal enum EncryptionMethod
    {
        ARCFOUR = 0,
        Two = 1
    }
}
