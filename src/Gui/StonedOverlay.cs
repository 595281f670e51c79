using Jotunn.Managers;
using Ragnaroll.Core;
using Ragnaroll.Cultivation;
using UnityEngine;
using UnityEngine.UI;

namespace Ragnaroll.Gui
{
    /// <summary>
    ///     Larges traits noirs qui descendent sur les yeux quand la dépendance est là, d'autant
    ///     plus que la saturation monte.
    /// </summary>
    /// <remarks>
    ///     Jusqu'au seuil, la hauteur est <c>r</c> fois <see cref="HeightAtThreshold" /> ; au-delà
    ///     s'ajoutent une traînée et une légère ondulation.
    /// </remarks>
    internal sealed class StonedOverlay : MonoBehaviour
    {
        /// <summary>
        ///     Dessus HUD et carte, dessous tout panneau et toute notification : le monde plonge,
        ///     mais les chiffres que le joueur regarde restent lisibles.
        /// </summary>
        private const int SortingOrder = 50;

        /// <summary>
        ///     Part de l'écran couverte par chaque paupière au seuil (r = 1).
        /// </summary>
        private const float HeightAtThreshold = 0.16f;

        /// <summary>
        ///     Hauteur ajoutée au-delà du seuil, tout en haut (r = 2).
        /// </summary>
        private const float HeightBeyond = 0.04f;

        /// <summary>
        ///     Amplitude de l'ondulation de la limite, d'une crête à l'autre.
        /// </summary>
        private const float WaverHeight = 0.015f;

        /// <summary>Vitesse de l'ondulation.</summary>
        private const float WaverSpeed = 1.1f;

        /// <summary>Hauteur sur laquelle la pénombre s'estompe, de l'autre côté de chaque limite.</summary>
        private const float FeatherHeight = 0.06f;

        /// <summary>Raideur du suivi, par seconde.</summary>
        private const float EaseRate = 2.2f;

        /// <summary>
        ///     Hauteur de chaque paupière quand l'œil est fermé : les deux se rejoignent au milieu.
        /// </summary>
        private const float Closed = 0.5f;

        /// <summary>Vitesse de fermeture pendant une overdose, en part d'écran par seconde.</summary>
        private const float CloseRate = 1f / 6f;

        /// <summary>
        ///     Durée, en secondes, de la réouverture des paupières après une fermeture.
        /// </summary>
        private const float ReopenSeconds = 12f;
        private static Sprite _feather;
        private RectTransform _bottomBar;

        private RectTransform _bottomFeather;
        private float _height;

        /// <summary>
        /// -1 means not reopening; otherwise it counts seconds since the overdose ended.
        /// </summary>
        private float _reopening = -1f;
        private RectTransform _topBar;

        private RectTransform _topFeather;
        private bool _wasClosing;

        /// <summary>Pose les deux paupières à côté du canvas Jötunn.</summary>
        internal static void Create()
        {
            if (GUIManager.CustomGUIBack == null)
            {
                Log.Warning("Paupières : pas de canvas Jötunn, rien à afficher.");
                return;
            }

            // The overlay gets its own Canvas on the same layer as the Jötunn back canvas, so that
            // sortingOrder places it against the other screen-space canvases independently of
            // Jötunn's.
            var go = new GameObject("RagnarollStonedOverlay", typeof(RectTransform), typeof(Canvas), typeof(StonedOverlay))
                     {
                         layer = GUIManager.CustomGUIBack.layer
                     };

            // Parenting to the canvas's parent, not the canvas itself, keeps the bars out of the
            // Jötunn canvas's own sorting.
            go.transform.SetParent(GUIManager.CustomGUIBack.transform.parent, false);
            var canvas = go.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = SortingOrder;
            Log.Debug($"Paupières posées à côté de « {GUIManager.CustomGUIBack.name} », ordre {SortingOrder}.");
        }

        private void Awake()
        {
            _topBar = Bar("TopBar", null);
            _topFeather = Bar("TopFeather", Feather());
            _bottomBar = Bar("BottomBar", null);
            _bottomFeather = Bar("BottomFeather", Feather());

            // La bande mince du haut ressemble à sa soeur du bas, retournée : un seul sprite.
            _topFeather.localScale = new Vector3(1f, -1f, 1f);

            // The bars start at zero height and hidden. Update shows them on the first frame with
            // a visible height.
            Apply(0f);
            Show(false);
        }

