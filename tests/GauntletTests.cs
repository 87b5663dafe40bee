using CrimsonGauntlet.Services;
using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the stand-in server at Wednesday 2026-12-16 11:58 with a fresh config folder,
/// so the mob template's 12:00 is two minutes away, and lets every started event run to its end.
/// </summary>
public class GauntletTests
{
    /// <summary>
    /// Must resolve to the same folder that Program.Start sets Paths.ConfigPath to, since both
    /// build it from the current directory.
    /// </summary>
    private static readonly string ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    /// <summary>
    /// Turns on the mob type with a one-minute event and leaves every other key at the value the
    /// plug-in binds by default.
    /// </summary>
    private const string Mob = "[Types]\nMobGauntlet = true\n[Options]\nEventLength = 1\n";
    private const string MobFor3 = "[Types]\nMobGauntlet = true\n[Options]\nEventLength = 3\n";
    /// <summary>
    /// One schedule entry at 12:00 with no DayOfWeek, two minutes after the test clock starts.
    /// </summary>
    private const string Noon = "[{\"Hour\":12,\"Minute\":0}]";
    private const string Players = "join 1 A|join 2 B";
    private StringWriter output;

    public GauntletTests()
    {
        // Deleting the folder makes the plug-in write its default cfg and schedule files again, so
        // no test sees another test's edits.
        if (Directory.Exists(ConfigPath)) Directory.Delete(ConfigPath, true);
    }

    private static void Write(string file, string text)
    {
        // Creates subfolders such as EventScheduler or CrimsonGauntlet before a file inside them
        // can be written.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(ConfigPath, file)));
        File.WriteAllText(Path.Combine(ConfigPath, file), text);
    }

    private static string Read(string file) => File.ReadAllText(Path.Combine(ConfigPath, file));

    private void Start()
    {
        // The writer is swapped in before Program.Start so that the plug-in's load message is
        // captured as well.
        Console.SetOut(output = new StringWriter());
        Program.Start(new DateTime(2026, 12, 16, 11, 58, 0));
    }

    /// <summary>Runs the commands, separated by '|', and returns all that was printed.</summary>
    private string Send(string commands)
    {
        foreach (var line in commands.Split('|')) Program.Run(line);
        return output.ToString();
    }

    private string Run(string commands)
    {
        Start();
        Send(commands);
        Program.Stop();
        return output.ToString();
    }

    /// <summary>
    /// Splitting yields one more piece than there are matches, so "xAyAz" split on "A" gives 3
    /// pieces and a count of 2.
    /// </summary>
    private static int Count(string output, string text) => output.Split(text).Length - 1;

    [Fact]
    public void LoadWritesOrderedConfigAndUsesEditedValues()
    {
        Assert.Contains("Plugin CrimsonGauntlet version 1.0.0 is loaded!", Run("wait 1"));
        var cfg = Read("CrimsonGauntlet.cfg");
        // Sections must appear in the order the plug-in binds them, which is not alphabetical,
        // since Options would sort before Types.
        Assert.True(cfg.IndexOf("[Config]") < cfg.IndexOf("[Types]") && cfg.IndexOf("[Types]") < cfg.IndexOf("[Options]"));
        Write("CrimsonGauntlet.cfg", cfg.Replace("MobGauntlet = false", "MobGauntlet = true").Replace("EventLength = 15", "EventLength = 2"));
        // With the edited EventLength of 2, starting at 11:58, wait 2 reaches the default noon mob
        // schedule and the second wait 2 ends the event.
        Assert.Contains("Final Standings", Run(Players + "|wait 2|kill 1 mob 5|wait 2"));
        // Binding again picks up the edited value from the file, and saving keeps it rather than
        // restoring the default of 15.
        Assert.Contains("EventLength = 2", Read("CrimsonGauntlet.cfg"));
    }

    [Fact]
    public void ToggleModOffDoesNothing()
    {
        Write("CrimsonGauntlet.cfg", "[Config]\nToggleMod = false\n" + Mob);
        // The noon mob schedule and a kill inside it would print global messages if the mod were
        // on.
        var output = Run(Players + "|wait 2|kill 1 mob 5|wait 1");
        Assert.False(Directory.Exists(Path.Combine(ConfigPath, "EventScheduler")));
        Assert.DoesNotContain("[Global]", output);
    }

