using System;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;

namespace ChestHeim
{
    /// <summary>
    /// One patch type that cannot apply should cost that feature only.
    /// </summary>
    /// <remarks>
    /// Each type carrying <c>[HarmonyPatch]</c> is patched on its own, so a failure in one does not stop
    /// the others; the one that could not apply is logged with the reason.
    /// </remarks>
    internal static class SafePatch
    {
        public static void All(Harmony harmony, Assembly assembly, ManualLogSource log)
        {
            foreach (Type type in AccessTools.GetTypesFromAssembly(assembly))
            {
                // Inherited attributes count too. Types without the attribute are skipped.
                if (type.GetCustomAttributes(typeof(HarmonyPatch), true).Length == 0) continue;
                // Patches this one class only. A throw is caught here, so the loop goes on to the
                // next type.
                try { harmony.PatchAll(type); }
                catch (Exception e) { log.LogError("Couldn't apply the patch " + type.Name + "; the rest are fine. " + e.Message); }
            }
        }
    }
}