        /// <summary>
        ///     Une paupière : un Image noir, étiré horizontalement. Sans sprite, la couleur donne
        ///     le carré plein ; avec le dégradé, le voile s'estompe.
        /// </summary>
        private RectTransform Bar(string name, Sprite sprite)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Image));
            var rect = (RectTransform)go.transform;
            rect.SetParent(transform, false);
            // With a centred pivot, the -1 vertical scale on the top feather flips it in place.
            rect.pivot = new Vector2(0.5f, 0.5f);

            Image image = go.GetComponent<Image>();
            image.color = Color.black;
            image.sprite = sprite;
            // The bars never catch pointer events meant for the UI beneath.
            image.raycastTarget = false;
            return rect;
        }

        /// <summary>
        ///     Un ruban 1×64 : plein au rebord, transparent à l'autre bout.
        /// </summary>
        private static Sprite Feather()
        {
            // The sprite is built once and shared by both feathers of every instance.
            if (_feather != null)
            {
                return _feather;
            }

            const int n = 64;
            var texture = new Texture2D(1, n, TextureFormat.RGBA32, false)
                          {
                              wrapMode = TextureWrapMode.Clamp
                          };
            for (var i = 0; i < n; i++)
            {
                float k = i / (float)(n - 1);
                // Alpha is 1 - k². Row 0 is opaque and row 63 is clear; at mid-ribbon alpha is
                // about 0.75. The opaque row sits against the solid bar.
                texture.SetPixel(0, i, new Color(0f, 0f, 0f, 1f - (k * k)));
            }

            texture.Apply();
            _feather = Sprite.Create(texture, new Rect(0f, 0f, 1f, n), new Vector2(0.5f, 0.5f));
            return _feather;
        }

        private void Update()
        {
            Player player = Player.m_localPlayer;
            // Reset clears the overdose state, so hiding the bars or losing the player never
            // leaves a reopening half done.
            _height = player == null || !ModConfig.Eyelids.Value ? Reset() : Height(player);

            // The exponential approach never reaches zero exactly. This threshold lets the bars
            // switch off once the tail is invisible.
            var visible = _height > 0.0005f;
            if (_topBar.gameObject.activeSelf != visible)
            {
                Show(visible);
                // Only the visible branch reads the player. Visible implies a non-null player,
                // because Reset returns 0 when there is none.
                Log.Debug(visible
                              ? $"Paupières : descendent, saturation {SaturationEffect.RatioOf(player):0.00} de la tolérance."
                              : "Paupières : relevées.");
            }

            if (visible)
            {
                Apply(_height);
            }
        }

        private void Show(bool visible)
        {
            _topBar.gameObject.SetActive(visible);
            _topFeather.gameObject.SetActive(visible);
            _bottomBar.gameObject.SetActive(visible);
            _bottomFeather.gameObject.SetActive(visible);
        }

        /// <summary>
        ///     <c>h · min(r, 1)</c>, plus la traînée et l'ondulation au-delà du seuil.
        /// </summary>
        private static float TargetHeight(Player player)
        {
            var r = SaturationEffect.RatioOf(player);
            if (r <= 0f)
            {
                return 0f;
            }

            // r = 0.5 gives 0.08, and r = 1.5 gives 0.16 + 0.02 plus the waver.
            var open = HeightAtThreshold * Mathf.Clamp01(r);
            if (r < 1f)
            {
                return open;
            }

            var beyond = Mathf.Clamp01(r - 1f);
            // Sine is mapped to [0, 1], so the waver only adds height. For r ≥ 2 the total height
            // stays between 0.2 and 0.215.
            var waver = ((Mathf.Sin(Time.time * WaverSpeed) + 1f) * 0.5f) * WaverHeight;
            return open + (HeightBeyond * beyond) + waver;
        }

        /// <summary>
        ///     Le suivi, en trois temps. D'abord la fermeture pendant une overdose : les paupières
        ///     descendent toutes les deux jusqu'au milieu. Puis le relèvement, sur
        ///     <see cref="ReopenSeconds" />. Enfin le suivi de la saturation.
        /// </summary>
        private float Height(Player player)
        {
            if (SaturationEffect.OverdoseElapsedOf(player) >= 0f)
            {
                _wasClosing = true;
                // The bars close at 1/6 of the screen per second and stop at Closed. From 0.16,
                // closing takes about 2 s; from 0, 3 s.
                return Mathf.MoveTowards(_height, Closed, CloseRate * Time.deltaTime);
            }

            // The overdose has just ended. Start the reopening clock once.
            if (_wasClosing)
            {
                _wasClosing = false;
                _reopening = 0f;
            }

            if (_reopening >= 0f)
            {
                _reopening += Time.deltaTime;
                var done = _reopening / ReopenSeconds;
                if (done >= 1f)
                {
                    _reopening = -1f;
                }

                // The eyes reopen linearly from Closed, whatever height the closing had reached.
                // After 6 s the height is 0.25. Once done reaches 1, the saturation easing takes
                // over from 0.
                return Closed * (1f - Mathf.Clamp01(done));
            }

            // Approche exponentielle, indépendante de la cadence d'image.
            return Mathf.Lerp(_height, TargetHeight(player), 1f - Mathf.Exp(-EaseRate * Time.deltaTime));
        }

        private float Reset()
        {
            _wasClosing = false;
            _reopening = -1f;
            return 0f;
        }

        /// <summary>Étend les deux lignes horizontales et leurs traînées avec la hauteur voulue.</summary>
        private void Apply(float height)
        {
            Stretch(_topBar, 1f - height, 1f);
            Stretch(_topFeather, 1f - height - FeatherHeight, 1f - height);
            Stretch(_bottomBar, 0f, height);
            // When closed (0.5), each feather spills over the opposite bar.
            Stretch(_bottomFeather, height, height + FeatherHeight);
        }

        private static void Stretch(RectTransform rect, float fromY, float toY)
        {
            rect.anchorMin = new Vector2(0f, fromY);
            rect.anchorMax = new Vector2(1f, toY);
            // Zero offsets make each rect match its anchors, which are fractions of the screen
            // height.
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }
    }
}
