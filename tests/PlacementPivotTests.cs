/*
 * Checks where one frame puts a ghost whose collider sits off its root, aimed at a wall: a
 * registered beam ends with its root on the aim point, while an unregistered name or a snap point
 * chosen by hand keeps the game's spot. A second test shows that snapping is searched from the
 * game's spot, not the root's.
 */
using UnityEngine;
using Xunit;

namespace Peldevik.BuildPieces.Tests
{
    /// <summary>
    /// The ghost's collider sits 2 to the side of its root; the aim point on the wall is (0, 1, 3.5), where
    /// the game alone puts the ghost's root at (-1.5, -1, 3).
    /// </summary>
    public class PlacementPivotTests : PluginScene
    {
        private static GameObject OffRootGhostAimingAtWall(string name)
        {
            // The wall is 1 deep around z 4, so the camera ray from (0, 1, 0) meets its face at
            // (0, 1, 3.5), 3.5 away and inside the reach of 5.
            Box("Wall", new Vector3(0f, 0f, 4f), new Vector3(0f, 5f, 0f), new Vector3(10f, 10f, 1f));
            // With the root at (0, -50, 0), the box spans x 1.5 to 2.5, y -50 to -48 and z -0.5 to
            // 0.5; its closest point to the aim point is (1.5, -48, 0.5), so the game's offset is
            // (-1.5, -2, -0.5).
            GameObject ghost = Box(name, new Vector3(0f, -50f, 0f), new Vector3(2f, 1f, 0f), new Vector3(1f, 2f, 1f));
            SnapPoint(ghost, ghost.transform.position);
            return ghost;
        }

        [Theory]
        [InlineData(Beam, -1, 0f, 3.5f)]
        [InlineData("Crate", -1, -1.5f, 3f)]
        [InlineData(Beam, 0, -1.5f, 3f)]
        public void RegisteredGhostPlacesFromItsRootUnlessUnregisteredOrSnappedByHand(string ghostName, int manualSnapPoint, float x, float z)
        {
            GameObject ghost = OffRootGhostAimingAtWall(ghostName);
            Player player = LocalPlayer(ghost);
            player.m_manualSnapPoint = manualSnapPoint;
            player.Update();
            Near(new Vector3(x, -1f, z), ghost.transform.position);
        }

        [Fact]
        public void SnapSearchRunsFromTheGamesSpot()
        {
            GameObject ghost = OffRootGhostAimingAtWall(Beam);
            GameObject neighbour = new GameObject("Neighbour");
            neighbour.AddComponent<Piece>();
            // This point is 0.3 below the game's spot, inside the 0.5 snap radius. From the root's
            // spot at (0, -1, 3.5) it is about 1.61 away, so the ghost ends here only if the
            // search starts from the game's spot.
            SnapPoint(neighbour, new Vector3(-1.5f, -1.3f, 3f));
            LocalPlayer(ghost).Update();
            Near(new Vector3(-1.5f, -1.3f, 3f), ghost.transform.position);
        }
    }
}
