// Stand-in for the Unity engine's AssetBundle. It reads the placeholder text format, one asset a
// line: "GameObject <name>" or "Sprite <name>", where a "/" in a GameObject's name makes a child,
// and "#" starts a comment line. The assets are blank objects outside the scene.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        private readonly List<Object> assets = new List<Object>();

        private AssetBundle()
        {
        }

        /// <summary>
        /// Null for empty or unreadable data, as in Unity.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            if (binary == null || binary.Length == 0)
            {
                return null;
            }

            string text;
            try
            {
                text = new UTF8Encoding(false, true).GetString(binary);
            }
            catch (DecoderFallbackException)
            {
                return null;
            }

            var bundle = new AssetBundle();
            foreach (string line in text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                string[] parts = line.Split(new[] { ' ' }, 2);
                string assetName = parts.Length > 1 ? parts[1].Trim() : string.Empty;
                if (assetName.Length == 0)
                {
                    return null;
                }

                if (parts[0] == "Sprite")
                {
                    bundle.assets.Add(new Sprite { name = assetName });
                }
                else if (parts[0] == "GameObject")
                {
                    bundle.AddGameObject(assetName.Split('/'));
                }
                else
                {
                    return null;
                }
            }

            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return assets.OfType<T>().FirstOrDefault(asset => asset.name == name);
        }

        public T[] LoadAllAssets<T>() where T : Object
        {
            return assets.OfType<T>().ToArray();
        }

        private void AddGameObject(string[] path)
        {
            GameObject current = LoadAsset<GameObject>(path[0]);
            if (current == null)
            {
                current = new GameObject(path[0], false);
                assets.Add(current);
            }

            for (int i = 1; i < path.Length; i++)
            {
                Transform child = current.transform.children.FirstOrDefault(c => c.name == path[i]);
                if (child == null)
                {
                    child = new GameObject(path[i], false).transform;
                    child.parent = current.transform;
                }

                current = child.gameObject;
            }
        }
    }
}
