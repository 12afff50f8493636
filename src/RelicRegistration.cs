/*
 * Holds the data for one registered build piece: prefab name, display name, Jotunn requirement
 * configs, description, category and comfort value.
 */
using Jotunn.Configs;
namespace Peldevik.BuildPieces
{
    public class RelicRegistration
    {
        public string PrefabName;
        public string DisplayName;
        public RequirementConfig[] Requirements;
        public string Description;
        public string Category;
        public int Comfort;
        /// <summary>
        /// comfort defaults to 0 when it is omitted.
        /// </summary>
        public RelicRegistration(string prefab, string display, RequirementConfig[] reqs, string desc, string cat, int comfort = 0)
        {
            PrefabName = prefab; DisplayName = display; Requirements = reqs; Description = desc; Category = cat; Comfort = comfort;
        }
    }
}
