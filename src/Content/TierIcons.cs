using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using Ragnaroll.Core;

namespace Ragnaroll.Content
{
    /// <summary>
    /// <para>Icônes d'items déclinées par tier : l'étoile de niveau <c>level_2/star</c> de l'affichage des
    /// créatures du jeu est lue une fois, puis cuite dans une copie de l'icône de base pour chaque tier
    /// qui en porte.</para>
    /// </summary>
    internal static class TierIcons
    {
        /// <summary>
        /// Both paths are relative to the creature HUD root. The fill is a child of the outline.
        /// </summary>
        private const string OutlinePath = "level_2/star";
        private const string FillPath = "level_2/star/star (1)";

        /// <summary>Liseré d'1 px autour des sprites composés.</summary>
        private const uint SpriteExtrude = 1;

        private static readonly Dictionary<string, Sprite[]> ByName = new Dictionary<string, Sprite[]>();

        private static Color32[] s_star;
        private static bool s_starSearched;
        private static bool s_failureReported;

        private static readonly List<Waiting> Pending = new List<Waiting>();

        /// <summary>Inscrit l'icône de base d'un item pour y cuire les étoiles de tier. Un appel parvenu avant
        /// la lecture de l'étoile est mis en attente, pas perdu.</summary>
        internal static void Register(string nameToken, Sprite poor, string iconName)
        {
            if (string.IsNullOrEmpty(nameToken) || poor == null)
                return;
            // Three outcomes: if the star is read, compose now; if it was searched for and not
            // found, keep the original icon; otherwise, queue until ComposeAll.
            if (s_star != null)
            {
                Compose(nameToken, poor, iconName);
                return;
            }
            if (s_starSearched)
                return; // Étoile déjà cherchée sans succès : icônes d'origine conservées.
            Pending.Add(new Waiting { NameToken = nameToken, Poor = poor, IconName = iconName });
        }

        /// <summary>
        /// Lit une fois l'étoile de niveau dans l'affichage des créatures du jeu, puis compose les icônes en attente.
        /// </summary>
        internal static void ComposeAll(GameObject creatureHud)
        {
            // This is one-shot. The flag is set before the read, so a failed or throwing read is
            // never retried.
            if (s_starSearched)
                return;
            s_starSearched = true;

            Stopwatch watch = Stopwatch.StartNew();
            string reason = null;
            try { s_star = ReadGameStar(creatureHud); }
            catch (Exception e) { reason = e.ToString(); }

            if (s_star == null)
            {
                Log.Warning("Étoile de niveau introuvable dans l'affichage des créatures (« "
                    + OutlinePath + " ») : le tier des têtes et des joints restera un chiffre." + (reason != null ? " " + reason : ""));
                // Queued registrations are dropped, so those items keep their original icons.
                Pending.Clear();
                return;
            }

            int composed = 0;
            foreach (Waiting waiting in Pending)
                if (Compose(waiting.NameToken, waiting.Poor, waiting.IconName))
                    composed++;
            // The queue is emptied only after every entry has been tried. A failed entry is not
            // kept for another pass.
            Pending.Clear();
            Log.Debug($"Icônes de tier composées pour {composed} objets en {watch.Elapsed.TotalMilliseconds:F1} ms.");
        }

        /// <summary>Les icônes de tier de <paramref name="nameToken"/> sont-elles composées ?</summary>
        internal static bool Has(string nameToken)
        {
            return nameToken != null && ByName.ContainsKey(nameToken);
        }

        /// <summary>Icône composée de <paramref name="nameToken"/> à la qualité <paramref name="quality"/>.</summary>
        internal static bool TryGet(string nameToken, int quality, out Sprite sprite)
        {
            sprite = null;
            if (nameToken == null || !ByName.TryGetValue(nameToken, out Sprite[] bank))
                return false;
            // Of clamps to 1–4, so bank index 0 is never read.
            sprite = bank[(int)Tiers.Of(quality)];
            return true;
        }

        /// <summary>Icône stampée du niveau courant, ou icône d'origine si l'item ne stampe pas de niveau.</summary>
        internal static Sprite IconOf(ItemDrop.ItemData.SharedData shared, int quality)
        {
            // With no composed bank, the first original icon is used. It is null if the item has
            // none.
            return TryGet(shared.m_name, quality, out Sprite stamped)
                ? stamped
                : (shared.m_icons != null && shared.m_icons.Length > 0 ? shared.m_icons[0] : null);
        }

