/*
 * Builds one window at a time showing a strain's fact sheet or the collection, on a Jötunn wood
 * panel matched in size and scale to the skills dialog's frame. Opening, switching view and
 * switching tab all go through Show, which first calls Close and then rebuilds the whole canvas.
 * Close saves the slider dosage and the window position, so static fields carry the view, tab,
 * position and strain id from one build to the next. The strain view stacks a header, an optional
 * portrait, lore, three tabs and one tab body, and moves the content up when there is no portrait.
 * The dosage sliders write their ratio through FertilizerBench when released and again on close,
 * but only when it has changed.
 */
using System;
using System.Text;
using Jotunn.Managers;
using Ragnaroll.Assets;
using Ragnaroll.Cultivation;
using Ragnaroll.Content;
using Ragnaroll.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Ragnaroll.Gui
{
    /// <summary>
    ///     Tabbed fact sheet of a strain (Infos / Nutrition / Crosses) or the
    ///     flowering collection, laid on the native skills-window frame and
    ///     scaled with it.
    /// </summary>
    internal static class StrainSheetPanel
    {
        /// <summary>
        /// Fallback size used when no skills frame is found; otherwise Show takes the width and
        /// height from that frame.
        /// </summary>
        private const float DesignWidth = 458f;
        private const float DesignHeight = 657f;
        /// <summary>
        /// Sort order of the overlay canvas, so the sheet draws above overlay canvases with a lower
        /// order.
        /// </summary>
        private const int SortingOrder = 1000;

        /// <summary>Left and right padding of the content, design units.</summary>
        internal const float Margin = 22f;

        /// <summary>
        /// Left inset of the effect lines and side padding of the centred texts: the margin plus 6
        /// units.
        /// </summary>
        private const float Indent = Margin + 6f;
        /// <summary>
        /// Pitch of the journal and trial rows; each band is LineHeight - BandGap = 17 units tall,
        /// which leaves a 2-unit gap between rows.
        /// </summary>
        private const float LineHeight = 19f;
        private const float BandGap = 2f;

        /// <summary>Width of each view tab clipped on the right edge, design units.</summary>
        private const float ViewTabWidth = 118f;

        /// <summary>
        /// Thickness of the view tabs along the frame's edge.
        /// </summary>
        private const float ViewTabHeight = 28f;

        /// <summary>How deep the view tabs slide under the frame's edge, design units.</summary>
        private const float ViewTabOverlap = 7f;

        /// <summary>Distance from the frame top to the tabs, design units.</summary>
        private const float TabsTop = -294f;

        /// <summary>
        /// Height of the Infos / Nutrition / Crosses buttons; TabGap is the space between two of
        /// them.
        /// </summary>
        private const float TabHeight = 28f;
        private const float TabGap = 8f;

        /// <summary>Distance from the frame top to the facts, design units.</summary>
        private const float BodyTop = -332f;

        /// <summary>
        /// Vertical step between fact rows, and the height of their labels.
        /// </summary>
        private const float FactHeight = 20f;
        /// <summary>
        /// When there are more attempts than this, Lines shows 6 of them and uses the seventh row
        /// for the ellipsis.
        /// </summary>
        private const int MaxJournalRows = 7;

        /// <summary>Distance from the frame top to the journal, design units.</summary>
        private const float JournalTop = -466f;

        /// <summary>
        /// The same overflow rule for the crossing trials: 12 rows, then the ellipsis.
        /// </summary>
        private const int MaxTrialRows = 13;

        /// <summary>Distance from the frame top to the first trial, design units.</summary>
        private const float TrialsTop = -356f;

        /// <summary>Side of the square portrait frame, design units.</summary>
        private const float PortraitSize = 130f;

        /// <summary>Distance from the frame top to the portrait, design units.</summary>
        private const float PortraitTop = -70f;

        /// <summary>
        /// Text of the overflow row that Lines adds when rows are cut off.
        /// </summary>
        private const string More = "...";

        /// <summary>Gap between the portrait and the lore, design units.</summary>
        private const float LoreGap = 4f;

        /// <summary>Height the content moves up when no portrait is shown.</summary>
        private static float _shift;

        /// <summary>
        /// Overlay canvas that owns the whole window; destroying it in Close removes every widget
        /// at once.
        /// </summary>
        private static GameObject _canvas;
        private static GameObject _root;
        /// <summary>
        /// Id of the strain on display; CommitDosage needs it to store the dosage after the Strain
        /// object is gone.
        /// </summary>
        private static string _strainId;
        /// <summary>
        /// The sliders exist only while the Nutrition tab is built and are null otherwise, which
        /// makes CommitDosage do nothing.
        /// </summary>
        private static NpkSlider _sliderN;
        private static NpkSlider _sliderP;
        private static NpkSlider _sliderK;

        /// <summary>Width of the open window, design units.</summary>
        internal static float Width { get; private set; } = DesignWidth;

        /// <summary>Last anchored position of the window, kept across variants.</summary>
        private static Vector2 _position;

        /// <summary>
        /// View and tab outlive Close, so a rebuild or a later Open keeps the last tab; Open resets
        /// only the view.
        /// </summary>
        private static View _view = View.Strain;
        private static Tab _tab = Tab.Infos;

        private enum View
        {
            Strain,
            Collection
        }

        private enum Tab
        {
            Infos,
            Nutrition,
            Crosses
        }

        /// <summary>
        /// A fresh open, with no window up, recenters the window; a reopen while it is up keeps the
        /// position that Close saves.
        /// </summary>
        internal static void Open(Strain strain)
        {
            if (_root == null) _position = Vector2.zero;
            _view = View.Strain;
            Show(strain);
        }

        /// <summary>
        /// CommitDosage must run first, because it reads the sliders and checks _root, and both are
        /// cleared below.
        /// </summary>
        internal static void Close()
        {
            CommitDosage();
            _strainId = null;
            _sliderK = null;
            _sliderP = null;
            _sliderN = null;
            // The position is read before the canvas is destroyed so the next Show can put the
            // panel back where the player left it.
            if (_root != null) _position = ((RectTransform)_root.transform).anchoredPosition;
            if (_canvas != null) Object.Destroy(_canvas);
            _canvas = null;
            _root = null;
        }

        /// <summary>
        /// Close comes first so the build starts from nothing and any pending dosage is saved
        /// before new sliders replace the old ones.
        /// </summary>
        private static void Show(Strain strain)
        {
            Close();
            var player = Player.m_localPlayer;
            // With no strain or no local player the window stays closed, and _strainId stays null.
            if (strain == null || player == null) return;

            _strainId = strain.Id;
            if (GUIManager.Instance == null || GUIManager.CustomGUIFront == null)
            {
                Log.Warning("Interface de Jötunn indisponible : la fiche de variété ne peut pas s'ouvrir.");
                return;
            }

            // Defaults used when SkillsFrame finds nothing: the design size at scale 1.
            var height = DesignHeight;
            var scale = 1f;
            var frame = SkillsFrame();
            if (frame != null)
            {
                Width = frame.rect.width;
                height = frame.rect.height;
                // The frame's world scale becomes the canvas scale factor, so a frame that is 458
                // units wide at scale 1.5 gives a sheet 458 units wide drawn 687 pixels wide.
                scale = frame.lossyScale.x;
            }

            // The GraphicRaycaster lets the tabs, buttons and sliders receive pointer input.
            _canvas = new GameObject("RagnarollSheetCanvas",
                typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            _canvas.layer = GUIManager.CustomGUIFront.layer;
            var canvas = _canvas.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = SortingOrder;
            var scaler = _canvas.GetComponent<CanvasScaler>();
            // With constant pixel size, every design unit is multiplied by the skills frame's
            // scale whatever the screen resolution.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
            scaler.scaleFactor = scale;
            scaler.referencePixelsPerUnit = Widgets.ReferencePixelsPerUnit;

            // The panel is centred on the canvas and offset by the saved position; the last
            // argument is Jötunn's draggable flag.
            _root = GUIManager.Instance.CreateWoodpanel(
                _canvas.transform,
                new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                _position,
                Width, height,
                true);
            // Close destroys the canvas that was already created, so a failed build leaves nothing
            // on screen.
            if (_root == null)
            {
                Log.Error("Le panneau de la fiche de variété n'a pas pu être créé.");
                Close();
                return;
            }

            // The view tabs are built in both views; only the body differs.
            BuildViewTabs(strain);
            // Picking a strain in the collection goes back to the strain view on that strain and
            // rebuilds everything.
            if (_view == View.Collection)
                CollectionView.Build(_root.transform, player, next =>
                {
                    _view = View.Strain;
                    Show(next);
                });
            else
                BuildStrainView(player, strain);

            BuildCloseButton();
            // Close is handed to the watcher as its Closed callback.
            _root.AddComponent<PanelWatcher>().Closed = Close;
            Log.Debug($"Fenêtre ouverte sur « {strain.Id} », vue {_view}, onglet {_tab}, " +
                      $"{Width:0}x{height:0} à l'échelle {scale:0.00}.");
        }

        /// <summary>Outer frame of the skills window, whatever its name in the installed version.</summary>
        private static RectTransform SkillsFrame()
        {
            // Null when the inventory GUI or its skills dialog is missing, so Show falls back to
            // the design size.
            var skills = InventoryGui.instance != null ? InventoryGui.instance.m_skillsDialog : null;
            if (skills == null) return null;

            foreach (Transform child in skills.transform)
            {
                // Takes the first direct child RectTransform with a positive size on both axes;
                // stretched children, whose sizeDelta is zero or negative, are skipped.
                if (child is not RectTransform rect) continue;
                if (rect.sizeDelta.x <= 0f || rect.sizeDelta.y <= 0f) continue;
                return rect;
            }

            return null;
        }

        /// <summary>
        /// _shift must be set before any builder runs, since Below reads it: with no portrait,
        /// shift 130 moves BodyTop from -332 to -202.
        /// </summary>
        private static void BuildStrainView(Player player, Strain strain)
        {
            var sheet = StrainSheet.Build(player, strain);
            var portrait = LoadPortrait(strain);
            _shift = portrait != null ? 0f : PortraitSize;

            BuildHeader(sheet);
            if (portrait != null) BuildPortrait(portrait);
            BuildLore(strain);
            BuildTabs(strain);
            // Only the selected tab's body is built; any value other than Infos or Nutrition shows
            // the crosses.
            switch (_tab)
            {
                case Tab.Infos:
                    BuildInfos(sheet);
                    break;
                case Tab.Nutrition:
                    BuildDosage(sheet);
                    BuildJournal(sheet);
                    break;
                default:
                    BuildCrosses(CrossingSheet.Build(player, strain));
                    break;
            }
        }

        /// <summary>
        /// Both view tabs hang from the top-right corner, pushed 7 units past the edge.
        /// </summary>
        private static void BuildViewTabs(Strain strain)
        {
            var anchor = new Vector2(1f, 1f);
            var x = ViewTabOverlap;
            var y = -81f;
            var strainTab = Widgets.Tab(_root.transform,
                Translations.Get("$ragnaroll_sheet_view_strain"), anchor, new Vector2(x, y),
                ViewTabWidth, ViewTabHeight, _view == View.Strain, -90f);
            // The second tab sits 118 + 6 units below the first, at y -205 against -81; the step
            // uses the tab width, not its height.
            var collectionTab = Widgets.Tab(_root.transform,
                Translations.Get("$ragnaroll_sheet_collection"), anchor,
                new Vector2(x, y - ViewTabWidth - 6f),
                ViewTabWidth, ViewTabHeight, _view == View.Collection, -90f);
            // Each click rebuilds the whole window through Show.
            strainTab.onClick.AddListener(() => SwitchView(View.Strain, strain));
            collectionTab.onClick.AddListener(() => SwitchView(View.Collection, strain));
        }

        private static void SwitchView(View view, Strain strain)
        {
            _view = view;
            Show(strain);
        }

        /// <summary>
        /// The name and family lines sit above the portrait at fixed heights, so Below does not
        /// move them.
        /// </summary>
        private static void BuildHeader(StrainSheet sheet)
        {
            Label(Translations.Get(sheet.Strain.NameToken), new Vector2(0f, -20f),
                Width - 2f * Margin - 16f, 28f, 18, GUIManager.Instance.AveriaSerifBold,
                TextAnchor.UpperCenter, true);
            Label(Translations.Get(Families.DescriptionToken(sheet.Strain.Family)), new Vector2(0f, -46f),
                Width - 2f * Indent - 14f, FactHeight, 12, GUIManager.Instance.AveriaSerif,
                TextAnchor.UpperCenter, true);
        }

        /// <summary>Portrait of the strain, null when none is bundled.</summary>
        private static Sprite LoadPortrait(Strain strain)
        {
            // A portrait is looked up by the asset name "portrait_" followed by the strain id.
            var name = $"portrait_{strain.Id}";
            return RagnarollAssets.Contains(name) ? RagnarollAssets.LoadSprite(name) : null;
        }

        private static void BuildPortrait(Sprite portrait)
        {
            var go = new GameObject("RagnarollPortrait", typeof(RectTransform));
            go.transform.SetParent(_root.transform, false);
            var rect = (RectTransform)go.transform;
            // Anchor and pivot at the top centre, so PortraitTop is measured from the frame top
            // down to the image's top edge.
            rect.pivot = rect.anchorMax = rect.anchorMin = new Vector2(0.5f, 1f);
            rect.anchoredPosition = new Vector2(0f, PortraitTop);
            rect.sizeDelta = new Vector2(PortraitSize, PortraitSize);

            var image = go.AddComponent<Image>();
            image.sprite = portrait;
            image.preserveAspect = true;
            image.raycastTarget = false;
            var shadow = go.AddComponent<Shadow>();
            shadow.effectColor = new Color(0f, 0f, 0f, 0.55f);
            shadow.effectDistance = new Vector2(2f, -4f);
        }

        /// <summary>
        /// The lore fills the space between the portrait and the tabs: top = -70 - 130 - 4 = -204,
        /// height = -204 + 294 - 4 = 86 units.
        /// </summary>
        private static void BuildLore(Strain strain)
        {
            var token = $"{strain.NameToken}_lore";
            var text = Translations.Get(token);
            // The catalogue yields the token itself when a translation is missing.
            if (text == token || text.StartsWith("[")) return;

            var top = PortraitTop - PortraitSize - LoreGap;
            var height = top - TabsTop - 4f;
            Label(text, new Vector2(0f, Below(top)), Width - 2f * Indent - 14f, height,
                12, GUIManager.Instance.AveriaSerif, TextAnchor.MiddleCenter, true);
        }

        /// <summary>Applies the current portrait offset to a design distance from the frame top.</summary>
        private static float Below(float y)
        {
            return y + _shift;
        }

        /// <summary>
        /// Usable width between the margins, for example 458 - 44 = 414.
        /// </summary>
        private static float ContentWidth => Width - 2f * Margin;

        /// <summary>
        /// The four facts step down 20 units each; the y -= FactHeight inside each call is
        /// evaluated before that call runs.
        /// </summary>
        private static void BuildInfos(StrainSheet sheet)
        {
            var strain = sheet.Strain;
            var known = sheet.IsKnown;
            var y = Below(BodyTop);

            // The grow time is shown in whole minutes, rounded: 2700 seconds gives 45.
            Fact(string.Format(Translations.Get("$ragnaroll_sheet_growtime"),
                known ? string.Format(Translations.Get("$ragnaroll_sheet_minutes"),
                    Mathf.RoundToInt(strain.GrowSeconds() / 60f)) : Unknown), y);
            // The price range from Poor to Legendary is shown only for strains that can be sold.
            Fact(string.Format(Translations.Get("$ragnaroll_sheet_value"),
                sheet.IsSold
                    ? string.Format(Translations.Get("$ragnaroll_sheet_value_range"),
                        strain.PriceForTier(Tier.Poor), strain.PriceForTier(Tier.Legendary))
                    : Unknown), y -= FactHeight);
            Fact(string.Format(Translations.Get("$ragnaroll_sheet_yield"), YieldLabel(sheet.ObservedYield)),
                y -= FactHeight);
            Fact(string.Format(Translations.Get("$ragnaroll_sheet_best"),
                    sheet.BestMix?.ToLabel() ?? Unknown),
                y -= FactHeight);

            // A 34-unit gap separates the facts from the effect block.
            y -= 34f;
            if (!known)
            {
                Fact(string.Format(Translations.Get("$ragnaroll_sheet_effect"), Unknown), y);
                return;
            }

            Label(Translations.Get(strain.EffectNameToken), new Vector2(Margin, y),
                ContentWidth, FactHeight, 13, GUIManager.Instance.AveriaSerifBold, TextAnchor.UpperLeft);
            var text = new StringBuilder(128);
            // Each lever appends its range between the Poor and Legendary powers, then the
            // duration line; the assembled text, with its $ tokens, goes through Translations.Get
            // before it is split.
            foreach (var lever in strain.Levers)
                lever.AppendTooltipRange(text, strain.PowerFor(Tier.Poor), strain.PowerFor(Tier.Legendary));
            AppendDuration(text, strain);
            // Each non-empty line becomes its own label, 20 units below the one before.
            foreach (var line in Translations.Get(text.ToString()).Split('\n'))
            {
                if (line.Length == 0) continue;
                Label(line, new Vector2(Indent, y -= FactHeight),
                    ContentWidth - 6f, 18f, 12, GUIManager.Instance.AveriaSerif, TextAnchor.UpperLeft);
            }
        }

        /// <summary>
        ///     Vanilla duration readout, same $se_ttl line as the status-effect
        ///     tooltips. Cannabidiol never wears off.
        /// </summary>
        private static void AppendDuration(StringBuilder text, Strain strain)
        {
            // The Poor duration is the low end; for cannabidiol it is the only value shown,
            // followed by the fixed-duration note.
            var minimum = ItemDrop.ItemData.GetDurationString(strain.EffectSeconds(Tier.Poor))
                .TrimEnd();
            var legendary = ItemDrop.ItemData.GetDurationString(strain.EffectSeconds(Tier.Legendary))
                .TrimEnd();
            // Both branches close the orange tag and end with a newline, so BuildInfos can split
            // on it.
            text.Append("$se_ttl: <color=orange>").Append(minimum);
            if (strain.IsCbd)
                text.Append("</color> $ragnaroll_sheet_duration_fixed\n");
            else text
                .Append(" $ragnaroll_to ").Append(legendary).Append("</color>\n");
        }

        private static string Unknown => Translations.Get("$ragnaroll_sheet_unknown");

        /// <summary>
        /// The order of the calls gives each tab its slot index, from left to right.
        /// </summary>
        private static void BuildTabs(Strain strain)
        {
            TabButton(strain, Tab.Infos, "$ragnaroll_sheet_tab_infos", 0);
            TabButton(strain, Tab.Nutrition, "$ragnaroll_sheet_tab_nutrition", 1);
            TabButton(strain, Tab.Crosses, "$ragnaroll_sheet_tab_crosses", 2);
        }

        /// <summary>
        /// Three equal buttons share the content width: (414 - 16) / 3 ≈ 132.7 each, and index 1 is
        /// centred at 22 + 140.7 + 66.3 = 229.
        /// </summary>
        private static void TabButton(Strain strain, Tab tab, string token, int index)
        {
            var width = (ContentWidth - 2f * TabGap) / 3f;
            var x = Margin + index * (width + TabGap) + width / 2f;
            // The y is the button centre, half a tab below the tab line, moved by the portrait
            // shift.
            var y = Below(TabsTop) - TabHeight / 2f;
            var button = Widgets.Tab(_root.transform, Translations.Get(token), new Vector2(0f, 1f),
                new Vector2(x, y), width, TabHeight, _tab == tab, 0f);
            button.onClick.AddListener(() => SwitchTab(tab, strain));
        }

        /// <summary>
        /// The tab is remembered in _tab, so reopening the sheet returns to it.
        /// </summary>
        private static void SwitchTab(Tab tab, Strain strain)
        {
            _tab = tab;
            Show(strain);
        }

        /// <summary>
        /// The three sliders sit 26 units apart under the title and start from the stored mix.
        /// </summary>
        private static void BuildDosage(StrainSheet sheet)
        {
            Label(Translations.Get("$ragnaroll_sheet_dosage"), new Vector2(Margin, Below(BodyTop)),
                ContentWidth, FactHeight, 13, GUIManager.Instance.AveriaSerifBold, TextAnchor.UpperLeft);
            _sliderN = new NpkSlider("N", sheet.CurrentMix.N, Below(BodyTop - 26f));
            _sliderP = new NpkSlider("P", sheet.CurrentMix.P, Below(BodyTop - 52f));
            _sliderK = new NpkSlider("K", sheet.CurrentMix.K, Below(BodyTop - 78f));
        }

        /// <summary>
        /// The title sits one fact height plus the band gap above the first journal row.
        /// </summary>
        private static void BuildJournal(StrainSheet sheet)
        {
            Label(Translations.Get("$ragnaroll_sheet_journal"),
                new Vector2(Margin, Below(JournalTop + FactHeight + BandGap)),
                ContentWidth, FactHeight, 13, GUIManager.Instance.AveriaSerifBold, TextAnchor.UpperLeft);
            // An empty journal shows a single band with a placeholder instead of rows.
            if (sheet.Attempts.Count == 0)
            {
                Line(Translations.Get("$ragnaroll_sheet_journal_empty"), Below(JournalTop));
                return;
            }

            // Row i formats attempt i's ratio and its score as a percentage.
            Lines(sheet.Attempts.Count, MaxJournalRows, Below(JournalTop), i =>
            {
                var attempt = sheet.Attempts[i];
                return string.Format(Translations.Get("$ragnaroll_sheet_journal_line"),
                    attempt.Ratio.ToLabel(),
                    GrowerJournal.PercentOf(attempt.Score));
            });
        }

        /// <summary>
        /// Same layout as the journal, starting at TrialsTop, with at most 13 rows.
        /// </summary>
        private static void BuildCrosses(CrossingSheet crosses)
        {
            Label(Translations.Get("$ragnaroll_sheet_crosses"), new Vector2(Margin, Below(BodyTop)),
                ContentWidth, FactHeight, 13, GUIManager.Instance.AveriaSerifBold, TextAnchor.UpperLeft);
            if (crosses.Trials.Count == 0)
            {
                Line(Translations.Get("$ragnaroll_sheet_crosses_empty"), Below(TrialsTop));
                return;
            }

            Lines(crosses.Trials.Count, MaxTrialRows, Below(TrialsTop), i =>
            {
                var trial = crosses.Trials[i];
                var partner = Translations.Get(trial.Partner.NameToken);
                // A trial without a hybrid shows the "none" text in place of a name.
                var hybrid = trial.Hybrid != null
                    ? Translations.Get(trial.Hybrid.NameToken)
                    : Translations.Get("$ragnaroll_sheet_cross_none");
                return string.Format(Translations.Get("$ragnaroll_sheet_cross_line"), partner, hybrid);
            });
        }

        /// <summary>
        /// Centred at the bottom, 22 units above the frame's lower edge; clicking it calls Close,
        /// which also saves the dosage.
        /// </summary>
        private static void BuildCloseButton()
        {
            var button = Widgets.GameButton(
                Translations.Get("$ragnaroll_sheet_close"),
                _root.transform, new Vector2(0.5f, 0f), new Vector2(0f, Margin), 120f, 30f);
            button.onClick.AddListener(Close);
        }

        /// <summary>Persists the slider values when they differ from what is stored.</summary>
        private static void CommitDosage()
        {
            // Runs on every Close, including each rebuild, and on slider release, so it must do
            // nothing when no sliders are up.
            if (_root == null) return;
            if (_strainId == null || _sliderN == null || _sliderP == null || _sliderK == null) return;
            // If any slider is missing, nothing is saved, since its Value of 0 would be stored as
            // a real dose.
            if (!_sliderN.Created || !_sliderP.Created || !_sliderK.Created) return;
            var player = Player.m_localPlayer;
            if (player == null) return;

            var picked = new NpkRatio(_sliderN.Value, _sliderP.Value, _sliderK.Value);
            // An unchanged ratio is not written, so repeated release events and rebuilds cause no
            // extra writes.
            if (picked.Equals(FertilizerBench.Current(player, _strainId))) return;

            FertilizerBench.Set(player, _strainId, picked);
        }

        /// <summary>
        /// With no recorded harvest the yield is unknown; a single value uses the singular or
        /// plural form, and 3 to 5 uses the range text.
        /// </summary>
        private static string YieldLabel(GrowerJournal.YieldRange observed)
        {
            if (!observed.HasData) return Unknown;
            return observed.Min == observed.Max
                ? Translations.Count(observed.Min, "$ragnaroll_harvest_buds_one", "$ragnaroll_harvest_buds")
                : string.Format(Translations.Get("$ragnaroll_sheet_yield_range"), observed.Min, observed.Max);
        }

        /// <summary>
        /// One fact line, 18 units tall and left-aligned at the margin.
        /// </summary>
        private static void Fact(string text, float y)
        {
            Label(text, new Vector2(Margin, y), ContentWidth, 18f, 12, GUIManager.Instance.AveriaSerif,
                TextAnchor.UpperLeft);
        }

        /// <summary>
        /// Draws the shaded band first so the label renders on top of it, its text inset 6 units.
        /// </summary>
        private static void Line(string text, float y)
        {
            Widgets.Band(_root.transform, new Vector2(Margin, y), ContentWidth, LineHeight - BandGap);
            Label(text, new Vector2(Margin + 6f, y), ContentWidth - 6f, LineHeight - BandGap,
                12, GUIManager.Instance.AveriaSerif, TextAnchor.MiddleLeft);
        }

        /// <summary>
        /// Count 9 with max 7 gives 6 rows and then "..." in the seventh slot at top - 114; a count
        /// of 7 shows all seven; a count of 0 draws nothing.
        /// </summary>
        private static void Lines(int count, int maxRows, float top, Func<int, string> text)
        {
            var rows = count <= maxRows ? count : maxRows - 1;
            for (var i = 0; i < rows; i++) Line(text(i), top - i * LineHeight);
            if (rows < count) Line(More, top - rows * LineHeight);
        }

        /// <summary>Adds a text label to the window, in design units.</summary>
        private static GameObject Label(string text, Vector2 position, float width, float height,
            int fontSize, Font font, TextAnchor alignment, bool centered = false)
        {
            return Widgets.Label(_root.transform, text, position, width, height, fontSize,
                font, alignment, centered);
        }

        /// <summary>Labelled slider with its readout, all in design units.</summary>
        private sealed class NpkSlider
        {
            /// <summary>
            /// Width of the N, P or K letter label at the left of the row.
            /// </summary>
            private const float LetterWidth = 18f;

            /// <summary>Gap between the readout and the right edge, design units.</summary>
            private const float ValueInset = 4f;

            /// <summary>
            /// Width of the number readout that is right-aligned at the end of the row.
            /// </summary>
            private const float ValueWidth = 15f;

            /// <summary>Advance of the narrowest glyph at the body font size, design units.</summary>
            private const float LetterGlyph = 6.8f;

            /// <summary>Advance of a tabular digit at the body font size, design units.</summary>
            private const float DigitGlyph = 3.8f;

            /// <summary>
            /// Space left between the end of the track and the readout.
            /// </summary>
            private const float TrackGap = 11.2f;

            /// <summary>Re-centers the cap glyph on the slider, design units.</summary>
            private const float CapCenter = 6.5f;

            /// <summary>
            /// Height of the slider, also used to centre it on the row.
            /// </summary>
            private const float SliderHeight = 18f;
            private readonly Slider _slider;
            private readonly Text _value;

            /// <summary>
            /// Rounded to whole steps; 0 when there is no slider, which Created tells apart from a
            /// real zero.
            /// </summary>
            internal int Value => _slider != null ? Mathf.RoundToInt(_slider.value) : 0;

            /// <summary>False when the slider widget could not be created: its 0 is no dose.</summary>
            internal bool Created => _slider != null;

            /// <summary>
            /// With a width of 458: right = 22 + 414 - 4 = 432, the readout spans 417 to 432, and
            /// the track is 432 - 3.8 - 11.2 - 40 = 377 units long, starting at x 40.
            /// </summary>
            internal NpkSlider(string letter, int initial, float y)
            {
                var right = Margin + ContentWidth - ValueInset;
                var trackWidth = right - DigitGlyph - TrackGap - 40f;

                Label(letter, new Vector2(Margin, y), LetterWidth, FactHeight, 13,
                    GUIManager.Instance.AveriaSerifBold, TextAnchor.UpperLeft);
                _value = Label(initial.ToString(), new Vector2(right - ValueWidth, y),
                    ValueWidth, FactHeight, 12, GUIManager.Instance.AveriaSerif, TextAnchor.UpperRight)
                    .GetComponent<Text>();
                // Each value change rewrites the readout with the rounded value, so the text
                // follows the drag.
                _slider = SliderFactory.Create(_root.transform, $"RagnarollSlider_{letter}",
                    NpkRatio.MinValue, NpkRatio.MaxValue, initial, trackWidth, SliderHeight,
                    v => _value.text = Mathf.RoundToInt(v).ToString());
                // On failure the letter and readout stay visible but Created is false, so
                // CommitDosage saves nothing.
                if (_slider == null)
                {
                    Log.Error($"Curseur « {letter} » non créé : le dosage ne sera pas réglable.");
                    return;
                }

                // Anchored top-left like the labels, so y matches their design coordinates.
                var rect = (RectTransform)_slider.transform;
                rect.anchorMin = new Vector2(0f, 1f);
                rect.anchorMax = new Vector2(0f, 1f);
                rect.pivot = new Vector2(0f, 1f);
                // The track's top sits 2.5 units above the row's y: -6.5 + 18 / 2.
                rect.anchoredPosition = new Vector2(40f, y - CapCenter + SliderHeight / 2f);
                // Letting go of any slider saves all three values at once.
                _slider.gameObject.AddComponent<ReleaseNotifier>().Released = CommitDosage;
            }
        }

        /// <summary>Fires the callback once a drag or a key press lets go of the slider.</summary>
        private sealed class ReleaseNotifier : MonoBehaviour, IPointerUpHandler, IDeselectHandler
        {
            /// <summary>
            /// Releasing the pointer and losing selection can both fire for one drag;
            /// CommitDosage's equality check makes the second call do nothing.
            /// </summary>
            internal Action Released;

            /// <summary>
            /// Fires when a pointer press on the slider ends.
            /// </summary>
            public void OnPointerUp(PointerEventData eventData)
            {
                Released?.Invoke();
            }

            /// <summary>
            /// Fires when the slider loses selection, which also covers changes made with the
            /// keyboard.
            /// </summary>
            public void OnDeselect(BaseEventData eventData)
            {
                Released?.Invoke();
            }
        }
    }
}
