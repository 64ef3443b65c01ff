// Stand-in for the BASS audio library (Un4seen.Bass), not the real one. No sound device is opened
// and no sound comes out. A stream or a sample is an integer handle with a format, a length and a
// state; a playing channel's position advances with real time, times its rate: the frequency set
// on it over its default frequency, times 1 + the tempo change in percent. Attributes, volumes and
// settings read back what was set. Errors are kept per thread, as the library does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Un4seen.Bass
{
    public static class Bass
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<int, Channel> channels = new Dictionary<int, Channel>();
        private static readonly Dictionary<int, Sample> samples = new Dictionary<int, Sample>();
        private static readonly Dictionary<BASSConfig, int> config = new Dictionary<BASSConfig, int>
        {
            { BASSConfig.BASS_CONFIG_BUFFER, 500 },
            { BASSConfig.BASS_CONFIG_UPDATEPERIOD, 100 },
            { BASSConfig.BASS_CONFIG_GVOL_SAMPLE, 10000 },
            { BASSConfig.BASS_CONFIG_GVOL_STREAM, 10000 },
            { BASSConfig.BASS_CONFIG_DEV_BUFFER, 30 }
        };
        private static int nextHandle = 0x10000;
        private static float volume = 1f;
        [ThreadStatic] private static BASSError error;

        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            return Ok(true);
        }

        /// <summary>Frees every stream, sample and channel.</summary>
        public static bool BASS_Free()
        {
            lock (sync)
            {
                channels.Clear();
                samples.Clear();
            }
            return Ok(true);
        }

        public static BASSError BASS_ErrorGetCode()
        {
            return error;
        }

        public static bool BASS_SetConfig(BASSConfig option, int newvalue)
        {
            lock (sync)
                config[option] = newvalue;
            return Ok(true);
        }

        public static int BASS_GetConfig(BASSConfig option)
        {
            lock (sync)
                return config.TryGetValue(option, out int value) ? Ok(value) : Fail(BASSError.BASS_ERROR_ILLTYPE, -1);
        }

        public static bool BASS_SetVolume(float volume)
        {
            if (volume < 0 || volume > 1)
                return Fail(BASSError.BASS_ERROR_ILLPARAM, false);
            Bass.volume = volume;
            return Ok(true);
        }

        public static float BASS_GetVolume()
        {
            return Ok(volume);
        }

        /// <summary>A stream of a file, or of length bytes of it from offset (0: to its end).</summary>
        public static int BASS_StreamCreateFile(string file, long offset, long length, BASSFlag flags)
        {
            return AddStream(Format.Open(file, offset, length), flags);
        }

        /// <summary>A stream of a file held in memory: length bytes from memory + offset.</summary>
        public static int BASS_StreamCreateFile(IntPtr memory, long offset, long length, BASSFlag flags)
        {
            if (memory == IntPtr.Zero || offset < 0 || length <= 0)
                return Fail(BASSError.BASS_ERROR_ILLPARAM, 0);
            byte[] data = new byte[length];
            Marshal.Copy(new IntPtr(memory.ToInt64() + offset), data, 0, data.Length);
            return AddStream(Format.Read(data), flags);
        }

        public static bool BASS_StreamFree(int handle)
        {
            lock (sync)
            {
                if (!channels.TryGetValue(handle, out Channel channel) || channel.Sample != null)
                    return Fail(BASSError.BASS_ERROR_HANDLE, false);
                channels.Remove(handle);
                if ((channel.Flags & BASSFlag.BASS_FX_FREESOURCE) != 0)
                    channels.Remove(channel.Source);
                return Ok(true);
            }
        }

        /// <summary>A sample of a file; max is how many channels may play it at once.</summary>
        public static int BASS_SampleLoad(string file, long offset, int length, int max, BASSFlag flags)
        {
            return AddSample(Format.Open(file, offset, length), max, flags);
        }

        /// <summary>A sample of a file held in memory: length bytes from offset (0: to its end).</summary>
        public static int BASS_SampleLoad(byte[] memory, long offset, int length, int max, BASSFlag flags)
        {
            if (memory == null || offset < 0 || offset + length > memory.Length)
                return Fail(BASSError.BASS_ERROR_ILLPARAM, 0);
            return AddSample(Format.Read(memory, (int)offset, length > 0 ? length : memory.Length - (int)offset), max, flags);
        }

        public static bool BASS_SampleFree(int handle)
        {
            lock (sync)
            {
                if (!samples.TryGetValue(handle, out Sample sample))
                    return Fail(BASSError.BASS_ERROR_HANDLE, false);
                samples.Remove(handle);
                foreach (int channel in sample.Channels)
                    channels.Remove(channel);
                return Ok(true);
            }
        }

        /// <summary>
        /// A channel that plays the sample. Unless onlynew is set, one of its channels that has stopped
        /// is handed out again. When the sample already has max channels, all busy, the one furthest
        /// along is taken over if the sample was loaded with BASS_SAMPLE_OVER_POS; otherwise it fails.
        /// </summary>
        public static int BASS_SampleGetChannel(int handle, bool onlynew)
        {
            lock (sync)
            {
                if (!samples.TryGetValue(handle, out Sample sample))
                    return Fail(BASSError.BASS_ERROR_HANDLE, 0);
                if (!onlynew)
                {
                    int stopped = sample.Channels.Find(h => channels[h].State == BASSActive.BASS_ACTIVE_STOPPED);
                    if (stopped != 0)
                        return Ok(stopped);
                }
                if (sample.Channels.Count < sample.Max)
                {
                    int created = Add(new Channel(sample.Format, sample.Flags, sample, 0));
                    sample.Channels.Add(created);
                    return Ok(created);
                }
                if ((sample.Flags & BASSFlag.BASS_SAMPLE_OVER_POS) == 0)
                    return Fail(BASSError.BASS_ERROR_NOCHAN, 0);
                int furthest = sample.Channels[0];
                foreach (int h in sample.Channels)
                    if (channels[h].Seconds > channels[furthest].Seconds)
                        furthest = h;
                channels[furthest].Stop();
                channels[furthest].Seconds = 0;
                return Ok(furthest);
            }
        }

        /// <summary>Plays from the start when restart is set or the channel has ended, else from where it is.</summary>
        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            lock (sync)
            {
                if (!channels.TryGetValue(handle, out Channel channel))
                    return Fail(BASSError.BASS_ERROR_HANDLE, false);
                if ((channel.Flags & BASSFlag.BASS_STREAM_DECODE) != 0)
                    return Fail(BASSError.BASS_ERROR_DECODE, false);
                channel.Play(restart);
                return Ok(true);
            }
        }

        public static bool BASS_ChannelPause(int handle)
        {
            lock (sync)
            {
                if (!channels.TryGetValue(handle, out Channel channel))
                    return Fail(BASSError.BASS_ERROR_HANDLE, false);
                if (channel.State != BASSActive.BASS_ACTIVE_PLAYING)
                    return Fail(BASSError.BASS_ERROR_NOPLAY, false);
                channel.Pause();
                return Ok(true);
            }
        }

        /// <summary>Stops the channel where it is; playing it again goes on from there.</summary>
        public static bool BASS_ChannelStop(int handle)
        {
            lock (sync)
            {
                if (!channels.TryGetValue(handle, out Channel channel))
                    return Fail(BASSError.BASS_ERROR_HANDLE, false);
                channel.Stop();
                return Ok(true);
            }
        }

        public static BASSActive BASS_ChannelIsActive(int handle)
        {
            lock (sync)
            {
                if (!channels.TryGetValue(handle, out Channel channel))
                    return Fail(BASSError.BASS_ERROR_HANDLE, BASSActive.BASS_ACTIVE_STOPPED);
                return Ok(channel.State);
            }
        }

        /// <summary>The position in bytes of the channel's format, or -1.</summary>
        public static long BASS_ChannelGetPosition(int handle)
        {
            lock (sync)
            {
                if (!channels.TryGetValue(handle, out Channel channel))
                    return Fail(BASSError.BASS_ERROR_HANDLE, -1L);
                return Ok(channel.Format.ToBytes(channel.Seconds));
            }
        }

        public static bool BASS_ChannelSetPosition(int handle, long pos)
        {
            lock (sync)
            {
                if (!channels.TryGetValue(handle, out Channel channel))
                    return Fail(BASSError.BASS_ERROR_HANDLE, false);
                if (pos < 0 || pos > channel.Format.Length)
                    return Fail(BASSError.BASS_ERROR_POSITION, false);
                channel.Seconds = channel.Format.ToSeconds(pos);
                return Ok(true);
            }
        }

        /// <summary>The length in bytes of the channel's format, or -1.</summary>
        public static long BASS_ChannelGetLength(int handle)
        {
            lock (sync)
            {
                if (!channels.TryGetValue(handle, out Channel channel))
                    return Fail(BASSError.BASS_ERROR_HANDLE, -1L);
                return Ok(channel.Format.Length);
            }
        }

        public static double BASS_ChannelBytes2Seconds(int handle, long pos)
        {
            lock (sync)
            {
                if (!channels.TryGetValue(handle, out Channel channel) || pos < 0)
                    return Fail(pos < 0 ? BASSError.BASS_ERROR_ILLPARAM : BASSError.BASS_ERROR_HANDLE, -1.0);
                return Ok(channel.Format.ToSeconds(pos));
            }
        }

        public static long BASS_ChannelSeconds2Bytes(int handle, double pos)
        {
            lock (sync)
            {
                if (!channels.TryGetValue(handle, out Channel channel) || pos < 0)
                    return Fail(pos < 0 ? BASSError.BASS_ERROR_ILLPARAM : BASSError.BASS_ERROR_HANDLE, -1L);
                return Ok(channel.Format.ToBytes(pos));
            }
        }

        /// <summary>
        /// Sets an attribute; a frequency of 0 sets the channel's default back. The tempo attributes
        /// exist on tempo streams only.
        /// </summary>
        public static bool BASS_ChannelSetAttribute(int handle, BASSAttribute attrib, float value)
        {
            lock (sync)
            {
                if (!channels.TryGetValue(handle, out Channel channel))
                    return Fail(BASSError.BASS_ERROR_HANDLE, false);
                if (!channel.Attributes.ContainsKey(attrib))
                    return Fail(BASSError.BASS_ERROR_ILLTYPE, false);
                if (attrib == BASSAttribute.BASS_ATTRIB_FREQ && value == 0)
                    value = channel.Format.Freq;
                channel.Set(attrib, value);
                return Ok(true);
            }
        }

        public static bool BASS_ChannelGetAttribute(int handle, BASSAttribute attrib, ref float value)
        {
            lock (sync)
            {
                if (!channels.TryGetValue(handle, out Channel channel))
                    return Fail(BASSError.BASS_ERROR_HANDLE, false);
                if (!channel.Attributes.TryGetValue(attrib, out float current))
                    return Fail(BASSError.BASS_ERROR_ILLTYPE, false);
                value = current;
                return Ok(true);
            }
        }

        /// <summary>
        /// The peak levels, left in the low word and right in the high word: always 0, as nothing is
        /// heard; -1 for an unknown handle.
        /// </summary>
        public static int BASS_ChannelGetLevel(int handle)
        {
            lock (sync)
                return channels.ContainsKey(handle) ? Ok(0) : Fail(BASSError.BASS_ERROR_HANDLE, -1);
        }

        /// <summary>BassFx's tempo stream: plays a decoding stream, with its format and length.</summary>
        internal static int CreateTempo(int source, BASSFlag flags)
        {
            lock (sync)
            {
                if (!channels.TryGetValue(source, out Channel decoder) || decoder.Sample != null)
                    return Fail(BASSError.BASS_ERROR_HANDLE, 0);
                if ((decoder.Flags & BASSFlag.BASS_STREAM_DECODE) == 0)
                    return Fail(BASSError.BASS_ERROR_DECODE, 0);
                return Ok(Add(new Channel(decoder.Format, flags, null, source)));
            }
        }

        private static int AddStream(Format format, BASSFlag flags)
        {
            if (format == null)
                return 0;
            lock (sync)
                return Ok(Add(new Channel(format, flags, null, 0)));
        }

        private static int AddSample(Format format, int max, BASSFlag flags)
        {
            if (format == null)
                return 0;
            if (max < 1)
                return Fail(BASSError.BASS_ERROR_ILLPARAM, 0);
            lock (sync)
            {
                int handle = nextHandle++;
                samples[handle] = new Sample { Format = format, Flags = flags, Max = max };
                return Ok(handle);
            }
        }

        private static int Add(Channel channel)
        {
            int handle = nextHandle++;
            channels[handle] = channel;
            return handle;
        }

        private static T Ok<T>(T value)
        {
            error = BASSError.BASS_OK;
            return value;
        }

        private static T Fail<T>(BASSError code, T value)
        {
            error = code;
            return value;
        }

        /// <summary>The sound a handle holds: its rate, channels, bits and length in bytes.</summary>
        private sealed class Format
        {
            public int Freq = 44100, Chans = 2, Bits = 16;
            public long Length;

            private int BlockAlign => Chans * Bits / 8;

            public double ToSeconds(long bytes) => (double)bytes / (Freq * BlockAlign);

            public long ToBytes(double seconds) => (long)(seconds * Freq * BlockAlign) / BlockAlign * BlockAlign;

            /// <summary>The format of a file, or null with the error set.</summary>
            public static Format Open(string file, long offset, long length)
            {
                FileStream stream;
                try
                {
                    stream = File.OpenRead(file);
                }
                catch (Exception)
                {
                    return Fail(BASSError.BASS_ERROR_FILEOPEN, (Format)null);
                }
                using (stream)
                    return Read(stream, offset, length > 0 ? length : stream.Length - offset);
            }

            public static Format Read(byte[] data, int offset = 0, int length = -1)
            {
                using (MemoryStream stream = new MemoryStream(data))
                    return Read(stream, offset, length < 0 ? data.Length - offset : length);
            }

            /// <summary>
            /// A WAV file's format and length come from its RIFF header (the "fmt " and "data"
            /// chunks). Anything else (mp3, ogg) is not decoded: it counts as 44.1 kHz 16-bit stereo
            /// lasting as long as its size takes at 128 kbit/s (16000 bytes a second).
            /// </summary>
            private static Format Read(Stream stream, long offset, long size)
            {
                if (offset < 0 || size <= 0 || offset + size > stream.Length)
                    return Fail(BASSError.BASS_ERROR_FILEFORM, (Format)null);
                long end = offset + size;
                stream.Position = offset;
                BinaryReader reader = new BinaryReader(stream);
                try
                {
                    byte[] head = reader.ReadBytes((int)Math.Min(size, 12));
                    if (head.Length < 12 || Encoding.ASCII.GetString(head, 0, 4) != "RIFF" || Encoding.ASCII.GetString(head, 8, 4) != "WAVE")
                    {
                        Format guessed = new Format();
                        guessed.Length = guessed.ToBytes(size / 16000.0);
                        return guessed;
                    }
                    Format format = null;
                    while (stream.Position + 8 <= end)
                    {
                        string id = Tag(reader);
                        long chunk = reader.ReadUInt32();
                        long next = stream.Position + chunk + (chunk & 1);
                        if (id == "fmt ")
                        {
                            reader.ReadInt16();
                            format = new Format { Chans = reader.ReadInt16(), Freq = reader.ReadInt32() };
                            reader.ReadInt32();
                            reader.ReadInt16();
                            format.Bits = reader.ReadInt16();
                            if (format.Chans <= 0 || format.Freq <= 0 || format.Bits <= 0 || format.Bits % 8 != 0)
                                break;
                        }
                        else if (id == "data" && format != null)
                        {
                            format.Length = Math.Min(chunk, end - stream.Position) / format.BlockAlign * format.BlockAlign;
                            return format;
                        }
                        stream.Position = next;
                    }
                }
                catch (EndOfStreamException)
                {
                }
                return Fail(BASSError.BASS_ERROR_FILEFORM, (Format)null);
            }

            private static string Tag(BinaryReader reader) => Encoding.ASCII.GetString(reader.ReadBytes(4));
        }

        private sealed class Sample
        {
            public Format Format;
            public BASSFlag Flags;
            public int Max;
            public readonly List<int> Channels = new List<int>();
        }

        /// <summary>A stream, a tempo stream (Source is the stream it plays) or a sample's channel.</summary>
        private sealed class Channel
        {
            public readonly Format Format;
            public readonly BASSFlag Flags;
            public readonly Sample Sample;
            public readonly int Source;
            public readonly Dictionary<BASSAttribute, float> Attributes;
            private BASSActive state = BASSActive.BASS_ACTIVE_STOPPED;
            private double seconds;
            private readonly Stopwatch clock = new Stopwatch();

            public Channel(Format format, BASSFlag flags, Sample sample, int source)
            {
                Format = format;
                Flags = flags;
                Sample = sample;
                Source = source;
                Attributes = new Dictionary<BASSAttribute, float>
                {
                    { BASSAttribute.BASS_ATTRIB_FREQ, format.Freq },
                    { BASSAttribute.BASS_ATTRIB_VOL, 1f },
                    { BASSAttribute.BASS_ATTRIB_PAN, 0f }
                };
                if (source != 0)
                {
                    Attributes[BASSAttribute.BASS_ATTRIB_TEMPO] = 0f;
                    Attributes[BASSAttribute.BASS_ATTRIB_TEMPO_PITCH] = 0f;
                }
            }

            public BASSActive State
            {
                get
                {
                    Advance();
                    return state;
                }
            }

            /// <summary>The position in seconds of the sound.</summary>
            public double Seconds
            {
                get
                {
                    Advance();
                    return seconds;
                }
                set
                {
                    Advance();
                    seconds = value;
                }
            }

            public void Set(BASSAttribute attrib, float value)
            {
                Advance();
                Attributes[attrib] = value;
            }

            public void Play(bool restart)
            {
                Advance();
                if (restart || seconds >= Format.ToSeconds(Format.Length))
                    seconds = 0;
                state = BASSActive.BASS_ACTIVE_PLAYING;
                clock.Restart();
            }

            public void Pause()
            {
                Advance();
                state = BASSActive.BASS_ACTIVE_PAUSED;
                clock.Reset();
            }

            public void Stop()
            {
                Advance();
                state = BASSActive.BASS_ACTIVE_STOPPED;
                clock.Reset();
            }

            /// <summary>
            /// Brings the position up to now: a playing channel has moved on by the time since the
            /// last look, times its rate (frequency over the default one, times 1 + tempo / 100).
            /// At its end it stops there, or starts over if it loops.
            /// </summary>
            private void Advance()
            {
                if (state != BASSActive.BASS_ACTIVE_PLAYING)
                    return;
                Attributes.TryGetValue(BASSAttribute.BASS_ATTRIB_TEMPO, out float tempo);
                double rate = Math.Max(0, Attributes[BASSAttribute.BASS_ATTRIB_FREQ] / Format.Freq * (1 + tempo / 100.0));
                seconds += clock.Elapsed.TotalSeconds * rate;
                clock.Restart();
                double length = Format.ToSeconds(Format.Length);
                if (seconds < length)
                    return;
                if ((Flags & BASSFlag.BASS_SAMPLE_LOOP) != 0 && length > 0)
                    seconds %= length;
                else
                {
                    seconds = length;
                    state = BASSActive.BASS_ACTIVE_STOPPED;
                    clock.Reset();
                }
            }
        }
    }

    /// <summary>Splits the level word that BASS_ChannelGetLevel returns.</summary>
    public static class Utils
    {
        public static int LowWord32(int dWord) => dWord & 0xFFFF;

        public static int HighWord32(int dWord) => (dWord >> 16) & 0xFFFF;
    }
}
