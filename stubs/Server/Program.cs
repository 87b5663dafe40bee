// Stand-in for the V Rising server with its BepInEx plug-in loader: it loads the plug-in, raises
// VAMP's core-loaded event and plays the game's part from commands typed one a line.
using BepInEx;
using CrimsonGauntlet;
using ProjectM;
using ProjectM.Network;
using Stunlock.Core;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Unity.Entities;
using VAMP;
using VAMP.Models;
using VAMP.Services;
using VAMP.Utilities;

/// <summary>
/// Drives the plug-in from console lines: Start resets the world and VAMP's core to a given clock,
/// loads the plug-in and raises the core-loaded event. Each line is then matched as join, kill,
/// wait or items, and number-parse failures, unknown commands or players print the usage. A kill
/// makes a DeathEvent, runs the death system's OnUpdate, then destroys the event.
/// </summary>
public static class Program
{
    private const string Usage = "usage: join <platformId> <name> | kill <platformId> vblood|mob <level> | kill <platformId> player <victimPlatformId> | wait <minutes> | items <platformId> | quit";
    private static readonly DeathEventListenerSystem deathSystem = new();
    private static Plugin plugin;

    public static void Main(string[] args)
    {
        var now = DateTime.Now;
        Start(args.Length > 0 ? DateTime.ParseExact(args[0], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) : now.AddTicks(-(now.Ticks % TimeSpan.TicksPerMinute)));
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit") Run(line);
        Stop();
    }

    public static void Start(DateTime clock)
    {
        Paths.ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
        World.Create();
        Core.Start(clock);
        plugin = new Plugin();
        plugin.Load();
        Events.CoreLoaded();
    }

    public static void Stop() => Console.WriteLine(plugin.Unload() ? "Plug-in unloaded." : "Plug-in failed to unload.");

    public static void Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words)
            {
                case ["join", var id, var name]:
                    var user = World.CreateEntity(new User { PlatformId = ulong.Parse(id) });
                    PlayerService.Online.Add(new Player { Name = name, User = user, Character = World.CreateEntity(new PlayerCharacter { UserEntity = user }) });
                    break;
                case ["kill", var killer, var kind, var target]:
                    Kill(Character(killer), kind switch
                    {
                        "vblood" => World.CreateEntity(new UnitLevel { Level = int.Parse(target) }, new VBloodUnit()),
                        "mob" => World.CreateEntity(new UnitLevel { Level = int.Parse(target) }, new AggroConsumer()),
                        "player" => Character(target),
                        _ => throw new FormatException(),
                    });
                    break;
                case ["wait", var minutes]:
                    for (int i = int.Parse(minutes); i > 0; i--) Core.Tick();
                    break;
                case ["items", var id]:
                    if (Character(id).TryGetComponent(out List<(PrefabGUID Item, int Amount)> items))
                        foreach (var (item, amount) in items) Console.WriteLine($"{item.GuidHash} {amount}");
                    break;
                default:
                    throw new FormatException();
            }
        }
        catch (Exception e) when (e is FormatException or OverflowException) { Console.WriteLine(Usage); }
    }

    private static Entity Character(string platformId) =>
        PlayerService.TryFindBySteam(ulong.Parse(platformId), out var player) ? player.Character : throw new FormatException();

    private static void Kill(Entity killer, Entity died)
    {
        var death = World.CreateEntity(new DeathEvent { Killer = killer, Died = died });
        deathSystem.OnUpdate();
        World.Destroy(death);
    }
}
