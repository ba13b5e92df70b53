/*
 * Holds two Harmony postfixes on Container. One attaches a ChestLabelView to each chest piece when
 * it wakes, and the other puts the chest's label in place of its name in the hover text.
 */
using System;
using HarmonyLib;

namespace ChestHeim
{
    [HarmonyPatch(typeof(Container), "Awake")]
    internal static class ChestLabelAwakePatch
    {
        private static void Postfix(Container __instance)
        {
            // Prevents a second view on the same object.
            if (__instance.GetComponent<ChestLabelView>() != null)
                return;

            // The same piece and name test as ChestLabel.Labelable, without the net view check.
            if (__instance.GetComponent<Piece>() == null ||
                !Utils.GetPrefabName(__instance.gameObject).ToLowerInvariant().Contains("chest"))
                return;

            __instance.gameObject.AddComponent<ChestLabelView>();
        }
    }

    [HarmonyPatch(typeof(Container), "GetHoverText")]
    internal static class ChestLabelHoverPatch
    {
        private static void Postfix(Container __instance, ref string __result)
        {
            // The name stays as it is when labels are switched off in the settings.
            if (!ChestHeimPlugin.LabelsEnabled.Value || !ChestLabel.Labelable(__instance))
                return;

            // Tags are stripped and line breaks turned into spaces so the label fits on the hover
            // line. For example, "<b>Ore</b>\nIron" becomes "Ore Iron".
            var label = ChestLabel.Plain(ChestLabel.Read(__instance).Text).Replace("\n", " ").Trim();
            if (label.Length == 0)
                return;

            var name = Localization.instance.Localize(__instance.m_name);
            // Only the first match of the localised name is replaced; if the name isn't found, the
            // hover text is left as it is.
            int index = __result.IndexOf(name, StringComparison.Ordinal);
            if (index >= 0)
                __result = __result.Substring(0, index) + label + __result.Substring(index + name.Length);
        }
    }
}
