// Stand-in for VAMP, the framework mod that no registry serves, written from this project's calls:
// the core-loaded event, coroutines on the server's clock, the event scheduler, online players,
// chat to the console, inventories and entity helpers over the shared world.
using ProjectM.Network;
using Stunlock.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Entities;
using UnityEngine;
using VAMP.Models;
using VAMP.Services;
using VAMP.Structs;
using VAMP.Utilities;

namespace VAMP
{
    public static class Events
    {
        public static event Action OnCoreLoaded;

        /// <summary>Raised by the host once the server is up.</summary>
        public static void CoreLoaded() => OnCoreLoaded?.Invoke();
    }

    public static class Core
    {
        private static readonly Dictionary<IEnumerator, float> waiting = [];

        public static DateTime Now { get; private set; }

        /// <summary>The host starts a server at this time, with no events, players or coroutines.</summary>
        public static void Start(DateTime now)
        {
            Now = now;
            waiting.Clear();
            EventScheduler.Clear();
            PlayerService.Online.Clear();
        }

        public static void StartCoroutine(IEnumerator routine) => Resume(routine, 0);

        /// <summary>The host moves the clock on a minute: coroutines run for its 60 seconds, then
        /// the scheduler checks the new minute.</summary>
        public static void Tick()
        {
            Now = Now.AddMinutes(1);
            foreach (var (routine, wait) in waiting.ToList()) Resume(routine, wait - 60);
            EventScheduler.Check(Now);
        }

        private static void Resume(IEnumerator routine, float wait)
        {
            while (wait <= 0 && routine.MoveNext()) wait += (routine.Current as WaitForSeconds)?.Seconds ?? 0;
            if (wait > 0) waiting[routine] = wait;
            else waiting.Remove(routine);
        }
    }
}

namespace VAMP.Structs
{
    public enum EventTrigger { Disabled, Timer }

    /// <summary>One start time; no day means every day.</summary>
    public struct ScheduleEntry
    {
        public DayOfWeek? DayOfWeek { get; set; }
        public int Hour { get; set; }
        public int Minute { get; set; }
    }

    public class Event(Guid id, string name, EventTrigger trigger, ScheduleEntry[] schedule, int minimumPlayers)
    {
        public Guid id = id;
        public string name = name;
        internal readonly EventTrigger trigger = trigger;
        internal readonly ScheduleEntry[] schedule = schedule;
        internal readonly int minimumPlayers = minimumPlayers;
    }
}

namespace VAMP.Models
{
    public class Player
    {
        public string Name { get; set; }
        public Entity User { get; set; }
        public Entity Character { get; set; }
    }
}

namespace VAMP.Services
{
    public static class EventScheduler
    {
        private static readonly List<Event> events = [];

        public static event Action<Event> OnEventStarted;

        public static void Register(Event e) => events.Add(e);

        internal static void Clear() => events.Clear();

        internal static void Check(DateTime now)
        {
            foreach (var e in events.Where(e => e.trigger == EventTrigger.Timer && PlayerService.Online.Count >= e.minimumPlayers).ToList())
                if (e.schedule.Any(s => (s.DayOfWeek ?? now.DayOfWeek) == now.DayOfWeek && s.Hour == now.Hour && s.Minute == now.Minute))
                    OnEventStarted?.Invoke(e);
        }
    }

    public static class PlayerService
    {
        public static readonly List<Player> Online = [];

        public static bool TryFindBySteam(ulong platformId, out Player player)
        {
            player = Online.FirstOrDefault(p => p.User.Read<User>().PlatformId == platformId);
            return player != null;
        }
    }
}

namespace VAMP.Utilities
{
    public static class ChatUtil
    {
        public static void SystemSendAll(string message) => Console.WriteLine($"[Global] {message}");
        public static void SystemSendUser(User user, string message) => Console.WriteLine($"[To {user.PlatformId}] {message}");
    }

    public static class ItemUtil
    {
        /// <summary>Adds the items to the character's inventory, kept in the world for the host to
        /// list.</summary>
        public static void AddItemToInventory(Entity character, PrefabGUID item, int amount, ref Entity itemEntity)
        {
            if (!character.TryGetComponent(out List<(PrefabGUID, int)> inventory))
                World.Set(character, inventory = []);
            inventory.Add((item, amount));
        }
    }

    public static class EntityUtil
    {
        public static bool Has<T>(this Entity entity) => World.Has<T>(entity);
        public static T Read<T>(this Entity entity) => World.Get<T>(entity);

        public static bool TryGetComponent<T>(this Entity entity, out T component)
        {
            var has = entity.Has<T>();
            component = has ? entity.Read<T>() : default;
            return has;
        }
    }
}
