/*
 * Supplies the in-game hover label for a crystal, turning a prefab name into a readable title such
 * as Large Poison Crystal followed by a pick-up prompt. The name comes from Configure when that is
 * called; otherwise it is derived lazily from the object's own name with any (Clone) suffix
 * removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EvdeRa
{
    public class CrystalHoverText : MonoBehaviour, Hoverable
    {
        /// <summary>
        /// Cached label; null or blank means it is not yet resolved, and EnsureHoverName fills it
        /// on demand.
        /// </summary>
        private string hoverName;

        private void Awake()
        {
            EnsureHoverName();
        }

        public void Configure(string prefabName)
        {
            hoverName = BuildHoverName(prefabName);
        }

        public string GetHoverText()
        {
            EnsureHoverName();
            // Falls back to a generic label if resolution still produced nothing usable.
            string resolvedHoverName = string.IsNullOrWhiteSpace(hoverName) ? "Crystal" : hoverName;
            return resolvedHoverName + "\n[<color=yellow><b>E</b></color>] Pick up";
        }

        public string GetHoverName()
        {
            EnsureHoverName();
            return string.IsNullOrWhiteSpace(hoverName) ? "Crystal" : hoverName;
        }

        private void EnsureHoverName()
        {
            if (!string.IsNullOrWhiteSpace(hoverName))
            {
                return;
            }

            // Instances spawned from a prefab carry a (Clone) suffix, which is cut off before the
            // name is parsed.
            string rawName = gameObject != null ? gameObject.name : string.Empty;
            if (!string.IsNullOrWhiteSpace(rawName) && rawName.EndsWith("(Clone)", StringComparison.OrdinalIgnoreCase))
            {
                rawName = rawName.Substring(0, rawName.Length - "(Clone)".Length).Trim();
            }

            hoverName = BuildHoverName(rawName);
        }

        private static string BuildHoverName(string prefabName)
        {
            if (string.IsNullOrWhiteSpace(prefabName))
            {
                return "Crystal";
            }

            // Splits on underscores, e.g. Poison_Crystal_Large gives Poison, Crystal and Large,
            // which becomes Large Poison Crystal; Frost_Crystal_Regrow becomes Medium Frost
            // Crystal because Regrow and Crystal are dropped and no size token is present.
            string[] tokens = prefabName.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length == 0)
            {
                return "Crystal";
            }

            string size = "Medium";
            var remainingTokens = new List<string>();

            // Size tokens are matched at any position; if several appear, the last one wins.
            for (int i = 0; i < tokens.Length; i++)
            {
                string token = tokens[i];
                if (string.Equals(token, "Small", StringComparison.OrdinalIgnoreCase))
                {
                    size = "Small";
                    continue;
                }

                if (string.Equals(token, "Large", StringComparison.OrdinalIgnoreCase))
                {
                    size = "Large";
                    continue;
                }

                if (string.Equals(token, "Crystal", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (string.Equals(token, "Regrow", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                remainingTokens.Add(UppercaseFirst(token));
            }

            if (remainingTokens.Count == 0)
            {
                return size + " Crystal";
            }

            return size + " " + string.Join(" ", remainingTokens.ToArray()) + " Crystal";
        }

        private static string UppercaseFirst(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            if (value.Length == 1)
            {
                return value.ToUpperInvariant();
            }

            // Normalises case, so pOISON becomes Poison.
            return char.ToUpperInvariant(value[0]) + value.Substring(1).ToLowerInvariant();
        }
    }
}
