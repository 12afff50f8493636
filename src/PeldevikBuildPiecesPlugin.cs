using BepInEx;
using UnityEngine;

namespace Peldevik.BuildPieces
{
    /// <summary>
    /// The plug-in that BepInEx loads: registers the build pieces and installs the placement patches.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class PeldevikBuildPiecesPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "Peldevik.BuildPieces";
        public const string PluginName = "Peldevik Build Pieces";
        public const string PluginVersion = "1.0.0";

        private void Awake()
        {
            RelicConfigManager.Init(PluginGuid, Config);
            // The loader has logged why when the bundle is missing.
            AssetBundle bundle = EmbeddedAssetBundleLoader.LoadBundle("Peldevik.BuildPieces.Assets.peldevikbuildpieces");
            if (bundle == null) return;
            RelicRegistrar.RegisterAll(bundle);
            PeldevikPlacementPivot.Install();
            TallPillarSnapAssist.Install();
        }

        private void OnDestroy()
        {
            PeldevikPlacementPivot.Uninstall();
            TallPillarSnapAssist.Uninstall();
        }
    }
}
