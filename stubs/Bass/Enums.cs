// Stand-in for the BASS audio library (Un4seen.Bass), not the real one: the flag and code types
// that its calls take and return, with the values the library documents.
using System;

namespace Un4seen.Bass
{
    /// <summary>What a channel is doing.</summary>
    public enum BASSActive
    {
        BASS_ACTIVE_STOPPED = 0,
        BASS_ACTIVE_PLAYING = 1,
        BASS_ACTIVE_PAUSED = 3
    }

    /// <summary>Channel attributes. The tempo ones belong to tempo streams (see BassFx).</summary>
    public enum BASSAttribute
    {
        BASS_ATTRIB_FREQ = 1,
        BASS_ATTRIB_VOL = 2,
        BASS_ATTRIB_PAN = 3,
        BASS_ATTRIB_TEMPO = 0x10000,
        BASS_ATTRIB_TEMPO_PITCH = 0x10001
    }

    [Flags]
    public enum BASSFlag
    {
        BASS_DEFAULT = 0,
        BASS_SAMPLE_LOOP = 4,
        BASS_SAMPLE_FLOAT = 0x100,
        BASS_FX_FREESOURCE = 0x10000,
        BASS_SAMPLE_OVER_POS = 0x20000,
        BASS_STREAM_PRESCAN = 0x20000,
        BASS_STREAM_DECODE = 0x200000
    }

    [Flags]
    public enum BASSInit
    {
        BASS_DEVICE_DEFAULT = 0
    }

    public enum BASSConfig
    {
        BASS_CONFIG_BUFFER = 0,
        BASS_CONFIG_UPDATEPERIOD = 1,
        BASS_CONFIG_GVOL_SAMPLE = 4,
        BASS_CONFIG_GVOL_STREAM = 5,
        BASS_CONFIG_DEV_BUFFER = 27
    }

    public enum BASSError
    {
        BASS_OK = 0,
        BASS_ERROR_FILEOPEN = 2,
        BASS_ERROR_HANDLE = 5,
        BASS_ERROR_POSITION = 7,
        BASS_ERROR_NOCHAN = 18,
        BASS_ERROR_ILLTYPE = 19,
        BASS_ERROR_ILLPARAM = 20,
        BASS_ERROR_NOPLAY = 24,
        BASS_ERROR_DECODE = 38,
        BASS_ERROR_FILEFORM = 41
    }
}
