/*
 * Builds a fixed list of crystal piece registrations and adds each one to Jotunn's PieceManager as
 * a custom piece on the cultivator piece table. The list has four elemental crystals in three
 * sizes, plus raven crystals that cost all four essences. RegisterAllRelics walks the list once,
 * guarded by a static flag. For each entry, RegisterRelic gets the prefab, adds networking, piece
 * and wear components, attaches place and destroy effects taken from ZNetScene, and sets an icon
 * found by name fallbacks. It also sets a tab name that CategoryToTab maps; GetAllCategories
 * reports the distinct tabs from that same mapping.
 */
using BepInEx.Bootstrap;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;

namespace EvdeRa
{
    public static class RelicRegistrar
    {
        /// <summary>
        /// The query is lazy and runs each time it is enumerated. Every current entry has category
        /// "Cultivator", so it yields a single value: whatever EvdeRa.GetPreferredCategoryName
        /// returns.
        /// </summary>
        public static IEnumerable<string> GetAllCategories()
        {
            return AllRegistrations.Select(r => CategoryToTab(r.Category)).Distinct();
        }

        private static string CategoryToTab(string category)
        {
            // A null, empty or whitespace category falls back to the preferred tab rather than an
            // empty tab name.
            if (string.IsNullOrWhiteSpace(category))
                return EvdeRa.GetPreferredCategoryName();

            // Lowercasing makes the match case-insensitive, so "Cultivator" hits the "cultivator"
            // case below.
            switch (category.ToLowerInvariant())
            {
                case "building":
                case "cultivator":
                case "evdera":
                case "syrinocrysta":
                case "raven crystals":
                case "ravencrystals":
                    return EvdeRa.GetPreferredCategoryName();

                // Any other category is returned with its original casing and becomes its own tab.
                default:
                    return category;
            }
        }

        /// <summary>
        /// Set only after every entry has gone through RegisterRelic; after that, RegisterAllRelics
        /// returns at once and adds no duplicate pieces.
        /// </summary>
        private static bool wasAlreadyRegistered = false;

        /// <summary>
        /// Built by the static initializer on first use of the class; list order is registration
        /// order. Element sizes cost 50, 100 and 200 of one essence; raven sizes cost 33, 50 and
        /// 100 of each of the four essences.
        /// </summary>
        public static readonly List<RelicRegistration> AllRegistrations = new List<RelicRegistration>
        {
            CreateElementCrystal("Poison_Crystal_Small", "Small Poison Crystal", "Essence_Poison", 50),
            CreateElementCrystal("Poison_Crystal", "Medium Poison Crystal", "Essence_Poison", 100),
            CreateElementCrystal("Poison_Crystal_Large", "Large Poison Crystal", "Essence_Poison", 200),

            CreateElementCrystal("Frost_Crystal_Small", "Small Frost Crystal", "Essence_Frost", 50),
            CreateElementCrystal("Frost_Crystal", "Medium Frost Crystal", "Essence_Frost", 100),
            CreateElementCrystal("Frost_Crystal_Large", "Large Frost Crystal", "Essence_Frost", 200),

            CreateElementCrystal("Fire_Crystal_Small", "Small Fire Crystal", "Essence_Fire", 50),
            CreateElementCrystal("Fire_Crystal", "Medium Fire Crystal", "Essence_Fire", 100),
            CreateElementCrystal("Fire_Crystal_Large", "Large Fire Crystal", "Essence_Fire", 200),

            CreateElementCrystal("Lightning_Crystal_Small", "Small Lightning Crystal", "Essence_Lightning", 50),
            CreateElementCrystal("Lightning_Crystal", "Medium Lightning Crystal", "Essence_Lightning", 100),
            CreateElementCrystal("Lightning_Crystal_Large", "Large Lightning Crystal", "Essence_Lightning", 200),
            CreateRavenCrystal("Raven_Crystal_Small", "Small Raven Crystal", 33, 33, 33, 33),
            CreateRavenCrystal("Raven_Crystal", "Medium Raven Crystal", 50, 50, 50, 50),
            CreateRavenCrystal("Raven_Crystal_Large", "Large Raven Crystal", 100, 100, 100, 100),
        };

        public static void RegisterAllRelics(AssetBundle bundle)
        {
            if (wasAlreadyRegistered)
                return;

            foreach (RelicRegistration reg in AllRegistrations)
            {
                RegisterRelic(bundle, reg);
            }

            wasAlreadyRegistered = true;
        }

