using System;

namespace osu.GameModes.Edit.AiMod
{
    /// <summary>
    /// Marks a plugin assembly that holds a ruleset: the assembly's name and the full name of the
    /// ruleset's type, from which the loader creates it in the plugin's own domain.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AiModRulesetAttribute : Attribute
    {
        public string RulesetName { get; set; }

        public string EntryType { get; set; }

        public AiModRulesetAttribute()
        {
        }

        public AiModRulesetAttribute(string rulesetName, string entryType)
        {
            RulesetName = rulesetName;
            EntryType = entryType;
        }
    }
}
