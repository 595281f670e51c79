using System;
using System.Collections.Generic;
using Ragnaroll.Assets;
using Ragnaroll.Core;
using UnityEngine;

namespace Ragnaroll.Content
{
    /// <summary>
    /// The loaded pipe's icon: the strain's bud icon set in a round medallion and combined with
    /// the empty pipe's icon, composed once per strain. When a drawing cannot be read the pipe
    /// keeps the empty icon.
    /// </summary>
    internal static class PipeIcons
    {
        /// <summary>The icon width the pixel sizes below are authored for.</summary>
        private const float ReferenceSize = 64f;

        /// <summary>The medallion's diameter at the reference size.</summary>
        private const int MedallionSize = 30;
        /// <summary>
        /// Rim thickness at the reference size.
        /// </summary>
        private const int MedallionRim = 2;

        /// <summary>The gap between the bud and the medallion's rim.</summary>
        private const int MedallionGap = 1;

        /// <summary>The least coverage counted as drawing: below it a filter's feather is not the bud's edge.</summary>
        private const byte CropAlpha = 8;

        /// <summary>The empty pipe's own pixels the bud goes over, and the size they were drawn at.</summary>
        private static Color32[] s_empty;
        private static int s_width;
        private static int s_height;

        /// <summary>The empty icon's pivot, as a fraction of its size, reused by every composed icon.</summary>
        private static Vector2 s_pivot;
        private static float s_pixelsPerUnit;

        /// <summary>
        /// One composed icon per strain. A null is stored when composing failed, so a failure is
        /// not retried. Emptied whenever a new empty icon is taken.
        /// </summary>
        private static readonly Dictionary<Strain, Sprite> Loaded = new Dictionary<Strain, Sprite>();

        /// <summary>
        /// Take the pipe's rendered icon as the empty one: keep its pixels to compose over and
        /// replace it with a copy built the same way as the loaded icons. An unreadable icon is
        /// returned as it is.
        /// </summary>
        internal static Sprite SetEmpty(Sprite rendered)
        {
            Texture2D texture = rendered.texture;
            Rect rect = rendered.rect;

            // The texture must be readable and the sprite must cover all of it, because its pixels
            // are reused index for index as the base of every loaded icon.
            if (texture == null || !texture.isReadable || rect.width != texture.width || rect.height != texture.height)
            {
                ReportFailure("Icône de « " + Pipe.ItemName + " » illisible : une pipe remplie gardera l'icône de la vide.");
                return rendered;
            }

            s_width = texture.width;
            s_height = texture.height;
            // Sprite.Create takes a normalized pivot, so it is stored as a fraction: 32,32 on a
            // 64-pixel icon becomes 0.5,0.5.
            s_pivot = new Vector2(rendered.pivot.x / rect.width, rendered.pivot.y / rect.height);
            s_pixelsPerUnit = rendered.pixelsPerUnit;
            s_empty = texture.GetPixels32();
            // Icons composed over the previous empty pixels are dropped, with their textures.
            foreach (Sprite old in Loaded.Values)
            {
                if (old == null) continue;
                UnityEngine.Object.Destroy(old.texture);
                UnityEngine.Object.Destroy(old);
            }
            Loaded.Clear();

            Sprite sprite = IconSprite(s_empty, "RagnarollPipeIcon");
            // The rendered sprite and its texture are destroyed, so the caller must use only the
            // returned sprite.
            UnityEngine.Object.Destroy(rendered);
            UnityEngine.Object.Destroy(texture);
            return sprite;
        }

        /// <summary>The pipe's icon carrying its bud, or <c>null</c> for the empty one.</summary>
        internal static Sprite LoadedOf(ItemDrop.ItemData item)
        {
            // There is nothing to compose over until SetEmpty has succeeded.
            if (s_empty == null) return null;
            Dictionary<string, string> data = item.m_customData;
            if (data == null || data.Count == 0 || !Pipe.Is(item)) return null;
            if (!Pipe.TryRead(item, out Strain strain, out _, out _)) return null;

            // TryGetValue also finds a cached null, so a strain that failed once keeps the empty
            // icon without composing again.
            if (!Loaded.TryGetValue(strain, out Sprite sprite))
            {
                sprite = Compose(strain);
                Loaded[strain] = sprite;
            }
            return sprite;
        }

