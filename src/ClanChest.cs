using System.Linq;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;

namespace ChestHeim
{
    /// <summary>
    /// Chests shared with a clan: a chest every member of its clan can open as well as its builder.
    /// </summary>
    /// <remarks>
    /// Sharing is set with a craftable key, carried in the inventory, on a chest the carrier built.
    /// </remarks>
    internal static class ClanChest
    {
        /// <summary>
        /// Must equal the item's prefab name, because HasKey compares it with m_dropPrefab.name.
        /// </summary>
        public const string KeyItem = "ChestHeim_ClanKey";

        // Each character keeps their own setting, so a player's clan travels with them.
        private const string KeyPlayerClan = "VH.Clan";

        public static string MyClan
        {
            // Gives "" when there is no local player. The setter does nothing then.
            get => ClanOf(Player.m_localPlayer);
            set
            {
                Player player = Player.m_localPlayer;
                if (player != null) player.m_customData[KeyPlayerClan] = (value ?? "").Trim();
            }
        }

        /// <summary>The clan this chest is shared with, or "" when it isn't.</summary>
        public static string ClanOf(Container chest)
        {
            // Without a valid ZNetView there is no ZDO to read, so the chest counts as not shared.
            if (chest == null || chest.m_nview == null || !chest.m_nview.IsValid()) return "";
            return chest.m_nview.GetZDO().GetString(KeyClan, "");
        }

        /// <summary>The clan a player saved on their character, or "".</summary>
        public static string ClanOf(Player player) =>
            player != null && player.m_customData.TryGetValue(KeyPlayerClan, out string s) ? s : "";

        /// <summary>
        /// An empty clan on either side never matches, so two players without a clan are not the
        /// same clan. " Wolves" matches "wolves".
        /// </summary>
        public static bool SameClan(string a, string b) =>
            a.Length > 0 && b.Length > 0 && string.Equals(a.Trim(), b.Trim(), System.StringComparison.CurrentCultureIgnoreCase);

        /// <summary>Carried, not worn: it only has to be in the inventory.</summary>
        public static bool HasKey(Player player) =>
            player != null && player.GetInventory().GetAllItems().Any(i => i.m_dropPrefab != null && i.m_dropPrefab.name == KeyItem);

        /// <summary>Shares the chest with a clan, or stops sharing it when the clan is empty.</summary>
        public static void SetClan(Container chest, string clan)
        {
            if (chest == null || chest.m_nview == null || !chest.m_nview.IsValid()) return;
            // Writes to a ZDO are made by its owner, so ownership is claimed before the write.
            chest.m_nview.ClaimOwnership();
            ZDO zdo = chest.m_nview.GetZDO();
            // Stored trimmed, and "" means the chest is not shared.
            zdo.Set(KeyClan, (clan ?? "").Trim());
            // An Echo Chest has to join whatever it is now linked to afresh.
            if (VaultChest.IsVault(zdo)) zdo.Set(VaultChest.KeyJoined, 0);
        }

        public static void AddKey()
        {
            var item = new CustomItem(KeyItem, "Ruby", new ItemConfig
            {
                Name = "Clan Key",
                Description = "Carry it and press Shift+E on a chest you built to share it with your clan.",
                CraftingStation = CraftingStations.Workbench,
                MinStationLevel = 1,
                Amount = 1,
                Requirements = new[]
                {
                    new RequirementConfig("Bronze", 2, 0, true),
                    new RequirementConfig("FineWood", 2, 0, true)
                }
            });
            // The key never stacks.
            if (item.ItemDrop != null) item.ItemDrop.m_itemData.m_shared.m_maxStackSize = 1;
            ItemManager.Instance.AddItem(item);
        }

        /// <summary>
        /// This key and the VaultChest keys name saved ZDO data, so changing a string loses it on
        /// chests already built.
        /// </summary>
        public static readonly int KeyClan = "vh_clan".GetStableHashCode();
    }

    /// <summary>
    /// Lets the chest's creator and members of its clan into a shared chest. Echo Chests are left to their own rules.
    /// </summary>
    [HarmonyPatch(typeof(Container), nameof(Container.CheckAccess))]
    internal static class ClanAccessPatch
    {
        private static void Postfix(Container __instance, long playerID, ref bool __result)
        {
            string clan = ClanChest.ClanOf(__instance);
            // Unshared chests and Echo Chests keep the game's own answer.
            if (clan.Length == 0 || VaultChest.IsVault(__instance)) return;

            // Still the chest's creator, whether or not their clan was named when it was claimed.
            bool creator = __instance.m_nview.GetZDO().GetLong(ZDOVars.s_creator, 0L) == playerID;
            // Replaces the game's result outright. When no player is found, ClanOf gives "" and
            // only the creator check can pass.
            __result = creator || ClanChest.SameClan(clan, ClanChest.ClanOf(Player.GetPlayer(playerID)));
        }
    }

    /// <summary>
    /// Shift-E, on any chest that can be labelled, opens the window instead of the chest.
    /// </summary>
    /// <remarks>
    /// A bare E still opens the chest as before.
    /// </remarks>
    [HarmonyPatch(typeof(Container), nameof(Container.Interact))]
    internal static class ChestWindowInteractPatch
    {
        private static bool Prefix(Container __instance, Humanoid character, bool hold, bool alt, ref bool __result)
        {
            // Returning true runs the game's Interact: hold, a bare E, another character, or a
            // chest that cannot be labelled.
            if (hold || !alt || character != Player.m_localPlayer || !ChestLabel.Labelable(__instance)) return true;

            // Only opens over a chest you would have been allowed into anyway.
            var player = character as Player;
            // For an ordinary chest, CheckAccess includes the clan rule patched above.
            bool allowed = VaultChest.IsVault(__instance) ? VaultRules.CanTake(__instance) : __instance.CheckAccess(player.GetPlayerID());
            if (!allowed) return true;

            ChestWindow.Open(__instance);
            __result = true;
            // Skipping the original keeps the chest shut, and the true result reports the
            // interaction as handled.
            return false;
        }
    }

    [HarmonyPatch(typeof(Container), nameof(Container.GetHoverText))]
    internal static class ClanHoverPatch
    {
        private static void Postfix(Container __instance, ref string __result)
        {
            string clan = ClanChest.ClanOf(__instance);
            if (clan.Length > 0) __result += "\n<color=#b39ddb>Clan chest: " + clan + "</color>";
            if (ChestLabel.Labelable(__instance))
                __result += "\n[<color=yellow><b>Shift+E</b></color>] Label" +
                    (VaultRules.IsBuilder(__instance) && ClanChest.HasKey(Player.m_localPlayer) ? " / clan" : "");
        }
    }
}
