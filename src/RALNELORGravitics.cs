using System.Collections.Generic;
using System.Reflection.Emit;
using System.Xml.Serialization;
using Expansions.Missions.Editor;
using HarmonyLib;
using KSP.Localization;
using Firefly;
using UnityEngine;

namespace Blueshift
{
    /// <summary>
    /// Postfix on the EVA construction weight-limit getter that scales the lifted weight limit by
    /// the active heft multiplier.
    /// </summary>
    [HarmonyPatch(typeof(EVAConstructionModeEditor), "CombinedConstructionWeightLimit", MethodType.Getter)]
    internal static class WBIEVAHeftConstructionWeightPatch
    {
        [HarmonyPostfix]
        private static void Postfix(ref double __result)
        {
            float multiplier;
            // The original limit is returned unchanged when no multiplier is active.
            if (WBIEVAGravitics.tryGetActiveHeftMultiplier(out multiplier))
            {
                __result = __result * multiplier;
            }
        }
    }

    internal class SuspensionFieldTarget
    {
        public Vessel vessel;
        public readonly List<GraviticsPartHighlight> highlights = new List<GraviticsPartHighlight>();
    }
} // end namespace
