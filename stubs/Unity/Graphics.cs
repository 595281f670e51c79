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
        On,
        TwoSided,
        ShadowsOnly
    }
}

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8,
        RGB24,
        RGBA32,
        ARGB32,
        BGRA32,
        RGBAHalf,
        RGBAFloat
    }

    public enum RenderTextureFormat
    {
        ARGB32,
        Depth,
        ARGBHalf,
        Default,
        ARGBFloat,
        DefaultHDR
    }

    public enum RenderTextureReadWrite
    {
        Default,
        Linear,
        sRGB
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
        Mirror,
        MirrorOnce
    }

    public enum SpriteMeshType
    {
        FullRect,
        Tight
    }

    public enum SpritePackingRotation
    {
        None,
        FlipHorizontal,
        FlipVertical,
        Rotate180,
        Any
    }

    /// <summary>
    /// Base of the textures. The stand-in keeps one copy of the pixels (rows from the bottom, 8 bits
    /// per channel); the sampling settings are plain data, except that Graphics.Blit honours
    /// filterMode and wrapMode when it samples a texture.
    /// </summary>
    public class Texture : Object
    {
        // Row-major from the bottom row, as Unity's pixel arrays are. Null when the texture has no
        // pixels of its own (a bare Texture).
        internal Color32[] m_Texels;
        internal int m_Width;
        internal int m_Height;
        internal bool m_Readable = true;

        protected Texture()
        {
        }

        public int width
        {
            get { return m_Width; }
        }

        public int height
        {
            get { return m_Height; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        public int anisoLevel { get; set; } = 1;

        public float mipMapBias { get; set; }

        public virtual bool isReadable
        {
            get { return m_Readable; }
        }

        internal void AllocateTexels(int w, int h)
        {
            if (w <= 0 || h <= 0)
            {
                throw new UnityException("Texture size must be at least 1x1, not " + w + "x" + h + ".");
            }
            m_Width = w;
            m_Height = h;
            // Fresh textures start transparent black.
            m_Texels = new Color32[w * h];
        }

        internal void RequireReadable()
        {
            if (!isReadable)
            {
                throw new UnityException("Texture '" + name + "' is not readable: its pixels were released "
                    + "to the GPU (Apply with makeNoLongerReadable) and scripts can no longer access them.");
            }
        }

        // The texel at integer coordinates, with the texture's wrap mode applied to coordinates
        // outside it. A bare Texture has no texels and reads transparent.
        internal Color32 WrappedTexel(int x, int y)
        {
            if (m_Texels == null || m_Width <= 0 || m_Height <= 0)
            {
                return new Color32(0, 0, 0, 0);
            }
            int wx = Wrap(x, m_Width, wrapMode);
            int wy = Wrap(y, m_Height, wrapMode);
            return m_Texels[wy * m_Width + wx];
        }

        internal static int Wrap(int i, int size, TextureWrapMode mode)
        {
            switch (mode)
            {
                case TextureWrapMode.Repeat:
                {
                    int r = i % size;
                    return r < 0 ? r + size : r;
                }
                case TextureWrapMode.Mirror:
                {
                    int period = size * 2;
                    int r = i % period;
                    if (r < 0)
                    {
                        r += period;
                    }
                    return r < size ? r : period - 1 - r;
                }
                case TextureWrapMode.MirrorOnce:
                {
                    // One mirrored copy on the negative side, clamped beyond it.
                    int m = i < 0 ? -1 - i : i;
                    return m >= size ? size - 1 : m;
                }
                default:
                    return i < 0 ? 0 : (i >= size ? size - 1 : i);
            }
        }

        // Samples at UV coordinates: the nearest texel for Point, a bilinear mix of the four nearest
        // texel centres otherwise. Mipmaps are not modelled.
        internal Color Sample(float u, float v)
        {
            if (filterMode == FilterMode.Point)
            {
                int x = (int)Math.Floor(u * m_Width);
                int y = (int)Math.Floor(v * m_Height);
                return WrappedTexel(x, y);
            }

            float fx = u * m_Width - 0.5f;
            float fy = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(fx);
            int y0 = (int)Math.Floor(fy);
            float tx = fx - x0;
            float ty = fy - y0;

            Color c00 = WrappedTexel(x0, y0);
            Color c10 = WrappedTexel(x0 + 1, y0);
            Color c01 = WrappedTexel(x0, y0 + 1);
            Color c11 = WrappedTexel(x0 + 1, y0 + 1);

            return Mix(Mix(c00, c10, tx), Mix(c01, c11, tx), ty);
        }

        private static Color Mix(Color a, Color b, float t)
        {
            return new Color(
                a.r + (b.r - a.r) * t,
                a.g + (b.g - a.g) * t,
                a.b + (b.b - a.b) * t,
                a.a + (b.a - a.a) * t);
        }
    }

    /// <summary>
    /// A CPU-side texture: its pixels can be read and written until Apply is called with
    /// makeNoLongerReadable. Every format is kept at 8 bits per channel; RGB24 stores opaque alpha.
    /// Apply is not needed for Graphics.Blit to see the pixels: the stand-in has one copy of them.
    /// </summary>
    public class Texture2D : Texture
    {
        private readonly TextureFormat m_Format;
        private readonly bool m_MipChain;
        private readonly bool m_Linear;

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            AllocateTexels(width, height);
            m_Format = textureFormat;
            m_MipChain = mipChain;
            m_Linear = linear;
        }

        public TextureFormat format
        {
            get { return m_Format; }
        }

        public Color32[] GetPixels32()
        {
            RequireReadable();
            return (Color32[])m_Texels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            RequireReadable();
            if (colors == null)
            {
                throw new ArgumentNullException("colors");
            }
            if (colors.Length != m_Texels.Length)
            {
                throw new UnityException("SetPixels32 was given " + colors.Length + " pixels for a "
                    + m_Width + "x" + m_Height + " texture (" + m_Texels.Length + " expected).");
            }
            for (int i = 0; i < colors.Length; i++)
            {
                m_Texels[i] = Store(colors[i]);
            }
        }

        /// <summary>Writes one pixel; coordinates outside the texture are ignored.</summary>
        public void SetPixel(int x, int y, Color color)
        {
            RequireReadable();
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
            {
                return;
            }
            m_Texels[y * m_Width + x] = Store(color);
        }

        /// <summary>Reads one pixel; coordinates outside the texture follow wrapMode.</summary>
        public Color GetPixel(int x, int y)
        {
            RequireReadable();
            return WrappedTexel(x, y);
        }

        /// <summary>
        /// Uploads the pixels. With makeNoLongerReadable the CPU copy is given up: isReadable turns
        /// false and reading or writing pixels throws from then on.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            RequireReadable();
            if (makeNoLongerReadable)
            {
                m_Readable = false;
            }
        }

        /// <summary>
        /// Copies the source rectangle of RenderTexture.active (pixels, from its bottom-left corner)
        /// into this texture at (destX, destY). Pixels falling outside either texture are skipped.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RequireReadable();
            RenderTexture from = RenderTexture.active;
            if (from == null)
            {
                throw new UnityException("ReadPixels needs an active RenderTexture: the stand-in has no screen to read.");
            }

            int sx0 = (int)Math.Round(source.x);
            int sy0 = (int)Math.Round(source.y);
            int w = (int)Math.Round(source.width);
            int h = (int)Math.Round(source.height);
            for (int j = 0; j < h; j++)
            {
                int sy = sy0 + j;
                int dy = destY + j;
                if (sy < 0 || sy >= from.height || dy < 0 || dy >= m_Height)
                {
                    continue;
                }
                for (int i = 0; i < w; i++)
                {
                    int sx = sx0 + i;
                    int dx = destX + i;
                    if (sx < 0 || sx >= from.width || dx < 0 || dx >= m_Width)
                    {
                        continue;
                    }
                    m_Texels[dy * m_Width + dx] = Store(from.m_Texels[sy * from.width + sx]);
                }
            }
        }

        private Color32 Store(Color32 c)
        {
            if (m_Format == TextureFormat.RGB24)
            {
                c.a = 255;
            }
            return c;
        }
    }

    /// <summary>
    /// A render target holding pixels (8 bits per channel). Temporary ones come from a small pool:
    /// ReleaseTemporary hands one back and GetTemporary reuses a released one of the same size,
    /// depth and format, keeping whatever it held, as render targets do.
    /// </summary>
    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_FreeTemporaries = new List<RenderTexture>();

        private readonly int m_Depth;
        private readonly RenderTextureFormat m_Format;
        private readonly RenderTextureReadWrite m_ReadWrite;

        public RenderTexture(int width, int height, int depth)
            : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
            : this(width, height, depth, format, RenderTextureReadWrite.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            AllocateTexels(width, height);
            m_Depth = depth;
            m_Format = format;
            m_ReadWrite = readWrite;
        }

        /// <summary>The render target reads and writes go to; null means the screen.</summary>
        public static RenderTexture active { get; set; }

        public int depth
        {
            get { return m_Depth; }
        }

        public RenderTextureFormat format
        {
            get { return m_Format; }
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0,
            RenderTextureFormat format = RenderTextureFormat.Default,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
        {
            for (int i = 0; i < s_FreeTemporaries.Count; i++)
            {
                RenderTexture free = s_FreeTemporaries[i];
                if (free == null)
                {
                    s_FreeTemporaries.RemoveAt(i);
                    i--;
                    continue;
                }
                if (free.width == width && free.height == height && free.m_Depth == depthBuffer
                    && free.m_Format == format && free.m_ReadWrite == readWrite)
                {
                    s_FreeTemporaries.RemoveAt(i);
                    return free;
                }
            }
            RenderTexture created = new RenderTexture(width, height, depthBuffer, format, readWrite);
            created.name = "TempBuffer " + width + "x" + height;
            return created;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null || s_FreeTemporaries.Contains(temp))
            {
                return;
            }
            s_FreeTemporaries.Add(temp);
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// Fills dest with the UV region [offset, offset + scale] of source, stretched to dest's
        /// size: each destination pixel samples source at the matching UV point, nearest texel for
        /// a Point-filtered source and bilinear otherwise, source's wrapMode applying outside [0, 1].
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (dest == null)
            {
                throw new ArgumentNullException("dest", "Blit to the screen is not available in the stand-in.");
            }

            int w = dest.width;
            int h = dest.height;
            Color32[] result = new Color32[w * h];
            for (int j = 0; j < h; j++)
            {
                float v = offset.y + (j + 0.5f) / h * scale.y;
                for (int i = 0; i < w; i++)
                {
                    float u = offset.x + (i + 0.5f) / w * scale.x;
                    result[j * w + i] = source.Sample(u, v);
                }
            }
            // Written at the end, so blitting a texture onto itself reads the original pixels.
            dest.m_Texels = result;
        }
    }

    /// <summary>
    /// A rectangle of a texture drawn as an image. The stand-in never packs sprites: textureRect
    /// is rect and packingRotation is None. pivot is kept in pixels from the rect's corner.
    /// </summary>
    public class Sprite : Object
    {
        private Texture2D m_Texture;
        private Rect m_Rect;
        private Vector2 m_Pivot;
        private float m_PixelsPerUnit;
        private Vector4 m_Border;

        private Sprite()
        {
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f,
            uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default(Vector4),
            bool generateFallbackPhysicsShape = false)
        {
            if (texture == null)
            {
                throw new ArgumentNullException("texture");
            }
            if (rect.width <= 0f || rect.height <= 0f || rect.x < 0f || rect.y < 0f
                || rect.x + rect.width > texture.width + 0.001f || rect.y + rect.height > texture.height + 0.001f)
            {
                throw new ArgumentException("Sprite rect (" + rect.x + ", " + rect.y + ", " + rect.width + ", "
                    + rect.height + ") does not fit in texture '" + texture.name + "' of " + texture.width + "x"
                    + texture.height + ".");
            }
            if (pixelsPerUnit <= 0f)
            {
                throw new ArgumentException("pixelsPerUnit must be positive.");
            }

            Sprite sprite = new Sprite();
            sprite.m_Texture = texture;
            sprite.m_Rect = rect;
            sprite.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            sprite.m_PixelsPerUnit = pixelsPerUnit;
            sprite.m_Border = border;
            return sprite;
        }

        public Texture2D texture
        {
            get { return m_Texture; }
        }

        public Rect rect
        {
            get { return m_Rect; }
        }

        public Rect textureRect
        {
            get { return m_Rect; }
        }

        /// <summary>The pivot in pixels, from the rect's bottom-left corner.</summary>
        public Vector2 pivot
        {
            get { return m_Pivot; }
        }

        public float pixelsPerUnit
        {
            get { return m_PixelsPerUnit; }
        }

        /// <summary>Left, bottom, right and top border, in pixels.</summary>
        public Vector4 border
        {
            get { return m_Border; }
        }

        public bool packed
        {
            get { return false; }
        }

        public SpritePackingRotation packingRotation
        {
            get { return SpritePackingRotation.None; }
        }
    }

    /// <summary>
    /// A shader is a name and the set of properties its materials have. Shader.Find answers the
    /// shader of that name, making it the first time with the properties _Color and _MainTex.
    /// </summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_ByName = new Dictionary<string, Shader>();

        private readonly string[] m_Properties;

        /// <summary>
        /// Stand-in only (Unity compiles shaders from source): a shader declaring these properties,
        /// which Shader.Find then answers for its name.
        /// </summary>
        public Shader(string name, params string[] properties)
        {
            this.name = name;
            m_Properties = properties != null ? (string[])properties.Clone() : new string[0];
            if (name != null)
            {
                s_ByName[name] = this;
            }
        }

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Shader shader;
            if (s_ByName.TryGetValue(name, out shader) && shader != null)
            {
                return shader;
            }
            return new Shader(name, Material.ColorProperty, Material.MainTextureProperty);
        }

        internal bool Declares(string property)
        {
            return property != null && Array.IndexOf(m_Properties, property) >= 0;
        }
    }

    /// <summary>
    /// A material: a shader and a value per property. HasProperty answers whether the shader
    /// declares the property. Values set for any name are kept. Colours never set read as white
    /// when declared (a tint's default) and clear otherwise; floats read 0 and textures null.
    /// color is the "_Color" property and mainTexture "_MainTex".
    /// </summary>
    public class Material : Object
    {
        internal const string ColorProperty = "_Color";
        internal const string MainTextureProperty = "_MainTex";

        private Shader m_Shader;
        private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

        public Material(Shader shader)
        {
            if (shader == null)
            {
                throw new ArgumentNullException("shader");
            }
            m_Shader = shader;
            name = "";
        }

        /// <summary>A copy of source: same shader, name and property values (textures shared).</summary>
        public Material(Material source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            m_Shader = source.m_Shader;
            name = source.name;
            foreach (KeyValuePair<string, Color> pair in source.m_Colors)
            {
                m_Colors[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<string, float> pair in source.m_Floats)
            {
                m_Floats[pair.Key] = pair.Value;
            }
            foreach (KeyValuePair<string, Texture> pair in source.m_Textures)
            {
                m_Textures[pair.Key] = pair.Value;
            }
        }

        /// <summary>Setting a shader changes the declared properties; values already set are kept.</summary>
        public Shader shader
        {
            get { return m_Shader; }
            set
            {
                if (value != null)
                {
                    m_Shader = value;
                }
            }
        }

        public Color color
        {
            get { return GetColor(ColorProperty); }
            set { SetColor(ColorProperty, value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture(MainTextureProperty); }
            set { SetTexture(MainTextureProperty, value); }
        }

        public bool HasProperty(string name)
        {
            return m_Shader != null && m_Shader.Declares(name);
        }

        public Color GetColor(string name)
        {
            Color value;
            if (name != null && m_Colors.TryGetValue(name, out value))
            {
                return value;
            }
            return HasProperty(name) ? new Color(1f, 1f, 1f, 1f) : new Color(0f, 0f, 0f, 0f);
        }

        public void SetColor(string name, Color value)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            m_Colors[name] = value;
        }

        public Texture GetTexture(string name)
        {
            Texture value;
            if (name != null && m_Textures.TryGetValue(name, out value))
            {
                return value;
            }
            return null;
        }

        public void SetTexture(string name, Texture value)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            m_Textures[name] = value;
        }

        public float GetFloat(string name)
        {
            float value;
            if (name != null && m_Floats.TryGetValue(name, out value))
            {
                return value;
            }
            return 0f;
        }

        public void SetFloat(string name, float value)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            m_Floats[name] = value;
        }
    }

    /// <summary>A mesh is its name and its bounds (local space), plain data.</summary>
    public class Mesh : Object
    {
        public Mesh()
        {
            name = "";
        }

        public Bounds bounds { get; set; }
    }

    /// <summary>
    /// Draws a mesh with materials. The material list, enabled flag and shadow settings are
    /// serialized. material makes this renderer its own copy of the shared material the first
    /// time it is read, as Unity does. bounds is the mesh's bounds carried into world space.
    /// </summary>
    public class Renderer : Component
    {
        [SerializeField]
        private Material[] m_Materials = new Material[0];

        [SerializeField]
        private bool m_Enabled = true;

        [SerializeField]
        private ShadowCastingMode m_CastShadows = ShadowCastingMode.On;

        [SerializeField]
        private bool m_ReceiveShadows = true;

        // The copy that material made for this very renderer (not serialized: a clone shares it
        // until it asks for its own).
        [NonSerialized]
        private Material m_OwnInstance;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public ShadowCastingMode shadowCastingMode
        {
            get { return m_CastShadows; }
            set { m_CastShadows = value; }
        }

        public bool receiveShadows
        {
            get { return m_ReceiveShadows; }
            set { m_ReceiveShadows = value; }
        }

        public Material sharedMaterial
        {
            get { return m_Materials != null && m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials == null || m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                }
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return m_Materials != null ? (Material[])m_Materials.Clone() : new Material[0]; }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (shared == null)
                {
                    return null;
                }
                if (!ReferenceEquals(shared, m_OwnInstance))
                {
                    Material copy = new Material(shared);
                    copy.name = shared.name + " (Instance)";
                    m_OwnInstance = copy;
                    sharedMaterial = copy;
                }
                return m_OwnInstance;
            }
            set { sharedMaterial = value; }
        }

        /// <summary>
        /// World-space box around the mesh: its local bounds' corners carried through the
        /// transform's scale, rotation and position. Without a mesh, an empty box at the position.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Mesh mesh = MeshForBounds();
                if (mesh == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                return ToWorld(mesh.bounds, transform);
            }
        }

        internal virtual Mesh MeshForBounds()
        {
            return null;
        }

        internal static Bounds ToWorld(Bounds local, Transform where)
        {
            Vector3 min = local.min;
            Vector3 max = local.max;
            Vector3 scale = where.lossyScale;
            Quaternion rotation = where.rotation;
            Vector3 position = where.position;
            Bounds world = new Bounds(position + rotation * Vector3.Scale(min, scale), Vector3.zero);
            for (int corner = 1; corner < 8; corner++)
            {
                Vector3 point = new Vector3(
                    (corner & 1) == 0 ? min.x : max.x,
                    (corner & 2) == 0 ? min.y : max.y,
                    (corner & 4) == 0 ? min.z : max.z);
                world.Encapsulate(position + rotation * Vector3.Scale(point, scale));
            }
            return world;
        }
    }

    /// <summary>Draws the mesh of the MeshFilter on the same GameObject.</summary>
    public class MeshRenderer : Renderer
    {
        internal override Mesh MeshForBounds()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            return filter != null ? filter.sharedMesh : null;
        }
    }

    /// <summary>Draws its own mesh; bones are not modelled, so its bounds are the mesh's at rest.</summary>
    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField]
        private Mesh m_Mesh;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }

        internal override Mesh MeshForBounds()
        {
            return m_Mesh;
        }
    }

    /// <summary>Holds the mesh a MeshRenderer draws. mesh gives this filter its own copy on first read.</summary>
    public class MeshFilter : Component
    {
        [SerializeField]
        private Mesh m_Mesh;

        [NonSerialized]
        private Mesh m_OwnInstance;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }

        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null)
                {
                    return null;
                }
                if (!ReferenceEquals(m_Mesh, m_OwnInstance))
                {
                    Mesh copy = new Mesh();
                    copy.name = m_Mesh.name + " Instance";
                    copy.bounds = m_Mesh.bounds;
                    m_OwnInstance = copy;
                    m_Mesh = copy;
                }
                return m_OwnInstance;
            }
            set { m_Mesh = value; }
        }
    }

    /// <summary>One level of detail: the screen height below which it gives way, and its renderers.</summary>
    [Serializable]
    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.fadeTransitionWidth = 0f;
            this.renderers = renderers;
        }
    }

    /// <summary>
    /// Levels of detail, plain data. RecalculateBounds measures the renderers of all levels: the
    /// reference point is the centre of their world box in the group's local space, and size its
    /// largest side divided by the group's largest scale.
    /// </summary>
    public class LODGroup : Component
    {
        [SerializeField]
        private LOD[] m_Lods = new LOD[0];

        [SerializeField]
        private float m_Size = 1f;

        [SerializeField]
        private Vector3 m_LocalReferencePoint;

        public float size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        public Vector3 localReferencePoint
        {
            get { return m_LocalReferencePoint; }
            set { m_LocalReferencePoint = value; }
        }

        public int lodCount
        {
            get { return m_Lods != null ? m_Lods.Length : 0; }
        }

        public LOD[] GetLODs()
        {
            return CopyLods(m_Lods);
        }

        public void SetLODs(LOD[] lods)
        {
            m_Lods = CopyLods(lods);
        }

        /// <summary>Leaves size and reference point unchanged when no level has a live renderer.</summary>
        public void RecalculateBounds()
        {
            bool any = false;
            Bounds world = new Bounds();
            if (m_Lods != null)
            {
                foreach (LOD lod in m_Lods)
                {
                    if (lod.renderers == null)
                    {
                        continue;
                    }
                    foreach (Renderer renderer in lod.renderers)
                    {
                        if (renderer == null)
                        {
                            continue;
                        }
                        Bounds b = renderer.bounds;
                        if (!any)
                        {
                            world = b;
                            any = true;
                        }
                        else
                        {
                            world.Encapsulate(b.min);
                            world.Encapsulate(b.max);
                        }
                    }
                }
            }
            if (!any)
            {
                return;
            }

            Transform t = transform;
            Vector3 scale = t.lossyScale;
            Quaternion rotation = t.rotation;
            Quaternion inverse = new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);
            Vector3 local = inverse * (world.center - t.position);
            m_LocalReferencePoint = new Vector3(
                Divide(local.x, scale.x), Divide(local.y, scale.y), Divide(local.z, scale.z));

            Vector3 extent = world.size;
            float largest = Math.Max(extent.x, Math.Max(extent.y, extent.z));
            float largestScale = Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
            m_Size = largestScale > 0f ? largest / largestScale : largest;
        }

        private static float Divide(float value, float by)
        {
            return by != 0f ? value / by : value;
        }

        private static LOD[] CopyLods(LOD[] lods)
        {
            if (lods == null)
            {
                return new LOD[0];
            }
            LOD[] copy = new LOD[lods.Length];
            for (int i = 0; i < lods.Length; i++)
            {
                copy[i] = lods[i];
                copy[i].renderers = lods[i].renderers != null ? (Renderer[])lods[i].renderers.Clone() : null;
            }
            return copy;
        }
    }

    /// <summary>Scene-wide render settings, plain data.</summary>
    public static class RenderSettings
    {
        public static bool fog { get; set; }
    }
}
