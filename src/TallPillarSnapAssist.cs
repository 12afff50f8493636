/*
 * Lengthens the local player's build reach and snap radius only while they are looking at one of
 * two tall pillar pieces. Install patches the placement-ghost update with a prefix, a postfix and
 * a finalizer, and patches the snap-point search with a prefix when that method can be found. The
 * ghost prefix checks the gaze and sets a shared flag. The snap prefix reads that flag in the same
 * update. The postfix or the finalizer then restores the saved reach and clears the flag.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Peldevik.BuildPieces
{
    // Targeted companion for the 8m and 15m pillars only.
    //
    // Two changes, both gated on the pillar being the gazed-at object:
    //   1. Raise Player.m_maxPlaceDistance so objects can be placed along a tall pillar.
    //   2. Widen the FindClosestSnapPoints radius while aiming at one of these pillars.
    internal static class TallPillarSnapAssist
    {
        /// <summary>
        /// Serves both as the raised reach and as the length of the gaze raycast, so pillars
        /// farther than this are never detected.
        /// </summary>
        private const float TallPillarPlacementDistance = 22f;

        // We do not globally widen every build piece. During ordinary placement, lift the
        // vanilla radius only while the gaze ray is actually on a Peldevik tall pillar.
        private const float TallPillarSnapDistance = 1.25f;

        /// <summary>
        /// Matched with a case-sensitive ordinal comparison against the piece's object name, after
        /// any "(Clone)" suffix is removed.
        /// </summary>
        private const string EightMeterPillar = "M_Wood_RoundBeam_8m_V_Large";
        private const string FifteenMeterPillar = "M_Pillar_Corewood_Round_15M";

        /// <summary>
        /// A non-null value also marks the patches as installed.
        /// </summary>
        private static Harmony harmony;
        /// <summary>
        /// Valid only inside one ghost update: the prefix sets it, the snap prefix reads it, and
        /// the postfix or the finalizer clears it.
        /// </summary>
        private static bool isAimingAtTallPillar;

        internal static void Install()
        {
            // Calling Install again is a no-op, so the patches are never applied twice.
            if (harmony != null) return;

            MethodInfo placementGhost = AccessTools.Method(typeof(Player), "UpdatePlacementGhost");
            if (placementGhost == null)
            {
                Debug.LogWarning("[BelvoVo] Tall pillar snap assist unavailable: UpdatePlacementGhost was not found.");
                return;
            }

            harmony = new Harmony("Peldevik.BuildPieces.TallPillarSnapAssist");

            try
            {
                harmony.Patch(placementGhost,
                    prefix: new HarmonyMethod(typeof(TallPillarSnapAssist), nameof(BeforePlacementGhost)),
                    postfix: new HarmonyMethod(typeof(TallPillarSnapAssist), nameof(AfterPlacementGhost)),
                    finalizer: new HarmonyMethod(typeof(TallPillarSnapAssist), nameof(FinishPlacementGhost)));
                // The snap patch is optional; if it is missing, the reach patch still applies.
                MethodInfo findSnapPoints = FindSnapMethod();
                if (findSnapPoints != null)
                {
                    harmony.Patch(findSnapPoints,
                        prefix: new HarmonyMethod(typeof(TallPillarSnapAssist), nameof(BeforeFindSnapPoints)));
                }
                else
                {
                    Debug.LogWarning("[BelvoVo] Tall pillar reach enabled, but the optional snap radius patch could not find FindClosestSnapPoints.");
                }
            }
            catch (Exception exception)
            {
                Debug.LogWarning("[BelvoVo] Could not install tall pillar snap assist: " + exception);
                // Removes any patches already applied and nulls the instance, so a later Install
                // can retry.
                harmony.UnpatchSelf();
                harmony = null;
            }
        }

        internal static void Uninstall()
        {
            if (harmony == null) return;
            harmony.UnpatchSelf();
            harmony = null;
            isAimingAtTallPillar = false;
        }

        private static MethodInfo FindSnapMethod()
        {
            foreach (MethodInfo method in typeof(Player).GetMethods(
                BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Picks the first method of that name whose second parameter is a float; that
                // float is the argument BeforeFindSnapPoints raises.
                if (method.Name != "FindClosestSnapPoints") continue;
                ParameterInfo[] parameters = method.GetParameters();
                if (parameters.Length > 1 && parameters[1].ParameterType == typeof(float)) return method;
            }
            return null;
        }

        private static void BeforePlacementGhost(
            Player __instance,
            GameObject ___m_placementGhost,
            ref float ___m_maxPlaceDistance,
            out float __state)
        {
            // Saves the unmodified reach so the postfix or the finalizer can restore it.
            __state = ___m_maxPlaceDistance;
            isAimingAtTallPillar = false;

            // Only the local player's reach is widened; other players in a multiplayer
            // session use the normal path, so leave their reach untouched.
            if (__instance != null && __instance == Player.m_localPlayer && ___m_placementGhost != null &&
                IsAimingAtTallPillar(__instance, ___m_placementGhost))
            {
                isAimingAtTallPillar = true;
                // Only raises the reach, never lowers it: a reach of 8 becomes 22, and a reach of
                // 30 stays 30.
                ___m_maxPlaceDistance = Mathf.Max(___m_maxPlaceDistance, TallPillarPlacementDistance);
            }
        }

        private static void AfterPlacementGhost(ref float ___m_maxPlaceDistance, float __state)
        {
            ___m_maxPlaceDistance = __state;
            isAimingAtTallPillar = false;
        }

        /// <summary>
        /// Unlike the postfix, a finalizer runs even when the original method throws. Returning
        /// __exception passes it on unchanged, which is null when nothing was thrown.
        /// </summary>
        private static Exception FinishPlacementGhost(Exception __exception, ref float ___m_maxPlaceDistance, float __state)
        {
            ___m_maxPlaceDistance = __state;
            isAimingAtTallPillar = false;
            return __exception;
        }

        private static void BeforeFindSnapPoints(ref float __1)
        {
            // __1 is the argument at index 1, the same float FindSnapMethod checked for; for
            // example, 0.5 becomes 1.25.
            if (isAimingAtTallPillar) __1 = Mathf.Max(__1, TallPillarSnapDistance);
        }

        /// <summary>
        /// A shared buffer reused on every check; hits beyond 128 are dropped.
        /// </summary>
        private static readonly RaycastHit[] AimHits = new RaycastHit[128];

        // Check every hit on the gaze ray and use the nearest one that belongs neither to
        // the player nor to the placement ghost.
        private static bool IsAimingAtTallPillar(Player player, GameObject placementGhost)
        {
            Camera camera = Camera.main;
            if (camera == null) return false;

            // Casts from the centre of the screen, where the player aims.
            Ray ray = camera.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
            int hitCount = Physics.RaycastNonAlloc(ray, AimHits, TallPillarPlacementDistance, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
            float closest = float.MaxValue;
            Piece target = null;
            bool found = false;

            for (int i = 0; i < hitCount; i++)
            {
                RaycastHit hit = AimHits[i];
                if (hit.collider == null || hit.collider.transform.IsChildOf(player.transform) ||
                    (placementGhost != null && hit.collider.transform.IsChildOf(placementGhost.transform))) continue;
                // RaycastNonAlloc returns hits in no set order, so the nearest hit is found by
                // scanning all of them.
                if (hit.distance >= closest) continue;
                closest = hit.distance;
                // Only the nearest qualifying hit counts: if it has no Piece in its parents, the
                // result is false even when a pillar lies behind it.
                target = hit.collider.GetComponentInParent<Piece>();
                found = true;
            }

            if (!found || target == null) return false;

            // Unity names instantiated assets with "(Clone)"; strip that suffix.
            string pieceName = target.gameObject.name;
            const string cloneSuffix = "(Clone)";
            // For example, "M_Pillar_Corewood_Round_15M(Clone)" becomes
            // "M_Pillar_Corewood_Round_15M" and matches.
            if (pieceName.EndsWith(cloneSuffix, StringComparison.Ordinal))
                pieceName = pieceName.Substring(0, pieceName.Length - cloneSuffix.Length);
            return string.Equals(pieceName, EightMeterPillar, StringComparison.Ordinal) ||
                string.Equals(pieceName, FifteenMeterPillar, StringComparison.Ordinal);
        }
    }
}