        /// <summary>
        /// The empty pipe's icon combined with the strain's bud in a medallion, or <c>null</c>
        /// when it cannot be drawn.
        /// </summary>
        private static Sprite Compose(Strain strain)
        {
            string name = "icon_bud_" + strain.Id;
            try
            {
                Sprite bud = RagnarollAssets.LoadSprite(name);
                // The bud's pixels are read straight from its texture through its rect, so it must
                // be readable and unpacked.
                if (bud == null || bud.texture == null || !bud.texture.isReadable || bud.packed)
                {
                    ReportFailure("« " + name + " » absente ou illisible : une pipe remplie de « " + strain.Id + " » garde l'icône de la vide.");
                    return null;
                }

                // Sizes follow the icon's width. A 128-wide icon gives scale 2, a medallion of 60,
                // a rim of 4, a gap of 2 and a margin of 34.
                float scale = s_width / ReferenceSize;
                int size = Mathf.RoundToInt(MedallionSize * scale);
                Color32[] medallion = Medallion(bud, size, Mathf.RoundToInt(MedallionRim * scale), Mathf.RoundToInt(MedallionGap * scale));

                // Starts fully transparent. Pixels outside the medallion stay that way, and Over
                // then returns the empty pipe's own pixel there.
                Color32[] framed = new Color32[s_empty.Length];

                // The medallion sits at the top edge, 17 reference pixels in from the left.
                int margin = Mathf.RoundToInt(17 * scale);
                // Texture rows count from the bottom, so the top edge starts at height minus size.
                // The bottom plus row never reaches the height, so only x and the lower edge need
                // checks.
                int bottom = s_height - size;
                for (int row = 0; row < size; row++)
                {
                    for (int column = 0; column < size; column++)
                    {
                        int x = margin + column;
                        int y = bottom + row;
                        if (x < 0 || x >= s_width || y < 0) continue;
                        framed[y * s_width + x] = medallion[row * size + column];
                    }
                }

                // The empty pipe is drawn over the medallion.
                for (int i = 0; i < framed.Length; i++)
                {
                    // The pipe must stay on top; swapped arguments would hide it behind the disc.
                    // This relies on s_empty holding s_width times s_height pixels, as taken in
                    // SetEmpty.
                    framed[i] = Over(s_empty[i], framed[i]);
                }

                return IconSprite(framed, "RagnarollPipeIcon_" + strain.Id);
            }
            catch (Exception e)
            {
                ReportFailure("Icône de « " + Pipe.ItemName + " » remplie de « " + strain.Id + " » impossible : "
                              + "elle garde l'icône de la vide. " + e);
                return null;
            }
        }

        /// <summary>The medallion's dark fill.</summary>
        private static readonly Color32 MedallionFill = new Color32(24, 20, 16, 235);

        /// <summary>The medallion's outline.</summary>
        private static readonly Color32 MedallionRimColor = new Color32(196, 168, 110, 255);

