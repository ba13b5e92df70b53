/*
 * Builds a flat plate on the outside of a chest from the label stored on it and keeps it current.
 * Every half second Refresh builds a signature from the label and the chosen side and compares it
 * with the last one. When they differ, it clears the old plate and builds a new one. Build
 * measures the chest's bounds in its own space and places the plate just outside the chosen face.
 * It then adds the icon and the text. AddText leaves the TextMesh in _fitText, and Update calls
 * TryFit every frame until the text has a measurable size and can be scaled to fit. _root owns the
 * plate objects, and Clear also destroys the mesh and material made for the plate.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Jotunn.Managers;

namespace ChestHeim
{
    /// <summary>Draws a chest's label as a plate with an optional icon and text on one of its sides.</summary>
    internal class ChestLabelView : MonoBehaviour
    {
        private Container _chest;
        /// <summary>
        /// The signature of the label that was last built; null forces a rebuild on the next
        /// Refresh.
        /// </summary>
        private string _signature;
        private GameObject _root;
        /// <summary>
        /// Time of the next Refresh.
        /// </summary>
        private float _next;

        /// <summary>
        /// Set while text is waiting to be measured; _fitTries counts the frames spent waiting.
        /// </summary>
        private TextMesh _fitText;
        private float _fitWidth;
        private float _fitHeight;
        private int _fitTries;

        private void Awake()
        {
            _chest = GetComponent<Container>();
        }

        private void Update()
        {
            // Fitting runs every frame, ahead of the half-second throttle, so scaled text appears
            // as soon as it can be measured.
            if (_fitText != null)
                TryFit();

            if (Time.time < _next)
                return;
            _next = Time.time + 0.5f;
            Refresh();
        }

        private void Clear()
        {
            if (_root != null)
            {
                // The plate's mesh and material outlive its object.
                var plate = _root.GetComponentInChildren<MeshFilter>();
                // Build always adds a plate right after it creates _root, so a MeshFilter exists
                // whenever _root does.
                Destroy(plate.sharedMesh);
                Destroy(plate.GetComponent<MeshRenderer>().sharedMaterial);
                Destroy(_root);
            }
            _root = null;
            _fitText = null;
        }

        private void OnDestroy()
        {
            Clear();
        }

        private void Refresh()
        {
            if (_chest == null || _chest.m_nview == null || !_chest.m_nview.IsValid() ||
                !ChestHeimPlugin.LabelsEnabled.Value)
            {
                // Dropping the signature makes the label rebuild once the chest is valid again or
                // labels are switched back on.
                _signature = null;
                Clear();
                return;
            }

            var data = ChestLabel.Read(_chest);
            // The side setting is part of the signature, so changing it in the settings moves the
            // label within half a second.
            var signature = data.Signature + "|" + ChestHeimPlugin.LabelSideSetting.Value;
            if (signature == _signature)
                return;

            _signature = signature;
            Clear();
            // An empty label only clears the old plate.
            if (!data.Empty)
                Build(data);
        }

        private void Build(LabelData data)
        {
            // Local-space bounds of the chest's visible meshes.
            Bounds? local = null;
            foreach (var r in GetComponentsInChildren<Renderer>())
            {
                // Trail, line and particle renderers are skipped so effects don't stretch the
                // bounds.
                if (r is TrailRenderer || r is LineRenderer || r.GetType().Name.Contains("Particle"))
                    continue;

                var world = r.bounds;
                for (int corner = 0; corner < 8; corner++)
                {
                    // Each bit of the corner index picks -1 or +1 on one axis. For example, corner
                    // 5 (binary 101) gives (1, -1, 1). Bringing all eight world corners into local
                    // space gives a correct box even when the chest is rotated.
                    var offset = new Vector3(corner & 1, (corner >> 1) & 1, (corner >> 2) & 1) * 2f - Vector3.one;
                    var point = transform.InverseTransformPoint(world.center + Vector3.Scale(world.extents, offset));
                    if (!local.HasValue)
                    {
                        local = new Bounds(point, Vector3.zero);
                    }
                    else
                    {
                        var grown = local.Value;
                        grown.Encapsulate(point);
                        local = grown;
                    }
                }
            }

            // With no usable renderer, no label is built and _root stays null.
            if (!local.HasValue)
                return;

            var bounds = local.Value;
            var side = ChestHeimPlugin.LabelSideSetting.Value;

            Vector3 dir;
            switch (side)
            {
                case LabelSide.Back:
                    dir = Vector3.back;
                    break;
                case LabelSide.Front:
                    dir = Vector3.forward;
                    break;
                case LabelSide.Right:
                    dir = Vector3.right;
                    break;
                default:
                    dir = Vector3.left;
                    break;
            }

            bool frontOrBack = side == LabelSide.Front || side == LabelSide.Back;
            // Distance from the origin to the chosen face along dir. For Back, dir.z is negative,
            // so a bounds.min.z of -0.4 gives a depth of 0.4.
            float depth = frontOrBack
                ? (dir.z > 0f ? bounds.max.z : -bounds.min.z)
                : (dir.x > 0f ? bounds.max.x : -bounds.min.x);

            // Centred across the face at 42% of the chest's height from its bottom; along dir the
            // depth is counted from the origin.
            var position = new Vector3(frontOrBack ? bounds.center.x : 0f, bounds.min.y + bounds.size.y * 0.42f,
                frontOrBack ? 0f : bounds.center.z);
            // The extra 0.015 keeps the plate off the chest's surface so the two don't flicker
            // into each other.
            position += dir * (depth + 0.015f);

            // For example, a chest 1.2 wide gives a width of 1.02, and row = clamp(0.306, 0.12,
            // 0.3) = 0.3, so the plate is 0.36 tall.
            float width = Mathf.Max(0.3f, (frontOrBack ? bounds.size.x : bounds.size.z) * 0.85f);
            float row = Mathf.Clamp(width * 0.3f, 0.12f, 0.3f);

            _root = new GameObject("ChestLabel");
            _root.transform.SetParent(transform, false);
            _root.transform.localPosition = position;
            // The plate's forward points into the chest, so its local -z faces outward. Children
            // placed at z -0.004 sit just in front of the plate.
            _root.transform.localRotation = Quaternion.LookRotation(-dir, Vector3.up);

            AddPlate(_root.transform, width, row + 0.06f);

            var icon = ChestLabel.SpriteOf(data.Icon);
            // Without an icon, the text is centred and this value isn't used.
            float left = -width / 2f + 0.03f;
            if (icon != null)
            {
                var iconObject = new GameObject("Icon");
                iconObject.transform.SetParent(_root.transform, false);
                var sr = iconObject.AddComponent<SpriteRenderer>();
                sr.sprite = icon;
                sr.color = ChestLabel.ParseColor(data.IconColor, Color.white);
                float spriteSize = Mathf.Max(icon.bounds.size.x, icon.bounds.size.y);
                // Scales the sprite so its larger side equals row; the 0.0001 floor avoids
                // dividing by zero.
                iconObject.transform.localScale = Vector3.one * (row / Mathf.Max(0.0001f, spriteSize));
                iconObject.transform.localPosition = new Vector3(-width / 2f + row / 2f + 0.03f, 0f, -0.004f);
                // Text starts after the icon plus a margin. With width 1.02 and row 0.3, left is
                // -0.51 + 0.37 = -0.14.
                left = -width / 2f + row + 0.07f;
            }

            if (!string.IsNullOrEmpty(data.Text))
                AddText(_root.transform, data, icon != null, left, width, row);
        }

        private static void AddPlate(Transform parent, float width, float height)
        {
            var plate = new GameObject("Plate");
            plate.transform.SetParent(parent, false);

            var mesh = new Mesh { name = "ChestLabelPlate" };
            // A unit quad; Build's width and height come in through the transform scale.
            mesh.vertices = new[]
            {
                new Vector3(-0.5f, -0.5f, 0f),
                new Vector3(0.5f, -0.5f, 0f),
                new Vector3(-0.5f, 0.5f, 0f),
                new Vector3(0.5f, 0.5f, 0f)
            };
            mesh.triangles = new[] { 0, 2, 3, 0, 3, 1 };
            mesh.uv = new[] { Vector2.zero, Vector2.right, Vector2.up, Vector2.one };
            mesh.RecalculateNormals();

            plate.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = plate.AddComponent<MeshRenderer>();
            // Each plate gets its own material, which Clear destroys.
            mr.sharedMaterial = new Material(Shader.Find("Sprites/Default"))
            {
                color = new Color(0.07f, 0.05f, 0.04f, 0.82f)
            };
            mr.shadowCastingMode = ShadowCastingMode.Off;

            plate.transform.localScale = new Vector3(width, height, 1f);
        }

        private void AddText(Transform parent, LabelData data, bool hasIcon, float left, float width, float row)
        {
            var textObject = new GameObject("Text");
            textObject.transform.SetParent(parent, false);

            var text = textObject.AddComponent<TextMesh>();
            text.font = GUIManager.Instance != null
                ? GUIManager.Instance.AveriaSerifBold
                : Resources.GetBuiltinResource<Font>("Arial.ttf");
            text.richText = true;
            text.text = data.Text;
            // A large font size with a small character size; TryFit sets the final scale.
            text.fontSize = 64;
            text.characterSize = 0.01f;
            text.color = ChestLabel.ParseColor(data.TextColor, Color.white);
            text.anchor = hasIcon ? TextAnchor.MiddleLeft : TextAnchor.MiddleCenter;
            text.alignment = hasIcon ? TextAlignment.Left : TextAlignment.Center;

            var mr = textObject.GetComponent<MeshRenderer>();
            // A TextMesh only draws its glyphs when its renderer uses the font's material.
            mr.sharedMaterial = text.font.material;
            mr.shadowCastingMode = ShadowCastingMode.Off;

            textObject.transform.localPosition = new Vector3(hasIcon ? left : 0f, 0f, -0.004f);

            // The text mesh is measured on a later frame, once it has been built.
            _fitText = text;
            // With an icon, the room runs from left to the plate's right margin. With width 1.02
            // and left -0.14, that is 0.51 - 0.03 + 0.14 = 0.62. Without an icon, it is the full
            // width less both margins, 0.96.
            _fitWidth = hasIcon ? width / 2f - 0.03f - left : width - 0.06f;
            // All lines of text share the plate's one row of height.
            _fitHeight = row;
            _fitTries = 0;
        }

        private void TryFit()
        {
            var size = _fitText.GetComponent<MeshRenderer>().bounds.size;
            // The bounds are in world space and aligned to world axes, so depending on how the
            // chest is turned, the text's width lies along x or z.
            float width = Mathf.Max(size.x, size.z);
            float height = size.y;
            bool measured = width > 0.0001f && height > 0.0001f;

            // Waits up to 20 frames for the mesh to have a size; after that the text keeps its
            // unscaled size.
            if (!measured && ++_fitTries < 20)
                return;

            if (measured)
            {
                // Takes the smaller of the two ratios so the text fits both ways and leaves some
                // room vertically. For example, text 2.0 wide and 0.5 high, with room of 0.62 by
                // 0.3, gives min(0.31, 0.51) = 0.31.
                float scale = Mathf.Min(_fitWidth / width, _fitHeight * 0.85f / height);
                _fitText.transform.localScale = Vector3.one * scale;
            }
            _fitText = null;
        }
    }
}
