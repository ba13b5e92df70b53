using HarmonyLib;

namespace ChestHeim
{
    /// <summary>
    /// Who may do what with an Echo Chest: anyone may put things in, only its builder takes them out.
    /// </summary>
    /// <remarks>
    /// On an Echo Chest linked to a clan, the clan's members take things out as well as its builder.
    /// </remarks>
    internal static class VaultRules
    {
        public static bool IsBuilder(Container chest) => IsBuilder(chest, Player.m_localPlayer);

        public static bool IsBuilder(Container chest, Player player)
        {
            return player != null && chest != null && chest.m_nview != null && chest.m_nview.IsValid() &&
                   chest.m_nview.GetZDO().GetLong(ZDOVars.s_creator, 0L) == player.GetPlayerID();
        }

        public static bool CanTake(Container chest) => CanTake(chest, Player.m_localPlayer);

        public static bool CanTake(Container chest, Player player) =>
            IsBuilder(chest, player) || ClanChest.SameClan(ClanChest.ClanOf(chest), ClanChest.ClanOf(player));

        /// <summary>The chest open in the inventory screen is an Echo Chest that the player can't take from.</summary>
        public static bool Refuses(InventoryGui gui) =>
            VaultChest.IsVault(gui.m_currentContainer) && !CanTake(gui.m_currentContainer);
    }

    /// <summary>With OthersCanDeposit off, only who can take things out can open an Echo Chest.</summary>
    [HarmonyPatch(typeof(Container), nameof(Container.CheckAccess))]
    internal static class VaultAccessPatch
    {
        private static void Postfix(Container __instance, long playerID, ref bool __result)
        {
            if (VaultChest.IsVault(__instance))
                __result = __result && (ChestHeimPlugin.OthersCanDeposit.Value || VaultRules.CanTake(__instance, Player.GetPlayer(playerID)));
        }
    }

    /// <summary>
    /// Nothing leaves an Echo Chest that the player can't take from: an item of the chest's grid is neither taken
    /// nor swapped out. Dropping into an empty slot, which selects no item there, still puts things in.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnSelectedItem))]
    internal static class VaultTakePatch
    {
        private static bool Prefix(InventoryGui __instance, InventoryGrid grid, ItemDrop.ItemData item) =>
            item == null || grid != __instance.m_containerGrid || !VaultRules.Refuses(__instance);
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnTakeAll))]
    internal static class VaultTakeAllPatch
    {
        private static bool Prefix(InventoryGui __instance) => !VaultRules.Refuses(__instance);
    }
}