    [Fact]
    public void ScheduleFilesAreCreatedReadOrEmptied()
    {
        Run("wait 1");
        // The first load writes the defaults: an empty mixed schedule, vblood on Saturday 20:00
        // and Wednesday 19:30, and mob daily at noon.
        Assert.Equal("[]", Read("EventScheduler/Gauntlet_Schedule.json"));
        Assert.Equal([(DayOfWeek.Saturday, 20, 0), (DayOfWeek.Wednesday, 19, 30)], Schedule("VBlood_Gauntlet_Schedule.json"));
        Assert.Equal([(null, 12, 0)], Schedule("Mob_Gauntlet_Schedule.json"));

        Write("EventScheduler/Gauntlet_Schedule.json", "[{\"Hour\":12,\"Minute\":1}]");
        Write("EventScheduler/Mob_Gauntlet_Schedule.json", "not json");
        Write("CrimsonGauntlet.cfg", Mob);
        // Starting at 11:58, wait 4 passes the 12:01 mixed entry exactly once, while the
        // unreadable mob file yields an error and no mob event.
        var output = Run(Players + "|wait 4");
        Assert.Equal(1, Count(output, "[Global] Gauntlet Event has started!"));
        Assert.DoesNotContain("Mob Gauntlet", output);
        Assert.Contains("Error loading schedule", output);
        // A schedule file the plug-in could read is left as the test wrote it and is not
        // overwritten with defaults.
        Assert.Equal("[{\"Hour\":12,\"Minute\":1}]", Read("EventScheduler/Gauntlet_Schedule.json"));
    }

    private static (DayOfWeek?, int, int)[] Schedule(string file) =>
        System.Text.Json.JsonSerializer.Deserialize<VAMP.Structs.ScheduleEntry[]>(Read("EventScheduler/" + file)).Select(e => (e.DayOfWeek, e.Hour, e.Minute)).ToArray();

    [Fact]
    public void WinnerReceivesTheRewardsFile()
    {
        const string Event = Players + "|wait 2|kill 1 mob 5|wait 1|items 1";
        Write("CrimsonGauntlet.cfg", Mob);
        // With no Rewards.json the winner gets the two default reward lines, one of each item.
        Assert.EndsWith("714007172 1\n-305440546 1\nPlug-in unloaded.\n", Run(Event));
        Write("CrimsonGauntlet/Rewards.json", "[{\"ItemHash\":42,\"ItemQuantity\":7}]");
        // A rewards file replaces the default items entirely, so only hash 42 with quantity 7 is
        // given.
        Assert.EndsWith("points\n42 7\nPlug-in unloaded.\n", Run(Event));
        Write("CrimsonGauntlet/Rewards.json", "{");
        // A malformed rewards file gives no items, so the unload message follows the standings
        // directly.
        Assert.EndsWith("points\nPlug-in unloaded.\n", Run(Event));
    }

    [Fact]
    public void ScheduledEventsStartAtTheirMinuteWhenToggledAndEnoughPlayersAreOnline()
    {
        Write("EventScheduler/VBlood_Gauntlet_Schedule.json", Noon);
        Write("CrimsonGauntlet.cfg", "[Types]\nVBloodGauntlet = true\n[Options]\nEventLength = 1\n");
        // One player online is not enough, and in the next run two players are online but wait 1
        // only reaches 11:59.
        Assert.DoesNotContain("started", Run("join 1 A|wait 3"));
        Assert.DoesNotContain("started", Run(Players + "|wait 1"));
        Assert.Contains("[Global] VBlood Gauntlet Event has started!", Run(Players + "|wait 2|wait 1"));
        Write("CrimsonGauntlet.cfg", Mob);
        var output = Run(Players + "|wait 3");
        Assert.Contains("[Global] Mob Gauntlet Event has started!", output);
        // The vblood schedule file still says noon from earlier in this test, but that type is no
        // longer toggled on.
        Assert.DoesNotContain("VBlood", output);
    }

    [Fact]
    public void KillsScoreByEventType()
    {
        Write("EventScheduler/Gauntlet_Schedule.json", Noon);
        Write("EventScheduler/VBlood_Gauntlet_Schedule.json", Noon);
        foreach (var (types, points) in new[] { ("", 15), ("MixedGauntlet = false\nVBloodGauntlet = true", 10), ("MixedGauntlet = false\nMobGauntlet = true", 5) })
        {
            Write("CrimsonGauntlet.cfg", $"[Types]\n{types}\n[Options]\nEventLength = 1\n");
            // The mob kill at 11:58 falls before the event and scores nothing; within it vblood 10
            // and mob 5 give 15 for mixed, 10 for vblood only and 5 for mob only.
            var output = Run(Players + "|kill 1 mob 100|wait 2|kill 1 vblood 10|kill 1 mob 5|wait 1");
            Assert.Contains($"Final Standings:\n1. A: {points} points\n", output);
        }
    }

