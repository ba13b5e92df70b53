/*
 * Edits one chest's label and clan sharing in an IMGUI window. Open copies the chest's stored
 * label and the character's saved clan into static working fields, records the cursor state and
 * centres the window. Draw has to run inside OnGUI, since it calls GUI.Window; on each pass it
 * closes the window when the player is gone, dead or more than 8 units away, frees the cursor, and
 * hands the window body to DrawWindow. DrawWindow shows the label editor, the icon picker or the
 * clan tab, chosen from _tab and _picking. Edits stay in the working fields until a button writes
 * them through ChestLabel or ClanChest, and Close restores the cursor and clears _chest, which
 * IsOpen reports.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ChestHeim
{
    /// <summary>
    /// The window you get by standing next to a chest and pressing shift+E.
    /// </summary>
    /// <remarks>
    /// The game's input is taken off while it is open, and moving the mouse does not look around. The cursor
    /// has to be released for the mouse to reach this IMGUI window at all.
    /// </remarks>
    internal static class ChestWindow
    {
        /// <summary>
        /// Unity keys an IMGUI window's state on this id, so another window drawn in the same pass
        /// with the same id would share it.
        /// </summary>
        private const int WindowId = 31249;

        /// <summary>
        /// Null means closed; IsOpen, Close and Draw all test this field first.
        /// </summary>
        private static Container _chest;
        /// <summary>
        /// Screen-pixel position and size, set by Open and then replaced by what GUI.Window
        /// returns, so a dragged window stays where it was left.
        /// </summary>
        private static Rect _rect;
        /// <summary>
        /// 0 is the label tab and 1 the clan tab; DrawWindow forces it back to 0 whenever
        /// ClanAvailable is false.
        /// </summary>
        private static int _tab;
        /// <summary>
        /// While set, the icon picker replaces the label editor, and Escape and Back clear it
        /// instead of closing the window.
        /// </summary>
        private static bool _picking;
        private static Vector2 _scroll;
        /// <summary>
        /// Both are taken in Open before Draw starts unlocking the cursor, and Close puts them
        /// back.
        /// </summary>
        private static CursorLockMode _lockBefore;
        private static bool _visibleBefore;
        /// <summary>
        /// Created lazily in Draw because GUI.skin can only be read inside OnGUI.
        /// </summary>
        private static GUIStyle _preview;

        /// <summary>
        /// Working copies; nothing here reaches the chest until Save label or a clan button is
        /// pressed.
        /// </summary>
        private static string _text = "";
        private static string _icon = "";
        private static string _textColor = "";
        private static string _iconColor = "";
        private static string _message = "";
        private static string _clanText = "";
        private static string _query = "";
        /// <summary>
        /// Picker results, recomputed only on Open, on Choose icon and when the query text changes.
        /// </summary>
        private static List<(string prefab, string name)> _results =
            new List<(string prefab, string name)>();

        /// <summary>
        /// Ten presets for SwatchRow; each button writes its colour as "#RRGGBB", e.g. white gives
        /// "#FFFFFF".
        /// </summary>
        private static readonly Color[] Swatches =
        {
            Color.white,
            new Color(1f, 0.32f, 0.32f),
            new Color(1f, 0.72f, 0.3f),
            new Color(1f, 0.93f, 0.35f),
            new Color(0.61f, 0.8f, 0.39f),
            new Color(0.3f, 0.82f, 0.88f),
            new Color(0.39f, 0.71f, 0.96f),
            new Color(0.73f, 0.41f, 0.78f),
            new Color(0.55f, 0.43f, 0.39f),
            Color.black
        };

        /// <summary>
        /// Prefab names offered while the query is shorter than two characters; Search drops any
        /// that have no sprite.
        /// </summary>
        private static readonly string[] CommonIcons =
        {
            "Wood", "FineWood", "Stone", "Coal", "Copper", "Tin", "Bronze", "Iron", "BlackMetal", "Silver",
            "Flametal", "SurtlingCore", "Resin", "LeatherScraps", "DeerHide", "Feathers", "Flint", "Honey",
            "MeadHealthMinor", "CookedMeat", "ArrowWood", "Coins", "Hammer"
        };

        public static bool IsOpen => _chest != null;

        /// <summary>
        /// Screen height relative to 1080: 720 gives 0.667, clamped up to 0.8; 1440 gives 1.333;
        /// 4320 gives 4, clamped down to 2.5.
        /// </summary>
        private static float Scale => Mathf.Clamp(Screen.height / 1080f, 0.8f, 2.5f);

        public static void Open(Container chest)
        {
            _chest = chest;
            // Copied into the fields so edits do not touch the chest until Save label.
            LabelData have = ChestLabel.Read(chest);
            _text = have.Text;
            _icon = have.Icon;
            _textColor = have.TextColor;
            _iconColor = have.IconColor;
            // The clan field starts from the character's saved clan, not from the clan the chest
            // is shared with.
            _clanText = ClanChest.MyClan;
            _message = "";
            _tab = 0;
            _picking = false;
            _query = "";
            // An empty query makes Search return the common icon list.
            _results = Search("");

            _lockBefore = Cursor.lockState;
            _visibleBefore = Cursor.visible;
            float k = Scale;
            // A 540 by 560 window scaled and centred; at scale 1 on 1920 by 1080 its corner is at
            // (690, 260).
            _rect = new Rect((Screen.width - 540f * k) / 2f, (Screen.height - 560f * k) / 2f,
                540f * k, 560f * k);
        }

        public static void Close()
        {
            // A second call does nothing, so the cursor is restored only once.
            if (_chest == null) return;
            _chest = null;
            Cursor.lockState = _lockBefore;
            Cursor.visible = _visibleBefore;
        }

        /// <summary>Only a carrier of the key can change this chest's clan, and only on a chest of their own.</summary>
        private static bool ClanAvailable => _chest != null && VaultRules.IsBuilder(_chest) && ClanChest.HasKey(Player.m_localPlayer);

        public static void Draw()
        {
            if (_chest == null) return;
            Player player = Player.m_localPlayer;
            // Out of reach, or dead: the window closes.
            if (player == null || player.IsDead() || Vector3.Distance(player.transform.position, _chest.transform.position) > 8f)
            {
                // Closing here also gives the cursor back its earlier state.
                Close();
                return;
            }

            // Set on every pass, not just at Open, so a relock between frames is undone.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            var e = Event.current;
            if (e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape)
            {
                // Consuming the key keeps it from reaching the window's controls; with the picker
                // open, Escape only leaves the picker.
                e.Use();
                if (_picking) _picking = false; else Close();
                return;
            }

            float s = Scale;
            // These change the shared skin's styles in place: 16 px at scale 1, 24 at scale 1.5.
            GUI.skin.label.fontSize = Mathf.RoundToInt(16 * s);
            GUI.skin.button.fontSize = Mathf.RoundToInt(16 * s);
            GUI.skin.textField.fontSize = Mathf.RoundToInt(16 * s);
            GUI.skin.textArea.fontSize = Mathf.RoundToInt(16 * s);
            GUI.skin.toggle.fontSize = Mathf.RoundToInt(16 * s);

            // Built from the common skin's label style.
            if (_preview == null)
            {
                _preview = new GUIStyle(GUI.skin.label) { richText = true, alignment = TextAnchor.MiddleLeft };
            }
            // Resized every pass, so a change of screen height takes effect without reopening.
            _preview.fontSize = Mathf.RoundToInt(22 * s);

            GUI.Box(_rect, GUIContent.none);
            // GUI.Window returns the rect after any drag; storing it is what makes the move last.
            _rect = GUI.Window(WindowId, _rect, DrawWindow, "Chest");
        }

        private static void DrawWindow(int id)
        {
            float s = Scale;
            GUILayout.Space(6 * s);

            if (ClanAvailable)
            {
                // The toolbar is shown only when ClanAvailable holds; otherwise the tab falls back
                // to the label view, even if Clan was selected before.
                _tab = GUILayout.Toolbar(_tab, new[] { "Label", "Clan" }, GUILayout.Height(28 * s));
                GUILayout.Space(4 * s);
            }
            else _tab = 0;

            // The clan tab wins over _picking, so the picker can only appear from the label tab.
            if (_tab == 1) DrawClan(s);
            else if (_picking) DrawPicker(s);
            else DrawLabel(s);

            GUILayout.FlexibleSpace();
            // The message stays until Open clears it or another action replaces it.
            if (_message.Length > 0) GUILayout.Label(_message);
            // Hidden in the picker, where Back and Escape are the ways out.
            if (!_picking && GUILayout.Button("Close (Esc)", GUILayout.Height(28 * s))) Close();
            // Called last so the controls above get their clicks before the rest of the window
            // becomes a drag handle.
            GUI.DragWindow();
        }

        private static void DrawLabel(float s)
        {
            GUILayout.Label("Text. Colours: <color=#ff5252>red</color> is written <color=#ff5252>…</color> with tags, and <b>, <i> work too:");
            // Capped at 80 characters.
            _text = GUILayout.TextArea(_text, 80, GUILayout.Height(58 * s));
            GUILayout.Space(2 * s);
            GUILayout.Label("Text colour (used where the text has no colour tag of its own):");
            SwatchRow(s, ref _textColor);

            GUILayout.Space(6 * s);
            GUILayout.BeginHorizontal();
            // Looked up from _icon on every pass; null shows "No icon" and draws no sprite.
            Sprite icon = ChestLabel.SpriteOf(_icon);
            // The 40 by 40 slot is reserved even without an icon, so the row does not shift when
            // one is chosen.
            Rect swatch = GUILayoutUtility.GetRect(40 * s, 40 * s, GUILayout.Width(40 * s));
            if (icon != null) DrawSprite(swatch, icon, ChestLabel.ParseColor(_iconColor, Color.white));
            GUILayout.Label(icon != null ? "Icon: " + ChestLabel.NameOf(_icon) : "No icon");
            if (GUILayout.Button("Choose icon...", GUILayout.Width(150 * s), GUILayout.Height(30 * s)))
            {
                // The picker reopens with the last query and fresh results for it.
                _picking = true; _results = Search(_query);
            }
            // Clears only the working field; the chest keeps its icon until Save label.
            if (GUILayout.Button("No icon", GUILayout.Width(90 * s), GUILayout.Height(30 * s))) _icon = "";
            GUILayout.EndHorizontal();

            GUILayout.Label("Icon colour:");
            SwatchRow(s, ref _iconColor);

            GUILayout.Space(8 * s);
            GUILayout.Label("Preview:");
            GUILayout.BeginHorizontal(GUI.skin.box, GUILayout.Height(46 * s));
            Rect preview = GUILayoutUtility.GetRect(36 * s, 36 * s, GUILayout.Width(36 * s));
            if (icon != null) DrawSprite(preview, icon, ChestLabel.ParseColor(_iconColor, Color.white));
            Color old = GUI.contentColor;
            GUI.contentColor = ChestLabel.ParseColor(_textColor, Color.white);
            GUILayout.Label(_text, _preview);
            // Restored so the controls drawn after the preview are not tinted.
            GUI.contentColor = old;
            GUILayout.EndHorizontal();

            GUILayout.Space(8 * s);
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Save label", GUILayout.Height(32 * s)))
            {
                // Only the text is trimmed, and only in what is saved; the text box keeps its
                // spaces.
                ChestLabel.Write(_chest, new LabelData { Text = _text.Trim(), Icon = _icon, TextColor = _textColor, IconColor = _iconColor });
                _message = "Saved.";
            }
            if (GUILayout.Button("Remove label", GUILayout.Height(32 * s)))
            {
                ChestLabel.Write(_chest, default(LabelData));
                // The working fields are emptied to match, so a later Save does not bring the old
                // label back.
                _text = _icon = _textColor = _iconColor = "";
                _message = "Label removed.";
            }
            GUILayout.EndHorizontal();
        }

        /// <remarks>
        /// A hex box and a row of presets, so a colour can be picked by eye rather than typed as a hex name.
        /// </remarks>
        private static void SwatchRow(float s, ref string hex)
        {
            GUILayout.BeginHorizontal();
            // Each swatch tints its button through GUI.color, so the earlier colour is put back
            // before the text field.
            Color was = GUI.color;
            foreach (Color c in Swatches)
            {
                Rect r = GUILayoutUtility.GetRect(26 * s, 22 * s, GUILayout.Width(26 * s));
                GUI.color = c;
                if (GUI.Button(r, GUIContent.none)) hex = "#" + ColorUtility.ToHtmlStringRGB(c);
            }
            GUI.color = was;
            // A null hex shows as empty; nine characters fit "#RRGGBBAA".
            hex = GUILayout.TextField(hex ?? "", 9, GUILayout.Width(90 * s));
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Draws a sprite at a chosen size and colour.
        /// </summary>
        /// <remarks>
        /// GUI.DrawTexture would draw the whole atlas; this draws only the sprite's own part of it.
        /// </remarks>
        private static void DrawSprite(Rect rect, Sprite sprite, Color tint)
        {
            Texture2D tex = sprite.texture;
            // A sprite without a texture is skipped and nothing is drawn.
            if (tex == null) return;
            // textureRect is in pixels and is divided by the atlas size to get UVs: a 64 by 64
            // sprite at (128, 0) in a 512 by 256 atlas gives (0.25, 0, 0.125, 0.25).
            Rect r = sprite.textureRect;
            Color wasTint = GUI.color;
            // GUI.color multiplies the texture, so white draws the sprite unchanged.
            GUI.color = tint;
            GUI.DrawTextureWithTexCoords(rect, tex,
                new Rect(r.x / tex.width, r.y / tex.height, r.width / tex.width, r.height / tex.height));
            GUI.color = wasTint;
        }

        private static List<(string prefab, string name)> Search(string query)
        {
            var result = new List<(string, string)>();
            // Null is treated as empty, and surrounding spaces do not count toward the
            // two-character threshold.
            query = (query ?? "").Trim();
            // Before the item database exists, the result is an empty list.
            if (ObjectDB.instance == null) return result;

            if (query.Length < 2)
            {
                foreach (string name in CommonIcons)
                    if (ChestLabel.SpriteOf(name) != null) result.Add((name, ChestLabel.NameOf(name)));
                return result;
            }

            foreach (GameObject o in ObjectDB.instance.m_items)
            {
                // At most 40 matches are collected, in database order.
                if (result.Count >= 40) break;
                ItemDrop drop = o != null ? o.GetComponent<ItemDrop>() : null;
                // Items without an icon cannot be shown, so they are skipped.
                if (drop == null || drop.m_itemData.m_shared.m_icons == null || drop.m_itemData.m_shared.m_icons.Length == 0) continue;
                string named = Localization.instance.Localize(drop.m_itemData.m_shared.m_name);
                // Matches either the localised display name or the prefab name, ignoring case:
                // "wood" matches the prefab "FineWood".
                if (named.IndexOf(query, System.StringComparison.CurrentCultureIgnoreCase) >= 0 ||
                    o.name.IndexOf(query, System.StringComparison.CurrentCultureIgnoreCase) >= 0)
                    result.Add((o.name, named));
            }
            return result;
        }

        private static void DrawPicker(float s)
        {
            GUILayout.Label("Search the game's items by name:");
            string was = _query;
            _query = GUILayout.TextField(_query, 30, GUILayout.Height(28 * s));
            // Searches again only when the text changed, not on every pass.
            if (_query != was) _results = Search(_query);

            _scroll = GUILayout.BeginScrollView(_scroll, GUILayout.Height(340 * s));
            foreach (var (prefab, named) in _results)
            {
                GUILayout.BeginHorizontal();
                Sprite sprite = ChestLabel.SpriteOf(prefab);
                Rect swatch = GUILayoutUtility.GetRect(32 * s, 32 * s, GUILayout.Width(32 * s));
                if (sprite != null) DrawSprite(swatch, sprite, Color.white);
                if (GUILayout.Button(named, GUILayout.Height(32 * s)))
                {
                    // Only the working icon changes; it is written to the chest when the label is
                    // saved.
                    _icon = prefab; _picking = false;
                }
                GUILayout.EndHorizontal();
            }
            if (_results.Count == 0) GUILayout.Label("Nothing matches that.");
            GUILayout.EndScrollView();
            // Back leaves the chosen icon as it was.
            if (GUILayout.Button("Back", GUILayout.Height(30 * s))) _picking = false;
        }

        /// <remarks>
        /// Shared with a clan and an Echo Chest are independent of each other: an ordinary chest can be
        /// shared, and an Echo Chest can stand alone.
        /// </remarks>
        private static void DrawClan(float s)
        {
            // Read fresh on every pass, so the buttons' effect shows on the next pass.
            string chestClan = ClanChest.ClanOf(_chest);
            bool isVault = VaultChest.IsVault(_chest);
            GUILayout.Label("Your clan (saved on this character):");
            _clanText = GUILayout.TextField(_clanText, 24, GUILayout.Height(28 * s));

            GUILayout.Space(6 * s);
            GUILayout.Label(chestClan.Length > 0
                ? "This chest is shared with the clan \"" + chestClan + "\"."
                : "This chest isn't shared.");
            if (isVault) GUILayout.Label("An Echo Chest set to a clan shows the same things as every other Echo Chest set to that clan. Its own contents are replaced by theirs.");

            GUILayout.Space(6 * s);
            // A name of only spaces counts as no name and disables both buttons that need one.
            bool named = _clanText.Trim().Length > 0;

            // GUI.enabled greys out every control drawn after it until it is set again.
            GUI.enabled = named;
            if (GUILayout.Button(isVault ? "Link this chest with my clan" : "Share this chest with my clan", GUILayout.Height(32 * s)))
            {
                // The name is saved on the character as well as on the chest; both writes trim it.
                ClanChest.MyClan = _clanText;
                ClanChest.SetClan(_chest, _clanText);
                _message = "Shared with " + _clanText.Trim() + ". Anyone whose clan is set to that name can open it.";
            }

            // Stopping is offered only while the chest, as read at the top of this pass, is
            // shared.
            GUI.enabled = chestClan.Length > 0;
            if (GUILayout.Button(isVault ? "Back to my own echo chests" : "Stop sharing", GUILayout.Height(32 * s)))
            {
                // An empty clan stops the sharing.
                ClanChest.SetClan(_chest, "");
                _message = "No longer shared.";
            }

            GUI.enabled = named;
            if (GUILayout.Button("Just save my clan name", GUILayout.Height(28 * s)))
            {
                ClanChest.MyClan = _clanText;
                _message = "Saved.";
            }

            // Reset before returning, or the Close button that DrawWindow draws next would stay
            // disabled.
            GUI.enabled = true;
        }
    }
}
