// The host's part and no more: BepInEx starts the plug-in, then the game runs one frame of placement.
using System;
using System.Linq;
using Jotunn.Entities;
using Jotunn.Managers;
using Peldevik.BuildPieces;
using UnityEngine;
using Object = UnityEngine.Object;

GameObject host = new GameObject("BepInEx_Manager");
// Adding the component runs the plug-in's Awake at once, so the pieces are registered before the
// loop below reads them.
host.AddComponent<PeldevikBuildPiecesPlugin>();
foreach (RelicRegistration registration in RelicRegistrar.AllRegistrations)
{
    CustomPiece piece = PieceManager.Instance.GetPiece(registration.PrefabName);
    // A piece whose prefab the bundle lacked was never added, so GetPiece gives null and it is
    // left out of the listing.
    if (piece == null) continue;
    // For the beam this joins its one requirement as "8 Wood".
    string cost = string.Join(", ", piece.Requirements.Select(r => r.Amount + " " + r.Item));
    Console.WriteLine($"{piece.PiecePrefab.name}: {piece.Piece.m_name}, {piece.Category}, cost {cost}, comfort {piece.Piece.m_comfort}");
}

// The pillar's collider is 1 deep around z 10, so its near face is at z 9.5, straight ahead of the
// camera set below at (0, 1.6, 0) looking along z.
GameObject pillar = new GameObject("M_Pillar_Corewood_Round_15M(Clone)");
pillar.AddComponent<Piece>();
pillar.transform.position = new Vector3(0f, 0f, 10f);
Collider pillarCollider = pillar.AddComponent<Collider>();
pillarCollider.center = new Vector3(0f, 7.5f, 0f);
pillarCollider.size = new Vector3(1f, 15f, 1f);
new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0f, 1.6f, 0f);

GameObject ghost = new GameObject("M_Wood_RoundBeam_8m_V_Large");
ghost.AddComponent<Piece>();
Collider ghostCollider = ghost.AddComponent<Collider>();
ghostCollider.center = new Vector3(0f, 4f, 0f);
ghostCollider.size = new Vector3(0.5f, 8f, 0.5f);
Player player = new GameObject("Player").AddComponent<Player>();
Player.m_localPlayer = player;
player.m_placementGhost = ghost;

// By the stub's own code a hit 9.5 away is beyond the default reach of 5 and would leave the ghost
// where it is.
player.Update();
Console.WriteLine($"Ghost placed at {ghost.transform.position}, against the pillar's face at z 9.50; reach after the frame: {player.m_maxPlaceDistance}");
// Destroying the host calls the plug-in's OnDestroy, which uninstalls both placement patches.
Object.Destroy(host);
