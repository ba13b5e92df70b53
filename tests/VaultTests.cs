/*
 * Tests Echo Chest access, mirroring between chests, restock and the draggable restock panel. Echo
 * Chests copy their builder's other Echo Chests, or a clan's once linked, and the tests wait for
 * those copies by running frames until a Wood count matches. Items move with Select on the player
 * grid and then the container grid, and with OnTakeAll.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static ChestHeim.Tests.Game;

namespace ChestHeim.Tests
{
    public class VaultTests
    {
        private static InventoryGui Gui => InventoryGui.instance;

        // Runs frames until the chest holds that much Wood: a copy was just made.
        private static void UntilCopied(Container chest, int count)
        {
            // Gives up after 40 frames, 4 seconds of game time, and then fails on the count.
            for (int i = 0; i < 40 && Count(chest, "Wood") != count; i++) World.Frame();
            Assert.Equal(count, Count(chest, "Wood"));
        }

        [Fact]
        public void OthersPutThingsInOnlyTheBuilderTakesThemOut()
        {
            Player host = Boot();
            Container chest = Place(Echo, 2f, host);
            host.GetInventory().AddItem(Item("Wood"), 10);
            chest.Interact(host, false, false);
            Select(Gui.m_playerGrid, host.GetInventory().GetAllItems()[0]);
            Select(Gui.m_containerGrid, chest.GetInventory().GetAllItems()[0]);
            // The stack went in through one select and out through the other, so the builder holds
            // all 10 Wood again.
            Assert.Equal(10, Count(host.GetInventory(), "Wood"));

            Player guest = Guest(2L);
            guest.GetInventory().AddItem(Item("Stone"), 5);
            chest.Interact(guest, false, false);
            Assert.Same(chest, Gui.m_currentContainer);
            Select(Gui.m_playerGrid, guest.GetInventory().GetAllItems()[0]);
            Select(Gui.m_containerGrid, chest.GetInventory().GetAllItems()[0]);
            Gui.OnTakeAll();
            // The guest's 5 Stone stays in the chest through both a select and Take all.
            Assert.Equal((5, 0), (Count(chest, "Stone"), Count(guest.GetInventory(), "Stone")));
        }

        [Fact]
        public void WhoMayOpenAndTakeFollowsBuilderClanAndOthersCanDeposit()
        {
            Player host = Boot();
            Container chest = Place(Echo, 2f, host);
            chest.GetInventory().AddItem(Item("Wood"), 5);
            // With deposits by others off, a stranger opens neither the container with E nor the
            // label window with Shift+E.
            ChestHeimPlugin.OthersCanDeposit.Value = false;
            Player stranger = Guest(2L);
            chest.Interact(stranger, false, false);
            chest.Interact(stranger, false, true);
            Assert.Null(Gui.m_currentContainer);
            Assert.False(ChestWindow.IsOpen);
            Player.m_localPlayer = host;
            Assert.False(chest.CheckAccess(stranger.GetPlayerID()));
            chest.Interact(host, false, false);
            Assert.Same(chest, Gui.m_currentContainer);
            Gui.Hide();

            // A member whose clan differs only in case and spaces may take all 5 Wood and open the
            // label window once the chest is linked to Wolves.
            ClanChest.SetClan(chest, "Wolves");
            Player member = Guest(3L, " wOLVES ");
            chest.Interact(member, false, false);
            Gui.OnTakeAll();
            Assert.Equal(5, Count(member.GetInventory(), "Wood"));
            chest.Interact(member, false, true);
            Assert.True(ChestWindow.IsOpen);
            ChestWindow.Close();
        }

        [Fact]
        public void EchoChestsMirrorTheirBuildersOtherEchoChests()
        {
            Player host = Boot();
            Container first = Place(Echo, 2f, host);
            Container second = Place(Echo, 50f, host);
            first.GetInventory().AddItem(Item("Wood"), 30);
            // The copy reaches a chest placed 48 units away.
            UntilCopied(second, 30);

            World.Frame();
            // Removing 10 from the copy carries back, leaving 20 in both.
            second.GetInventory().RemoveItem("$item_wood", 10);
            UntilCopied(first, 20);

            Container third = Place(Echo, 90f, host);
            third.GetInventory().AddItem(Item("Stone"), 3);
            // The new chest's own 3 Stone is replaced by the builder's shared contents: 20 Wood
            // and no Stone.
            UntilCopied(third, 20);
            Assert.Equal(0, Count(third, "Stone"));
        }

        [Fact]
        public void ClanLinkedEchoChestsMirrorTheClanNotTheBuilder()
        {
            Player host = Boot();
            Container mine = Place(Echo, 2f, host);
            Container linked = Place(Echo, 4f, host);
            Container clans = Place(Echo, 6f, World.Join(2L));
            Container guests = Place(Echo, 8f, World.Join(3L));
            mine.GetInventory().AddItem(Item("Wood"), 7);
            clans.GetInventory().AddItem(Item("Wood"), 40);
            guests.GetInventory().AddItem(Item("Stone"), 9);
            // Chests built by players 2 and 3 are not mirrored into the host's, so linked gets
            // only mine's 7 Wood.
            UntilCopied(linked, 7);

            ClanChest.SetClan(clans, "Wolves");
            // 21 frames, longer than one copy wait, which the timing test places between 1.8 and
            // 2.1 seconds.
            World.Run(2.1f);
            // A different case and a leading space still join Wolves, so linked switches from
            // mine's 7 Wood to clans' 40.
            ClanChest.SetClan(linked, " WOLVES");
            UntilCopied(linked, 40);
            mine.GetInventory().AddItem(Item("Wood"), 1);
            UntilCopied(mine, 8);
            World.Run(2.1f);
            // Linked and clans stay at 40 while mine, unlinked, kept its own 8; guests, neither
            // linked nor the host's, keep their Stone and get no Wood.
            Assert.Equal((40, 40, 9, 0), (Count(linked, "Wood"), Count(clans, "Wood"), Count(guests, "Stone"), Count(guests, "Wood")));
        }

        [Fact]
        public void CopiesWaitForSyncSecondsAndOnlyTheServerCopies()
        {
            Player host = Boot();
            Container first = Place(Echo, 2f, host);
            Container second = Place(Echo, 50f, host);
            first.GetInventory().AddItem(Item("Wood"), 1);
            UntilCopied(second, 1);

            first.GetInventory().AddItem(Item("Wood"), 1);
            World.Run(1.8f);
            // The second Wood has not arrived after 1.8 seconds but has after 2.1.
            Assert.Equal(1, Count(second, "Wood"));
            World.Run(0.3f);
            Assert.Equal(2, Count(second, "Wood"));

            // With m_isServer false no copy happens, even after 4 seconds.
            ZNet.instance.m_isServer = false;
            first.GetInventory().AddItem(Item("Wood"), 1);
            World.Run(4f);
            Assert.Equal(2, Count(second, "Wood"));
        }

        [Fact]
        public void RestockTopsUpPartialStacksFromTheChestAndShowsOnlyForWhoCanTake()
        {
            Player host = Boot();
            Container chest = Place(Echo, 2f, host);
            Container other = Place(Echo, 50f, host);
            chest.GetInventory().AddItem(Item("ArrowWood"), 50);
            chest.GetInventory().AddItem(Item("Wood"), 100);
            chest.GetInventory().AddItem(Item("Stone"), 4);
            host.GetInventory().AddItem(Item("ArrowWood"), 20);
            host.GetInventory().AddItem(Item("Wood"), 10);
            chest.Interact(host, false, false);
            World.Frame();

            // The restock button fills only stacks the player already has: ArrowWood 20 takes all
            // 50 in the chest toward 100 and reaches 70, Wood 10 takes 40 of 100 up to its stack
            // size of 50, and Stone, which the player lacks, stays.
            Gui.m_container.GetComponentInChildren<Button>().onClick.Invoke();
            Assert.Equal((70, 50), (Count(host.GetInventory(), "ArrowWood"), Count(host.GetInventory(), "Wood")));
            Assert.Equal((0, 60, 4), (Count(chest, "ArrowWood"), Count(chest, "Wood"), Count(chest, "Stone")));
            World.Run(2.1f);
            // The chest emptied by restock is copied to the other Echo Chest, which ends with 60
            // Wood.
            Assert.Equal(60, Count(other, "Wood"));

            chest.Interact(Guest(2L), false, false);
            World.Frame();
            // A guest sees no restock button, and neither does the host at a plain black metal
            // chest.
            Assert.Null(Gui.m_container.GetComponentInChildren<Button>());
            Player.m_localPlayer = host;
            Place(Chest, 3f, host).Interact(host, false, false);
            World.Frame();
            Assert.Null(Gui.m_container.GetComponentInChildren<Button>());
        }

        [Fact]
        public void TheRestockPanelIsDraggedDroppedSavedAndPutBack()
        {
            Player host = Boot();
            Container chest = Place(Echo, 2f, host);
            chest.Interact(host, false, false);
            World.Frame();
            var drag = Gui.m_container.GetComponentInChildren<PanelDrag>();
            var rect = (RectTransform)drag.transform;
            Vector2 home = rect.anchoredPosition;

            drag.OnDrag(new PointerEventData(null) { delta = new Vector2(30f, -20f) });
            drag.OnEndDrag(new PointerEventData(null));
            // A drag of (30, -20) is saved to the two offset settings when the drag ends.
            Assert.Equal((30f, -20f), (ChestHeimPlugin.PanelOffsetX.Value, ChestHeimPlugin.PanelOffsetY.Value));
            Gui.Hide();
            World.Frame();
            chest.Interact(host, false, false);
            World.Frame();
            // Reopening places the panel at its home position plus the saved offset.
            Assert.Equal(home + new Vector2(30f, -20f), rect.anchoredPosition);

            // A double click sends the panel home and zeroes both offsets.
            drag.OnPointerClick(new PointerEventData(null) { clickCount = 2 });
            Assert.Equal(home, rect.anchoredPosition);
            Assert.Equal((0f, 0f), (ChestHeimPlugin.PanelOffsetX.Value, ChestHeimPlugin.PanelOffsetY.Value));
        }
    }
}
