/*
 * Reads an AssetBundle embedded as a manifest resource in this assembly and loads it from memory;
 * a missing resource is logged and returns null.
 */
using BepInEx;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace EvdeRa
{
    public static class EmbeddedAssetBundleLoader
    {
        public static AssetBundle LoadBundle(string resourcePath)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();

            using Stream stream = assembly.GetManifestResourceStream(resourcePath);

            if (stream == null)
            {
                Debug.LogError("AssetBundle resource not found: " + resourcePath);
                return null;
            }

            // The whole resource is buffered into one array sized to the stream length before
            // loading.
            byte[] bundleData = new byte[stream.Length];
            stream.Read(bundleData, 0, bundleData.Length);

            return AssetBundle.LoadFromMemory(bundleData);
        }
    }
}
