namespace CrimsonGauntlet;

/// <summary>
/// Written by hand where a BepInEx build package would generate it. GUID and NAME are one name, so
/// the config file the loader names after the GUID is the one Settings reads as NAME + ".cfg".
/// </summary>
public static class PluginInfo
{
    public const string PLUGIN_GUID = "CrimsonGauntlet";
    public const string PLUGIN_NAME = "CrimsonGauntlet";
    public const string PLUGIN_VERSION = "1.0.0";
}
