// Stand-in for the game's own types that the mod uses, in the global namespace as the game has
// them, with its private members public as in the publicised assemblies the mod is built against.
// Plain: a Container saves its inventory as text in its ZDO and loads it when that text changed;
// the player hosts the world, so ZNet is the server; ownership is always this game's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public static class StringExtensionMethods
{
    // FNV-1a: the same number for the same string in every run.
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            // The game's own GetStableHashCode uses a different, two-accumulator formula, so
            // hashes here do not match the game's.
            uint hash = 2166136261;
            foreach (char c in str) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }
    }
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject)
    {
        string name = gameObject.name;
        int cut = name.IndexOfAny(new[] { '(', ' ' });
        return cut < 0 ? name : name.Substring(0, cut);
    }
}

public class Localization
{
    public static Localization instance;
    public readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => m_translations.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
}

public class ZNet
{
    public static ZNet instance;
    public bool m_isServer = true;
    public bool IsServer() => m_isServer;
    /// <summary>
    /// The game returns the synchronised network time; here it is Time.time seconds after a fixed
    /// start.
    /// </summary>
    public DateTime GetTime() => new DateTime(2026, 1, 1).AddSeconds(Time.time);
}

public static class ZDOVars
{
    public static readonly int s_items = "items".GetStableHashCode();
    public static readonly int s_creator = "creator".GetStableHashCode();
}

public class ZDO
{
    private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
    private readonly int m_prefab;

    public ZDO(int prefab) { m_prefab = prefab; }
    public int GetPrefab() => m_prefab;

    private T Get<T>(int hash, T defaultValue) => m_values.TryGetValue(hash, out object v) && v is T t ? t : defaultValue;
    public string GetString(int hash, string defaultValue = "") => Get(hash, defaultValue);
    public int GetInt(int hash, int defaultValue = 0) => Get(hash, defaultValue);
    public long GetLong(int hash, long defaultValue = 0L) => Get(hash, defaultValue);
    public void Set(int hash, string value) => m_values[hash] = value;
    public void Set(int hash, int value) => m_values[hash] = value;
    public void Set(int hash, long value) => m_values[hash] = value;
}

public class ZDOMan
{
    public static ZDOMan instance;
    private readonly List<ZDO> m_objects = new List<ZDO>();

    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        var zdo = new ZDO(prefabHash);
        m_objects.Add(zdo);
        return zdo;
    }

    // All at once here, so it is done after one call.
    public bool GetAllZDOsWithPrefabIterative(string prefab, List<ZDO> zdos, ref int index)
    {
        int hash = prefab.GetStableHashCode();
        zdos.AddRange(m_objects.Where(z => z.GetPrefab() == hash));
        index = m_objects.Count;
        return true;
    }
}

public class ZNetView : MonoBehaviour
{
    [NonSerialized] public ZDO m_zdo;

    private void Awake() =>
        m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, Utils.GetPrefabName(gameObject).GetStableHashCode());

    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
    public void ClaimOwnership() { }
}

public class ZNetScene
{
    public static ZNetScene instance;
    public readonly Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    public GameObject GetPrefab(string name) => m_namedPrefabs.TryGetValue(name.GetStableHashCode(), out GameObject p) ? p : null;
}

public class ObjectDB
{
    public static ObjectDB instance;
    public readonly List<GameObject> m_items = new List<GameObject>();
    public readonly List<Recipe> m_recipes = new List<Recipe>();

    public GameObject GetItemPrefab(string name) => m_items.Find(i => i.name == name);
}

public class Recipe
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [Serializable]
    public class ItemData
    {
        public int m_stack = 1;
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;

        public ItemData Clone() => (ItemData)MemberwiseClone();

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public int m_maxStackSize = 1;
            public Sprite[] m_icons = new Sprite[0];
        }
    }
}

public class Piece : MonoBehaviour
{
    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public Requirement[] m_resources = new Requirement[0];

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public bool m_recover = true;
    }

    public void SetCreator(long uid) => GetComponent<ZNetView>().GetZDO().Set(ZDOVars.s_creator, uid);
    public long GetCreator() => GetComponent<ZNetView>().GetZDO().GetLong(ZDOVars.s_creator);
}

// Items in stacks of at most their stack size; kept as text, "prefab:count;…".
public class Inventory
{
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public Action m_onChanged;

    /// <summary>
    /// Name, background and size are ignored: this inventory has no grid and no limit, so AddItem
    /// always returns true, while the game's w by h inventory refuses items that no longer fit.
    /// </summary>
    public Inventory(string name, Sprite bkg, int w, int h) { }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public int CountItems(string name) => m_inventory.Where(i => i.m_shared.m_name == name).Sum(i => i.m_stack);
    public void Changed() => m_onChanged?.Invoke();

    public bool AddItem(GameObject prefab, int amount)
    {
        Put(prefab, amount);
        Changed();
        return true;
    }

