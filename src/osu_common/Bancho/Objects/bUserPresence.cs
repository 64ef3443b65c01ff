using osu_common.Helpers;

namespace osu_common.Bancho.Objects
{
    /// <summary>
    /// Who a user is and where: sent by the server for each user it lists. isOsu is false for
    /// users that are not in the game client (such as chat-only users).
    /// Wire format: userId (Int32), isOsu, username, avatarExtension (byte), timezone (SByte, hours
    /// from UTC), country (byte, an index into the country table), city, permission (byte),
    /// longitude and latitude (Single), rank (Int32), playMode (byte).
    /// </summary>
    internal class bUserPresence : bSerializable
    {
        internal int userId;
        internal bool isOsu;
        internal string username;
        internal AvatarExtension avatarExtension;
        internal sbyte timezone;
        internal byte country;
        internal string city;
        internal Permissions permission;
        internal float longitude;
        internal float latitude;
        internal int rank;
        internal PlayModes playMode;

        internal bUserPresence()
        {
        }

        internal bUserPresence(SerializationReader sr)
        {
            ReadFromStream(sr);
        }

        public void ReadFromStream(SerializationReader sr)
        {
            userId = sr.ReadInt32();
            isOsu = sr.ReadBoolean();
            username = sr.ReadString();
            avatarExtension = (AvatarExtension)sr.ReadByte();
            timezone = sr.ReadSByte();
            country = sr.ReadByte();
            city = sr.ReadString();
            permission = (Permissions)sr.ReadByte();
            longitude = sr.ReadSingle();
            latitude = sr.ReadSingle();
            rank = sr.ReadInt32();
            playMode = (PlayModes)sr.ReadByte();
        }

        public void WriteToStream(SerializationWriter sw)
        {
            sw.Write(userId);
            sw.Write(isOsu);
            sw.Write(username);
            sw.Write((byte)avatarExtension);
            sw.Write(timezone);
            sw.Write(country);
            sw.Write(city);
            sw.Write((byte)permission);
            sw.Write(longitude);
            sw.Write(latitude);
            sw.Write(rank);
            sw.Write((byte)playMode);
        }
    }
}
