using System.Collections.Generic;
using osu_common.Helpers;

namespace osu_common.Bancho.Objects
{
    /// <summary>
    /// Spectator data sent by the player and relayed to the watchers: a batch of frames, the
    /// event that goes with it and the player's score at the time.
    /// Wire format: ReplayFrames (list), Action (byte), whether a ScoreFrame follows (bool), the
    /// ScoreFrame.
    /// </summary>
    internal class bReplayFrameBundle : bSerializable
    {
        internal List<bReplayFrame> ReplayFrames;
        internal ReplayAction Action;
        internal bScoreFrame ScoreFrame;

        internal bReplayFrameBundle(List<bReplayFrame> replayFrames, ReplayAction action, bScoreFrame scoreFrame)
        {
            ReplayFrames = replayFrames;
            Action = action;
            ScoreFrame = scoreFrame;
        }

        internal bReplayFrameBundle(SerializationReader sr)
        {
            ReadFromStream(sr);
        }

        public void ReadFromStream(SerializationReader sr)
        {
            ReplayFrames = sr.ReadBList<bReplayFrame>();
            Action = (ReplayAction)sr.ReadByte();
            ScoreFrame = sr.ReadBoolean() ? new bScoreFrame(sr) : null;
        }

        public void WriteToStream(SerializationWriter sw)
        {
            sw.Write(ReplayFrames);
            sw.Write((byte)Action);
            sw.Write(ScoreFrame != null);
            if (ScoreFrame != null)
                ScoreFrame.WriteToStream(sw);
        }
    }
}
