/*
 * Finds AI mod plugin assemblies and runs the ruleset each one declares in its own AppDomain.
 * ScanPlugins reads each candidate's ruleset attribute through a proxy in a temporary domain.
 * CreateRuleset then creates or reuses a domain for that attribute and creates the entry type
 * inside it. appDomainsMap records those domains so that UnloadAll and Dispose can release them,
 * and a rescan unloads every earlier domain before it loads again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using osu.GameModes.Edit.AiMod;

/// <summary>
/// Facilitates running AI mod rulesets in an AppDomain.
/// </summary>
internal class AiModLoader : IDisposable
{
    private const string PluginFolder = "Plugins\\AiMod";

    /// <summary>
    /// Calls into these rulesets fail once UnloadAll unloads their domains, so ScanPlugins clears
    /// this list right after unloading.
    /// </summary>
    internal List<AiModRuleset> Rulesets = new List<AiModRuleset>();

    /// <summary>
    /// Keyed by ruleset attribute, so an attribute equal to one already mapped reuses that domain
    /// instead of creating a second one.
    /// </summary>
    private Dictionary<AiModRulesetAttribute, AppDomain> appDomainsMap =
        new Dictionary<AiModRulesetAttribute, AppDomain>();

    public AiModLoader()
    {
        ScanPlugins();
    }

    /// <summary>
    /// Scans the plugin folder and loads the rulesets found there.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void ScanPlugins()
    {
        UnloadAll();
        Rulesets.Clear();

        // Attributes are read inside a separate domain so that assemblies loaded only for
        // inspection are released when this domain is unloaded at the end.
        var tempAppDomain = AppDomain.CreateDomain("temp",
            AppDomain.CurrentDomain.Evidence,
            new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.SetupInformation.ApplicationBase,
                PrivateBinPath = AiModRulesetDomainFactory.PluginBasePath,
                DisallowCodeDownload = true,
                ApplicationName = "osu!aireverb Plugin Loader"
            });

        if (Directory.Exists(AiModRulesetDomainFactory.GamemodesFolder))
        {
            // Only files matching AiMod*.dll are inspected, and a missing folder leaves Rulesets
            // empty.
            foreach (var plugin in Directory.GetFiles(AiModRulesetDomainFactory.GamemodesFolder, "AiMod*.dll"))
            {
                var proxy = tempAppDomain.CreateInstanceAndUnwrap(
                    typeof(LoadAssemblyAttributesProxy).Assembly.FullName,
                    typeof(LoadAssemblyAttributesProxy).FullName) as LoadAssemblyAttributesProxy;

                var attribute = proxy.LoadAssemblyAttributes(plugin);

                // Only an assembly's first ruleset attribute is used, and an assembly with none is
                // skipped.
                if (attribute.Length > 0)
                    Rulesets.Add(CreateRuleset(attribute[0]));
            }
        }

        AppDomain.Unload(tempAppDomain);
    }

    /// <summary>
    /// Release all resources used by AppDomains.
    /// </summary>
    internal void UnloadAll()
    {
        if (appDomainsMap != null)
        {
            foreach (var appDomain in appDomainsMap.Values)
            {
                AppDomain.Unload(appDomain);
            }
            appDomainsMap.Clear();
        }
    }

    /// <summary>
    /// Create an AppDomain for plugin.
    /// </summary>
    /// <returns>The created AppDomain.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private AppDomain CreateAppDomain(AiModRulesetAttribute attribute)
    {
        AppDomainSetup ads = new AppDomainSetup
        {
            ApplicationName = attribute.RulesetName,
            ConfigurationFile = attribute.RulesetName + ".config",
            ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
            DisallowCodeDownload = true,
            PrivateBinPath = @"Plugins\AiMod"
        };

        AppDomain newDomain = AppDomain.CreateDomain(ads.ApplicationName, AppDomain.CurrentDomain.Evidence, ads);
        return newDomain;
    }

    /// <summary>
    /// Initializes and gets an AiModRuleset instance of the specific AiMod plugin.
    /// </summary>
    private AiModRuleset CreateRuleset(AiModRulesetAttribute ruleset)
    {
        AppDomain domain;
        if (!appDomainsMap.TryGetValue(ruleset, out domain))
        {
            domain = CreateAppDomain(ruleset);

            appDomainsMap[ruleset] = domain;
        }

        // RulesetName is passed as the assembly name and EntryType as the type to create inside
        // the plugin domain.
        return (AiModRuleset)domain.CreateInstanceAndUnwrap(ruleset.RulesetName, ruleset.EntryType);
    }

    public void Dispose()
    {
        UnloadAll();
    }
}
