// Stand-in for Unity's AssetBundle (UnityEngine). The placeholder bundle is a text list of asset
// names, one a line ('#' starts a comment). Each asset is a blank placeholder made on first load:
// sprites and textures a plain opaque 64x64 image, prefabs a unit cube with a mesh filter and a
// renderer whose material has a blank texture. No art is shipped; missing art stays blank.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private const int ImageSize = 64;
        private static readonly Color32 Blank = new Color32(128, 128, 128, 255);

        private readonly List<string> m_names = new List<string>();
        private readonly Dictionary<(string, Type), Object> m_loaded = new Dictionary<(string, Type), Object>();
        private GameObject m_container;
        private bool m_unloaded;

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
                    bundle.m_names.Add(line);
                }
            }
            return bundle;
        }

        public bool Contains(string name) => !m_unloaded && m_names.Contains(name);

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        /// <summary>The same placeholder every time for a name and type; null for a name the bundle lacks.</summary>
        public Object LoadAsset(string name, Type type)
        {
            if (!Contains(name)) return null;
            if (m_loaded.TryGetValue((name, type), out Object asset)) return asset;
            if (type == typeof(Sprite)) asset = PlainSprite(name, Blank);
            else if (type == typeof(Texture2D) || type == typeof(Texture)) asset = Plain(name, ImageSize, Blank);
            else if (type == typeof(GameObject)) asset = MakePrefab(name);
            else return null;
            m_loaded[(name, type)] = asset;
            return asset;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            m_unloaded = true;
            if (!unloadAllLoadedObjects) return;
            foreach (Object asset in m_loaded.Values) DestroyImmediate(asset);
            m_loaded.Clear();
        }

        /// <summary>A readable image of one colour; the host's own placeholder art is made the same way.</summary>
        internal static Texture2D Plain(string name, int size, Color32 color)
        {
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false) { name = name };
            var pixels = new Color32[size * size];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = color;
            texture.SetPixels32(pixels);
            texture.Apply();
            return texture;
        }

        internal static Sprite PlainSprite(string name, Color32 color)
        {
            Sprite sprite = Sprite.Create(Plain(name, ImageSize, color), new Rect(0f, 0f, ImageSize, ImageSize), new Vector2(0.5f, 0.5f), 100f);
            sprite.name = name;
            return sprite;
        }

        private GameObject MakePrefab(string name)
        {
            if (m_container == null)
            {
                m_container = new GameObject("AssetBundle");
                m_container.SetActive(false);
            }
            var prefab = new GameObject(name);
            prefab.transform.SetParent(m_container.transform, false);
            var mesh = new Mesh { name = name, bounds = new Bounds(new Vector3(0f, 0.5f, 0f), Vector3.one) };
            prefab.AddComponent<MeshFilter>().sharedMesh = mesh;
            var material = new Material(Shader.Find("Standard")) { name = name, mainTexture = Plain("tex_" + name, ImageSize, Blank) };
            prefab.AddComponent<MeshRenderer>().sharedMaterial = material;
            return prefab;
        }
    }
}
