/*
 * Keeps key-to-text translations in a static dictionary and pushes every entry into Jotunn's
 * localization as English when asked. Localizer is a thin front for adding and registering
 * entries; entries added after a Register call are pushed only by the next call.
 */
using Jotunn.Managers;
using System.Collections.Generic;
using UnityEngine;

namespace EvdeRa
{
    public static class LocalizationCache
    {
        private static readonly Dictionary<string, string> translations = new Dictionary<string, string>();

        public static void Add(string key, string value)
        {
            // Adding the same key again replaces its earlier value.
            translations[key] = value;
        }

        public static string Get(string key, string fallback = null)
        {
            // A missing key returns the fallback, or the key itself when no fallback is given.
            return translations.TryGetValue(key, out var translation) ? translation : (fallback ?? key);
        }

        public static void RegisterToJotunnLocalization()
        {
            var localization = LocalizationManager.Instance.GetLocalization();

            foreach (var kvp in translations)
            {
                localization.AddTranslation("English", kvp.Key, kvp.Value);
            }
        }
    }

    public class LocalizeKey : MonoBehaviour
    {
        public string Key;

        public void Awake()
        {
            // Components with a null or empty key do nothing.
            if (string.IsNullOrEmpty(Key))
            {
                return;
            }

            var text = LocalizationCache.Get(Key);
        }
    }

    public static class Localizer
    {
        /// <summary>
        /// Adds a translation to the local cache.
        /// </summary>
        public static void Add(string key, string value)
        {
            LocalizationCache.Add(key, value);
        }

        /// <summary>
        /// Pushes all cached translations into Jotunn Localization.
        /// </summary>
        public static void Register()
        {
            LocalizationCache.RegisterToJotunnLocalization();
        }
    }
}
