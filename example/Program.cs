// The start: does the host's part (the stand-in game, BepInEx loading the plugin, Jotunn's
// prefabs) and plays a short session that shows ChestHeim's jobs.
using System;
using System.Linq;
using ChestHeim;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

Player host = World.Start();
World.LoadPlugin(typeof(ChestHeimPlugin).Assembly);
// Raised only after LoadPlugin, because the event reaches only the handlers already subscribed
// when it fires.
PrefabManager.InvokeOnVanillaPrefabsAvailable();
GameObject Item(string name) => ObjectDB.instance.GetItemPrefab(name);
string Holds(Inventory inventory) =>
    string.Join(", ", inventory.GetAllItems().Select(i => i.m_stack + " " + Localization.instance.Localize(i.m_shared.m_name)));

Console.WriteLine("1. The host builds two Echo Chests, 40 m apart, and puts 80 Wood into the first.");
Container first = World.Place("ChestHeim_EchoChest", new Vector3(2f, 0f, 0f), host);
Container second = World.Place("ChestHeim_EchoChest", new Vector3(40f, 0f, 0f), host);
World.Frame();
first.GetInventory().AddItem(Item("Wood"), 80);
// Leaves time for VaultServer.Tick to run on the host, which counts as the server, and mirror the
// first chest's items into the second.
World.Run(2.5f);
Console.WriteLine("   After 2.5 s the second holds: " + Holds(second.GetInventory()));

Console.WriteLine("2. A guest opens the first, puts 5 Stone in and tries to take the Wood out.");
// The guest becomes the local player, because InventoryGui and VaultRules act for
// Player.m_localPlayer.
Player guest = Player.m_localPlayer = World.Join(2L);
guest.transform.localPosition = new Vector3(1f, 0f, 0f);
guest.GetInventory().AddItem(Item("Stone"), 5);
first.Interact(guest, false, false);
InventoryGui gui = InventoryGui.instance;
// Stone comes from the player grid, so VaultTakePatch lets it into the chest. The next two calls,
// taking the Wood and taking all, are refused because the guest can't take from this chest.
gui.OnSelectedItem(gui.m_playerGrid, guest.GetInventory().GetAllItems()[0], new Vector2i(0, 0), InventoryGrid.Modifier.Select);
gui.OnSelectedItem(gui.m_containerGrid, first.GetInventory().GetAllItems()[0], new Vector2i(0, 0), InventoryGrid.Modifier.Select);
gui.OnTakeAll();
Console.WriteLine("   The chest holds: " + Holds(first.GetInventory()) + "; the guest carries: [" + Holds(guest.GetInventory()) + "]");
gui.Hide();
// Back to the host before the timed run and Restock, both of which read Player.m_localPlayer.
Player.m_localPlayer = host;
World.Run(2.5f);

Console.WriteLine("3. The host, carrying 10 Wood, opens the second and presses Restock.");
host.GetInventory().AddItem(Item("Wood"), 10);
second.Interact(host, false, false);
World.Frame();
// The Button under m_container is the one VaultPanel.Build adds, with Restock as its click
// listener.
gui.m_container.GetComponentInChildren<Button>().onClick.Invoke();
Console.WriteLine("   The host carries: " + Holds(host.GetInventory()) + "; the chest keeps: " + Holds(second.GetInventory()));
gui.Hide();
World.Run(2.5f);
// Restock's RemoveItem saves the second chest, and VaultStampPatch stamps it with a newer time, so
// the server now copies from it to the first.
Console.WriteLine("   And the first chest follows: " + Holds(first.GetInventory()));

Console.WriteLine("4. Shift+E on the first chest: the host writes a label and saves it.");
first.Interact(host, false, true);
World.Frame();
GUI.Typed[0] = "<color=#ffcc00>Spare</color> wood";
World.Frame();
GUI.Pressed = "Save label";
World.Frame();
Console.WriteLine("   The window said: " + GUI.Drawn.Last(d => d.Length > 0 && !d.StartsWith("Close")));
GUI.Pressed = "Close (Esc)";
World.Run(0.6f);
TextMesh label = first.GetComponentInChildren<TextMesh>();
Console.WriteLine("   A plate reads \"" + label.text + "\" at " + label.transform.parent.localPosition + " on the chest's front.");
Console.WriteLine("   Hover text: " + first.GetHoverText().Replace("\n", " | "));
