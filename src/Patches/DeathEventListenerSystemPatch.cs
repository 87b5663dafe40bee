/*
 * Awards gauntlet points from the game's death events after DeathEventListenerSystem runs. While
 * an event is active, each death caused by a player character is scored through GauntletService:
 * player kills move score with StealScore, and leveled V Blood or mob kills add the victim's level
 * with AddScore, filtered by the current GauntletType.
 */
using ProjectM;
using ProjectM.Network;
using Stunlock.Core;
using System;
using Unity.Collections;
using Unity.Entities;
using VAMP.Utilities;

namespace CrimsonGauntlet.Patches;

using static CrimsonGauntlet.Services.GauntletService;

[HarmonyLib.HarmonyPatch]
static class DeathEventListenerSystemPatch
{
    private static readonly PrefabGUID siegeGolem = new(914043867);

    [HarmonyLib.HarmonyPatch(typeof(DeathEventListenerSystem), nameof(DeathEventListenerSystem.OnUpdate))]
    [HarmonyLib.HarmonyPostfix]
    private static void OnUpdatePostfix(DeathEventListenerSystem __instance)
    {
        // The Temp allocation must be released within the frame, so the finally block disposes it
        // even when scoring throws.
        var events = __instance._DeathEventQuery.ToComponentDataArray<DeathEvent>(Allocator.Temp);

        try
        {
            foreach (var data in events)
            {
                if (IsActive() && data.Killer.Has<PlayerCharacter>())
                {
                    // Scores are keyed by the PlatformId of the killer's User entity, reached
                    // through PlayerCharacter.
                    var killerEntity = data.Killer.Read<PlayerCharacter>().UserEntity;

                    if (data.Died.Has<PlayerCharacter>() && data.Killer.Has<PlayerCharacter>())
                    {
                        var diedEntity = data.Died.Read<PlayerCharacter>().UserEntity;
                        StealScore(killerEntity.Read<User>().PlatformId, diedEntity.Read<User>().PlatformId);
                    }
                    else if (data.Died.TryGetComponent(out UnitLevel uLevel))
                    {
                        // A level 44 V Blood killed in a Mixed or VBlood gauntlet adds 44 points;
                        // Mob gauntlets ignore it.
                        if (data.Died.Has<VBloodUnit>())
                        {
                            if (Type != GauntletType.Mob)
                            {
                                AddScore(killerEntity.Read<User>().PlatformId, (int)uLevel.Level);
                            }
                        }
                        else if (data.Died.Has<AggroConsumer>()) // is mob
                        {
                            if (Type != GauntletType.VBlood)
                            {
                                AddScore(killerEntity.Read<User>().PlatformId, (int)uLevel.Level);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // An exception abandons the rest of this frame's events and is logged at info level.
            Plugin.LogInstance.LogInfo($"Exited DeathEventListenerSystem hook early: {ex}");
        }
        finally
        {
            events.Dispose();
        }
    }
}
