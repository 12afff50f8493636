/*
 * Wraps BepInEx ConfigFile.Bind so one call creates an entry from section, key, default value and
 * description.
 */
using BepInEx.Configuration;
namespace Peldevik.BuildPieces
{
    public static class RelicConfigManager
    {
        public static void Init(string modName, ConfigFile config) {}
        public static ConfigEntry<T> AddEntry<T>(ConfigFile cfg, string section, string key, T defaultValue, string description) { return cfg.Bind(section, key, defaultValue, description); }
    }
}