        private static void RegisterRelic(AssetBundle bundle, RelicRegistration reg)
        {
            // The CrystalManager prefab takes priority; the bundle is only searched when that
            // lookup gives null and a bundle was passed.
            GameObject obj = CrystalManager.GetPreparedCrystalPrefab(reg.PrefabName);
            if (obj == null && bundle != null)
            {
                obj = bundle.LoadAsset<GameObject>(reg.PrefabName);
            }
            // An entry with no prefab from either source is skipped silently and the loop moves on
            // to the next entry.
            if (obj == null)
                return;

            // Forces the object name to match the registration, so lookups by PrefabName find this
            // object.
            obj.name = reg.PrefabName;

            // Existing components are reused and only missing ones are added, so a prepared prefab
            // keeps its own settings except for the fields set here.
            ZNetView zView = obj.GetComponent<ZNetView>();
            if (zView == null)
                zView = obj.AddComponent<ZNetView>();
            // Persistent objects are saved with the world, and the initial scale is synced to
            // other clients.
            zView.m_persistent = true;
            zView.m_syncInitialScale = true;

            if (!obj.GetComponent<ZSyncTransform>())
                obj.AddComponent<ZSyncTransform>();

            Piece piece = obj.GetComponent<Piece>();
            if (piece == null)
                piece = obj.AddComponent<Piece>();

            piece.m_name = reg.DisplayName;
            piece.m_description = reg.Description;
            // Allows placement on surfaces other than the ground, and m_canBeRemoved false keeps
            // players from deconstructing the crystal.
            piece.m_groundOnly = false;
            piece.m_canBeRemoved = false;

            GameObject placeVfx = null;
            GameObject buildSfx = null;
            GameObject destroyVfx = null;
            GameObject breakSfx = null;

            // Before ZNetScene exists, all four stay null and both effect lists below end up
            // empty.
            if (ZNetScene.instance != null)
            {
                placeVfx = ZNetScene.instance.GetPrefab("vfx_Place_stone");
                buildSfx = ZNetScene.instance.GetPrefab("sfx_build_hammer_stone");
                destroyVfx = ZNetScene.instance.GetPrefab("vfx_destroyed");
                breakSfx = ZNetScene.instance.GetPrefab("sfx_clay_pot_break");
            }

            // Only prefabs that were found are added, so the effect arrays never hold null
            // prefabs; they may be empty.
            List<EffectList.EffectData> placeInstances = new List<EffectList.EffectData>();
            if (placeVfx != null) placeInstances.Add(new EffectList.EffectData { m_prefab = placeVfx, m_enabled = true });
            if (buildSfx != null) placeInstances.Add(new EffectList.EffectData { m_prefab = buildSfx, m_enabled = true });
            EffectList placeEffects = new EffectList();
            placeEffects.m_effectPrefabs = placeInstances.ToArray();
            piece.m_placeEffect = placeEffects;

            WearNTear wearNTear = obj.GetComponent<WearNTear>();
            if (wearNTear == null)
                wearNTear = obj.AddComponent<WearNTear>();

            // Stops the wear that pieces take from standing without a roof.
            wearNTear.m_noRoofWear = true;

            List<EffectList.EffectData> destroyInstances = new List<EffectList.EffectData>();
            if (destroyVfx != null) destroyInstances.Add(new EffectList.EffectData { m_prefab = destroyVfx, m_enabled = true });
            if (breakSfx != null) destroyInstances.Add(new EffectList.EffectData { m_prefab = breakSfx, m_enabled = true });
            EffectList destroyEffects = new EffectList();
            destroyEffects.m_effectPrefabs = destroyInstances.ToArray();
            wearNTear.m_destroyedEffect = destroyEffects;

            // The prefab's existing icon is kept when no sprite is found in the bundle.
            Sprite icon = ResolveCrystalIcon(bundle, reg.PrefabName);
            if (icon != null)
                piece.m_icon = icon;

            PieceConfig config = new PieceConfig();
            config.PieceTable = reg.PieceTable;
            config.Category = CategoryToTab(reg.Category);
            config.CraftingStation = reg.CraftingStation;
            config.Requirements = reg.Requirements;

            PieceManager.Instance.AddPiece(new CustomPiece(obj, true, config));
        }

        /// <summary>
        /// Tries the exact name, then its lowercase form, then each sibling name in both forms. For
        /// "Fire_Crystal_Small" the order is Fire_Crystal_Small, fire_crystal_small, Fire_Crystal,
        /// fire_crystal, Fire_Crystal_Small again, and so on, so one size can borrow a sibling's
        /// sprite.
        /// </summary>
        private static Sprite ResolveCrystalIcon(AssetBundle bundle, string prefabName)
        {
            if (bundle == null || string.IsNullOrWhiteSpace(prefabName))
                return null;

            Sprite icon = bundle.LoadAsset<Sprite>(prefabName);
            if (icon != null)
                return icon;

            icon = bundle.LoadAsset<Sprite>(prefabName.ToLowerInvariant());
            if (icon != null)
                return icon;

            string[] fallbackNames = BuildIconFallbacks(prefabName);

            foreach (string fallbackName in fallbackNames)
            {
                // The current fallback arrays hold no blank names; this check skips any that might
                // be added.
                if (string.IsNullOrWhiteSpace(fallbackName))
                    continue;

                icon = bundle.LoadAsset<Sprite>(fallbackName);
                if (icon != null)
                    return icon;

                icon = bundle.LoadAsset<Sprite>(fallbackName.ToLowerInvariant());
                if (icon != null)
                    return icon;
            }

            return null;
        }

