using osu_common.Helpers;

namespace osu_common.Bancho
{
    /// <summary>
    /// An object that writes itself to a SerializationWriter and reads the same bytes back.
    /// SerializationReader.ReadBList creates list items through their parameterless constructor,
    /// which may be private.
    /// </summary>
    internal interface bSerializable
    {
        void ReadFromStream(SerializationReader sr);

        void WriteToStream(SerializationWriter sw);
    }
}