    [Fact]
    public void PlayerKillStealsATruncatedShare()
    {
        Write("CrimsonGauntlet.cfg", Mob);
        // B gets 10 from the mob, A's kill moves 3 of them to A, and B's kill of A moves none of
        // A's 3, so the share truncates to zero; C never scores and is never listed.
        var output = Run(Players + "|join 3 C|wait 2|kill 2 mob 10|kill 1 player 2|kill 2 player 1|kill 1 player 3|wait 1");
        Assert.Contains("Final Standings:\n1. B: 7 points\n2. A: 3 points\n", output);
        Assert.DoesNotContain("C:", output);
    }

    [Fact]
    public void StandingsShowEveryScoreUpdatesMinutes()
    {
        Write("CrimsonGauntlet.cfg", MobFor3 + "ScoreUpdates = 1\n");
        var joins = string.Join("|", Enumerable.Range(1, 11).Select(i => $"join {i} P{i}"));
        var kills = string.Join("|", Enumerable.Range(1, 11).Select(i => $"kill {i} mob {i}"));
        // Player i kills a level i mob and scores i points. The three-minute event prints
        // standings twice before its end, and the list stops at ten, so P1 is left out.
        var output = Run($"{joins}|wait 2|{kills}|wait 3");
        Assert.Equal(2, Count(output, "[Global] Gauntlet Event Standings:\n1. P11: 11 points\n"));
        Assert.Contains("10. P2: 2 points\n", output);
        Assert.DoesNotContain("P1: ", output);

        Write("CrimsonGauntlet.cfg", MobFor3 + "ScoreUpdates = 2\nScoresPrivate = true\n");
        // With updates every two minutes only one round is sent, each as a private message to a
        // scorer; C has no points and gets none, hence the count of 2.
        output = Run(Players + "|join 3 C|wait 2|kill 1 mob 5|kill 2 mob 7|wait 3");
        Assert.Contains("[To 1] You are currently placed 2 with 5 points.", output);
        Assert.Contains("[To 2] You are currently placed 1 with 7 points.", output);
        Assert.Equal(2, Count(output, "[To "));

        Write("CrimsonGauntlet.cfg", MobFor3 + "ScoreUpdates = 0\n");
        // A ScoreUpdates value of zero turns off the interim standings, but the final ones are
        // still printed.
        output = Run(Players + "|wait 2|kill 1 mob 5|wait 3");
        Assert.DoesNotContain("Event Standings", output);
        Assert.Contains("Final Standings", output);
    }

    [Fact]
    public void EventEndsWithFinalStandingsAndRewardsTheTopScorerOnly()
    {
        Write("CrimsonGauntlet.cfg", Mob);
        // Only the top scorer A receives items, so items 2 prints nothing before A's two reward
        // lines.
        var output = Run(Players + "|wait 2|kill 1 mob 5|kill 2 mob 3|wait 1|items 2|items 1");
        Assert.EndsWith("Final Standings:\n1. A: 5 points\n2. B: 3 points\n714007172 1\n-305440546 1\nPlug-in unloaded.\n", output);

        Start();
        // Starting directly at 11:58, with no schedule and a single player, still runs an event in
        // which a level 4 vblood kill scores 4.
        GauntletService.StartEvent();
        output = Send("join 1 A|kill 1 vblood 4|wait 1");
        Program.Stop();
        Assert.Contains("[Global] Gauntlet Event has started!", output);
        Assert.Contains("1. A: 4 points", output);
    }

    [Fact]
    public void StartDuringAnEventIsIgnored()
    {
        Write("EventScheduler/Gauntlet_Schedule.json", "[{\"Hour\":12,\"Minute\":1}]");
        Write("CrimsonGauntlet.cfg", Mob.Replace("EventLength = 1", "EventLength = 2"));
        // The mixed entry at 12:01 falls inside the two-minute mob event and starts nothing. The
        // vblood 50 kill is therefore not scored and A ends with 5 + 2 = 7.
        var output = Run(Players + "|wait 2|kill 1 mob 5|wait 1|kill 1 vblood 50|kill 1 mob 2|wait 1");
        Assert.Equal(1, Count(output, "has started!"));
        Assert.Contains("Final Standings:\n1. A: 7 points\n", output);
    }

    [Fact]
    public void KillsAfterUnloadAreNotScored()
    {
        Write("CrimsonGauntlet.cfg", Mob);
        Start();
        Send(Players + "|wait 2|kill 1 mob 5");
        Program.Stop();
        // Send returns everything printed since Start; had the mob kill after Stop been scored, A
        // would show 14 points instead of 5.
        Assert.Contains("Final Standings:\n1. A: 5 points\n", Send("kill 1 mob 9|wait 1"));
    }
}
