/*
 * Scales the combined EVA construction weight limit by an active multiplier through a Harmony
 * postfix, applies this assembly's patches at game start, and pairs a vessel with its part
 * highlights.
 */
using System.Collections.Generic;
using Expansions.Missions.Editor;
using HarmonyLib;
using UnityEngine;

namespace Blueshift
{
    [HarmonyPatch(typeof(EVAConstructionModeEditor), "CombinedConstructionWeightLimit", MethodType.Getter)]
    internal static class WBIEVAHeftConstructionWeightPatch
    {
        [HarmonyPostfix]
        private static void Postfix(ref double __result)
        {
            float multiplier;
            // The original value is left unchanged when no multiplier is active.
            if (WBIEVAGravitics.tryGetActiveHeftMultiplier(out multiplier))
            {
                __result = __result * multiplier;
            }
        }
    }

    /// <summary>
    /// Applies this assembly's Harmony patches, Heft's weight-limit postfix among them, once when
    /// the game loads.
    /// </summary>
    [KSPAddon(KSPAddon.Startup.Instantly, true)]
    public class RALNELORGraviticsPatcher : MonoBehaviour
    {
        private void Awake()
        {
            // PatchAll applies every HarmonyPatch-marked class in this assembly, the postfix above
            // among them.
            new Harmony("PrivaLin.Blueshift.Gravitics").PatchAll(typeof(RALNELORGraviticsPatcher).Assembly);
        }
    }

    internal class SuspensionFieldTarget
    {
        public Vessel vessel;
        /// <summary>
        /// The list reference is fixed, but its contents can change.
        /// </summary>
        public readonly List<GraviticsPartHighlight> highlights = new List<GraviticsPartHighlight>();
    }
} // end namespace
