using osu_common.Helpers;

namespace osu_common.Bancho.Objects
{
    /// <summary>
    /// The first packet of a connection: who logs in. passwordHash is the MD5 string of the
    /// password. Wire format: username, passwordHash.
    /// </summary>
    internal class bLoginRequest : bSerializable
    {
        internal string username;
        internal string passwordHash;

        internal bLoginRequest(string username, string passwordHash)
        {
            this.username = username;
            this.passwordHash = passwordHash;
        }

        internal bLoginRequest(SerializationReader sr)
        {
            ReadFromStream(sr);
        }

        public void ReadFromStream(SerializationReader sr)
        {
            username = sr.ReadString();
            passwordHash = sr.ReadString();
        }

        public void WriteToStream(SerializationWriter sw)
        {
            sw.Write(username);
            sw.Write(passwordHash);
        }
    }
}
