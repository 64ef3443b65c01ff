using System;
using System.IO;

namespace osu.GameModes.Edit.AiMod
{
    /// <summary>
    /// Where ruleset plugins are looked for.
    /// </summary>
    internal static class AiModRulesetDomainFactory
    {
        /// <summary>
        /// The plugin folder relative to the game's folder, as a domain's private bin path takes it.
        /// </summary>
        internal static readonly string PluginBasePath = Path.Combine("Plugins", "AiMod");

        /// <summary>
        /// The plugin folder as a full path.
        /// </summary>
        internal static string GamemodesFolder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PluginBasePath); }
        }
    }
}
