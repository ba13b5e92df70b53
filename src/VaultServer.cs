using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace ChestHeim
{
    /// <summary>
    /// The server copies the contents of the Echo Chest that changed last to the other chests of its group: a
    /// builder's own Echo Chests, or those linked to one clan.
    /// </summary>
    /// <remarks>
    /// It works on the ZDOs, so chests that no player is near follow too; a loaded chest reloads what it is given.
    /// </remarks>
    internal static class VaultServer
    {
        private static float _next;

        public static void Tick()
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer() || Time.time < _next) return;
            _next = Time.time + ChestHeimPlugin.SyncSeconds.Value;

            var chests = new List<ZDO>();
            int index = 0;
            while (!ZDOMan.instance.GetAllZDOsWithPrefabIterative(VaultChest.PrefabName, chests, ref index)) { }

            var groups = new List<List<ZDO>>();
            foreach (ZDO chest in chests)
            {
                List<ZDO> group = groups.Find(g => SameGroup(g[0], chest));
                if (group == null) groups.Add(group = new List<ZDO>());
                group.Add(chest);
            }
            foreach (List<ZDO> group in groups) Mirror(group);
        }

        private static bool SameGroup(ZDO a, ZDO b)
        {
            string clanA = a.GetString(ClanChest.KeyClan, ""), clanB = b.GetString(ClanChest.KeyClan, "");
            if (clanA.Length > 0 || clanB.Length > 0) return ClanChest.SameClan(clanA, clanB);
            return a.GetLong(ZDOVars.s_creator, 0L) == b.GetLong(ZDOVars.s_creator, 0L);
        }

        private static bool Joined(ZDO zdo) => zdo.GetInt(VaultChest.KeyJoined, 0) != 0;
        private static long Stamp(ZDO zdo) => zdo.GetLong(VaultChest.KeyStamp, 0L);

        private static void Mirror(List<ZDO> group)
        {
            // A chest not yet joined is never the source; a group with none joined keeps the first one's contents.
            ZDO source = group.Where(Joined).OrderByDescending(Stamp).FirstOrDefault() ?? group[0];
            string items = source.GetString(ZDOVars.s_items, "");
            long stamp = Stamp(source);
            foreach (ZDO chest in group)
            {
                if (chest == source || Joined(chest) && Stamp(chest) == stamp) continue;
                chest.Set(ZDOVars.s_items, items);
                chest.Set(VaultChest.KeyStamp, stamp);
                chest.Set(VaultChest.KeyJoined, 1);
            }
            if (!Joined(source)) source.Set(VaultChest.KeyJoined, 1);
        }
    }

    /// <summary>Stamps an Echo Chest's contents with the network time whenever the game saves them.</summary>
    [HarmonyPatch(typeof(Container), nameof(Container.Save))]
    internal static class VaultStampPatch
    {
        private static void Postfix(Container __instance)
        {
            if (VaultChest.IsVault(__instance))
                __instance.m_nview.GetZDO().Set(VaultChest.KeyStamp, ZNet.instance.GetTime().Ticks);
        }
    }
}
