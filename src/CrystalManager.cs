/*
 * Prepares crystal and regrow prefabs loaded from an asset bundle so they behave as networked,
 * damageable, non-removable pieces, and keeps them in a cache keyed by name. Initialize binds the
 * crystal config and attaches a single manager component to the plugin's object;
 * RegisterCrystalPrefabs then loads each defined crystal and each regrow prefab, adds or adjusts
 * their components and caches them. Crystal prefabs get health by size, break effects, drop
 * entries, hover text and the chunk-hiding visual, while regrow prefabs lose drops, pickables and
 * hover text and get a regrow timer instead.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace EvdeRa
{
    public sealed class CrystalManager : MonoBehaviour
    {
        /// <summary>
        /// The single manager component, found or added on the plugin's GameObject.
        /// </summary>
        private static CrystalManager instance;
        /// <summary>
        /// Set once the registration loops have run, even if some prefabs were missing, so later
        /// calls never retry them.
        /// </summary>
        private static bool prefabsRegistered;
        /// <summary>
        /// Regrow prefabs are not among the crystal definitions, so they are loaded by these fixed
        /// names, and FindCrystalDefinition never matches them.
        /// </summary>
        private static readonly string[] RegrowPrefabNames = new string[]
        {
            "Poison_Crystal_Regrow",
            "Frost_Crystal_Regrow",
            "Fire_Crystal_Regrow",
            "Lightning_Crystal_Regrow",
            "Raven_Crystal_Regrow"
        };
        /// <summary>
        /// Holds both crystal and regrow prefabs, keyed by the name each was loaded under.
        /// </summary>
        private static readonly Dictionary<string, GameObject> RegisteredCrystalPrefabs = new Dictionary<string, GameObject>();

        public static void Initialize(BaseUnityPlugin plugin, AssetBundle bundle, ConfigFile config)
        {
            // Config has to be bound before RegisterCrystalPrefabs for prepared prefabs to carry
            // configured drops, because preparation computes drop entries once and unbound
            // definitions fall back to defaults, which leaves raven crystals with no drops.
            CrystalConfigFile.Initialize(config);

            if (instance == null)
            {
                instance = plugin.GetComponent<CrystalManager>();
                if (instance == null)
                {
                    instance = plugin.gameObject.AddComponent<CrystalManager>();
                }
            }
        }

        public static void RegisterCrystalPrefabs(AssetBundle bundle)
        {
            if (prefabsRegistered || bundle == null)
            {
                return;
            }

            // Makes sure definitions exist even when Initialize had no config; this only builds
            // them and does not bind anything.
            CrystalConfigFile.BuildCrystalDefinitions();

            int registeredCount = 0;
            int missingCount = 0;
            int regrowCount = 0;
            int regrowMissingCount = 0;

            var definitions = CrystalConfigFile.Definitions;
            for (int i = 0; i < definitions.Count; i++)
            {
                CrystalConfigFile.CrystalDefinition crystal = definitions[i];
                GameObject prefab = bundle.LoadAsset<GameObject>(crystal.PrefabName);

                if (prefab == null)
                {
                    missingCount++;
                    Debug.LogWarning("Crystal prefab missing from asset bundle: " + crystal.PrefabName);
                    continue;
                }

                // Crystal prefabs are prepared and cached here; only the regrow prefabs below are
                // also handed to Jotunn's PrefabManager.
                PrepareCrystalPrefab(prefab, crystal);
                RegisteredCrystalPrefabs[crystal.PrefabName] = prefab;
                registeredCount++;
            }

            for (int i = 0; i < RegrowPrefabNames.Length; i++)
            {
                string prefabName = RegrowPrefabNames[i];
                GameObject prefab = bundle.LoadAsset<GameObject>(prefabName);
                if (prefab == null)
                {
                    regrowMissingCount++;
                    Debug.LogWarning("Crystal regrow prefab missing from asset bundle: " + prefabName);
                    continue;
                }

                PrepareRegrowPrefab(prefab);
                PrefabManager.Instance.AddPrefab(new CustomPrefab(prefab, true));
                RegisteredCrystalPrefabs[prefabName] = prefab;
                regrowCount++;
            }

            prefabsRegistered = true;
            Debug.Log("Crystal prefab preparation complete. Prepared crystals: " + registeredCount + ", Missing crystals: " + missingCount + ", Regrow registered: " + regrowCount + ", Regrow missing: " + regrowMissingCount);
        }

        public static GameObject GetPreparedCrystalPrefab(string prefabName)
        {
            if (string.IsNullOrWhiteSpace(prefabName))
            {
                return null;
            }

            GameObject prefab;
            RegisteredCrystalPrefabs.TryGetValue(prefabName, out prefab);
            return prefab;
        }

        private static void PrepareCrystalPrefab(GameObject prefab, CrystalConfigFile.CrystalDefinition crystal)
        {
            if (prefab == null || crystal == null)
            {
                return;
            }

            // Renaming to the definition name keeps later name-based lookups, such as
            // TryRestoreExistingCrystalState, matching the definition.
            prefab.name = crystal.PrefabName;

            // Strips every ItemDrop component from the prefab and its children.
            RemoveItemDrops(prefab);

            ZNetView netView = prefab.GetComponent<ZNetView>();
            if (netView == null)
            {
                netView = prefab.AddComponent<ZNetView>();
            }
            // The object is flagged as persistent, and its initial scale is synced across the
            // network.
            netView.m_persistent = true;
            netView.m_syncInitialScale = true;

            if (prefab.GetComponent<ZSyncTransform>() == null)
            {
                prefab.AddComponent<ZSyncTransform>();
            }

            Piece piece = prefab.GetComponent<Piece>();
            if (piece == null)
            {
                piece = prefab.AddComponent<Piece>();
            }
            // Allows placement off the ground and prevents the crystal from being removed as a
            // piece.
            piece.m_groundOnly = false;
            piece.m_canBeRemoved = false;

            EnsureCollider(prefab);

            WearNTear wear = prefab.GetComponent<WearNTear>();
            if (wear == null)
            {
                wear = prefab.AddComponent<WearNTear>();
            }

            // Health follows the size suffix: 100 for small, 300 for large and 200 otherwise;
            // CrystalBreakVisual hides one chunk each time this value drops.
            wear.m_health = ResolveDefaultHealth(crystal.PrefabName);
            wear.m_noRoofWear = true;

            GameObject destroyedVfx = null;
            GameObject sfxClayPotBreak = null;
            // Effect prefabs are looked up only when the scene already exists; otherwise the
            // destroyed effect list is left empty.
            if (ZNetScene.instance != null)
            {
                destroyedVfx = ZNetScene.instance.GetPrefab("vfx_destroyed");
                sfxClayPotBreak = ZNetScene.instance.GetPrefab("sfx_clay_pot_break");
            }
            var destroyedEffects = new List<EffectList.EffectData>();
            if (destroyedVfx != null)
            {
                destroyedEffects.Add(new EffectList.EffectData
                {
                    m_prefab = destroyedVfx,
                    m_enabled = true
                });
            }
            if (sfxClayPotBreak != null)
            {
                destroyedEffects.Add(new EffectList.EffectData
                {
                    m_prefab = sfxClayPotBreak,
                    m_enabled = true
                });
            }
            var destroyedEffect = new EffectList();
            destroyedEffect.m_effectPrefabs = destroyedEffects.ToArray();
            wear.m_destroyedEffect = destroyedEffect;

            CrystalRuntimeState runtime = prefab.GetComponent<CrystalRuntimeState>();
            if (runtime == null)
            {
                runtime = prefab.AddComponent<CrystalRuntimeState>();
            }

            // Drop entries are computed once here from whatever config values are current at
            // preparation time.
            runtime.Configure(CrystalConfigFile.BuildDropEntries(crystal));

            CrystalHoverText hoverText = prefab.GetComponent<CrystalHoverText>();
            if (hoverText == null)
            {
                hoverText = prefab.AddComponent<CrystalHoverText>();
            }
            hoverText.Configure(crystal.PrefabName);

            if (prefab.GetComponent<CrystalBreakVisual>() == null)
            {
                prefab.AddComponent<CrystalBreakVisual>();
            }
        }

        private static void PrepareRegrowPrefab(GameObject prefab)
        {
            if (prefab == null)
            {
                return;
            }

            prefab.name = prefab.name.Trim();

            // Regrow prefabs are stripped of item, pickable and crystal hover components, so they
            // do not offer the crystal pick-up prompt.
            RemoveItemDrops(prefab);
            RemovePickables(prefab);
            RemoveCrystalHoverText(prefab);

            ZNetView netView = prefab.GetComponent<ZNetView>();
            if (netView == null)
            {
                netView = prefab.AddComponent<ZNetView>();
            }
            netView.m_persistent = true;
            netView.m_syncInitialScale = true;

            if (prefab.GetComponent<ZSyncTransform>() == null)
            {
                prefab.AddComponent<ZSyncTransform>();
            }

            Piece piece = prefab.GetComponent<Piece>();
            if (piece == null)
            {
                piece = prefab.AddComponent<Piece>();
            }
            piece.m_groundOnly = false;
            piece.m_canBeRemoved = false;

            EnsureCollider(prefab);

            WearNTear wear = prefab.GetComponent<WearNTear>();
            if (wear == null)
            {
                wear = prefab.AddComponent<WearNTear>();
            }
            // With health at 1, a single point of damage is enough to use it up.
            wear.m_health = 1f;
            wear.m_noRoofWear = true;

            if (prefab.GetComponent<CrystalRegrowTimer>() == null)
            {
                prefab.AddComponent<CrystalRegrowTimer>();
            }
        }

        private static void EnsureCollider(GameObject prefab)
        {
            if (prefab == null)
            {
                return;
            }

            // An existing collider anywhere in the hierarchy, active or not, is left as it is, and
            // no box is added.
            Collider collider = prefab.GetComponentInChildren<Collider>(true);
            if (collider != null)
            {
                return;
            }

            BoxCollider boxCollider = prefab.GetComponent<BoxCollider>();
            if (boxCollider == null)
            {
                boxCollider = prefab.AddComponent<BoxCollider>();
            }

            // With no renderers, the added box keeps its default size and position.
            Renderer[] renderers = prefab.GetComponentsInChildren<Renderer>(true);
            if (renderers.Length == 0)
            {
                return;
            }

            // Merges all renderer bounds into one world-space box; the center is converted into
            // the prefab's local space, and the size is used as measured.
            Bounds bounds = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++)
            {
                bounds.Encapsulate(renderers[i].bounds);
            }

            boxCollider.center = prefab.transform.InverseTransformPoint(bounds.center);
            boxCollider.size = bounds.size;
        }

        private static float ResolveDefaultHealth(string prefabName)
        {
            if (string.IsNullOrWhiteSpace(prefabName))
            {
                return 200f;
            }

            // Small is tested first, so a name containing both suffixes gets 100.
            if (prefabName.IndexOf("_Small", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return 100f;
            }

            if (prefabName.IndexOf("_Large", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return 300f;
            }

            return 200f;
        }

        private static void RemoveItemDrops(GameObject root)
        {
            if (root == null)
            {
                return;
            }

            var drops = root.GetComponentsInChildren<ItemDrop>(true);
            for (int i = 0; i < drops.Length; i++)
            {
                if (drops[i] != null)
                {
                    // The second argument allows destroying components that belong to assets,
                    // which bundle-loaded prefabs are.
                    UnityEngine.Object.DestroyImmediate(drops[i], true);
                }
            }
        }

        private static void RemovePickables(GameObject root)
        {
            if (root == null)
            {
                return;
            }

            var pickables = root.GetComponentsInChildren<Pickable>(true);
            for (int i = 0; i < pickables.Length; i++)
            {
                if (pickables[i] != null)
                {
                    UnityEngine.Object.DestroyImmediate(pickables[i], true);
                }
            }
        }

        private static void RemoveCrystalHoverText(GameObject root)
        {
            if (root == null)
            {
                return;
            }

            var hoverComponents = root.GetComponentsInChildren<CrystalHoverText>(true);
            for (int i = 0; i < hoverComponents.Length; i++)
            {
                if (hoverComponents[i] != null)
                {
                    UnityEngine.Object.DestroyImmediate(hoverComponents[i], true);
                }
            }
        }

        public static bool TryRestoreExistingCrystalState(CrystalRuntimeState runtime)
        {
            if (runtime == null || runtime.gameObject == null)
            {
                return false;
            }

            // Building the definitions here is harmless when they already exist, because the build
            // is guarded against running twice.
            CrystalConfigFile.BuildCrystalDefinitions();

            // Spawned instances are named like Fire_Crystal(Clone), which is reduced to
            // Fire_Crystal for the lookup.
            string prefabName = CleanPrefabName(runtime.gameObject.name);
            if (string.IsNullOrWhiteSpace(prefabName))
            {
                return false;
            }

            CrystalConfigFile.CrystalDefinition crystal = CrystalConfigFile.FindCrystalDefinition(prefabName);
            if (crystal == null)
            {
                return false;
            }

            // Reapplies drops from the current config values, so an existing crystal reflects
            // settings bound after its prefab was prepared.
            runtime.Configure(CrystalConfigFile.BuildDropEntries(crystal));

            CrystalHoverText hoverText = runtime.GetComponent<CrystalHoverText>();
            if (hoverText != null)
            {
                hoverText.Configure(crystal.PrefabName);
            }

            // Returns true only when a matching definition was found and applied; regrow objects
            // and unknown names return false.
            return true;
        }

        private static string CleanPrefabName(string prefabName)
        {
            if (string.IsNullOrWhiteSpace(prefabName))
            {
                return string.Empty;
            }

            string cleaned = prefabName.Trim();
            if (cleaned.EndsWith("(Clone)", StringComparison.OrdinalIgnoreCase))
            {
                cleaned = cleaned.Substring(0, cleaned.Length - "(Clone)".Length).Trim();
            }

            return cleaned;
        }
    }
}
