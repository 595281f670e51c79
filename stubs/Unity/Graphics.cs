// Stand-in for Unity's rendering types (UnityEngine, UnityEngine.Rendering): textures keep their
// pixels (8 bits per channel), render textures hold pixels too, Graphics.Blit copies a UV region of
// one texture into another by sampling it, sprites keep their texture, rect, pivot, pixels per unit
// and border (never packed), materials keep a value per shader property, and meshes, renderers and
// LOD groups are plain data with bounds computed from the meshes and transforms.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On
    }
}

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32
    }

    public enum RenderTextureFormat
    {
        ARGB32
    }

    public enum RenderTextureReadWrite
    {
        Default
    }

    public enum FilterMode
    {
        Bilinear,
        Trilinear
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum SpriteMeshType
    {
        FullRect,
        Tight
    }

    public enum SpritePackingRotation
    {
        None
    }

    // The sampling settings are plain data, except that Graphics.Blit honours wrapMode.
    public class Texture : Object
    {
        // Row-major from the bottom row, as Unity's pixel arrays are; fresh textures are transparent black.
        internal Color32[] m_Texels;

        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
        public int anisoLevel = 1;
        public float mipMapBias;

        protected Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_Texels = new Color32[width * height];
        }

        public int width { get; }

        public int height { get; }

        public bool isReadable { get; protected set; } = true;

        internal Color32[] Readable()
        {
            if (!isReadable)
            {
                throw new UnityException("Texture '" + name + "' is not readable: Apply made it no longer readable.");
            }
            return m_Texels;
        }

        // Bilinear: a mix of the four nearest texel centres (mipmaps are not modelled).
        internal Color Sample(float u, float v)
        {
            float fx = u * width - 0.5f;
            float fy = v * height - 0.5f;
            int x = (int)Math.Floor(fx);
            int y = (int)Math.Floor(fy);
            float tx = fx - x;
            float ty = fy - y;
            return Mix(Mix(Texel(x, y), Texel(x + 1, y), tx), Mix(Texel(x, y + 1), Texel(x + 1, y + 1), tx), ty);
        }

        private Color Texel(int x, int y) => m_Texels[Wrap(y, height) * width + Wrap(x, width)];

        private int Wrap(int i, int size) => wrapMode == TextureWrapMode.Clamp ? Math.Clamp(i, 0, size - 1) : (i % size + size) % size;

        private static Color Mix(Color a, Color b, float t) =>
            new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }

    // Pixels can be read and written until Apply(makeNoLongerReadable: true). Graphics.Blit sees them
    // without Apply: the stand-in keeps one copy of them.
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear = false)
            : base(width, height)
        {
        }

        public Color32[] GetPixels32() => (Color32[])Readable().Clone();

        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != Readable().Length)
            {
                throw new UnityException("SetPixels32 was given " + colors.Length + " pixels for a " + width + "x" + height + " texture.");
            }
            colors.CopyTo(m_Texels, 0);
        }

        // Coordinates outside the texture are ignored.
        public void SetPixel(int x, int y, Color color)
        {
            Color32[] texels = Readable();
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                texels[y * width + x] = color;
            }
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            Readable();
            isReadable = !makeNoLongerReadable;
        }

        // Copies the source rectangle of RenderTexture.active (pixels from its bottom-left corner) to
        // (destX, destY); pixels outside either texture are skipped.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            Color32[] texels = Readable();
            RenderTexture from = RenderTexture.active;
            if (from == null)
            {
                throw new UnityException("ReadPixels needs an active RenderTexture: the stand-in has no screen to read.");
            }
            int sx0 = (int)Math.Round(source.x);
            int sy0 = (int)Math.Round(source.y);
            for (int j = 0; j < (int)Math.Round(source.height); j++)
            {
                for (int i = 0; i < (int)Math.Round(source.width); i++)
                {
                    int sx = sx0 + i, sy = sy0 + j, dx = destX + i, dy = destY + j;
                    if (sx >= 0 && sy >= 0 && dx >= 0 && dy >= 0 && sx < from.width && sy < from.height && dx < width && dy < height)
                    {
                        texels[dy * width + dx] = from.m_Texels[sy * from.width + sx];
                    }
                }
            }
        }
    }

    // A render target holding pixels. Temporary ones are not pooled: nothing here needs the memory back.
    public class RenderTexture : Texture
    {
        // The target that ReadPixels reads; null means the screen.
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth)
            : base(width, height)
        {
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            return new RenderTexture(width, height, depthBuffer);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }

    public static class Graphics
    {
        // Fills dest with the UV region [offset, offset + scale] of source, stretched to dest's size.
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            int w = dest.width;
            int h = dest.height;
            Color32[] result = new Color32[w * h];
            for (int j = 0; j < h; j++)
            {
                float v = offset.y + (j + 0.5f) / h * scale.y;
                for (int i = 0; i < w; i++)
                {
                    result[j * w + i] = source.Sample(offset.x + (i + 0.5f) / w * scale.x, v);
                }
            }
            // Written at the end, so blitting a texture onto itself reads the original pixels.
            dest.m_Texels = result;
        }
    }

    // pivot is kept in pixels from the rect's bottom-left corner; border is left, bottom, right, top.
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Rect textureRect => rect;

        public Vector2 pivot { get; private set; }

        public float pixelsPerUnit { get; private set; }

        public Vector4 border { get; private set; }

        public bool packed => false;

        public SpritePackingRotation packingRotation => SpritePackingRotation.None;

        // pivot is given as a fraction of rect.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f,
            uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default(Vector4),
            bool generateFallbackPhysicsShape = false)
        {
            if (rect.width <= 0f || rect.height <= 0f || rect.x < 0f || rect.y < 0f
                || rect.xMax > texture.width + 0.001f || rect.yMax > texture.height + 0.001f)
            {
                throw new ArgumentException("Sprite rect does not fit in texture '" + texture.name + "'.");
            }
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                border = border
            };
        }
    }

    // Every stand-in shader declares _Color and _MainTex, and no other property.
    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    // A value per property name; a colour never set reads white (a tint's default).
    public class Material : Object
    {
        private readonly Dictionary<string, object> m_Values;

        public Material(Shader shader)
        {
            m_Values = new Dictionary<string, object>();
        }

        // A copy: same name and values (textures shared).
        public Material(Material source)
        {
            name = source.name;
            m_Values = new Dictionary<string, object>(source.m_Values);
        }

        public Color color
        {
            get => m_Values.TryGetValue("_Color", out object value) ? (Color)value : Color.white;
            set => m_Values["_Color"] = value;
        }

        public Texture mainTexture
        {
            get => m_Values.TryGetValue("_MainTex", out object value) ? value as Texture : null;
            set => m_Values["_MainTex"] = value;
        }

        public bool HasProperty(string name) => name == "_Color" || name == "_MainTex";

        public void SetColor(string name, Color value) => m_Values[name] = value;

        public void SetTexture(string name, Texture value) => m_Values[name] = value;

        public void SetFloat(string name, float value) => m_Values[name] = value;
    }

    // A name and local bounds, plain data.
    public class Mesh : Object
    {
        public Bounds bounds;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;

        // The mesh's local bounds with their corners carried through the transform's scale, rotation
        // and position; without a mesh, an empty box at the position.
        public Bounds bounds
        {
            get
            {
                Mesh mesh = MeshForBounds();
                Vector3 position = transform.position;
                if (mesh == null)
                {
                    return new Bounds(position, Vector3.zero);
                }
                Vector3 min = mesh.bounds.min;
                Vector3 max = mesh.bounds.max;
                Vector3 scale = transform.lossyScale;
                Quaternion rotation = transform.rotation;
                Bounds world = new Bounds(position + rotation * Vector3.Scale(min, scale), Vector3.zero);
                for (int corner = 1; corner < 8; corner++)
                {
                    Vector3 point = new Vector3((corner & 1) == 0 ? min.x : max.x, (corner & 2) == 0 ? min.y : max.y, (corner & 4) == 0 ? min.z : max.z);
                    world.Encapsulate(position + rotation * Vector3.Scale(point, scale));
                }
                return world;
            }
        }

        internal virtual Mesh MeshForBounds() => null;
    }

    // Draws the mesh of the MeshFilter on the same GameObject.
    public class MeshRenderer : Renderer
    {
        internal override Mesh MeshForBounds()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            return filter != null ? filter.sharedMesh : null;
        }
    }

    // Bones are not modelled, so its bounds are the mesh's at rest.
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;

        internal override Mesh MeshForBounds() => sharedMesh;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    [Serializable]
    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
        }
    }

    // RecalculateBounds measures the renderers of all levels: the reference point is the centre of
    // their world box in the group's local space, and size its largest side divided by the group's
    // largest scale.
    public class LODGroup : Component
    {
        [SerializeField]
        private LOD[] m_Lods = new LOD[0];

        public float size = 1f;
        public Vector3 localReferencePoint;

        public LOD[] GetLODs() => (LOD[])m_Lods.Clone();

        public void SetLODs(LOD[] lods) => m_Lods = (LOD[])lods.Clone();

        // Leaves size and reference point unchanged when no level has a renderer.
        public void RecalculateBounds()
        {
            bool any = false;
            Bounds world = new Bounds();
            foreach (LOD lod in m_Lods)
            {
                foreach (Renderer renderer in lod.renderers)
                {
                    if (renderer == null)
                    {
                        continue;
                    }
                    Bounds b = renderer.bounds;
                    if (any)
                    {
                        world.Encapsulate(b.min);
                        world.Encapsulate(b.max);
                    }
                    else
                    {
                        world = b;
                        any = true;
                    }
                }
            }
            if (!any)
            {
                return;
            }

            Vector3 scale = transform.lossyScale;
            Quaternion r = transform.rotation;
            Vector3 local = new Quaternion(-r.x, -r.y, -r.z, r.w) * (world.center - transform.position);
            localReferencePoint = new Vector3(Divide(local.x, scale.x), Divide(local.y, scale.y), Divide(local.z, scale.z));
            Vector3 extent = world.size;
            float largest = Math.Max(extent.x, Math.Max(extent.y, extent.z));
            float largestScale = Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
            size = largestScale > 0f ? largest / largestScale : largest;
        }

        private static float Divide(float value, float by) => by != 0f ? value / by : value;
    }

    public static class RenderSettings
    {
        public static bool fog;
    }
}
