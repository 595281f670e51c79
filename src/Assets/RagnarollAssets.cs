using Jotunn.Utils;
using Ragnaroll.Core;
using UnityEngine;

namespace Ragnaroll.Assets
{
    /// <summary>
    /// Le paquet d'assets « ragnaroll », embarqué dans l'assembly et chargé une seule fois par
    /// Jotunn. Sans paquet, chaque recherche répond comme pour un asset absent.
    /// </summary>
    internal static class RagnarollAssets
    {
        private const string BundleName = "ragnaroll";

        private static AssetBundle _bundle;
        private static bool _loaded;

        private static AssetBundle Bundle
        {
            get
            {
                // A failed load is remembered, so the error is logged only once.
                if (_loaded) return _bundle;
                _loaded = true;
                _bundle = AssetUtils.LoadAssetBundleFromResources(BundleName, typeof(RagnarollAssets).Assembly);
                if (_bundle == null) Log.Error("Paquet d'assets « " + BundleName + " » introuvable : icônes et modèles vanilla gardés.");
                return _bundle;
            }
        }

        internal static bool Contains(string name) => Bundle != null && Bundle.Contains(name);

        /// <summary>Null when the bundle lacks the sprite.</summary>
        internal static Sprite LoadSprite(string name) => Contains(name) ? _bundle.LoadAsset<Sprite>(name) : null;

        internal static GameObject LoadPrefab(string name) => Contains(name) ? _bundle.LoadAsset<GameObject>(name) : null;

        internal static Texture2D LoadTexture(string name) => Contains(name) ? _bundle.LoadAsset<Texture2D>(name) : null;

        internal static void Unload()
        {
            if (_bundle != null) _bundle.Unload(false);
            _bundle = null;
            _loaded = false;
        }
    }
}
