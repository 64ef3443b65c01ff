using osu_common.Helpers;

namespace osu_common.Bancho.Objects
{
    /// <summary>
    /// A chat message. target is a channel name (starting with '#') or, for a private message,
    /// a user name. The client leaves sendingClient null on messages it sends; the server fills
    /// it in. Wire format: sendingClient, message, target.
    /// </summary>
    internal class bMessage : bSerializable
    {
        internal string sendingClient;
        internal string message;
        internal string target;

        internal bMessage(string sendingClient, string target, string message)
        {
            this.sendingClient = sendingClient;
            this.target = target;
            this.message = message;
        }

        internal bMessage(SerializationReader sr)
        {
            ReadFromStream(sr);
        }

        /// <summary>
        /// True when the target is a user rather than a channel.
        /// </summary>
        internal bool isprivate
        {
            get { return !string.IsNullOrEmpty(target) && target[0] != '#'; }
        }

        public void ReadFromStream(SerializationReader sr)
        {
            sendingClient = sr.ReadString();
            message = sr.ReadString();
            target = sr.ReadString();
        }

        public void WriteToStream(SerializationWriter sw)
        {
            sw.Write(sendingClient);
            sw.Write(message);
            sw.Write(target);
        }
    }
}
