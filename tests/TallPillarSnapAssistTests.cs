/*
 * Runs one frame with a crate ghost aimed at a 15 m pillar out of normal reach. It checks that the
 * ghost is moved onto the pillar's snap point and that reach reads 5 again afterwards. Terrain in
 * front, or a player who is not the local one, should leave the ghost where it is, and reach
 * should be 5 again even when the frame throws.
 */
using System;
using UnityEngine;
using Xunit;

namespace Peldevik.BuildPieces.Tests
{
    /// <summary>
    /// The camera is 9.5 from the face of a placed 15 m pillar; the player's reach is 5.
    /// </summary>
    public class TallPillarSnapAssistTests : PluginScene
    {
        /// <summary>
        /// The pillar is 1 deep around z 10, so its face is at z 9.5, 9.5 from the camera and
        /// beyond the reach of 5.
        /// </summary>
        private readonly GameObject pillar = Box(Pillar + "(Clone)", new Vector3(0f, 0f, 10f), new Vector3(0f, 7.5f, 0f), new Vector3(1f, 15f, 1f));
        /// <summary>
        /// At y -50 the crate's box spans y -50.5 to -49.5, so the camera ray at height 1 never
        /// hits the ghost itself.
        /// </summary>
        private readonly GameObject ghost = Box("Crate", new Vector3(0f, -50f, 0f), Vector3.zero, new Vector3(1f, 1f, 1f));

        public TallPillarSnapAssistTests()
        {
            pillar.AddComponent<Piece>();
            SnapPoint(ghost, ghost.transform.position);
        }

        [Fact]
        public void AimingAtTallPillarRaisesReachAndSnapRadiusForOneFrame()
        {
            // The game puts the ghost's snap point at (0, 0.5, 9), 1 from the pillar's.
            SnapPoint(pillar, new Vector3(1f, 0.5f, 9f));
            Player player = LocalPlayer(ghost);
            player.Update();
            Near(new Vector3(1f, 0.5f, 9f), ghost.transform.position);
            Assert.Equal(5f, player.m_maxPlaceDistance);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ReachStaysForTerrainInFrontOrAnotherPlayer(bool terrainInFront)
        {
            Player player = LocalPlayer(ghost);
            // The terrain box spans z 7.5 to 8.5 and x, y from -5 to 5, so the ray meets it at
            // 7.5, in front of the pillar yet still beyond a reach of 5.
            if (terrainInFront) Box("Terrain", new Vector3(0f, 0f, 8f), Vector3.zero, new Vector3(10f, 10f, 1f));
            else Player.m_localPlayer = new GameObject("Other Player").AddComponent<Player>();
            player.Update();
            Near(new Vector3(0f, -50f, 0f), ghost.transform.position);
        }

        [Fact]
        public void ReachIsPutBackWhenPlacementThrows()
        {
            // With no collider on the ghost, the stub Player's ClosestPoint call throws, but only
            // after the ray has found a hit, that is, once reach has come to cover the pillar.
            Player player = LocalPlayer(new GameObject("Ghost Without Collider"));
            Assert.Throws<NullReferenceException>(() => player.Update());
            Assert.Equal(5f, player.m_maxPlaceDistance);
        }
    }
}