        /// <summary>A disc of the bud at this size, and its outline ringing the edge.</summary>
        private static Color32[] Medallion(Sprite bud, int size, int rim, int gap)
        {
            Color32[] framed = new Color32[size * size];

            // The disc and its rim.
            float outer = size / 2f;
            // The squared radius of the fill. At size 30 with rim 2: outer is 15 and inner is 169,
            // so a pixel centre within 13 is fill, within 15 is rim, and beyond stays transparent.
            float inner = (outer - rim) * (outer - rim);
            for (int row = 0; row < size; row++)
            {
                for (int column = 0; column < size; column++)
                {
                    // Distances run from pixel centres, hence the half.
                    float dx = column + 0.5f - outer;
                    float dy = row + 0.5f - outer;
                    float d2 = dx * dx + dy * dy;
                    if (d2 <= inner)
                    {
                        framed[row * size + column] = MedallionFill;
                    }
                    else if (d2 <= outer * outer)
                    {
                        framed[row * size + column] = MedallionRimColor;
                    }
                }
            }

            // The bud, cropped to the square around its drawing and shrunk into the disc.
            Texture2D texture = bud.texture;
            Color32[] pixels = texture.GetPixels32();
            RectInt crop = SquareCrop(pixels, texture.width, bud.rect);
            // A bud with no pixel above CropAlpha leaves an empty medallion.
            if (crop.width <= 0) return framed;

            // Room for the bud inside rim and gap on both sides: 30 - 2 × (2 + 1) = 24, starting 3
            // pixels in.
            int pulp = size - 2 * (rim + gap);
            int offset = rim + gap;
            Color32[] shrunk = Shrink(pixels, texture.width, texture.height, crop, pulp);

            // Only the part of the bud inside the inner circle is drawn.
            float center = pulp / 2f;
            for (int row = 0; row < pulp; row++)
            {
                for (int column = 0; column < pulp; column++)
                {
                    float dx = column + 0.5f - center;
                    float dy = row + 0.5f - center;
                    // Pixels outside the inner circle are skipped so the bud's square corners do
                    // not cover the rim.
                    if (dx * dx + dy * dy > center * center) continue;
                    int position = (offset + row) * size + (offset + column);
                    framed[position] = Over(shrunk[row * pulp + column], framed[position]);
                }
            }
            return framed;
        }

        private static float Square(float value) { return value * value; }


        /// <summary>The smallest square around the bud's own pixels, and none where the sprite has none.</summary>
        private static RectInt SquareCrop(Color32[] pixels, int textureWidth, Rect rect)
        {
            // Only the sprite's rect is scanned, not the whole texture.
            int left = int.MaxValue, bottom = int.MaxValue, right = int.MinValue, top = int.MinValue;
            for (int row = (int)rect.yMin; row < (int)rect.yMax; row++)
            {
                for (int column = (int)rect.xMin; column < (int)rect.xMax; column++)
                {
                    if (pixels[row * textureWidth + column].a <= CropAlpha) continue;
                    left = Mathf.Min(left, column);
                    right = Mathf.Max(right, column);
                    bottom = Mathf.Min(bottom, row);
                    top = Mathf.Max(top, row);
                }
            }
            // With no pixel above CropAlpha, left stays above right and an empty rect is returned.
            if (left > right) return default(RectInt);

            int width = right - left + 1;
            int height = top - bottom + 1;
            int side = Mathf.Max(width, height);
            // The shorter side is padded evenly around the drawing: 20 wide by 10 tall becomes a
            // square of 20 starting 5 rows lower. The square may reach past the texture; Shrink
            // reads such pixels as transparent.
            return new RectInt(left - (side - width) / 2, bottom - (side - height) / 2, side, side);
        }

