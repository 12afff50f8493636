/*
 * Lists the plug-in's build pieces, each with a prefab name, display name, cost, description and
 * category, and registers every one the asset bundle holds with Jötunn's piece manager under the
 * Hammer's piece table. Callers later read the same list to look pieces up by prefab name, since
 * the bundle is searched by that name and the manager's entries carry it.
 */
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Peldevik.BuildPieces
{
    /// <summary>
    /// Holds every build piece of the plug-in and registers them with Jötunn's piece manager.
    /// </summary>
    public static class RelicRegistrar
    {
        /// <summary>
        /// Order matters to readers: the tests take index 0 as the beam.
        /// </summary>
        public static readonly List<RelicRegistration> AllRegistrations = new List<RelicRegistration>
        {
            new RelicRegistration("M_Wood_RoundBeam_8m_V_Large", "Large Round Wood Beam (8m)", new[] { new RequirementConfig("Wood", 8, 0, true) }, "A large vertical round wood beam, 8 m tall.", "Building"),
            new RelicRegistration("M_Pillar_Corewood_Round_15M", "Round Corewood Pillar (15m)", new[] { new RequirementConfig("RoundLog", 15, 0, true) }, "A round corewood pillar, 15 m tall.", "Building"),
        };

        /// <summary>
        /// Registers each piece whose prefab the bundle holds; a missing prefab is logged and skipped.
        /// </summary>
        public static void RegisterAll(AssetBundle bundle)
        {
            foreach (RelicRegistration registration in AllRegistrations)
            {
                GameObject prefab = bundle.LoadAsset<GameObject>(registration.PrefabName);
                if (prefab == null)
                {
                    Debug.LogError("[BelvoVo] Prefab not found in the asset bundle: " + registration.PrefabName);
                    // Skipping rather than stopping keeps the other pieces registered; with a
                    // bundle holding only the pillar, the beam is logged and the pillar is still
                    // added.
                    continue;
                }
                // Comfort is set on the prefab's own Piece before the CustomPiece is made from
                // that prefab.
                prefab.GetComponent<Piece>().m_comfort = registration.Comfort;
                PieceManager.Instance.AddPiece(new CustomPiece(prefab, true, new PieceConfig
                {
                    Name = registration.DisplayName,
                    Description = registration.Description,
                    PieceTable = "Hammer",
                    Category = registration.Category,
                    Requirements = registration.Requirements
                }));
            }
        }
    }
}
