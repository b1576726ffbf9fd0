/*
 * Plugin entry point that applies all Harmony patches and wires the embedded crystal bundle into
 * the piece system. Startup runs in order: patch, load the bundle, add a PlacementWatcher to every
 * bundle prefab, register piece categories, initialize the crystal manager and register its
 * prefabs, then subscribe to Jotunn's prefab event. Relic registration waits for that event and
 * then for ZNetScene. If the bundle fails to load, nothing after the error log runs.
 */
using BepInEx;
using HarmonyLib;
using Jotunn.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvdeRa
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    public class EvdeRa : BaseUnityPlugin
    {
        public const string PluginGUID = "EvdeRa";
        public const string PluginName = "EvdeRa";
        public const string PluginVersion = "1.0.1";

        private const string PreferredCategoryName = "RavenCrystals";
        /// <summary>
        /// Shared list that PlacementWatcher instances fill with live placed objects.
        /// </summary>
        private static readonly List<GameObject> placedObjects = new List<GameObject>();
        private AssetBundle crystalBundle;

        public static string GetPreferredCategoryName()
        {
            return PreferredCategoryName;
        }

        private void Awake()
        {
            new Harmony("syrino.crystals").PatchAll();

            crystalBundle = EmbeddedAssetBundleLoader.LoadBundle("EvdeRa.evdera");

            if (crystalBundle == null)
            {
                Logger.LogError("Failed to load embedded AssetBundle.");
                return;
            }

            TrackAllPrefabsInBundle(crystalBundle);

            var categories = RelicRegistrar.GetAllCategories();
            foreach (var cat in categories)
            {
                PieceManager.Instance.AddPieceCategory(cat);
            }

            CrystalManager.Initialize(this, crystalBundle, Config);
            CrystalManager.RegisterCrystalPrefabs(crystalBundle);
            PrefabManager.OnPrefabsRegistered += OnPrefabsRegistered;
        }

        private void OnDestroy()
        {
            // Unsubscribing keeps the static event from calling back into a destroyed plugin.
            PrefabManager.OnPrefabsRegistered -= OnPrefabsRegistered;
        }

        private void OnPrefabsRegistered()
        {
            StartCoroutine(DelayedRegister(crystalBundle));
        }

        /// <summary>
        /// Checks once per frame until ZNetScene exists, then registers relics.
        /// </summary>
        private IEnumerator DelayedRegister(AssetBundle bundle)
        {
            while (ZNetScene.instance == null)
            {
                yield return null;
            }

            RelicRegistrar.RegisterAllRelics(bundle);
        }

        /// <summary>
        /// Adds a PlacementWatcher to every prefab in the given bundle that does not have one yet.
        /// </summary>
        public static void TrackAllPrefabsInBundle(AssetBundle bundle)
        {
            PlacementWatcher.RegisterList = placedObjects;
            GameObject[] prefabs = bundle.LoadAllAssets<GameObject>();
            foreach (var go in prefabs)
            {
                if (go != null && go.GetComponent<PlacementWatcher>() == null)
                {
                    go.AddComponent<PlacementWatcher>();
                }
            }
        }
    }
}
