using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace ChestHeim
{
    /// <summary>
    /// The Restock panel beside an open Echo Chest that you can take from: tops up your partial stacks from it.
    /// </summary>
    /// <remarks>
    /// It can be dragged; where it was dropped is saved in PanelOffsetX/PanelOffsetY, and a double click puts it back.
    /// </remarks>
    internal static class VaultPanel
    {
        private static readonly Vector2 Home = new Vector2(110f, -60f);
        private static GameObject _panel;

        public static void Update()
        {
            InventoryGui gui = InventoryGui.instance;
            Container chest = gui != null ? gui.m_currentContainer : null;
            bool show = chest != null && VaultChest.IsVault(chest) && VaultRules.CanTake(chest);
            if (show && _panel == null) Build(gui);
            if (_panel != null && _panel.activeSelf != show) _panel.SetActive(show);
        }

        private static void Build(InventoryGui gui)
        {
            var corner = new Vector2(1f, 1f);
            _panel = GUIManager.Instance.CreateWoodpanel(gui.m_container, corner, corner,
                Home + new Vector2(ChestHeimPlugin.PanelOffsetX.Value, ChestHeimPlugin.PanelOffsetY.Value), 160f, 70f, false);
            var rect = (RectTransform)_panel.transform;

            var middle = new Vector2(0.5f, 0.5f);
            GUIManager.Instance.CreateButton("Restock", _panel.transform, middle, middle, Vector2.zero, 130f, 40f)
                .GetComponent<Button>().onClick.AddListener(Restock);

            var drag = _panel.AddComponent<PanelDrag>();
            drag.Target = rect;
            drag.Moved = delta => rect.anchoredPosition += delta;
            drag.Dropped = () => Save(rect.anchoredPosition - Home);
            drag.Reset = () =>
            {
                rect.anchoredPosition = Home;
                Save(Vector2.zero);
            };
        }

        private static void Save(Vector2 offset)
        {
            ChestHeimPlugin.PanelOffsetX.Value = offset.x;
            ChestHeimPlugin.PanelOffsetY.Value = offset.y;
        }

        /// <summary>Each stack you carry that isn't full takes the same item from the chest, as far as it holds it.</summary>
        private static void Restock()
        {
            Inventory mine = Player.m_localPlayer.GetInventory(), theirs = InventoryGui.instance.m_currentContainer.GetInventory();
            foreach (ItemDrop.ItemData item in mine.GetAllItems())
            {
                int amount = Mathf.Min(item.m_shared.m_maxStackSize - item.m_stack, theirs.CountItems(item.m_shared.m_name));
                if (amount <= 0) continue;
                theirs.RemoveItem(item.m_shared.m_name, amount);
                item.m_stack += amount;
            }
            mine.Changed();
        }
    }
}
