/*
 * Registers the plugin with BepInEx, binds its settings into static fields that the rest of the
 * mod reads, and adds the Echo Chest piece once the game's own prefabs exist. Awake stores the
 * logger, binds every setting, subscribes AddChest to Jotunn's prefab event and applies the
 * Harmony patches through SafePatch. Each frame Update calls VaultServer.Tick and then
 * VaultPanel.Update, and OnGUI calls ChestWindow.Draw. OnDestroy removes the patches registered
 * under this plugin's Harmony ID. AddChest clones BasePiece and, only if that succeeds, runs
 * ClanChest.AddKey, customises the prefab and registers it with the hammer.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;

namespace ChestHeim
{
    /// <summary>
    /// Jotunn makes every client and the server run this mod, with versions matching up to the
    /// minor number (0.5 here).
    /// </summary>
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency("com.jotunn.jotunn", BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class ChestHeimPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also the Harmony ID, so UnpatchSelf in OnDestroy removes only patches made under this
        /// ID.
        /// </summary>
        public const string Guid = "syvatra.ChestHeim";
        public const string Name = "ChestHeim";
        public const string Version = "0.5.3";

        /// <summary>
        /// Vanilla prefab that the Echo Chest is cloned from.
        /// </summary>
        private const string BasePiece = "piece_chest_blackmetal";

        /// <summary>
        /// These statics are null until Awake runs, so code that reads them must run after the
        /// plugin has loaded.
        /// </summary>
        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> OthersCanDeposit;
        internal static ConfigEntry<float> SyncSeconds;
        internal static ConfigEntry<bool> LabelsEnabled;
        internal static ConfigEntry<LabelSide> LabelSideSetting;
        internal static ConfigEntry<float> PanelOffsetX;
        internal static ConfigEntry<float> PanelOffsetY;

        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;

            OthersCanDeposit = Config.Bind("Echo", "OthersCanDeposit", true,
                "Other players can open your echo chests and put things in, but only you can take things out. " +
                "If false, only you can open them. (The take-out rule is enforced in each player's game.)");
            // BepInEx clamps a value outside 0.5 to 30 seconds into that range.
            SyncSeconds = Config.Bind("Echo", "SyncSeconds", 2f,
                new ConfigDescription(
                    "How often the server copies an echo chest's contents to the player's other echo chests. (Server setting.)",
                    new AcceptableValueRange<float>(0.5f, 30f)));
            LabelsEnabled = Config.Bind("Labels", "ShowLabels", true,
                "Show the labels written on chests (Shift+E on a chest to write one).");
            LabelSideSetting = Config.Bind("Labels", "Side", LabelSide.Front,
                "Which side of a chest its label is on. If it appears on the wrong side, try another.");
            // Both offsets are clamped to plus or minus 3000 and are written back when the panel
            // is dragged.
            PanelOffsetX = Config.Bind("Panel", "PanelOffsetX", 0f,
                new ConfigDescription("Where you dragged the Restock panel (saved automatically).",
                    new AcceptableValueRange<float>(-3000f, 3000f)));
            PanelOffsetY = Config.Bind("Panel", "PanelOffsetY", 0f,
                new ConfigDescription("Where you dragged the Restock panel (saved automatically).",
                    new AcceptableValueRange<float>(-3000f, 3000f)));

            // AddChest runs when Jotunn reports the vanilla prefabs as ready, since BasePiece
            // can't be cloned earlier.
            PrefabManager.OnVanillaPrefabsAvailable += AddChest;

            _harmony = new Harmony(Guid);
            // Patches are applied after the settings are bound, so patched methods can read the
            // setting fields.
            SafePatch.All(_harmony, typeof(ChestHeimPlugin).Assembly, Log);

            Log.LogInfo($"{Name} {Version} loaded");
        }

        private void Update()
        {
            VaultServer.Tick();
            VaultPanel.Update();
        }

        private void OnGUI()
        {
            ChestWindow.Draw();
        }

        private void OnDestroy()
        {
            _harmony?.UnpatchSelf();
        }

        private void AddChest()
        {
            // Unsubscribing first keeps the piece from being cloned and registered again if the
            // event fires a second time.
            PrefabManager.OnVanillaPrefabsAvailable -= AddChest;

            // Each requirement passes amount, per-level amount 0 and recover true, so the
            // materials come back when the piece is taken down.
            var config = new PieceConfig
            {
                Name = "Echo Chest",
                Description = "A chest that holds the same things as every other Echo Chest you have built, " +
                              "wherever they are. Anyone can put things in; only its builder can take them out.",
                PieceTable = PieceTables.Hammer,
                Category = PieceCategories.Furniture,
                Requirements = new[]
                {
                    new RequirementConfig("FineWood", 10, 0, true),
                    new RequirementConfig("Iron", 10, 0, true),
                    new RequirementConfig("SurtlingCore", 5, 0, true)
                }
            };

            // The clone is made from BasePiece; if that prefab is missing, PiecePrefab comes back
            // null and nothing is registered.
            var piece = new CustomPiece(VaultChest.PrefabName, BasePiece, config);
            var prefab = piece.PiecePrefab;
            if (prefab == null)
            {
                Log.LogError("Could not create the Echo Chest.");
                return;
            }

            // The prefab is customised before AddPiece, so the hammer gets the changed prefab.
            ClanChest.AddKey();
            VaultChest.Customise(prefab);
            PieceManager.Instance.AddPiece(piece);
        }
    }
}
