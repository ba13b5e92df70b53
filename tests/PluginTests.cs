/*
 * Tests plugin start-up and the content it registers. Loading logs the version, binds settings
 * with their defaults and clamps SyncSeconds, and the plugin's Harmony id owns one patch per patch
 * class until its object is destroyed. SafePatch runs on this test assembly, whose BrokenPatch
 * targets a method Container lacks. The Echo Chest and Clan Key are checked after the
 * vanilla-prefabs event, and again with the base chest prefab removed.
 */
using System.Linq;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;
using Xunit;
using static ChestHeim.Tests.Game;

namespace ChestHeim.Tests
{
    // Found by SafePatch when it is run over this assembly: one can't apply, the other can.
    [HarmonyPatch(typeof(Container), "NoSuchMethod")]
    internal static class BrokenPatch
    {
        private static void Postfix() { }
    }

    [HarmonyPatch(typeof(Container), nameof(Container.GetHoverText))]
    internal static class WorkingPatch
    {
        private static void Postfix(ref string __result) => __result += " (patched)";
    }

    public class PluginTests
    {
        /// <summary>
        /// Counts prefixes and postfixes on every patched method whose owner is the plugin's Guid;
        /// it drops to 0 once the plugin unpatches.
        /// </summary>
        private static int Owned() => Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
            .Sum(p => p.Prefixes.Concat(p.Postfixes).Count(x => x.owner == ChestHeimPlugin.Guid));

        [Fact]
        public void LoadsBindsSettingsAppliesEveryPatchAndUnpatchesOnDestroy()
        {
            World.Start();
            Component plugin = null;
            string log = Log(() => plugin = World.LoadPlugin(typeof(ChestHeimPlugin).Assembly));

            Assert.Contains("ChestHeim 0.5.3 loaded", log);
            Assert.DoesNotContain("Couldn't apply", log);
            Assert.True(ChestHeimPlugin.OthersCanDeposit.Value);
            Assert.Equal(LabelSide.Front, ChestHeimPlugin.LabelSideSetting.Value);
            ChestHeimPlugin.SyncSeconds.Value = 100f;
            // Setting 100 reads back as 30, so the value is clamped.
            Assert.Equal(30f, ChestHeimPlugin.SyncSeconds.Value);
            int patchClasses = typeof(ChestHeimPlugin).Assembly.GetTypes().Count(t => t.IsDefined(typeof(HarmonyPatch), false));
            // The patches owned by the plugin's id must match the number of classes marked
            // HarmonyPatch in its assembly, with no failure logged.
            Assert.Equal(patchClasses, Owned());

            // Destroying the plugin's GameObject must remove all its patches.
            Object.Destroy(plugin.gameObject);
            Assert.Equal(0, Owned());
        }

        [Fact]
        public void SafePatchLogsAClassThatCannotApplyAndAppliesTheRest()
        {
            var harmony = new Harmony("tests.safepatch");
            try
            {
                // The broken class is logged by name and the working postfix is still applied;
                // UnpatchAll in finally removes it, because its " (patched)" suffix would change
                // GetHoverText for later tests.
                string log = Log(() => SafePatch.All(harmony, typeof(BrokenPatch).Assembly, new BepInEx.Logging.ManualLogSource("test")));
                Assert.Contains("Couldn't apply the patch BrokenPatch", log);
                Assert.Contains(Harmony.GetPatchInfo(typeof(Container).GetMethod(nameof(Container.GetHoverText))).Postfixes,
                    p => p.owner == "tests.safepatch");
            }
            finally { harmony.UnpatchAll(harmony.Id); }
        }

        [Fact]
        public void EchoChestIsAHammerPieceClonedFromTheBlackMetalChest()
        {
            Boot();
            var piece = PieceManager.Instance.GetPiece(Echo);
            Assert.Equal(PieceTables.Hammer, piece.PieceTable);
            Assert.Equal(PieceCategories.Furniture, piece.Category);
            Assert.Equal("Echo Chest", piece.Piece.m_name);
            Assert.Equal(new[] { "FineWood 10", "Iron 10", "SurtlingCore 5" },
                piece.Piece.m_resources.Select(r => r.m_resItem.name + " " + r.m_amount));
            var chest = piece.PiecePrefab.GetComponent<Container>();
            // 5 by 10 slots and public, unlike the plain chest it is cloned from.
            Assert.Equal(("Echo Chest", 5, 10, Container.PrivacySetting.Public), (chest.m_name, chest.m_width, chest.m_height, chest.m_privacy));
            // Exactly one Light, counting inactive children too.
            Assert.Single(piece.PiecePrefab.GetComponentsInChildren<Light>(true));

            Color Tint(GameObject prefab) => prefab.GetComponentsInChildren<MeshRenderer>(true)[0].sharedMaterial.color;
            // The clone gets its own tint while the vanilla chest keeps its 0.2 grey, so the
            // shared material was not recoloured.
            Assert.NotEqual(Tint(ZNetScene.instance.GetPrefab(Chest)), Tint(piece.PiecePrefab));
            Assert.Equal(new Color(0.2f, 0.2f, 0.2f), Tint(ZNetScene.instance.GetPrefab(Chest)));
        }

        [Fact]
        public void WithoutTheBasePrefabNothingIsRegisteredAndAnErrorIsLogged()
        {
            World.Start();
            World.LoadPlugin(typeof(ChestHeimPlugin).Assembly);
            // The chest prefab is removed after loading but before the event fires, so there is
            // nothing to clone.
            ZNetScene.instance.m_namedPrefabs.Remove(Chest.GetStableHashCode());

            string log = Log(PrefabManager.InvokeOnVanillaPrefabsAvailable);

            Assert.Contains("Could not create the Echo Chest.", log);
            Assert.Null(PieceManager.Instance.GetPiece(Echo));
            // The Clan Key is missing too, so one failure stops both registrations.
            Assert.Null(ItemManager.Instance.GetItem(ClanChest.KeyItem));
        }

        [Fact]
        public void ClanKeyIsARubyCloneCraftedAtTheWorkbenchOneToAStack()
        {
            Boot();
            var key = ItemManager.Instance.GetItem(ClanChest.KeyItem);
            Recipe recipe = key.Recipe.Recipe;
            Assert.Equal(("Clan Key", 1), (key.ItemDrop.m_itemData.m_shared.m_name, key.ItemDrop.m_itemData.m_shared.m_maxStackSize));
            // Ruby still stacks to 30, so the stack size of 1 is set on the clone only.
            Assert.Equal(30, Item("Ruby").GetComponent<ItemDrop>().m_itemData.m_shared.m_maxStackSize);
            Assert.Equal("$piece_workbench", recipe.m_craftingStation.m_name);
            Assert.Equal(new[] { "Bronze 2", "FineWood 2" }, recipe.m_resources.Select(r => r.m_resItem.name + " " + r.m_amount));
        }
    }
}
