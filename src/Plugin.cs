/*
 * Starts the gauntlet plugin in two stages. Load binds config, builds the Scheduler that reads the
 * schedule files, applies every Harmony patch in the assembly and registers chat commands, then
 * waits for VAMP's core. Loaded then reads the rewards, registers one scheduled event per enabled
 * gauntlet type and routes event starts to GauntletService. Unload removes the patches, commands
 * and handlers.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using CrimsonGauntlet.Services;
using CrimsonGauntlet.Structs;
using HarmonyLib;
using System.IO;
using System.Reflection;
using VampireCommandFramework;

namespace CrimsonGauntlet;

[BepInPlugin(PluginInfo.PLUGIN_GUID, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_VERSION)]
[BepInDependency("gg.deca.VampireCommandFramework")]
[BepInDependency("VAMP")]
public class Plugin : BasePlugin
{
    public static Plugin Instance { get; private set; }
    public static Harmony Harmony => Instance._harmony;

    private Harmony _harmony;
    public static BepInEx.Logging.ManualLogSource LogInstance => Instance.Log;
    public static Settings Settings { get; private set; }
    public static string ConfigFiles => Path.Combine(Paths.ConfigPath, PluginInfo.PLUGIN_NAME);
    public static RewardService RewardService { get; private set; }
    public static Scheduler Scheduler { get; private set; }

    public override void Load()
    {
        // Instance must be set first, because Settings.InitConfig binds its entries through
        // Plugin.Instance.Config.
        Instance = this;

        Settings = default;

        // With ToggleMod false, nothing after this runs: no scheduler, patches, commands or Loaded
        // handler.
        if (!Settings.InitConfig())
        {
            return;
        }

        // Loaded reads the schedule lists that this constructor fills, so it has to be built here
        // first.
        Scheduler = new();

        _harmony = new Harmony(PluginInfo.PLUGIN_GUID);
        _harmony.PatchAll(Assembly.GetExecutingAssembly());

        CommandRegistry.RegisterAll();

        VAMP.Events.OnCoreLoaded += Loaded;
    }

    public void Loaded()
    {
        RewardService = new();

        // Register Crimson Events
        var gauntletTrigger = Scheduler.GauntletSchedule.Count > 0 ? VAMP.Structs.EventTrigger.Timer : VAMP.Structs.EventTrigger.Disabled;
        // A schedule with no entries registers its event as Disabled rather than Timer, as happens
        // with the empty default Gauntlet_Schedule.json.
        var vGauntletTrigger = Scheduler.VGauntletSchedule.Count > 0 ? VAMP.Structs.EventTrigger.Timer : VAMP.Structs.EventTrigger.Disabled;
        var mGauntletTrigger = Scheduler.MobGauntletSchedule.Count > 0 ? VAMP.Structs.EventTrigger.Timer : VAMP.Structs.EventTrigger.Disabled;

        // All three events share GauntletService.guid, and GauntletService.StartEvent tells them
        // apart by the name given here.
        if (Settings.ToggleMixed.Value)
            VAMP.Services.EventScheduler.Register(new VAMP.Structs.Event(GauntletService.guid, "Gauntlet", gauntletTrigger, Scheduler.GauntletSchedule.ToArray(), Settings.MinimumPlayers.Value));
        
        if (Settings.ToggleVBloods.Value)
            VAMP.Services.EventScheduler.Register(new VAMP.Structs.Event(GauntletService.guid, "VBlood Gauntlet", vGauntletTrigger, Scheduler.VGauntletSchedule.ToArray(), Settings.MinimumPlayers.Value));
        
        if (Settings.ToggleMob.Value)
            VAMP.Services.EventScheduler.Register(new VAMP.Structs.Event(GauntletService.guid, "Mob Gauntlet", mGauntletTrigger, Scheduler.MobGauntletSchedule.ToArray(), Settings.MinimumPlayers.Value));

        VAMP.Services.EventScheduler.OnEventStarted += GauntletService.StartEvent;

        Log.LogInfo($"Plugin {PluginInfo.PLUGIN_NAME} version {PluginInfo.PLUGIN_VERSION} is loaded!");
    }

    public override bool Unload()
    {
        CommandRegistry.UnregisterAssembly();
        // The null check covers a Load that returned before Harmony was created.
        _harmony?.UnpatchSelf();
        VAMP.Events.OnCoreLoaded -= Loaded;
        VAMP.Services.EventScheduler.OnEventStarted -= GauntletService.StartEvent;

        return true;
    }
}
