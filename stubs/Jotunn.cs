// Stand-in for Jotunn, the modding library: a custom piece or item is a clone of the named
// vanilla prefab (PiecePrefab / ItemDrop null when it is missing), kept inactive as Jotunn keeps
// its prefabs; the managers keep what is added and hand it to the game's ZNetScene and ObjectDB;
// GUIManager builds bare uGUI objects. The host raises OnVanillaPrefabsAvailable.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public string Item;
        public int Amount;
        public bool Recover;

        /// <summary>
        /// amountPerLevel is dropped here; Jotunn keeps it for the requirement's per-level amount.
        /// </summary>
        public RequirementConfig(string item = "", int amount = 1, int amountPerLevel = 0, bool recover = false)
        {
            Item = item; Amount = amount; Recover = recover;
        }

        public Piece.Requirement GetRequirement() => new Piece.Requirement
        {
            m_resItem = ObjectDB.instance.GetItemPrefab(Item)?.GetComponent<ItemDrop>(),
            m_amount = Amount, m_recover = Recover
        };
    }

    public class PieceConfig
    {
        public string Name, Description, PieceTable, Category;
        public RequirementConfig[] Requirements = new RequirementConfig[0];
    }

    public class ItemConfig
    {
        public string Name, Description, CraftingStation;
        public int MinStationLevel = 1, Amount = 1;
        public RequirementConfig[] Requirements = new RequirementConfig[0];
    }

    public static class PieceTables { public const string Hammer = "_HammerPieceTable"; }
    public static class PieceCategories { public const string Furniture = "Furniture"; }
    public static class CraftingStations { public const string Workbench = "piece_workbench"; }
}

namespace Jotunn.Entities
{
    public class CustomPiece
    {
        public GameObject PiecePrefab { get; }
        public Piece Piece { get; }
        public string PieceTable { get; }
        public string Category { get; }

        public CustomPiece(string name, string baseName, PieceConfig pieceConfig)
        {
            GameObject original = ZNetScene.instance.GetPrefab(baseName);
            if (original == null) return;
            PiecePrefab = Managers.PrefabManager.Instance.CreateClonedPrefab(name, original);
            Piece = PiecePrefab.GetComponent<Piece>();
            Piece.m_name = pieceConfig.Name;
            Piece.m_description = pieceConfig.Description;
            Piece.m_resources = pieceConfig.Requirements.Select(r => r.GetRequirement()).ToArray();
            PieceTable = pieceConfig.PieceTable;
            Category = pieceConfig.Category;
        }
    }

    public class CustomRecipe
    {
        public CustomRecipe(Recipe recipe) { Recipe = recipe; }
        public Recipe Recipe { get; }
    }

    public class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public CustomRecipe Recipe { get; }

        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            GameObject original = ObjectDB.instance.GetItemPrefab(basePrefabName);
            if (original == null) return;
            ItemPrefab = Managers.PrefabManager.Instance.CreateClonedPrefab(name, original);
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            ItemDrop.m_itemData.m_shared.m_name = itemConfig.Name;
            ItemDrop.m_itemData.m_shared.m_description = itemConfig.Description;
            Recipe = new CustomRecipe(new Recipe
            {
                m_item = ItemDrop,
                m_amount = itemConfig.Amount,
                m_craftingStation = ZNetScene.instance.GetPrefab(itemConfig.CraftingStation)?.GetComponent<CraftingStation>(),
                m_minStationLevel = itemConfig.MinStationLevel,
                m_resources = itemConfig.Requirements.Select(r => r.GetRequirement()).ToArray()
            });
        }
    }
}

namespace Jotunn.Managers
{
    public class PrefabManager
    {
        public static PrefabManager Instance { get; internal set; } = new PrefabManager();
        public static event Action OnVanillaPrefabsAvailable;
        private GameObject _container;

        /// <summary>The host's part: the game's prefabs exist now.</summary>
        public static void InvokeOnVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();
        internal static void Reset() => OnVanillaPrefabsAvailable = null;

        public GameObject CreateClonedPrefab(string name, GameObject prefab)
        {
            if (_container == null)
            {
                _container = new GameObject("Prefabs");
                _container.SetActive(false);
            }
            GameObject clone = UnityEngine.Object.Instantiate(prefab, _container.transform);
            clone.name = name;
            return clone;
        }
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; internal set; } = new PieceManager();
        private readonly Dictionary<string, CustomPiece> _pieces = new Dictionary<string, CustomPiece>();

        public bool AddPiece(CustomPiece customPiece)
        {
            _pieces[customPiece.PiecePrefab.name] = customPiece;
            // Goes straight into ZNetScene; Jotunn also adds the piece to its piece table so the
            // hammer can build it.
            ZNetScene.instance.m_namedPrefabs[customPiece.PiecePrefab.name.GetStableHashCode()] = customPiece.PiecePrefab;
            return true;
        }

        public CustomPiece GetPiece(string pieceName) => _pieces.TryGetValue(pieceName, out CustomPiece p) ? p : null;
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; internal set; } = new ItemManager();
        private readonly Dictionary<string, CustomItem> _items = new Dictionary<string, CustomItem>();

        public bool AddItem(CustomItem customItem)
        {
            _items[customItem.ItemPrefab.name] = customItem;
            ObjectDB.instance.m_items.Add(customItem.ItemPrefab);
            ObjectDB.instance.m_recipes.Add(customItem.Recipe.Recipe);
            ZNetScene.instance.m_namedPrefabs[customItem.ItemPrefab.name.GetStableHashCode()] = customItem.ItemPrefab;
            return true;
        }

        public CustomItem GetItem(string itemName) => _items.TryGetValue(itemName, out CustomItem i) ? i : null;
    }

    public class GUIManager
    {
        public static GUIManager Instance { get; } = new GUIManager();
        public Font AveriaSerifBold { get; } = new Font { name = "AveriaSerifLibre-Bold" };

        public GameObject CreateWoodpanel(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position,
            float width = 0f, float height = 0f, bool draggable = true) => Create("Woodpanel", parent, position);

        public GameObject CreateButton(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position,
            float width = 0f, float height = 0f) => Create(text, parent, position, typeof(Button));

        private static GameObject Create(string name, Transform parent, Vector2 position, params Type[] components)
        {
            var go = new GameObject(name, components.Append(typeof(RectTransform)).ToArray());
            go.transform.SetParent(parent, false);
            ((RectTransform)go.transform).anchoredPosition = position;
            return go;
        }
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod }
    public enum VersionStrictness { Minor }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        /// <summary>
        /// Does nothing here; Jotunn checks on connecting that both sides have the mod in a
        /// compatible version.
        /// </summary>
        public NetworkCompatibilityAttribute(CompatibilityLevel enforce, VersionStrictness strictness) { }
    }
}
