// Stand-in for the BASS add-on libraries (BASS_FX, BASSASIO, BASSWASAPI), not the real ones: the
// tempo stream of BASS_FX, over the Un4seen.Bass stand-in, and the namespaces of the other two,
// which the code imports without calling anything in them.
using Un4seen.Bass;

namespace Un4seen.BassFx
{
    public static class BassFx
    {
        /// <summary>
        /// A stream that plays a decoding stream (made with BASS_STREAM_DECODE) at a tempo that
        /// BASS_ATTRIB_TEMPO changes, in percent. With BASS_FX_FREESOURCE, freeing it frees the source.
        /// </summary>
        public static int BASS_FX_TempoCreate(int channel, BASSFlag flags)
        {
            return global::Un4seen.Bass.Bass.CreateTempo(channel, flags);
        }
    }
}

namespace Un4seen.BassAsio
{
    /// <summary>ASIO output, which nothing calls.</summary>
    public static class BassAsio
    {
    }
}

namespace Un4seen.BassWasapi
{
    /// <summary>WASAPI output, which nothing calls.</summary>
    public static class BassWasapi
    {
    }
}
