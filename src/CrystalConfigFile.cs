/*
 * Holds the fixed list of crystal types and their drop settings, binds those settings into BepInEx
 * config sections, and turns them into clamped drop entries. Initialize builds the definitions
 * once and then binds ConfigEntry objects onto them; ordinary crystals get one item with a min and
 * max, while raven crystals get four independent slots. BuildDropEntries reads the bound values,
 * falling back to the built-in defaults for any entry not yet bound, and FindCrystalDefinition
 * looks a type up by exact prefab name.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace EvdeRa
{
    public static class CrystalConfigFile
    {
        /// <summary>
        /// Fixed size of every raven slot array; the binding loop and the drop loop both iterate up
        /// to it.
        /// </summary>
        private const int RavenDropSlotCount = 4;
        /// <summary>
        /// Shared static list, filled once by BuildCrystalDefinitions and then mutated in place
        /// when config entries are bound onto its items.
        /// </summary>
        private static readonly List<CrystalDefinition> CrystalDefinitions = new List<CrystalDefinition>();

        public static IReadOnlyList<CrystalDefinition> Definitions
        {
            get
            {
                return CrystalDefinitions;
            }
        }

        /// <summary>
        /// With a null config nothing is built or bound; BuildCrystalDefinitions can still be
        /// called on its own, and drop entries then rely on defaults.
        /// </summary>
        public static void Initialize(ConfigFile configFile)
        {
            if (configFile == null)
            {
                return;
            }

            BuildCrystalDefinitions();
            BindCrystalConfigs(configFile);
        }

        public static void BuildCrystalDefinitions()
        {
            // This guard makes repeated calls harmless; without it the list would gain duplicate
            // definitions on every call.
            if (CrystalDefinitions.Count > 0)
            {
                return;
            }

            CrystalDefinitions.Add(CreateCrystalDefinition("Poison_Crystal_Small", "Essence_Poison", 2, 2, false));
            CrystalDefinitions.Add(CreateCrystalDefinition("Poison_Crystal", "Essence_Poison", 5, 5, false));
            CrystalDefinitions.Add(CreateCrystalDefinition("Poison_Crystal_Large", "Essence_Poison", 10, 10, false));
            CrystalDefinitions.Add(CreateCrystalDefinition("Frost_Crystal_Small", "Essence_Frost", 2, 2, false));
            CrystalDefinitions.Add(CreateCrystalDefinition("Frost_Crystal", "Essence_Frost", 5, 5, false));
            CrystalDefinitions.Add(CreateCrystalDefinition("Frost_Crystal_Large", "Essence_Frost", 10, 10, false));
            CrystalDefinitions.Add(CreateCrystalDefinition("Fire_Crystal_Small", "Essence_Fire", 2, 2, false));
            CrystalDefinitions.Add(CreateCrystalDefinition("Fire_Crystal", "Essence_Fire", 5, 5, false));
            CrystalDefinitions.Add(CreateCrystalDefinition("Fire_Crystal_Large", "Essence_Fire", 10, 10, false));
            CrystalDefinitions.Add(CreateCrystalDefinition("Lightning_Crystal_Small", "Essence_Lightning", 2, 2, false));
            CrystalDefinitions.Add(CreateCrystalDefinition("Lightning_Crystal", "Essence_Lightning", 5, 5, false));
            CrystalDefinitions.Add(CreateCrystalDefinition("Lightning_Crystal_Large", "Essence_Lightning", 10, 10, false));
            // Raven crystals have no single drop item; their default min and max only seed the
            // per-slot values bound later.
            CrystalDefinitions.Add(CreateCrystalDefinition("Raven_Crystal_Small", string.Empty, 2, 2, true));
            CrystalDefinitions.Add(CreateCrystalDefinition("Raven_Crystal", string.Empty, 3, 3, true));
            CrystalDefinitions.Add(CreateCrystalDefinition("Raven_Crystal_Large", string.Empty, 5, 5, true));
        }

        private static CrystalDefinition CreateCrystalDefinition(string prefabName, string defaultDropItem, int defaultDropMin, int defaultDropMax, bool isRavenCrystal)
        {
            var crystalDefinition = new CrystalDefinition();
            crystalDefinition.PrefabName = prefabName;
            crystalDefinition.DefaultDropItem = defaultDropItem;
            crystalDefinition.DefaultDropMin = defaultDropMin;
            crystalDefinition.DefaultDropMax = defaultDropMax;
            crystalDefinition.IsRavenCrystal = isRavenCrystal;
            return crystalDefinition;
        }

        private static void BindCrystalConfigs(ConfigFile config)
        {
            for (int i = 0; i < CrystalDefinitions.Count; i++)
            {
                CrystalDefinition crystal = CrystalDefinitions[i];
                // Each crystal gets its own section, e.g. Crystal.Fire_Crystal_Large with the keys
                // DropItem, DropMin and DropMax.
                string section = "Crystal." + crystal.PrefabName;

                if (!crystal.IsRavenCrystal)
                {
                    crystal.DropItem = config.Bind(
                        section,
                        "DropItem",
                        crystal.DefaultDropItem,
                        "Drop item prefab for " + crystal.PrefabName + ".");

                    crystal.DropMin = config.Bind(
                        section,
                        "DropMin",
                        crystal.DefaultDropMin,
                        "Minimum drop amount for " + crystal.PrefabName + ".");

                    crystal.DropMax = config.Bind(
                        section,
                        "DropMax",
                        crystal.DefaultDropMax,
                        "Maximum drop amount for " + crystal.PrefabName + ".");

                    continue;
                }

                // Raven slots are keyed Drop1Item to Drop4Item, each with matching Min and Max
                // keys; slot defaults are the four essences in order, and all slots share the
                // crystal's default range, e.g. 3 to 3 for Raven_Crystal.
                for (int slotIndex = 0; slotIndex < RavenDropSlotCount; slotIndex++)
                {
                    string defaultItem = string.Empty;
                    if (slotIndex == 0) defaultItem = "Essence_Poison";
                    if (slotIndex == 1) defaultItem = "Essence_Frost";
                    if (slotIndex == 2) defaultItem = "Essence_Fire";
                    if (slotIndex == 3) defaultItem = "Essence_Lightning";

                    crystal.RavenDropItems[slotIndex] = config.Bind(
                        section,
                        "Drop" + (slotIndex + 1) + "Item",
                        defaultItem,
                        "Drop item prefab for Raven drop slot " + (slotIndex + 1) + " on " + crystal.PrefabName + ". Leave blank to disable the slot.");

                    crystal.RavenDropMins[slotIndex] = config.Bind(
                        section,
                        "Drop" + (slotIndex + 1) + "Min",
                        crystal.DefaultDropMin,
                        "Minimum drop amount for Raven drop slot " + (slotIndex + 1) + " on " + crystal.PrefabName + ".");

                    crystal.RavenDropMaxs[slotIndex] = config.Bind(
                        section,
                        "Drop" + (slotIndex + 1) + "Max",
                        crystal.DefaultDropMax,
                        "Maximum drop amount for Raven drop slot " + (slotIndex + 1) + " on " + crystal.PrefabName + ".");
                }
            }
        }

        /// <summary>
        /// Returns a new list on each call, empty for a null crystal or when no item name is set.
        /// </summary>
        public static List<CrystalDropEntry> BuildDropEntries(CrystalDefinition crystal)
        {
            var entries = new List<CrystalDropEntry>();
            if (crystal == null)
            {
                return entries;
            }

            if (crystal.IsRavenCrystal)
            {
                for (int slotIndex = 0; slotIndex < RavenDropSlotCount; slotIndex++)
                {
                    // An unbound slot reads as blank and is skipped, so before binding a raven
                    // crystal yields no entries at all.
                    string itemName = crystal.RavenDropItems[slotIndex] != null ? crystal.RavenDropItems[slotIndex].Value : string.Empty;
                    if (string.IsNullOrWhiteSpace(itemName))
                    {
                        continue;
                    }

                    int min = crystal.RavenDropMins[slotIndex] != null ? crystal.RavenDropMins[slotIndex].Value : crystal.DefaultDropMin;
                    int max = crystal.RavenDropMaxs[slotIndex] != null ? crystal.RavenDropMaxs[slotIndex].Value : crystal.DefaultDropMax;
                    // Clamps so min is never negative and max is never below min: a configured min
                    // of -3 with max -1 becomes 0 and 0, and min 5 with max 2 becomes 5 and 5.
                    min = Mathf.Max(0, min);
                    max = Mathf.Max(min, max);
                    entries.Add(new CrystalDropEntry(itemName, min, max));
                }

                return entries;
            }

            // Unbound entries fall back to the definition's defaults, so ordinary crystals still
            // drop their essence before config binding.
            int normalMin = crystal.DropMin != null ? crystal.DropMin.Value : crystal.DefaultDropMin;
            int normalMax = crystal.DropMax != null ? crystal.DropMax.Value : crystal.DefaultDropMax;
            normalMin = Mathf.Max(0, normalMin);
            normalMax = Mathf.Max(normalMin, normalMax);
            string resolvedItemName = crystal.DropItem != null ? crystal.DropItem.Value : crystal.DefaultDropItem;

            // A blank configured item removes the drop entirely instead of falling back to the
            // default item.
            if (!string.IsNullOrWhiteSpace(resolvedItemName))
            {
                entries.Add(new CrystalDropEntry(resolvedItemName, normalMin, normalMax));
            }

            return entries;
        }

        public static CrystalDefinition FindCrystalDefinition(string prefabName)
        {
            for (int i = 0; i < CrystalDefinitions.Count; i++)
            {
                CrystalDefinition crystal = CrystalDefinitions[i];
                if (crystal == null)
                {
                    continue;
                }

                // Ordinal, case-sensitive match, so any (Clone) suffix has to be removed before
                // lookup; null is returned when nothing matches.
                if (string.Equals(crystal.PrefabName, prefabName, StringComparison.Ordinal))
                {
                    return crystal;
                }
            }

            return null;
        }

        /// <summary>
        /// Mutable record for one crystal type; its ConfigEntry fields stay null until bound, raven
        /// crystals fill only the slot arrays, and the others fill only DropItem, DropMin and
        /// DropMax.
        /// </summary>
        public sealed class CrystalDefinition
        {
            public string PrefabName;
            public string DefaultDropItem;
            public int DefaultDropMin;
            public int DefaultDropMax;
            public bool IsRavenCrystal;
            public ConfigEntry<string> DropItem;
            public ConfigEntry<int> DropMin;
            public ConfigEntry<int> DropMax;
            public ConfigEntry<string>[] RavenDropItems = new ConfigEntry<string>[RavenDropSlotCount];
            public ConfigEntry<int>[] RavenDropMins = new ConfigEntry<int>[RavenDropSlotCount];
            public ConfigEntry<int>[] RavenDropMaxs = new ConfigEntry<int>[RavenDropSlotCount];
        }
    }

    /// <summary>
    /// One resolved drop: an item prefab name and a count range, which satisfies 0 &lt;= Min &lt;=
    /// Max when built by BuildDropEntries.
    /// </summary>
    public sealed class CrystalDropEntry
    {
        public string ItemName;
        public int Min;
        public int Max;

        public CrystalDropEntry(string itemName, int min, int max)
        {
            ItemName = itemName;
            Min = min;
            Max = max;
        }
    }
}