    // Fills the partial stacks of the same item first, then opens new ones.
    private void Put(GameObject prefab, int amount)
    {
        ItemDrop.ItemData template = prefab.GetComponent<ItemDrop>().m_itemData;
        int max = template.m_shared.m_maxStackSize;
        foreach (ItemDrop.ItemData item in m_inventory.Where(i => i.m_shared.m_name == template.m_shared.m_name))
        {
            int n = Math.Max(0, Math.Min(amount, max - item.m_stack));
            item.m_stack += n;
            amount -= n;
        }
        for (; amount > 0; amount -= max)
        {
            ItemDrop.ItemData item = template.Clone();
            item.m_dropPrefab = prefab;
            item.m_stack = Math.Min(amount, max);
            m_inventory.Add(item);
        }
    }

    public void RemoveItem(string name, int amount)
    {
        foreach (ItemDrop.ItemData item in m_inventory.Where(i => i.m_shared.m_name == name).ToArray())
        {
            int n = Math.Min(amount, item.m_stack);
            item.m_stack -= n;
            amount -= n;
            if (item.m_stack == 0) m_inventory.Remove(item);
        }
        Changed();
    }

    public void MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item)
    {
        fromInventory.m_inventory.Remove(item);
        Put(item.m_dropPrefab, item.m_stack);
        fromInventory.Changed();
        Changed();
    }

    public void MoveAll(Inventory fromInventory)
    {
        foreach (ItemDrop.ItemData item in fromInventory.m_inventory.ToArray()) MoveItemToThis(fromInventory, item);
    }

    public string Save() => string.Join(";", m_inventory.Select(i => i.m_dropPrefab.name + ":" + i.m_stack));

    public void Load(string data)
    {
        m_inventory.Clear();
        foreach (string[] entry in data.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(e => e.Split(':')))
            Put(ObjectDB.instance.GetItemPrefab(entry[0]), int.Parse(entry[1]));
    }
}

public class Container : MonoBehaviour
{
    public enum PrivacySetting { Private, Public }

    public string m_name = "Chest";
    public int m_width = 3, m_height = 2;
    public PrivacySetting m_privacy = PrivacySetting.Public;
    public bool m_autoDestroyEmpty, m_checkGuardStone;
    [NonSerialized] public ZNetView m_nview;
    [NonSerialized] public Inventory m_inventory;
    private string m_lastDataString;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_inventory = new Inventory(m_name, null, m_width, m_height) { m_onChanged = Save };
        Load();
    }

    private void Update() => Load();

    public Inventory GetInventory() => m_inventory;

    public void Save()
    {
        m_lastDataString = m_inventory.Save();
        m_nview.GetZDO().Set(ZDOVars.s_items, m_lastDataString);
    }

    public void Load()
    {
        string data = m_nview.GetZDO().GetString(ZDOVars.s_items);
        if (data == m_lastDataString) return;
        m_lastDataString = data;
        m_inventory.Load(data);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CheckAccess(long playerID) =>
        m_privacy == PrivacySetting.Public || GetComponent<Piece>().GetCreator() == playerID;

    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold) return false;
        if (CheckAccess(((Player)character).GetPlayerID())) InventoryGui.instance.Show(this);
        return true;
    }

    public string GetHoverText() => Localization.instance.Localize(m_name) + "\n[E] Open";
}

public class Humanoid : MonoBehaviour
{
    [NonSerialized] public Inventory m_inventory;
    public bool m_dead;

    private void Awake() => m_inventory = new Inventory("Inventory", null, 8, 4);

    public Inventory GetInventory() => m_inventory;
    public bool IsDead() => m_dead;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public long m_playerID;

    public long GetPlayerID() => m_playerID;
    public static Player GetPlayer(long playerID) => MonoBehaviour.Live.OfType<Player>().FirstOrDefault(p => p.m_playerID == playerID);

    /// <summary>
    /// Always true here; in the game it is false while a menu, chat or console takes the keys.
    /// </summary>
    public bool TakeInput() => true;
}

public class PlayerController : MonoBehaviour
{
    public bool TakeInput() => true;
}

public class GameCamera : MonoBehaviour
{
    private void Update() => UpdateMouseCapture();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateMouseCapture()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
}

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
}

public class InventoryGrid : MonoBehaviour
{
    public enum Modifier { Select }
}

// The inventory screen: a selected item goes to the other side.
public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public Container m_currentContainer;
    public InventoryGrid m_playerGrid, m_containerGrid;
    public RectTransform m_container;

    private void Awake()
    {
        instance = this;
        m_playerGrid = Child("Player").AddComponent<InventoryGrid>();
        m_container = (RectTransform)Child("Container").transform;
        m_containerGrid = Child("ContainerGrid").AddComponent<InventoryGrid>();
        m_containerGrid.transform.SetParent(m_container, false);
    }

    private GameObject Child(string name)
    {
        var child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(transform, false);
        return child;
    }

    public void Show(Container container) => m_currentContainer = container;
    public void Hide() => m_currentContainer = null;

    public void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
    {
        Inventory player = Player.m_localPlayer.GetInventory(), chest = m_currentContainer.GetInventory();
        if (grid == m_containerGrid) player.MoveItemToThis(chest, item);
        else chest.MoveItemToThis(player, item);
    }

    public void OnTakeAll() => Player.m_localPlayer.GetInventory().MoveAll(m_currentContainer.GetInventory());
}
