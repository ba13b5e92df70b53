/*
 * Tests the label and clan window opened by Shift+E (Interact with alt true): writing and placing
 * a label, hover text, clan sharing, how the window takes and returns input, and the colour and
 * clan-name parsers. Input goes through the GUI class: setting Pressed or Typed and running one
 * frame lets OnGUI see it, and since field numbering restarts each frame, Typed[0] feeds the first
 * text field drawn, the label text in the main view or the search box while the icon picker is
 * open.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static ChestHeim.Tests.Game;

namespace ChestHeim.Tests
{
    public class LabelTests
    {
        /// <summary>
        /// Frame clears Pressed after OnGUI, so a press lasts exactly one frame.
        /// </summary>
        private static void Press(string button)
        {
            GUI.Pressed = button;
            World.Frame();
        }

        private static void Type(string text)
        {
            // Typed is cleared after each frame, so the text reaches the field in one frame only.
            GUI.Typed[0] = text;
            World.Frame();
        }

        private static Player BootWithChest(out Container chest)
        {
            Player host = Boot();
            chest = Place(Chest, 2f, host);
            return host;
        }

        private static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.001f, actual.ToString());

        [Fact]
        public void TheWindowWritesALabelThatIsDrawnOnTheChosenSide()
        {
            BootWithChest(out Container chest);
            chest.Interact(Player.m_localPlayer, false, true);
            // Stays set until the next frame, which Type runs, so the colour and the label text
            // are filled in the same frame.
            GUI.Typed[1] = "ff8800";
            Type("<color=#ff0000>Ore</color>\nbox");
            // Picking Fine wood and then Bronze checks that a second pick replaces the first.
            Press("Choose icon...");
            Press("Fine wood");
            Press("Choose icon...");
            Type("bron");
            // The search text bron leaves Bronze drawn and hides Wood and Stone.
            Assert.Equal(new[] { "Bronze" }, GUI.Drawn.Intersect(new[] { "Bronze", "Wood", "Stone" }));
            Press("Bronze");
            Press("Save label");
            World.Run(0.6f);

            LabelData saved = ChestLabel.Read(chest);
            Assert.Equal(("<color=#ff0000>Ore</color>\nbox", "Bronze", "ff8800"), (saved.Text, saved.Icon, saved.TextColor));
            var text = chest.GetComponentInChildren<TextMesh>();
            // ff8800 is red 255, green 136, blue 0, which gives 1, 136/255 and 0.
            Assert.Equal(new Color(1f, 136f / 255f, 0f), text.color);
            Assert.Same(ChestLabel.SpriteOf("Bronze"), chest.GetComponentInChildren<SpriteRenderer>().sprite);
            Transform plate = text.transform.parent;
            // The chest mesh from World.Start spans x -0.8 to 0.8, y 0 to 0.9 and z -0.45 to 0.55,
            // so the front plate sits 0.015 ahead of the front face, at 0.42 of the height, its
            // forward axis pointing back into the chest.
            Near(new Vector3(0f, 0.378f, 0.565f), plate.localPosition);
            Near(Vector3.back, plate.localRotation * Vector3.forward);
            // 1.36 is 85% of the chest's 1.6 width.
            Assert.True(text.GetComponent<MeshRenderer>().bounds.size.x <= 1.36f + 0.001f);

            ChestHeimPlugin.LabelSideSetting.Value = LabelSide.Left;
            World.Run(0.6f);
            plate = chest.GetComponentInChildren<TextMesh>().transform.parent;
            // On the left the plate is 0.015 outside the face at x -0.8 and centred in depth
            // (-0.45 to 0.55 gives 0.05), facing +x into the chest.
            Near(new Vector3(-0.815f, 0.378f, 0.05f), plate.localPosition);
            Near(Vector3.right, plate.localRotation * Vector3.forward);

            ChestHeimPlugin.LabelsEnabled.Value = false;
            World.Run(0.6f);
            // Turning labels off removes the TextMesh from the chest.
            Assert.Null(chest.GetComponentInChildren<TextMesh>());
            ChestHeimPlugin.LabelsEnabled.Value = true;
            // The window opened at the start is still open, so Remove label can be pressed;
            // afterwards the data reads empty and hover text begins with the translated chest name
            // again.
            Press("Remove label");
            World.Run(0.6f);
            Assert.Null(chest.GetComponentInChildren<TextMesh>());
            Assert.True(ChestLabel.Read(chest).Empty);
            Assert.StartsWith("Black metal chest\n", chest.GetHoverText());
            ChestWindow.Close();
        }

        [Fact]
        public void HoverShowsTheLabelTheClanAndTheShiftEHint()
        {
            Player host = BootWithChest(out Container chest);
            ChestLabel.Write(chest, new LabelData { Text = "<b>Ore</b>\nbox" });
            ClanChest.SetClan(chest, "Wolves");
            chest.m_name = "Open";
            // The label's tags are stripped and its newline becomes a space in the first hover
            // line; m_name set to Open gives the [E] line.
            Assert.Equal("Ore box\n[E] Open\n<color=#b39ddb>Clan chest: Wolves</color>\n[<color=yellow><b>Shift+E</b></color>] Label",
                chest.GetHoverText());

            host.GetInventory().AddItem(Item(ClanChest.KeyItem), 1);
            // The builder holding a Clan Key sees the clan hint; a guest with a key sees only
            // Label.
            Assert.EndsWith("Label / clan", chest.GetHoverText());
            Guest(2L).GetInventory().AddItem(Item(ClanChest.KeyItem), 1);
            Assert.EndsWith("Label", chest.GetHoverText());
        }

        [Fact]
        public void AKeyCarrierSharesTheirChestWithTheirClan()
        {
            Player host = BootWithChest(out Container chest);
            chest.Interact(host, false, true);
            World.Frame();
            // Without a Clan Key in the inventory no Clan button is drawn.
            Assert.DoesNotContain("Clan", GUI.Drawn);
            ChestWindow.Close();
            host.GetInventory().AddItem(Item(ClanChest.KeyItem), 1);
            chest.Interact(host, false, true);
            Press("Clan");
            // The trailing space is trimmed from both the player's clan and the chest's clan.
            Type("Wolves ");
            Press("Share this chest with my clan");
            Assert.Equal(("Wolves", "Wolves"), (ClanChest.MyClan, ClanChest.ClanOf(chest)));
            Assert.Contains("Clan chest: Wolves", chest.GetHoverText());
            ChestWindow.Close();

            // MyClan becomes wOLVES, a case-only match; this member holds a key but didn't build
            // the chest, and gets the window with no Clan button.
            Player member = Guest(2L, "wOLVES");
            member.GetInventory().AddItem(Item(ClanChest.KeyItem), 1);
            chest.Interact(member, false, true);
            World.Frame();
            Assert.True(ChestWindow.IsOpen);
            Assert.DoesNotContain("Clan", GUI.Drawn);
            ChestWindow.Close();
            Player outsider = Guest(3L);
            Assert.False(chest.CheckAccess(outsider.GetPlayerID()));
            // The host's game asks the asker's clan.
            Player.m_localPlayer = host;
            Assert.False(chest.CheckAccess(outsider.GetPlayerID()));
            // Emptying the local clan leaves the member's access in place, so here the member's
            // clan is not read from MyClan.
            ClanChest.MyClan = "";
            Assert.True(chest.CheckAccess(host.GetPlayerID()) && chest.CheckAccess(member.GetPlayerID()));

            ClanChest.MyClan = "Wolves";
            chest.Interact(host, false, true);
            Press("Clan");
            Press("Stop sharing");
            // Stop sharing leaves the chest's clan as the empty string.
            Assert.Equal("", ClanChest.ClanOf(chest));
            ChestWindow.Close();
        }

        [Fact]
        public void WhileTheWindowIsOpenTheGameTakesNoInputAndItClosesByEscDistanceOrDeath()
        {
            Player host = BootWithChest(out Container chest);
            var controller = host.GetComponent<PlayerController>();
            chest.Interact(host, false, true);
            World.Frame();
            // While the window is open the player and the controller refuse input and the cursor
            // is unlocked.
            Assert.Equal((false, false, CursorLockMode.None), (host.TakeInput(), controller.TakeInput(), Cursor.lockState));

            Press("Choose icon...");
            // The first Escape closes only the icon picker; the window stays open until the
            // second.
            Event.current = new Event { type = EventType.KeyDown, keyCode = KeyCode.Escape };
            World.Frame();
            Assert.True(ChestWindow.IsOpen);
            Event.current = new Event { type = EventType.KeyDown, keyCode = KeyCode.Escape };
            World.Frame();
            World.Frame();
            Assert.Equal((false, true, true, CursorLockMode.Locked), (ChestWindow.IsOpen, host.TakeInput(), controller.TakeInput(), Cursor.lockState));

            chest.Interact(host, false, true);
            // The chest is at x 2, so this puts the player 9.1 away.
            host.transform.localPosition = new Vector3(11.1f, 0f, 0f);
            World.Frame();
            Assert.False(ChestWindow.IsOpen);
            host.transform.localPosition = Vector3.zero;
            chest.Interact(host, false, true);
            host.m_dead = true;
            World.Frame();
            Assert.False(ChestWindow.IsOpen);
        }

        [Fact]
        public void ColoursClanNamesAndAChestOpenedWithoutRights()
        {
            // Six hex digits are accepted with or without #; orange! and empty text give back the
            // fallback passed in.
            Assert.Equal(new Color(1f, 0f, 0f), ChestLabel.ParseColor("#ff0000", Color.white));
            Assert.Equal(new Color(0f, 1f, 0f), ChestLabel.ParseColor("00ff00", Color.white));
            Assert.Equal(Color.black, ChestLabel.ParseColor("orange!", Color.black));
            Assert.Equal(Color.black, ChestLabel.ParseColor("", Color.black));

            // Surrounding spaces and case are ignored, and two empty names don't match, so having
            // no clan doesn't make players clanmates.
            Assert.True(ClanChest.SameClan(" Wolves ", "wOLVES"));
            Assert.False(ClanChest.SameClan("", ""));
            Assert.False(ClanChest.SameClan("Wolves", "Bears"));

            BootWithChest(out Container chest);
            chest.m_privacy = Container.PrivacySetting.Private;
            Player guest = Guest(2L);
            // Interact on a private chest by a non-builder returns true, yet neither the label
            // window nor the container opens.
            Assert.True(chest.Interact(guest, false, true));
            Assert.Equal((false, (Container)null), (ChestWindow.IsOpen, InventoryGui.instance.m_currentContainer));
        }
    }
}