        private static bool Compose(string nameToken, Sprite poor, string iconName)
        {
            try
            {
                Texture2D texture = poor.texture;
                Rect rect = poor.rect;
                // GetPixels32 reads the whole texture, and the stamp coordinates assume the icon
                // fills it. The sprite must therefore be an unpacked, readable texture covering it
                // exactly.
                if (texture == null || !texture.isReadable || poor.packed
                    || rect.x != 0f || rect.y != 0f || rect.width != texture.width || rect.height != texture.height)
                {
                    ReportFailure("Icône « " + iconName + " » illisible : le tier des objets restera un chiffre. "
                        + "Relancer scripts/build-assets.ps1.");
                    return false;
                }

                Color32[] icon = texture.GetPixels32();
                // Five slots let the bank be indexed directly by the tier's integer value.
                Sprite[] bank = new Sprite[5];
                for (Tier tier = Tier.Poor; tier <= Tier.Legendary; tier++)
                {
                    int count = TierStars.Count(tier);
                    // Tiers that carry no star reuse the base sprite instead of a copy.
                    bank[(int)tier] = count == 0
                        ? poor
                        : CreateSprite(poor, TierStars.Stamp(icon, texture.width, texture.height, s_star, count), iconName + "_tier" + (int)tier);
                }
                // Registering the same token again replaces its bank.
                ByName[nameToken] = bank;
                return true;
            }
            catch (Exception e)
            {
                ReportFailure("Icônes de tier de « " + iconName + " » impossibles : le tier des objets restera un chiffre. " + e);
                return false;
            }
        }

        /// <summary>Un seul avertissement : un échec répété pour chaque icône noierait le journal.</summary>
        private static void ReportFailure(string message)
        {
            if (s_failureReported)
                return;
            s_failureReported = true;
            Log.Warning(message);
        }

        private static Sprite CreateSprite(Sprite poor, Color32[] pixels, string name)
        {
            Texture2D src = poor.texture;
            // The sampling settings are copied so the stamped icon renders like the base one.
            Texture2D copy = new Texture2D(src.width, src.height, TextureFormat.RGBA32, true, false)
            {
                name = name,
                filterMode = src.filterMode,
                wrapMode = src.wrapMode,
                anisoLevel = src.anisoLevel,
                mipMapBias = src.mipMapBias,
            };
            copy.SetPixels32(pixels);

            Rect r = poor.rect;
            // The pivot is converted from pixels to a fraction. A pivot of (32, 32) in a 64×64
            // rect gives (0.5, 0.5).
            Sprite sprite = Sprite.Create(copy, r, new Vector2(poor.pivot.x / r.width, poor.pivot.y / r.height), poor.pixelsPerUnit, SpriteExtrude, SpriteMeshType.Tight, poor.border, false);
            sprite.name = name;
            // The pixels and mipmaps are uploaded and the CPU copy is freed. A composed sprite
            // then fails the readability check if it is passed to Compose again.
            copy.Apply(makeNoLongerReadable: true); // Le CPU n'a plus rien à relire.
            return sprite;
        }

        private static Color32[] ReadGameStar(GameObject creatureHud)
        {
            if (creatureHud == null)
                return null;
            Transform outlineTr = creatureHud.transform.Find(OutlinePath);
            Transform fillTr = creatureHud.transform.Find(FillPath);
            Image outline = outlineTr != null ? outlineTr.GetComponent<Image>() : null;
            Image fill = fillTr != null ? fillTr.GetComponent<Image>() : null;
            if (outline == null || fill == null || outline.sprite == null || fill.sprite == null)
                return null;

            Color32[] outlinePixels = ReadSprite(outline.sprite, TierStars.OutlineSize);
            Color32[] fillPixels = ReadSprite(fill.sprite, TierStars.FillSize);
            return outlinePixels == null || fillPixels == null ? null : TierStars.Build(outlinePixels, outline.color, fillPixels, fill.color);
        }

        /// <summary>
        /// Pixels d'un sprite d'UI, normalisés à <tt><paramref name="size"/>×<paramref name="size"/></tt> par un blit GPU.
        /// Les sprites de l'atlas sont la seule voie d'accès : leur texture source n'est pas lisible sur le CPU.
        /// </summary>
        private static Color32[] ReadSprite(Sprite sprite, int size)
        {
            Texture2D atlas = sprite.texture;
            // A rotated packed sprite is rejected because the blit below is axis-aligned.
            if (atlas == null || sprite.packed && sprite.packingRotation != SpritePackingRotation.None)
                return null;

            // For a packed sprite, textureRect gives its actual placement in the atlas.
            Rect r = sprite.packed ? sprite.textureRect : sprite.rect;
            if (r.width <= 0f || r.height <= 0f)
                return null;

            RenderTexture temp = RenderTexture.GetTemporary(size, size, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
            RenderTexture previous = RenderTexture.active;
            Texture2D readback = null;
            try
            {
                // Scale and offset are UV fractions. A 30×30 region at (60, 0) in a 256×256 atlas
                // gives a scale of about 0.117 and an offset of about (0.234, 0). That region is
                // stretched to size×size.
                Graphics.Blit(atlas, temp, new Vector2(r.width / atlas.width, r.height / atlas.height), new Vector2(r.x / atlas.width, r.y / atlas.height));
                RenderTexture.active = temp;
                readback = new Texture2D(size, size, TextureFormat.RGBA32, false, false);
                readback.ReadPixels(new Rect(0, 0, size, size), 0, 0, false);
                return readback.GetPixels32();
            }
            finally
            {
                // The previous render target is restored and the temporary texture released even
                // when reading throws.
                RenderTexture.active = previous;
                RenderTexture.ReleaseTemporary(temp);
                if (readback != null)
                    UnityEngine.Object.Destroy(readback);
            }
        }

        private sealed class Waiting
        {
            internal string NameToken;
            internal Sprite Poor;
            internal string IconName;
        }
    }
}
