// Stand-in for the two members of HarmonyX (the Harmony that BepInEx ships) that the mod uses and
// Lib.Harmony lacks: patching the patches of one class, and removing this instance's patches.
// They hand on to Lib.Harmony.
using System;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
