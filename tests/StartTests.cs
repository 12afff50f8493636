/*
 * Checks the plug-in's start-up in the stub scene. Both pieces should be registered with their
 * names, cost and category, and both Player placement methods should carry patches from the two
 * Harmony owners until the host is destroyed. A bundle that lacks one prefab should log it and
 * register the rest. Loading an absent embedded resource should give null, and config entries
 * should read the file's value, fall back to their default and return the same entry for a
 * repeated key.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Peldevik.BuildPieces.Tests
{
    public class StartTests : PluginScene
    {
        [Fact]
        public void StartRegistersBothPiecesAndPatchesPlayerUntilDestroyed()
        {
            // PluginScene's constructor has already started the plug-in, so the pieces are in the
            // manager before this body runs.
            CustomPiece beam = PieceManager.Instance.GetPiece(Beam);
            Assert.Equal("Large Round Wood Beam (8m)", beam.Piece.m_name);
            Assert.Equal(RelicRegistrar.AllRegistrations[0].Description, beam.Piece.m_description);
            Assert.Equal("Building", beam.Category);
            Assert.Equal(("Wood", 8, true), (beam.Requirements[0].Item, beam.Requirements[0].Amount, beam.Requirements[0].Recover));
            Assert.Equal(0, beam.Piece.m_comfort);
            Assert.Equal("Round Corewood Pillar (15m)", PieceManager.Instance.GetPiece(Pillar).Piece.m_name);

            MethodInfo[] methods = { AccessTools.Method(typeof(Player), "UpdatePlacementGhost"), AccessTools.Method(typeof(Player), "FindClosestSnapPoints") };
            foreach (MethodInfo method in methods)
                Assert.Equal(new[] { "Peldevik.BuildPieces.RootPlacementPivot", "Peldevik.BuildPieces.TallPillarSnapAssist" }, Harmony.GetPatchInfo(method).Owners.OrderBy(o => o));
            Object.Destroy(Host);
            // Once every patch is gone GetPatchInfo may give null, which is read as no owners.
            foreach (MethodInfo method in methods) Assert.Empty(Harmony.GetPatchInfo(method)?.Owners ?? Enumerable.Empty<string>());
        }

        [Fact]
        public void PrefabMissingFromTheBundleIsLoggedAndSkipped()
        {
            // Clears what the constructor registered, so RegisterAll below does not meet names
            // that are already added.
            PieceManager.Instance.RemovePiece(Beam);
            PieceManager.Instance.RemovePiece(Pillar);
            TextWriter output = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            // The stub bundle holds one line, the pillar's name, so the beam is the prefab it
            // lacks.
            RelicRegistrar.RegisterAll(AssetBundle.LoadFromMemory(Encoding.UTF8.GetBytes(Pillar)));
            // Output is restored before the asserts, so a failing assert does not leave the
            // console captured.
            Console.SetOut(output);
            Assert.Contains("[BelvoVo] Prefab not found in the asset bundle: " + Beam, log.ToString());
            Assert.Null(PieceManager.Instance.GetPiece(Beam));
            Assert.NotNull(PieceManager.Instance.GetPiece(Pillar));
        }
    }

    public class LoaderAndConfigTests
    {
        [Fact]
        public void LoadBundleGivesNullForAResourceTheAssemblyLacks()
        {
            Assert.Null(EmbeddedAssetBundleLoader.LoadBundle("Peldevik.BuildPieces.Assets.missing"));
        }

        [Fact]
        public void AddEntryTakesTheFileValueElseTheDefaultAndBindsEachKeyOnce()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "[Placement]\nReach = 30\n");
            ConfigFile config = new ConfigFile(path, false);
            // ConfigFile has read the file when constructed, so the entries below still see Reach
            // = 30 after it is deleted.
            File.Delete(path);
            ConfigEntry<int> reach = RelicConfigManager.AddEntry(config, "Placement", "Reach", 22, "Reach along a pillar");
            Assert.Equal(30, reach.Value);
            Assert.Equal(1.25f, RelicConfigManager.AddEntry(config, "Placement", "Snap", 1.25f, "Snap radius").Value);
            // Binding the key again with default 5 returns the first entry, whose value stays 30.
            Assert.Same(reach, RelicConfigManager.AddEntry(config, "Placement", "Reach", 5, "Reach along a pillar"));
        }
    }
}
