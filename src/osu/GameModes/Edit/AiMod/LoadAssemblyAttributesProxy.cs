using System;
using System.Reflection;

namespace osu.GameModes.Edit.AiMod
{
    /// <summary>
    /// Created inside a throw-away domain to read a plugin's ruleset attributes, so the plugin
    /// assembly is never loaded into the game's own domain.
    /// </summary>
    internal class LoadAssemblyAttributesProxy : MarshalByRefObject
    {
        /// <summary>
        /// The ruleset attributes of the assembly at path; none when it cannot be loaded.
        /// </summary>
        public AiModRulesetAttribute[] LoadAssemblyAttributes(string path)
        {
            try
            {
                Assembly assembly = Assembly.LoadFrom(path);
                return (AiModRulesetAttribute[])assembly.GetCustomAttributes(typeof(AiModRulesetAttribute), false);
            }
            catch (Exception)
            {
                return new AiModRulesetAttribute[0];
            }
        }
    }
}
