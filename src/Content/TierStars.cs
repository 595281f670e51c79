using System;
using Ragnaroll.Cultivation;
using UnityEngine;

namespace Ragnaroll.Content
{
    /// <summary>
    /// Estampillage des étoiles de tier dans les icônes : l'étoile de niveau du jeu est composée une fois,
    /// puis copiée par-dessus l'icône, une fois par étoile.
    /// </summary>
    internal static class TierStars
    {
        /// <summary>Taille de lecture du liseré de <c>level_2/star</c> et de son remplissage, en pixels.</summary>
        internal const int OutlineSize = 15;
        internal const int FillSize = 12;

        /// <summary>Abscisse du centre des étoiles dans l'icône.</summary>
        private const int CenterX = 56;

        /// <summary>Écart vertical entre deux étoiles empilées.</summary>
        private const int Step = 12;

        /// <summary>Nombre maximal d'étoiles (tier Légendaire).</summary>
        private const int MaxStars = 2;

        /// <summary>Nombre d'étoiles portées par un tier : les tiers Commun et en dessous restent nus.</summary>
        internal static int Count(Tier tier)
        {
            // For an integer tier value of 3 this gives one star, and 4 gives two, matching
            // MaxStars. Values of 2 or less give none.
            return Math.Max(0, (int)tier - 2);
        }

        /// <summary>
        /// Étoile de <see cref="OutlineSize"/>² : <paramref name="outline"/> teinté à <paramref name="outlineTint"/>,
        /// puis <paramref name="fill"/> teinté à <paramref name="fillTint"/> posé par-dessus, décalé d'1 px.
        /// </summary>
        internal static Color32[] Build(Color32[] outline, Color32 outlineTint, Color32[] fill, Color32 fillTint)
        {
            // Tinting is applied in place to the caller's arrays.
            Tint(outline, outlineTint);
            Tint(fill, fillTint);

            Color32[] star = new Color32[OutlineSize * OutlineSize];
            // The 12 px fill offset by 1 px ends at pixel 13, inside the 15 px outline.
            int fillAt = 1;
            Over(star, OutlineSize, OutlineSize, outline, OutlineSize, OutlineSize, 0, 0);
            Over(star, OutlineSize, OutlineSize, fill, FillSize, FillSize, fillAt, fillAt);
            return star;
        }

        /// <summary>
        /// Copie de l'icône portant <paramref name="count"/> étoiles empilées verticalement, autour du milieu de l'icône.
        /// </summary>
        internal static Color32[] Stamp(Color32[] icon, int width, int height, Color32[] star, int count)
        {
            Color32[] stamped = (Color32[])icon.Clone();

            // For a 64 px icon, baseY = (64 - 12) / 2 = 26. Star i is at y = 19 then 31.
            int baseY = (height - Step) / 2;
            for (int i = 0; i < count; i++)
            {
                int y = baseY + Step * i - OutlineSize / 2;
                // Unity pixel arrays start at the bottom row, so y is flipped. For a 64 px icon,
                // stars land at rows 30 and 18, and x starts at 56 - 7 = 49.
                Over(stamped, width, height, star, OutlineSize, OutlineSize, CenterX - OutlineSize / 2, height - y - OutlineSize);
            }
            return stamped;
        }

        /// <summary>Multiplie chaque canal d'un calque par celui de la teinte.</summary>
        private static void Tint(Color32[] pixels, Color32 tint)
        {
            for (int i = 0; i < pixels.Length; i++)
            {
                Color32 p = pixels[i];
                // Integer multiply then divide by 255: 255 stays 255, and 128 tinted by 128 gives
                // 64.
                pixels[i] = new Color32((byte)(p.r * tint.r / 255), (byte)(p.g * tint.g / 255), (byte)(p.b * tint.b / 255), (byte)(p.a * tint.a / 255));
            }
        }

        /// <summary>Composite <tt>src</tt> par-dessus <tt>dst</tt> à la position <tt>(x0, y0)</tt> ; ce qui déborde est ignoré.</summary>
        private static void Over(Color32[] dst, int dstWidth, int dstHeight, Color32[] src, int srcWidth, int srcHeight, int x0, int y0)
        {
            for (int sy = 0; sy < srcHeight; sy++)
            {
                int dy = y0 + sy;
                if (dy < 0 || dy >= dstHeight) continue;
                for (int sx = 0; sx < srcWidth; sx++)
                {
                    int dx = x0 + sx;
                    Color32 s = src[sy * srcWidth + sx];
                    // Fully transparent source pixels leave the destination as it is. Pixels
                    // outside the destination are clipped.
                    if (dx < 0 || dx >= dstWidth || s.a == 0) continue;
                    int i = dy * dstWidth + dx;
                    Color32 d = dst[i];
                    // Straight-alpha "over" compositing. Since s.a > 0 here, outAlpha is never
                    // zero.
                    int outA = d.a * (255 - s.a) / 255;
                    int outAlpha = s.a + outA;
                    dst[i] = new Color32(
                        (byte)((s.r * s.a + d.r * outA) / outAlpha),
                        (byte)((s.g * s.a + d.g * outA) / outAlpha),
                        (byte)((s.b * s.a + d.b * outA) / outAlpha),
                        (byte)outAlpha);
                }
            }
        }
    }
}