        /// <summary>
        /// The bud box-filtered down to the given size, its colour averaged by coverage so that
        /// transparent pixels lend no colour to the edge.
        /// </summary>
        private static Color32[] Shrink(Color32[] pixels, int textureWidth, int textureHeight, RectInt from, int size)
        {
            Color32[] shrunk = new Color32[size * size];
            // Source pixels per output pixel: a crop of 120 shrunk to 24 gives 5.
            float ratio = from.width / (float)size;

            for (int row = 0; row < size; row++)
            {
                float top = from.y + row * ratio;
                float bottom = top + ratio;
                for (int column = 0; column < size; column++)
                {
                    float left = from.x + column * ratio;
                    float right = left + ratio;
                    // The first three sums take the pixel's r, g and b weighted by coverage, covered
                    // takes the coverage itself, and area takes the box area.
                    float red = 0f, green = 0f, blue = 0f, covered = 0f, area = 0f;
                    for (int y = Mathf.FloorToInt(top); y < Mathf.CeilToInt(bottom); y++)
                    {
                        // Source pixels cut by a fractional edge count by the share of their area
                        // inside the box.
                        float height = Mathf.Min(bottom, y + 1) - Mathf.Max(top, y);
                        for (int x = Mathf.FloorToInt(left); x < Mathf.CeilToInt(right); x++)
                        {
                            float weight = height * (Mathf.Min(right, x + 1) - Mathf.Max(left, x));
                            area += weight;
                            // Pixels outside the texture add area but no coverage, so they read as
                            // transparent.
                            if (x < 0 || y < 0 || x >= textureWidth || y >= textureHeight) continue;
                            Color32 pixel = pixels[y * textureWidth + x];
                            float coverage = weight * pixel.a;
                            red += pixel.r * coverage;
                            green += pixel.g * coverage;
                            blue += pixel.b * coverage;
                            covered += coverage;
                        }
                    }
                    // With no coverage at all the result is transparent black, and there is no
                    // division by zero.
                    if (covered <= 0f)
                    {
                        shrunk[row * size + column] = new Color32(0, 0, 0, 0);
                    }
                    else
                    {
                        // Colour is the coverage-weighted mean, and alpha is coverage over area: a
                        // box half covered by opaque pixels gives about 128.
                        shrunk[row * size + column] = new Color32(
                            (byte)Mathf.RoundToInt(red / covered),
                            (byte)Mathf.RoundToInt(green / covered),
                            (byte)Mathf.RoundToInt(blue / covered),
                            (byte)Mathf.RoundToInt(covered / area));
                    }
                }
            }
            return shrunk;
        }

        /// <summary>
        /// Straight-alpha source-over of top onto under. White at alpha 128 over opaque black gives
        /// alpha 255 and a mid grey.
        /// </summary>
        private static Color32 Over(Color32 top, Color32 under)
        {
            // These shortcuts also avoid dividing by a zero alpha when both pixels are
            // transparent.
            if (top.a == byte.MaxValue || under.a == 0) return top;
            if (top.a == 0) return under;

            float ta = top.a / 255f;
            float ba = under.a / 255f * (1f - ta);
            float alpha = ta + ba;
            return new Color32(
                (byte)Mathf.RoundToInt((top.r * ta + under.r * ba) / alpha),
                (byte)Mathf.RoundToInt((top.g * ta + under.g * ba) / alpha),
                (byte)Mathf.RoundToInt((top.b * ta + under.b * ba) / alpha),
                (byte)Mathf.RoundToInt(alpha * 255f));
        }

        private static Sprite IconSprite(Color32[] pixels, string name)
        {
            // Mipmaps are on and sampling is sRGB. The size always matches the empty icon.
            Texture2D texture = new Texture2D(s_width, s_height, TextureFormat.RGBA32, true, false)
            {
                name = name,
                filterMode = FilterMode.Trilinear,
                wrapMode = TextureWrapMode.Clamp,
            };
            texture.SetPixels32(pixels);

            // Tight mesh, no border and no physics shape. The pivot and pixels per unit are copied
            // from the empty icon, so every variant lines up with it.
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, s_width, s_height), s_pivot, s_pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero, false);
            sprite.name = name;
            // Uploads the pixels and drops the CPU copy, so these icons can no longer be read.
            // Passing one back to SetEmpty hits the unreadable branch.
            texture.Apply(updateMipmaps: true, makeNoLongerReadable: true);
            return sprite;
        }

        /// <summary>Logged once: the fallback lands every frame afterwards.</summary>
        private static bool s_failureReported;

        private static void ReportFailure(string message)
        {
            // Only the first failure of any kind is logged. Later ones, even for other strains,
            // are silent.
            if (s_failureReported) return;
            s_failureReported = true;
            Log.Warning(message);
        }
    }
}
