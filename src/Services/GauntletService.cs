/*
 * Runs a timed scoring competition kept in static state. StartEvent maps a scheduled event to a
 * GauntletType, resets Scores and starts Loop as a coroutine. While IsActive is true, the death
 * patch feeds AddScore and StealScore. Loop ticks once a minute and posts standings at the
 * configured interval; at the time limit it clears the active flag and pays the winner.
 */
using CrimsonGauntlet.Structs;
using Unity.Entities;
using ProjectM;
using ProjectM.Network;
using Stunlock.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VAMP;
using VAMP.Models;
using VAMP.Services;
using VAMP.Structs;
using VAMP.Utilities;

namespace CrimsonGauntlet.Services;

public static class GauntletService
{
    public static Guid guid;
    /// <summary>
    /// Keyed by platform id and created fresh by StartEvent, so the scoring calls need an event to
    /// have started first.
    /// </summary>
    public static Dictionary<ulong, int> Scores;

    public enum GauntletType
    {
        Mixed,
        VBlood,
        Mob,
    }

    /// <summary>
    /// Read by the death patch to filter kills; RewardWinner resets it to Mixed after each event.
    /// </summary>
    public static GauntletType Type = GauntletType.Mixed;

    private static bool gauntletActive;

    public static void StartEvent(VAMP.Structs.Event e)
    {
        // A start while an event runs is ignored before it can change the running event's type.
        if (e.id != guid || gauntletActive) return;

        if (e.name == "VBlood Gauntlet")
            Type = GauntletType.VBlood;
        else if (e.name == "Mob Gauntlet")
            Type = GauntletType.Mob;
        else
            Type = GauntletType.Mixed;

        StartEvent();
    }

    /// <summary>
    /// Can also be called without a scheduled event, in which case it runs with whatever Type is
    /// set, which is Mixed after any finished event.
    /// </summary>
    public static void StartEvent()
    {
        if (gauntletActive) return;

        Scores = [];
        gauntletActive = true;

        string gauntletType = Type switch
        {
            GauntletType.VBlood => "VBlood Gauntlet",
            GauntletType.Mob => "Mob Gauntlet",
            _ => "Gauntlet"
        };

        ChatUtil.SystemSendAll($"{gauntletType} Event has started!");
        VAMP.Core.StartCoroutine(Loop());
    }

    public static bool IsActive() => gauntletActive;

    public static void AddScore(ulong id, int value)
    {
        if (!Scores.ContainsKey(id))
        {
            Scores.Add(id, 0);
        }

        Scores[id] += value;
    }

    public static void StealScore(ulong killer, ulong killed)
    {
        if (Settings.StealPercentage.Value == 0) return;

        if (Scores.ContainsKey(killed))
        {
            int percentage = Settings.StealPercentage.Value;
            // The cast truncates toward zero: 57 points at 30% gives 17.1, so 17 points move and
            // the victim keeps 40. A victim with no entry loses nothing.
            int amount = (int)(Scores[killed] * (percentage / 100f));

            if (!Scores.ContainsKey(killer))
            {
                Scores.Add(killer, 0);
            }

            Scores[killer] += amount;
            Scores[killed] -= amount;
        }
    }


    public static IEnumerator Loop()
    {
        int minutesPassed = 0;
        while (gauntletActive)
        {
            yield return new UnityEngine.WaitForSeconds(60);
            minutesPassed++;
            // With EventLength 15 and ScoreUpdates 5, standings post at minutes 5 and 10. Minute
            // 15 takes this branch instead, and the cleared flag ends the while loop.
            if (minutesPassed >= Settings.TimeLimit.Value)
            {
                gauntletActive = false;

                RewardWinner();
            }
            else if (Settings.ScoreUpdates.Value > 0 && minutesPassed % Settings.ScoreUpdates.Value == 0)
            {
                UpdateInterval();
            }
        }
    }

    private static void UpdateInterval()
    {
        // OrderByDescending is stable, so tied scores keep the order in which Scores enumerates
        // them.
        var scoresList = Scores.OrderByDescending(s => s.Value).ToList();

        if (Settings.ScoresPrivate.Value)
        {
            foreach (var score in Scores)
            {
                if (VAMP.Services.PlayerService.TryFindBySteam(score.Key, out Player player))
                {
                    // Rank is the one-based position in the sorted list, so the leader gets 1.
                    var rank = scoresList.FindIndex(s => s.Key == score.Key) + 1;
                    ChatUtil.SystemSendUser(player.User.Read<User>(), $"You are currently placed {rank} with {score.Value} points.");
                }
            }
        }
        else
        {
            // Only the top ten appear, and ids that TryFindBySteam cannot resolve show as Unknown.
            var scoreMessages = scoresList.Take(10)
            .Select((score, index) =>
            {
                var name = "Unknown";
                if (VAMP.Services.PlayerService.TryFindBySteam(score.Key, out Player player))
                {
                    name = player.Name;
                }
                return $"{index + 1}. {name}: {score.Value} points";
            });

            ChatUtil.SystemSendAll("Gauntlet Event Standings:\n" + string.Join("\n", scoreMessages));
        }
    }

    private static void RewardWinner()
    {
        var scoresList = Scores.OrderByDescending(s => s.Value).ToList();

        var scoreMessages = scoresList
        .Take(10)
        .Select((score, index) =>
        {
            var name = "Unknown";
            if (PlayerService.TryFindBySteam(score.Key, out Player player))
            {
                name = player.Name;
            }
            return $"{index + 1}. {name}: {score.Value} points";
        });

        ChatUtil.SystemSendAll($"Gauntlet Final Standings:\n{string.Join("\n", scoreMessages)}");

        // On an empty board FirstOrDefault yields a default pair, which is why the Count check
        // below is needed.
        var winner = scoresList.FirstOrDefault();

        Entity none = new();

        if (scoresList.Count > 0 && VAMP.Services.PlayerService.TryFindBySteam(winner.Key, out Player p))
        {
            foreach (var e in RewardService.Rewards)
            {
                // Every configured reward goes to the winner's character, with none passed by
                // reference to AddItemToInventory.
                ItemUtil.AddItemToInventory(p.Character, new PrefabGUID(e.ItemHash), e.ItemQuantity, ref none);
            }
        }

        Type = GauntletType.Mixed;
    }
}
