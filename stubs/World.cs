// The host's part, shared by the example and the tests: starts the stand-in world (the player
// hosts it) with the vanilla prefabs the mod names, loads a plugin as BepInEx does, places a piece
// as a player does, and runs frames.
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using Jotunn.Managers;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Start destroys every object, replaces the static managers and singletons, then builds inactive
/// item, workbench and chest prefabs under a hidden parent; Join, LoadPlugin and Place act on that
/// world, and Frame advances time and sends Update and then OnGUI to every live, active behaviour,
/// clearing the GUI class's pressed and typed input afterwards.
/// </summary>
public static class World
{
    // Prefab, name key, name, stack size.
    private const string Items = "Wood,item_wood,Wood,50;FineWood,item_finewood,Fine wood,50;Stone,item_stone,Stone,50;" +
        "Bronze,item_bronze,Bronze,50;Iron,item_iron,Iron,30;SurtlingCore,item_surtlingcore,Surtling core,50;" +
        "ArrowWood,item_arrow_wood,Wood arrow,100;Ruby,item_ruby,Ruby,30";

    // Ends the world before it; the new one's host is returned.
    public static Player Start()
    {
        foreach (GameObject go in GameObject.All.ToArray()) Object.Destroy(go);
        PrefabManager.Reset();
        PieceManager.Instance = new PieceManager();
        ItemManager.Instance = new ItemManager();
        ZNet.instance = new ZNet();
        ZDOMan.instance = new ZDOMan();
        ZNetScene.instance = new ZNetScene();
        ObjectDB.instance = new ObjectDB();
        Localization.instance = new Localization();
        Localization.instance.m_translations["piece_chest_blackmetal"] = "Black metal chest";

        var vanilla = new GameObject("Vanilla");
        vanilla.SetActive(false);
        foreach (string[] item in Items.Split(';').Select(i => i.Split(',')))
        {
            GameObject prefab = Prefab(vanilla, item[0], typeof(ItemDrop));
            ItemDrop.ItemData.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = "$" + item[1];
            shared.m_maxStackSize = int.Parse(item[3]);
            shared.m_icons = new[] { Icon() };
            Localization.instance.m_translations[item[1]] = item[2];
            ObjectDB.instance.m_items.Add(prefab);
        }
        Prefab(vanilla, "piece_workbench", typeof(Piece), typeof(CraftingStation)).GetComponent<CraftingStation>().m_name = "$piece_workbench";

        GameObject chest = Prefab(vanilla, "piece_chest_blackmetal", typeof(ZNetView), typeof(Piece), typeof(Container));
        chest.GetComponent<Piece>().m_icon = Icon();
        chest.GetComponent<Container>().m_name = "$piece_chest_blackmetal";
        var model = new GameObject("model", typeof(MeshFilter), typeof(MeshRenderer));
        model.transform.SetParent(chest.transform, false);
        // 1.6 wide, 0.9 high, 1 deep, its front a little ahead of its origin.
        model.GetComponent<MeshFilter>().sharedMesh = new Mesh
        {
            vertices = Enumerable.Range(0, 8).Select(i => new Vector3((i & 1) * 1.6f - 0.8f, (i >> 1 & 1) * 0.9f, (i >> 2 & 1) - 0.45f)).ToArray()
        };
        model.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { color = new Color(0.2f, 0.2f, 0.2f) };

        new GameObject("GameCamera", typeof(GameCamera));
        new GameObject("InventoryGui", typeof(RectTransform), typeof(InventoryGui));
        return Player.m_localPlayer = Join(1L);
    }

    private static GameObject Prefab(GameObject parent, string name, params Type[] components)
    {
        var prefab = new GameObject(name, components);
        prefab.transform.SetParent(parent.transform, false);
        ZNetScene.instance.m_namedPrefabs[name.GetStableHashCode()] = prefab;
        return prefab;
    }

    private static Sprite Icon() => Sprite.Create(new Texture2D(64, 64), new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));

    // Whose game it is, is Player.m_localPlayer.
    public static Player Join(long playerID)
    {
        var player = new GameObject("Player", typeof(Player), typeof(PlayerController)).GetComponent<Player>();
        player.m_playerID = playerID;
        return player;
    }

    public static BaseUnityPlugin LoadPlugin(Assembly assembly)
    {
        Type type = assembly.GetTypes().First(t => t.IsDefined(typeof(BepInPlugin)));
        return (BaseUnityPlugin)new GameObject("BepInEx_Manager").AddComponent(type);
    }

    public static Container Place(string prefab, Vector3 position, Player builder)
    {
        GameObject piece = Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), position, Quaternion.identity);
        piece.GetComponent<Piece>().SetCreator(builder.GetPlayerID());
        return piece.GetComponent<Container>();
    }

    public static void Frame(float seconds = 0.1f)
    {
        Time.time += seconds;
        Time.deltaTime = seconds;
        Send("Update");
        GUI.Drawn.Clear();
        GUI.fields = 0;
        // OnGUI is sent once per frame here, unlike Unity, which calls it several times a frame
        // for layout, repaint and each input event.
        Send("OnGUI");
        GUI.Pressed = null;
        GUI.Typed.Clear();
        Event.current = new Event();
    }

    public static void Run(float seconds)
    {
        for (float t = 0f; t < seconds - 0.001f; t += 0.1f) Frame();
    }

    private static void Send(string message)
    {
        foreach (MonoBehaviour b in MonoBehaviour.Live.ToArray())
            if (!b.destroyed && b.gameObject.activeInHierarchy) Object.Send(b, message);
    }
}
