// Stand-in for VampireCommandFramework's registry: it keeps the set of assemblies whose commands
// are registered.
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace VampireCommandFramework;

public static class CommandRegistry
{
    private static readonly HashSet<Assembly> assemblies = [];

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void RegisterAll() => assemblies.Add(Assembly.GetCallingAssembly());

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void UnregisterAssembly() => assemblies.Remove(Assembly.GetCallingAssembly());
}
