/*
 * Turns a copy of the game's chest prefab into the Echo Chest: a 5 by 10 public container, tinted
 * materials and a point light. It also holds the hashed ZDO keys used for echo state and
 * recognises an Echo Chest by its prefab hash.
 */
using UnityEngine;

namespace ChestHeim
{
    /// <summary>
    /// The Echo Chest: a tinted, glowing chest that can be linked with other Echo Chests.
    /// </summary>
    internal static class VaultChest
    {
        public const string PrefabName = "ChestHeim_EchoChest";
        public static readonly int PrefabHash = PrefabName.GetStableHashCode();

        /// <summary>
        /// Keys are stable hashes of fixed names, so every client reads the same ZDO entries.
        /// </summary>
        public static readonly int KeyJoined = "vh_joined".GetStableHashCode();
        public static readonly int KeyStamp = "vh_stamp".GetStableHashCode();
        public static readonly int KeyCount = "vh_count".GetStableHashCode();
        public static readonly int KeyBusy = "vh_busy".GetStableHashCode();

        public static bool IsVault(ZDO zdo) => zdo != null && zdo.GetPrefab() == PrefabHash;

        public static bool IsVault(Container container) =>
            container != null && container.m_nview != null && container.m_nview.IsValid() && IsVault(container.m_nview.GetZDO());

        public static void Customise(GameObject prefab)
        {
            var container = prefab.GetComponent<Container>();
            if (container != null)
            {
                container.m_name = "Echo Chest";
                // 5 by 10 gives 50 slots.
                container.m_width = 5;
                container.m_height = 10;
                container.m_privacy = Container.PrivacySetting.Public;
                container.m_autoDestroyEmpty = false;
                container.m_checkGuardStone = false;
            }

            // The game's chest shape with its colour changed, so it is recognisable as a chest.
            Color tint = new Color(0.55f, 0.40f, 1.00f);
            foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
            {
                Material[] materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                {
                    if (materials[i] == null || !materials[i].HasProperty("_Color")) continue;
                    // A new material is made so the game's own chest, which shares the original,
                    // keeps its colour.
                    var copy = new Material(materials[i]) { name = materials[i].name + "_Vault" };
                    // Each colour moves 55% of the way toward the purple tint.
                    copy.color = Color.Lerp(copy.color, tint, 0.55f);
                    materials[i] = copy;
                }
                // sharedMaterials returns a copy of the array, so the edited array has to be
                // assigned back.
                renderer.sharedMaterials = materials;
            }

            var glow = new GameObject("VaultGlow");
            glow.transform.SetParent(prefab.transform, false);
            // Hangs 0.6 units above the chest's origin, with no shadows and a 3-unit range.
            glow.transform.localPosition = new Vector3(0f, 0.6f, 0f);
            var light = glow.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = new Color(0.6f, 0.45f, 1.0f);
            light.range = 3.0f;
            light.intensity = 0.7f;
            light.shadows = LightShadows.None;
        }
    }
}
