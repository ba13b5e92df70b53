using HarmonyLib;
using UnityEngine;

namespace ChestHeim
{
    /// <summary>
    /// Stops the game's own input while the window is open: no walking, no shooting, no jump.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.TakeInput))]
    internal static class ChestWindowTakeInputPatch
    {
        /// <summary>
        /// Overrides whatever the game decided. While the window is open, no input is taken.
        /// </summary>
        private static void Postfix(ref bool __result) { if (ChestWindow.IsOpen) __result = false; }
    }

    /// <summary>The gamepad takes its input through the controller path, so it is covered too.</summary>
    [HarmonyPatch(typeof(PlayerController), nameof(PlayerController.TakeInput))]
    internal static class ChestWindowControllerInputPatch
    {
        private static void Postfix(ref bool __result) { if (ChestWindow.IsOpen) __result = false; }
    }

    /// <summary>
    /// Does not look around. The mouse moves the cursor; without this the camera would capture it straight back.
    /// </summary>
    [HarmonyPatch(typeof(GameCamera), nameof(GameCamera.UpdateMouseCapture))]
    internal static class KeepCursorPatch
    {
        /// <summary>
        /// Runs after the camera's own capture each frame, so the unlocked cursor wins.
        /// </summary>
        private static void Postfix()
        {
            if (!ChestWindow.IsOpen) return;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }
}
