/*
 * Defines the plugin's configuration as static BepInEx entries in three sections: Config, Types
 * and Options. InitConfig binds each entry, copying a value already stored in the plugin's .cfg
 * file. It then rewrites that file so the sections appear in OrderedSections order, and returns
 * the master toggle that Plugin.Load uses to decide whether to continue.
 */
using BepInEx;
using BepInEx.Configuration;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CrimsonGauntlet.Structs;

public readonly struct Settings
{
    public static ConfigEntry<bool> ToggleMod { get; private set; }
    public static ConfigEntry<bool> ToggleMixed { get; private set; }
    public static ConfigEntry<bool> ToggleVBloods { get; private set; }
    public static ConfigEntry<bool> ToggleMob { get; private set; }
    public static ConfigEntry<int> MinimumPlayers { get; private set; }
    public static ConfigEntry<int> TimeLimit { get; private set; }
    public static ConfigEntry<int> ScoreUpdates { get; private set; }
    public static ConfigEntry<bool> ScoresPrivate { get; private set; }
    public static ConfigEntry<int> StealPercentage { get; private set; }
    public static ConfigEntry<bool> KillConfirmed { get; private set; }

    /// <summary>
    /// Supplies both the section names used when binding and the order the rewrite writes them in;
    /// any section not listed here is dropped from the file.
    /// </summary>
    private static readonly List<string> OrderedSections = new List<string>() { "Config", "Types", "Options" };

    public static bool InitConfig()
    {
        ToggleMod = InitConfigEntry(OrderedSections[0], "ToggleMod", true, "ToggleMod = true");
        ToggleMixed = InitConfigEntry(OrderedSections[1], "MixedGauntlet", true, "Enable mixed Gauntlet events. Both mobs and V Bloods are valid targets (Default mode).");
        ToggleVBloods = InitConfigEntry(OrderedSections[1], "VBloodGauntlet", false, "Enable V Blood-only Gauntlet events. Only V Bloods are valid targets.");
        ToggleMob = InitConfigEntry(OrderedSections[1], "MobGauntlet", false, "Enable mob-only Gauntlet events. Only mobs are valid targets.");
        MinimumPlayers = InitConfigEntry(OrderedSections[2], "MinimumPlayers", 2, "The minimum number of players required to start an event.");
        TimeLimit = InitConfigEntry(OrderedSections[2], "EventLength", 15, "The length of an event (minutes).");
        ScoreUpdates = InitConfigEntry(OrderedSections[2], "ScoreUpdates", 5, " Interval (minutes) between players' chat gauntlet score announcements during the event. Set to 0 to only announce the winner.");
        ScoresPrivate = InitConfigEntry(OrderedSections[2], "ScoresPrivate", false, "If this is true, each player will receive their current placement and score in the event privately. Otherwise, the top 10 players will be announced in Global chat.");
        StealPercentage = InitConfigEntry(OrderedSections[2], "StealPercentage", 30, "The percentage of a player's score that is stolen when killed by another player. For example, setting 30 would be 30% of their score.");
        KillConfirmed = InitConfigEntry(OrderedSections[2], "KillConfirmed", true, "If this is true, fully draining the slain vampire of their blood (full kill) will be required to steal score. Otherwise, simply downing them is enough to steal score.");

        ReorderConfigSections(); // call to reorder the config sections after init

        // A false result makes Plugin.Load stop before it creates the scheduler or applies
        // patches.
        return ToggleMod.Value;
    }

    private static ConfigEntry<T> InitConfigEntry<T>(string section, string key, T defaultValue, string description)
    {
        // Requires Plugin.Instance to be set, since entries bind to its Config.
        var entry = Plugin.Instance.Config.Bind(section, key, defaultValue, description);

        var configFile = Path.Combine(Paths.ConfigPath, PluginInfo.PLUGIN_NAME + ".cfg");
        if (File.Exists(configFile))
        {
            // Opens a second ConfigFile over the same path; the bound value is replaced only when
            // TryGetEntry finds this section and key there.
            var configFileData = new ConfigFile(configFile, true);

            if (configFileData.TryGetEntry(section, key, out ConfigEntry<T> customEntry))
            {
                entry.Value = customEntry.Value;
            }
        }

        return entry;
    }

    private static void ReorderConfigSections()
    {
        var configFile = Path.Combine(Paths.ConfigPath, PluginInfo.PLUGIN_NAME + ".cfg");
        if (!File.Exists(configFile)) return;

        // Reading every line up front lets the same path be overwritten below.
        var lines = File.ReadAllLines(configFile).ToList();
        var sectionMap = new Dictionary<string, List<string>>();
        // Lines before the first header have no section and are discarded.
        string currentSection = "";

        foreach (var line in lines)
        {
            if (line.StartsWith("["))
            {
                // Trim strips the brackets, so [Options] maps to Options.
                currentSection = line.Trim('[', ']');
                // A repeated header starts a new list, so only the last occurrence of a section is
                // kept.
                sectionMap[currentSection] = new List<string> { line };
            }
            else if (!string.IsNullOrWhiteSpace(currentSection))
            {
                sectionMap[currentSection].Add(line);
            }
        }

        // Passing false truncates the file. Only sections named in OrderedSections are written
        // back, each followed by one blank line.
        using (var writer = new StreamWriter(configFile, false))
        {
            foreach (var section in OrderedSections)
            {
                if (sectionMap.ContainsKey(section))
                {
                    foreach (var line in sectionMap[section])
                    {
                        writer.WriteLine(line);
                    }
                    writer.WriteLine();
                }
            }
        }
    }
}