        private static string[] BuildIconFallbacks(string prefabName)
        {
            // Ordinal prefix matching is case-sensitive, and every size variant matches its family
            // prefix, such as "Frost_Crystal_Large" with "Frost_Crystal". Names from other
            // families get an empty array, so only the two direct lookups are tried.
            if (prefabName.StartsWith("Poison_Crystal", StringComparison.Ordinal))
            {
                return new[] { "Poison_Crystal", "Poison_Crystal_Small", "Poison_Crystal_Large" };
            }

            if (prefabName.StartsWith("Frost_Crystal", StringComparison.Ordinal))
            {
                return new[] { "Frost_Crystal", "Frost_Crystal_Small", "Frost_Crystal_Large" };
            }

            if (prefabName.StartsWith("Fire_Crystal", StringComparison.Ordinal))
            {
                return new[] { "Fire_Crystal", "Fire_Crystal_Small", "Fire_Crystal_Large" };
            }

            if (prefabName.StartsWith("Lightning_Crystal", StringComparison.Ordinal))
            {
                return new[] { "Lightning_Crystal", "Lightning_Crystal_Small", "Lightning_Crystal_Large" };
            }

            if (prefabName.StartsWith("Raven_Crystal", StringComparison.Ordinal))
            {
                return new[] { "Raven_Crystal", "Raven_Crystal_Small", "Raven_Crystal_Large" };
            }

            return new string[0];
        }

        /// <summary>
        /// One requirement of the given essence, with a per-level amount of 0 and recovery on. The
        /// category "Cultivator" is mapped to the preferred tab at registration. The crafting
        /// station is an empty string and the order is 0.
        /// </summary>
        private static RelicRegistration CreateElementCrystal(string prefabName, string displayName, string essenceName, int amount)
        {
            return new RelicRegistration(
                prefabName,
                displayName,
                new[]
                {
                    new RequirementConfig(essenceName, amount, 0, true)
                },
                "Can be planted with the cultivator.",
                "Cultivator",
                "_CultivatorPieceTable",
                0,
                "");
        }

        /// <summary>
        /// Four requirements in the fixed order poison, frost, fire, lightning; every other field
        /// matches CreateElementCrystal.
        /// </summary>
        private static RelicRegistration CreateRavenCrystal(string prefabName, string displayName, int poisonAmount, int frostAmount, int fireAmount, int lightningAmount)
        {
            return new RelicRegistration(
                prefabName,
                displayName,
                new[]
                {
                    new RequirementConfig("Essence_Poison", poisonAmount, 0, true),
                    new RequirementConfig("Essence_Frost", frostAmount, 0, true),
                    new RequirementConfig("Essence_Fire", fireAmount, 0, true),
                    new RequirementConfig("Essence_Lightning", lightningAmount, 0, true)
                },
                "Can be planted with the cultivator.",
                "Cultivator",
                "_CultivatorPieceTable",
                0,
                "");
        }
    }

    /// <summary>
    /// One crystal piece as the registrar lists it: the prefab, its name and description, its
    /// costs, and the tab, piece table and crafting station it is built with.
    /// </summary>
    public class RelicRegistration
    {
        public string PrefabName;
        public string DisplayName;
        public RequirementConfig[] Requirements;
        public string Description;
        /// <summary>
        /// Stored raw; it is turned into a tab name by CategoryToTab only when the piece is
        /// registered and when categories are listed.
        /// </summary>
        public string Category;
        public string PieceTable;
        public int Order;
        public string CraftingStation;

        /// <summary>
        /// Stores each argument as given with no validation, so the Requirements array reference is
        /// shared with the caller.
        /// </summary>
        public RelicRegistration(string prefabName, string displayName, RequirementConfig[] requirements, string description, string category, string pieceTable, int order, string craftingStation)
        {
            PrefabName = prefabName;
            DisplayName = displayName;
            Requirements = requirements;
            Description = description;
            Category = category;
            PieceTable = pieceTable;
            Order = order;
            CraftingStation = craftingStation;
        }
    }
}
