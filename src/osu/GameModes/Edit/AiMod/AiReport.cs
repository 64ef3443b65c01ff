using System.Collections.Generic;

namespace osu.GameModes.Edit.AiMod
{
    /// <summary>
    /// One problem found by a ruleset: when it is (-1 for the whole map), how serious, what it
    /// says, and the objects it is about.
    /// </summary>
    internal class AiReport
    {
        internal int Time;

        internal Severity Severity;

        internal string Information;

        /// <summary>
        /// The number of the help topic that explains the rule; -1 or 0 for none.
        /// </summary>
        internal int HelpTopic;

        internal List<HitObject> RelatedHitObjects = new List<HitObject>();

        private readonly BeenCorrectedDelegate beenCorrected;

        internal AiReport(int time, Severity severity, string information, int helpTopic, BeenCorrectedDelegate beenCorrected)
        {
            Time = time;
            Severity = severity;
            Information = information;
            HelpTopic = helpTopic;
            this.beenCorrected = beenCorrected;
        }

        internal AiReport(Severity severity, string information)
            : this(-1, severity, information, -1, null)
        {
        }

        /// <summary>
        /// Whether the problem has been mended since it was reported. A report that cannot check
        /// itself again stays until the next run.
        /// </summary>
        internal bool HasBeenCorrected
        {
            get { return beenCorrected != null && beenCorrected(); }
        }

        public override string ToString()
        {
            if (Time < 0)
                return Information;
            return string.Format("{0:00}:{1:00}:{2:000} - {3}", Time / 60000, Time % 60000 / 1000, Time % 1000, Information);
        }
    }
}
