/*
 * Loads the three gauntlet timetables from JSON files in a shared EventScheduler config folder
 * into static lists, which Plugin.Loaded turns into timed events. Each missing file is created
 * from a template and saved. An existing file is read as is, and an unreadable or null file
 * becomes an empty list, which leaves that event disabled.
 */
using BepInEx;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using VAMP.Structs;

namespace CrimsonGauntlet.Structs;

public class Scheduler
{
    /// <summary>
    /// The folder is named EventScheduler rather than after this plugin, so it sits apart from
    /// Rewards.json.
    /// </summary>
    public static readonly string ConfigFiles = Path.Combine(Paths.ConfigPath, "EventScheduler");

    private static string GauntletPath = Path.Combine(ConfigFiles, "Gauntlet_Schedule.json");
    private static string VGauntletPath = Path.Combine(ConfigFiles, "VBlood_Gauntlet_Schedule.json");
    private static string MobGauntletPath = Path.Combine(ConfigFiles, "Mob_Gauntlet_Schedule.json");

    public static List<ScheduleEntry> GauntletSchedule;
    public static List<ScheduleEntry> VGauntletSchedule;
    public static List<ScheduleEntry> MobGauntletSchedule;
    public Scheduler()
    {
        if (!Directory.Exists(ConfigFiles))
        {
            Directory.CreateDirectory(ConfigFiles);
        }

        // Template ids 0, 1 and 2 select the mixed, V Blood and mob defaults respectively.
        LoadOrCreateSchedule(GauntletPath, out GauntletSchedule, 0);
        LoadOrCreateSchedule(VGauntletPath, out VGauntletSchedule, 1);
        LoadOrCreateSchedule(MobGauntletPath, out MobGauntletSchedule, 2);
    }

    /// <summary>
    /// The out parameter lets this instance constructor assign the static schedule lists, and every
    /// path through the method sets it.
    /// </summary>
    private void LoadOrCreateSchedule(string filePath, out List<ScheduleEntry> schedule, int templateId)
    {
        if (File.Exists(filePath))
        {
            try
            {
                var scheduleJson = File.ReadAllText(filePath);
                var deserializedSchedule = JsonSerializer.Deserialize<List<ScheduleEntry>>(scheduleJson);
                if (deserializedSchedule != null)
                {
                    schedule = deserializedSchedule;
                }
                else
                {
                    schedule = [];
                }
            }
            catch (Exception ex)
            {
                Plugin.LogInstance.LogError($"Error loading schedule from {filePath}: {ex.Message}");
                schedule = [];
            }
        }
        else
        {
            // Only a missing file gets the template; an empty or broken existing file is left
            // unreplaced.
            schedule = CreateTemplateEntries(templateId);
            SaveSchedule(filePath, schedule);
        }
    }

    private List<ScheduleEntry> CreateTemplateEntries(int templateId = 0)
    {
        switch (templateId)
        {
            // The mixed gauntlet has no default times, so its event starts disabled until entries
            // are added.
            case 0:
                return new List<ScheduleEntry>();
                
            case 1: // V Blood Gauntlet
                return new List<ScheduleEntry>
                {
                    new ScheduleEntry { DayOfWeek = DayOfWeek.Saturday, Hour = 20, Minute = 0 },
                    new ScheduleEntry { DayOfWeek = DayOfWeek.Wednesday, Hour = 19, Minute = 30 },
                };

            // Only Hour and Minute are set; the other members keep their defaults.
            case 2: // Mob Gauntlet
                return new List<ScheduleEntry>
                {
                    new ScheduleEntry { Hour = 12, Minute = 0 }
                };

            default:
                return new List<ScheduleEntry>();
        }
    }

    public static void SaveSchedule(string filePath, List<ScheduleEntry> schedule)
    {
        var scheduleJson = JsonSerializer.Serialize(schedule, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(filePath, scheduleJson);
    }
}
