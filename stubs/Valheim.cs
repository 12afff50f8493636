// Stand-in for the game Valheim (assembly_valheim), not the real thing: only the Piece and Player
// members that the plug-in's patches touch, placing the ghost as the game does.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// A build piece; its snap points are children named _snappoint.
/// </summary>
public class Piece : MonoBehaviour
{
    public string m_name;
    public string m_description;
    public int m_comfort;
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public GameObject m_placementGhost;
    /// <summary>
    /// -1 when no snap point is chosen.
    /// </summary>
    public int m_manualSnapPoint = -1;
    public float m_maxPlaceDistance = 5f;
    private readonly RaycastHit[] m_hits = new RaycastHit[128];
    private readonly List<Piece> m_tempPieces = new List<Piece>();

    /// <summary>
    /// What the engine calls each frame.
    /// </summary>
    public void Update() { UpdatePlacementGhost(false); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdatePlacementGhost(bool flashGuardStone)
    {
        if (m_placementGhost == null) return;
        Transform ghost = m_placementGhost.transform;
        Ray ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
        int count = Physics.RaycastNonAlloc(ray, m_hits, m_maxPlaceDistance, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
        RaycastHit? nearest = null;
        for (int i = 0; i < count; i++)
        {
            Transform hit = m_hits[i].collider.transform;
            if (hit.IsChildOf(transform) || hit.IsChildOf(ghost) || (nearest != null && m_hits[i].distance >= nearest.Value.distance)) continue;
            nearest = m_hits[i];
        }
        if (nearest == null) return;

        Vector3 point = nearest.Value.point;
        Collider ghostCollider = m_placementGhost.GetComponent<Collider>();
        Vector3 offset = ghost.position - ghostCollider.ClosestPoint(point);
        ghost.position = point + offset;
        Transform a, b;
        if (FindClosestSnapPoints(ghost, 0.5f, out a, out b, m_tempPieces)) ghost.position += b.position - a.position;
    }

    /// <summary>
    /// The closest pair of a ghost snap point and another piece's, no farther apart than maxSnapDistance.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool FindClosestSnapPoints(Transform ghost, float maxSnapDistance, out Transform a, out Transform b, List<Piece> pieces)
    {
        a = null;
        b = null;
        pieces.Clear();
        pieces.AddRange(FindObjectsOfType<Piece>().Where(piece => !piece.transform.IsChildOf(ghost)));
        float closest = maxSnapDistance;
        foreach (Transform mine in SnapPoints(ghost))
        {
            foreach (Transform other in pieces.SelectMany(piece => SnapPoints(piece.transform)))
            {
                float distance = Vector3.Distance(mine.position, other.position);
                if (distance > closest) continue;
                closest = distance;
                a = mine;
                b = other;
            }
        }
        return a != null;
    }

    private static IEnumerable<Transform> SnapPoints(Transform root)
    {
        return FindObjectsOfType<GameObject>().Where(g => g.name == "_snappoint" && g.transform.IsChildOf(root)).Select(g => g.transform);
    }
}
