/*
 * Helpers for the test classes: Boot starts the world, loads the plugin and then raises the
 * vanilla-prefabs event, in that order; the rest place pieces on the x axis, count items, switch
 * the local player and capture console output.
 */
using System;
using System.IO;
using System.Linq;
using ChestHeim;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

// The stand-in game is one world with static state, as the real one is: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChestHeim.Tests
{
    internal static class Game
    {
        public const string Echo = "ChestHeim_EchoChest";
        public const string Chest = "piece_chest_blackmetal";

        // A new world, the plugin loaded and the game's prefabs out: returns the host.
        public static Player Boot()
        {
            Player host = World.Start();
            World.LoadPlugin(typeof(ChestHeimPlugin).Assembly);
            PrefabManager.InvokeOnVanillaPrefabsAvailable();
            return host;
        }

        public static Container Place(string prefab, float x, Player builder) => World.Place(prefab, new Vector3(x, 0f, 0f), builder);

        public static GameObject Item(string prefab) => ObjectDB.instance.GetItemPrefab(prefab);

        /// <summary>
        /// Sums stack sizes over every slot whose drop prefab has that name, so stacks of 50 and 30
        /// Wood count as 80.
        /// </summary>
        public static int Count(Inventory inventory, string prefab) =>
            inventory.GetAllItems().Where(i => i.m_dropPrefab.name == prefab).Sum(i => i.m_stack);

        public static int Count(Container chest, string prefab) => Count(chest.GetInventory(), prefab);

        public static Player Guest(long id, string clan = null)
        {
            // The guest becomes the local player, so later hover text and interaction run as them;
            // with no clan given, MyClan keeps its old value.
            Player guest = Player.m_localPlayer = World.Join(id);
            if (clan != null) ClanChest.MyClan = clan;
            return guest;
        }

        public static void Select(InventoryGrid grid, ItemDrop.ItemData item) =>
            InventoryGui.instance.OnSelectedItem(grid, item, new Vector2i(0, 0), InventoryGrid.Modifier.Select);

        public static string Log(Action action)
        {
            TextWriter was = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            // Console output is restored in finally, so a failing action doesn't leave later tests
            // writing into this buffer.
            try { action(); }
            finally { Console.SetOut(was); }
            return log.ToString();
        }
    }
}
