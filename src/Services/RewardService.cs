/*
 * Keeps the list of items paid to a gauntlet winner in Rewards.json under the plugin's config
 * folder. Construction first writes a two-item default file if none exists, then loads the file
 * into the static Rewards list.
 */
using BepInEx;
using CrimsonGauntlet.Structs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace CrimsonGauntlet.Services;

public class RewardService
{
    private static readonly JsonSerializerOptions prettyJsonOptions = new() { WriteIndented = true, IncludeFields = true };
    public static string RewardsFile = Path.Combine(Plugin.ConfigFiles, "Rewards.json");

    public static List<EventReward> Rewards { get; set; }

    public RewardService()
    {
        CreateRewardFile(); // create rewards file if it doesn't exist
        LoadFile(); // load rewards from the file
    }

    public static void CreateRewardFile()
    {
        if (!Directory.Exists(Plugin.ConfigFiles))
        {
            Directory.CreateDirectory(Plugin.ConfigFiles);
        }

        // An existing file is never overwritten, so edits survive restarts.
        if (!File.Exists(RewardsFile))
        {
            Rewards =
            [
                new(714007172, 1),
                new(-305440546, 1)
            ];

            var rewardsJson = JsonSerializer.Serialize(Rewards, prettyJsonOptions);
            File.WriteAllText(RewardsFile, rewardsJson);
        }
    }

    public static void LoadFile()
    {
        try
        {
            var rewardsJson = File.ReadAllText(RewardsFile);
            Rewards = JsonSerializer.Deserialize<List<EventReward>>(rewardsJson);
        }
        catch (Exception ex)
        {
            // A missing or malformed file leaves Rewards empty, so the winner receives nothing.
            Plugin.LogInstance.LogError($"Error loading rewards file: {ex.Message}");
            Rewards = [];
        }
    }

}
