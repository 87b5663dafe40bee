// Stand-in for the V Rising server's own types (Unity's entities, Stunlock and ProjectM): the game
// is not rebuilt. One world of entities with components, shared by the host, the death system and
// VAMP's entity helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Entities;

namespace Unity.Entities
{
    public record struct Entity(int Index);

    public static class World
    {
        private static Dictionary<Entity, Dictionary<Type, object>> entities = [];
        private static int last;

        public static void Create() => (entities, last) = ([], 0);

        public static Entity CreateEntity(params object[] components)
        {
            var entity = new Entity(++last);
            entities[entity] = components.ToDictionary(c => c.GetType());
            return entity;
        }

        public static void Set<T>(Entity entity, T component) => entities[entity][typeof(T)] = component;
        public static bool Has<T>(Entity entity) => entities.TryGetValue(entity, out var c) && c.ContainsKey(typeof(T));
        public static T Get<T>(Entity entity) => (T)entities[entity][typeof(T)];
        public static void Destroy(Entity entity) => entities.Remove(entity);
        internal static IEnumerable<Entity> With(Type type) => entities.Keys.Where(e => entities[e].ContainsKey(type)).ToList();
    }

    public class EntityQuery(Type component)
    {
        public NativeArray<T> ToComponentDataArray<T>(Allocator allocator) => new(World.With(component).Select(World.Get<T>).ToArray());
    }
}

namespace Unity.Collections
{
    public enum Allocator { Temp }

    public readonly struct NativeArray<T>(T[] items) : IDisposable
    {
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();
        public void Dispose() { }
    }
}

namespace UnityEngine
{
    public class WaitForSeconds(float seconds)
    {
        public float Seconds { get; } = seconds;
    }
}

namespace Stunlock.Core
{
    public record struct PrefabGUID(int GuidHash);
}

namespace ProjectM
{
    public struct DeathEvent { public Entity Killer, Died; }
    public struct PlayerCharacter { public Entity UserEntity; }
    public struct UnitLevel { public int Level; }
    public struct VBloodUnit { }
    public struct AggroConsumer { }

    /// <summary>
    /// The game's system that handles deaths; the host calls OnUpdate once it has made a DeathEvent.
    /// </summary>
    public class DeathEventListenerSystem
    {
        public EntityQuery _DeathEventQuery = new(typeof(DeathEvent));

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnUpdate() { }
    }
}

namespace ProjectM.Network
{
    public struct User { public ulong PlatformId; }
}
