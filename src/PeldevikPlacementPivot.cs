/*
 * Makes registered build pieces place from their root pivot instead of the collider-based offset
 * that Player.UpdatePlacementGhost computes. A transpiler routes that offset through
 * ChoosePlacementOffset. For a matching ghost it keeps only the vertical part and stores the
 * removed horizontal part with the player and ghost. A prefix on FindClosestSnapPoints shifts that
 * ghost by the stored amount for the search, and its postfix or finalizer moves it back. The
 * shared static state is cleared at the start of each ghost update and after one use.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace Peldevik.BuildPieces
{
    internal static class PeldevikPlacementPivot
    {
        /// <summary>
        /// Carries the ghost's pre-shift position from the snap prefix to the postfix and
        /// finalizer; Restored stops the position being written back twice when both run.
        /// </summary>
        private sealed class SnapSearchState { internal Transform Ghost; internal Vector3 Position; internal bool Restored; }
        private static readonly FieldInfo GhostField = AccessTools.Field(typeof(Player), "m_placementGhost");
        private static readonly FieldInfo ManualSnapField = AccessTools.Field(typeof(Player), "m_manualSnapPoint");
        /// <summary>
        /// Prefab names from RelicRegistrar.AllRegistrations, matched ordinally against the ghost's
        /// name; the set is filled once, when the class is first initialized.
        /// </summary>
        private static readonly HashSet<string> RegisteredNames = CreateRegisteredNames();
        private static Harmony harmony;
        /// <summary>
        /// Handoff from ChoosePlacementOffset to BeforeSnapSearch: the player and ghost the offset
        /// was computed for, and the horizontal part that was removed from it.
        /// </summary>
        private static Player offsetPlayer;
        private static GameObject offsetGhost;
        private static Vector3 snapSearchOffset;

        private static HashSet<string> CreateRegisteredNames()
        {
            var names = new HashSet<string>(StringComparer.Ordinal);
            foreach (RelicRegistration registration in RelicRegistrar.AllRegistrations) names.Add(registration.PrefabName);
            return names;
        }

        internal static void Install()
        {
            // Repeated calls do nothing while patches are in place.
            if (harmony != null) return;
            MethodInfo update = AccessTools.Method(typeof(Player), "UpdatePlacementGhost", new Type[] { typeof(bool) });
            MethodInfo findSnaps = AccessTools.Method(typeof(Player), "FindClosestSnapPoints", new Type[] { typeof(Transform), typeof(float), typeof(Transform).MakeByRefType(), typeof(Transform).MakeByRefType(), typeof(List<Piece>) });
            // If any reflected member is missing, nothing is patched and harmony stays null, so a
            // later Install tries again.
            if (update == null || findSnaps == null || GhostField == null || ManualSnapField == null)
            {
                Debug.LogWarning("[BelvoVo] Root-pivot placement unavailable: Valheim placement API not found.");
                return;
            }

            harmony = new Harmony("Peldevik.BuildPieces.RootPlacementPivot");
            try
            {
                harmony.Patch(update, transpiler: new HarmonyMethod(typeof(PeldevikPlacementPivot), nameof(Transpile)));
                harmony.Patch(update, prefix: new HarmonyMethod(typeof(PeldevikPlacementPivot), nameof(ResetSearchOffset)));
                harmony.Patch(findSnaps, prefix: new HarmonyMethod(typeof(PeldevikPlacementPivot), nameof(BeforeSnapSearch)), postfix: new HarmonyMethod(typeof(PeldevikPlacementPivot), nameof(AfterSnapSearch)), finalizer: new HarmonyMethod(typeof(PeldevikPlacementPivot), nameof(FinishSnapSearch)));
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[BelvoVo] Root-pivot placement patch failed: " + ex);
                // Removes any patches from this instance that did apply before the failure, so no
                // partial set stays active.
                harmony.UnpatchSelf();
                harmony = null;
            }
        }

        internal static void Uninstall()
        {
            if (harmony == null) return;
            harmony.UnpatchSelf();
            harmony = null;
            // Also drops any pending offset, so a later reinstall starts with no stored state.
            ResetSearchOffset();
        }

        private static void ResetSearchOffset()
        {
            offsetPlayer = null;
            offsetGhost = null;
            snapSearchOffset = Vector3.zero;
        }

        /// <summary>
        /// Called from the patched IL with the computed offset already on the stack. Other ghosts,
        /// and players whose manual snap field is non-negative, keep the original. Example:
        /// original (0.4, 0.1, -0.3) returns (0, 0.1, 0) and stores (0.4, 0, -0.3) as the search
        /// offset.
        /// </summary>
        private static Vector3 ChoosePlacementOffset(Vector3 original, Player player)
        {
            GameObject ghost = GhostField.GetValue(player) as GameObject;
            if (ghost == null || !RegisteredNames.Contains(ghost.name)) return original;
            if ((int)ManualSnapField.GetValue(player) >= 0) return original;

            Vector3 root = new Vector3(0f, original.y, 0f);
            offsetPlayer = player;
            offsetGhost = ghost;
            snapSearchOffset = original - root;
            return root;
        }

        /// <summary>
        /// Acts only on the ghost that ChoosePlacementOffset handled for this same player, and only
        /// when no manual snap is set. Otherwise __state stays null and both post-hooks do nothing.
        /// </summary>
        private static void BeforeSnapSearch(Player __instance, Transform __0, out SnapSearchState __state)
        {
            __state = null;
            if (__instance != offsetPlayer || offsetGhost == null || __0 == null || __0.gameObject != offsetGhost || (int)ManualSnapField.GetValue(__instance) >= 0) return;
            __state = new SnapSearchState { Ghost = __0, Position = __0.position };
            __0.position += snapSearchOffset;
            // Clearing here makes each stored offset apply to one search only.
            ResetSearchOffset();
        }

        private static void RestoreSnapSearch(SnapSearchState state)
        {
            if (state == null || state.Restored) return;
            // Unity's null check skips a ghost Transform that was destroyed during the search.
            if (state.Ghost) state.Ghost.position = state.Position;
            state.Restored = true;
        }

        private static void AfterSnapSearch(SnapSearchState __state) { RestoreSnapSearch(__state); }
        /// <summary>
        /// Harmony runs finalizers whether or not the search threw. Returning the exception
        /// unchanged lets it propagate after the ghost is restored.
        /// </summary>
        private static Exception FinishSnapSearch(Exception __exception, SnapSearchState __state)
        {
            RestoreSnapSearch(__state);
            return __exception;
        }

        /// <summary>
        /// Finds the first Vector3 subtraction after a Collider.ClosestPoint call whose result is
        /// stored straight into a local. It inserts ldarg.0 and a call to ChoosePlacementOffset
        /// between them, so the offset and the player (this) are on the stack and the returned
        /// Vector3 is what gets stored.
        /// </summary>
        private static IEnumerable<CodeInstruction> Transpile(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> code = new List<CodeInstruction>(instructions);
            MethodInfo closestPoint = AccessTools.Method(typeof(Collider), "ClosestPoint", new Type[] { typeof(Vector3) });
            MethodInfo subtract = AccessTools.Method(typeof(Vector3), "op_Subtraction", new Type[] { typeof(Vector3), typeof(Vector3) });
            MethodInfo choosePlacementOffset = AccessTools.Method(typeof(PeldevikPlacementPivot), nameof(ChoosePlacementOffset));
            int storeIndex = -1;
            bool sawCollider = false;

            for (int i = 0; i < code.Count; i++)
            {
                if (code[i].Calls(closestPoint)) sawCollider = true;
                if (sawCollider && code[i].Calls(subtract) && i + 1 < code.Count && code[i + 1].opcode.Name.StartsWith("stloc", StringComparison.Ordinal))
                {
                    storeIndex = i;
                    break;
                }
            }

            // Without the pattern the method stays unchanged, and the snap hooks find no stored
            // offset to apply.
            if (storeIndex < 0)
            {
                Debug.LogWarning("[BelvoVo] Root-pivot patch skipped: collider placement offset IL was not found.");
                return code;
            }

            code.Insert(storeIndex + 1, new CodeInstruction(OpCodes.Ldarg_0));
            code.Insert(storeIndex + 2, new CodeInstruction(OpCodes.Call, choosePlacementOffset));
            Debug.Log("[BelvoVo] Root-pivot placement enabled for all registered prefabs.");
            return code;
        }
    }
}
