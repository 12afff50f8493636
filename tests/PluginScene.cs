using System;
using Jotunn.Managers;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Patches, the scene and the local player are static game state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Peldevik.BuildPieces.Tests
{
    /// <summary>
    /// Starts the plug-in as BepInEx does, on a GameObject, and ends it and the scene after each test.
    /// </summary>
    public abstract class PluginScene : IDisposable
    {
        protected const string Beam = "M_Wood_RoundBeam_8m_V_Large";
        protected const string Pillar = "M_Pillar_Corewood_Round_15M";
        protected readonly GameObject Host = new GameObject("BepInEx_Manager");

        protected PluginScene() { Host.AddComponent<PeldevikBuildPiecesPlugin>(); }

        public void Dispose()
        {
            foreach (GameObject gameObject in Object.FindObjectsOfType<GameObject>()) Object.Destroy(gameObject);
            foreach (RelicRegistration registration in RelicRegistrar.AllRegistrations) PieceManager.Instance.RemovePiece(registration.PrefabName);
            Player.m_localPlayer = null;
        }

        protected static GameObject Box(string name, Vector3 position, Vector3 center, Vector3 size)
        {
            GameObject box = new GameObject(name);
            box.transform.position = position;
            Collider collider = box.AddComponent<Collider>();
            collider.center = center;
            collider.size = size;
            return box;
        }

        protected static void SnapPoint(GameObject owner, Vector3 position)
        {
            GameObject point = new GameObject("_snappoint");
            point.transform.position = position;
            point.transform.parent = owner.transform;
        }

        /// <summary>
        /// A camera at (0, 1, 0) looking along z, and the local player holding the ghost.
        /// </summary>
        protected static Player LocalPlayer(GameObject ghost)
        {
            new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0f, 1f, 0f);
            Player player = new GameObject("Player").AddComponent<Player>();
            player.m_placementGhost = ghost;
            Player.m_localPlayer = player;
            return player;
        }

        protected static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 0.001f, "expected " + expected + ", was " + actual);
        }
    }
}
