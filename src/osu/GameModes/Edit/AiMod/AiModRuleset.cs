using System;
using System.Collections.Generic;

namespace osu.GameModes.Edit.AiMod
{
    /// <summary>
    /// One set of rules of the automatic modding check. A ruleset may live in a plugin's own
    /// application domain, so it is reached by reference from the editor's domain.
    /// </summary>
    internal abstract class AiModRuleset : MarshalByRefObject
    {
        /// <summary>
        /// The reports of the last run, filled by RunChecks.
        /// </summary>
        protected internal List<AiReport> Reports = new List<AiReport>();

        public abstract AiModType Type { get; }

        /// <summary>
        /// Checks the given objects and adds a report for every problem found.
        /// </summary>
        protected abstract void RunChecks(List<HitObject> hitObjects);

        /// <summary>
        /// Runs the rules over the objects, which must be sorted by start time, and returns what
        /// they report. Reports of an earlier run are dropped.
        /// </summary>
        internal List<AiReport> Run(List<HitObject> hitObjects)
        {
            Reports.Clear();
            RunChecks(hitObjects);
            return new List<AiReport>(Reports);
        }

        /// <summary>
        /// A plugin's ruleset stays alive as long as its domain does.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
