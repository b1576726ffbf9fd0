// Stand-in for the Jotunn modding library: build tabs and pieces, prefabs added to the game's
// ZNetScene once it has awoken, and translations kept by language.
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Configs
{
    public class PieceConfig
    {
        public string PieceTable;
        public string Category;
        public string CraftingStation;
        public RequirementConfig[] Requirements = new RequirementConfig[0];
    }

    public class RequirementConfig
    {
        public string Item;
        public int Amount;
        public int AmountPerLevel;
        public bool Recover;

        public RequirementConfig(string item, int amount, int amountPerLevel, bool recover)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }
    }
}

namespace Jotunn.Entities
{
    public class CustomPiece
    {
        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            PiecePrefab = piecePrefab;
            Piece = piecePrefab.GetComponent<Piece>();
            FixReference = fixReference;
            PieceTable = pieceConfig.PieceTable;
            Category = pieceConfig.Category;
            CraftingStation = pieceConfig.CraftingStation;
            Requirements = pieceConfig.Requirements;
        }

        public GameObject PiecePrefab { get; }

        public Piece Piece { get; }

        public bool FixReference { get; }

        public string PieceTable { get; }

        public string Category { get; }

        public string CraftingStation { get; }

        public RequirementConfig[] Requirements { get; }
    }

    public class CustomPrefab
    {
        public CustomPrefab(GameObject prefab, bool fixReference)
        {
            Prefab = prefab;
            FixReference = fixReference;
        }

        public GameObject Prefab { get; }

        public bool FixReference { get; }
    }

    public class CustomLocalization
    {
        private readonly Dictionary<string, Dictionary<string, string>> languages = new Dictionary<string, Dictionary<string, string>>();

        public void AddTranslation(string language, string key, string value)
        {
            if (!languages.TryGetValue(language, out Dictionary<string, string> translations))
            {
                translations = new Dictionary<string, string>();
                languages[language] = translations;
            }

            translations[key] = value;
        }

        public IReadOnlyDictionary<string, string> GetTranslations(string language)
        {
            return languages.TryGetValue(language, out Dictionary<string, string> translations) ? translations : new Dictionary<string, string>();
        }
    }
}

namespace Jotunn.Managers
{
    public class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();

        public List<string> PieceCategories { get; } = new List<string>();

        public List<CustomPiece> Pieces { get; } = new List<CustomPiece>();

        public void AddPieceCategory(string name)
        {
            if (!PieceCategories.Contains(name))
            {
                PieceCategories.Add(name);
            }
        }

        /// <summary>
        /// Keeps the piece, turns its requirements into the piece's resources from the game's
        /// items, and adds its prefab to ZNetScene.
        /// </summary>
        public void AddPiece(CustomPiece customPiece)
        {
            // Unlike Jotunn, the piece is not put into its PieceTable's list of pieces, and its
            // category and crafting station are only stored here, not set on the Piece component.
            Pieces.Add(customPiece);
            // Requirements are resolved at once from ObjectDB.instance, so an item it lacks, or a
            // call before ObjectDB wakes, leaves m_resItem null, whereas Jotunn resolves them once
            // the game's ObjectDB is ready; AmountPerLevel is not copied either.
            customPiece.Piece.m_resources = customPiece.Requirements
                .Select(r => new Piece.Requirement
                {
                    m_resItem = FindItem(r.Item),
                    m_amount = r.Amount,
                    m_recover = r.Recover
                })
                .ToArray();
            PrefabManager.Instance.AddPrefab(new CustomPrefab(customPiece.PiecePrefab, customPiece.FixReference));
        }

        private static ItemDrop FindItem(string name)
        {
            GameObject item = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
            return item != null ? item.GetComponent<ItemDrop>() : null;
        }
    }

    public class PrefabManager
    {
        private readonly List<CustomPrefab> prefabs = new List<CustomPrefab>();
        private bool registered;

        /// <summary>
        /// Hooks ZNetScene.Awake, where the game registers its prefabs, before anything else of
        /// the manager is used.
        /// </summary>
        static PrefabManager()
        {
            new Harmony(Main.ModGuid).Patch(AccessTools.Method(typeof(ZNetScene), "Awake"), postfix: new HarmonyMethod(typeof(PrefabManager), nameof(RegisterPrefabs)));
        }

        public static PrefabManager Instance { get; } = new PrefabManager();

        public static event Action OnPrefabsRegistered;

        /// <summary>
        /// Added to ZNetScene at once when its prefabs are already registered, else then.
        /// </summary>
        public void AddPrefab(CustomPrefab customPrefab)
        {
            prefabs.Add(customPrefab);
            if (registered && ZNetScene.instance != null)
            {
                ZNetScene.instance.m_prefabs.Add(customPrefab.Prefab);
            }
        }

        private static void RegisterPrefabs(ZNetScene __instance)
        {
            Instance.registered = true;
            __instance.m_prefabs.AddRange(Instance.prefabs.Select(p => p.Prefab));
            OnPrefabsRegistered?.Invoke();
        }
    }

    public class LocalizationManager
    {
        private readonly CustomLocalization localization = new CustomLocalization();

        public static LocalizationManager Instance { get; } = new LocalizationManager();

        public CustomLocalization GetLocalization()
        {
            return localization;
        }
    }
}
