/*
 * Stores a chest's label in four string fields of the chest's network object and provides the
 * helpers that the hover text patch and the 3D label view use. Labelable is the gate for Write and
 * for both of those callers: the chest needs a valid net view, a Piece component and "chest"
 * somewhere in its prefab name. Write claims ownership before setting the fields, so this client's
 * values are the ones shared. SpriteOf and NameOf turn a prefab name into an icon or a display
 * name, looking first among items; SpriteOf then tries pieces and keeps every sprite it finds in a
 * cache.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace ChestHeim
{
    /// <summary>
    /// A plain copy of the four stored fields, where a missing field reads as an empty string.
    /// </summary>
    internal struct LabelData
    {
        public string Text;
        public string Icon;
        public string TextColor;
        public string IconColor;

        /// <summary>
        /// Colours alone don't count, so a label with neither text nor icon is treated as having no
        /// label.
        /// </summary>
        public bool Empty => string.IsNullOrEmpty(Text) && string.IsNullOrEmpty(Icon);

        /// <summary>
        /// Joins the four fields with "|" so one string comparison can tell whether anything
        /// changed. For example, text "Ore" with no icon or colours gives "Ore|||".
        /// </summary>
        public string Signature => Text + "|" + Icon + "|" + TextColor + "|" + IconColor;
    }

    internal static class ChestLabel
    {
        /// <summary>
        /// GetStableHashCode gives the same int on every machine, so all clients read and write the
        /// same ZDO fields.
        /// </summary>
        private static readonly int KeyText = "ch_ltext".GetStableHashCode();
        private static readonly int KeyIcon = "ch_licon".GetStableHashCode();
        private static readonly int KeyTextColor = "ch_lcolor".GetStableHashCode();
        private static readonly int KeyIconColor = "ch_licolor".GetStableHashCode();

        /// <summary>
        /// Keyed by prefab name; only sprites that were found are stored.
        /// </summary>
        private static readonly Dictionary<string, Sprite> Sprites = new Dictionary<string, Sprite>();

        public static bool Labelable(Container chest)
        {
            // The name test ignores case, so any piece whose prefab name contains "chest"
            // qualifies.
            return chest != null &&
                   chest.m_nview != null &&
                   chest.m_nview.IsValid() &&
                   chest.GetComponent<Piece>() != null &&
                   Utils.GetPrefabName(chest.gameObject).ToLowerInvariant().Contains("chest");
        }

        public static LabelData Read(Container chest)
        {
            // Doesn't call Labelable itself, so callers must have checked that the net view is
            // valid.
            var zdo = chest.m_nview.GetZDO();
            return new LabelData
            {
                Text = zdo.GetString(KeyText, ""),
                Icon = zdo.GetString(KeyIcon, ""),
                TextColor = zdo.GetString(KeyTextColor, ""),
                IconColor = zdo.GetString(KeyIconColor, "")
            };
        }

        public static void Write(Container chest, LabelData data)
        {
            if (!Labelable(chest))
                return;

            // Taking ownership of the network object first makes this client's values the ones
            // kept and sent to others.
            chest.m_nview.ClaimOwnership();
            var zdo = chest.m_nview.GetZDO();
            // A null field is stored as "", which Read returns as an empty string.
            zdo.Set(KeyText, data.Text ?? "");
            zdo.Set(KeyIcon, data.Icon ?? "");
            zdo.Set(KeyTextColor, data.TextColor ?? "");
            zdo.Set(KeyIconColor, data.IconColor ?? "");
        }

        public static Color ParseColor(string hex, Color fallback)
        {
            if (string.IsNullOrEmpty(hex) ||
                !ColorUtility.TryParseHtmlString(hex.StartsWith("#") ? hex : "#" + hex, out var color))
                return fallback;
            return color;
        }

        /// <summary>The label text with rich-text tags stripped.</summary>
        public static string Plain(string text)
        {
            // Removes everything from a "<" to the next ">", so "<color=red>Ore</color>" becomes
            // "Ore".
            return Regex.Replace(text ?? "", "<[^>]+>", "");
        }

        /// <summary>The icon of an item or piece prefab, cached once found.</summary>
        public static Sprite SpriteOf(string prefab)
        {
            if (string.IsNullOrEmpty(prefab))
                return null;

            // A cached sprite that Unity has since destroyed compares equal to null and is looked
            // up again.
            if (Sprites.TryGetValue(prefab, out var cached) && cached != null)
                return cached;

            Sprite sprite = null;

            // Item prefabs are searched first, using the first of the item's icons.
            var itemPrefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            var drop = itemPrefab != null ? itemPrefab.GetComponent<ItemDrop>() : null;
            if (drop != null && drop.m_itemData.m_shared.m_icons != null && drop.m_itemData.m_shared.m_icons.Length != 0)
                sprite = drop.m_itemData.m_shared.m_icons[0];

            // If the name isn't an item with an icon, the icon of a piece prefab with that name is
            // used.
            if (sprite == null && ZNetScene.instance != null)
            {
                var scenePrefab = ZNetScene.instance.GetPrefab(prefab);
                var piece = scenePrefab != null ? scenePrefab.GetComponent<Piece>() : null;
                if (piece != null)
                    sprite = piece.m_icon;
            }

            // A name that finds nothing isn't cached, so it is looked up again on the next call.
            if (sprite != null)
                Sprites[prefab] = sprite;
            return sprite;
        }

        public static string NameOf(string prefab)
        {
            var itemPrefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            var drop = itemPrefab != null ? itemPrefab.GetComponent<ItemDrop>() : null;
            // A name that isn't an item comes back unchanged, with no localisation.
            if (drop == null)
                return prefab;
            return Localization.instance.Localize(drop.m_itemData.m_shared.m_name);
        }
    }
}
