using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Il2CppScheduleOne.UI;
using Il2CppScheduleOne.UI.Phone;
using Il2CppScheduleOne.UI.Phone.ProductManagerApp;
using UnityEngine;
using UnityEngine.UI;

namespace PriroTia.UI
{
    // A "PriroTia" app on the phone home screen.
    //
    // The app is built from ProductManagerApp: at home-screen start its GameObject is cloned under
    // the AppsCanvas, renamed and restyled, and its container is filled with our own layout.
    //
    // The layout is made on a virtual screen VIRTUAL_HEIGHT tall and then scaled to the area the
    // phone actually shows, which is measured from the mask above the app container
    // (see VisibleArea). All of it is runtime hierarchy, so no extra asset bundle is needed.
    public static class PhoneApp
    {
        /// <summary>
        /// The "+N more" line takes the last of these rows, so at most MAX_EFFECT_ROWS - 1 effects
        /// are named once there are more than MAX_EFFECT_ROWS running.
        /// </summary>
        private const string PANEL_NAME = "PriroTiaApp";
        private const string APP_TITLE = "PriroTia";
        private const float REFRESH_INTERVAL = 0.2f;
        private const int MAX_EFFECT_ROWS = 4;
        /// <summary>
        /// The layout is laid out in units of this height and then scaled to the real area. Font
        /// sizes and row heights are fractions of it, so they keep their proportions on any phone
        /// size.
        /// </summary>
        private const float VIRTUAL_HEIGHT = 600f;
        /// <summary>
        /// Shrinks the measured area by 3% so that the content stays clear of the mask edges.
        /// </summary>
        private const float SAFE_AREA = 0.97f;
        private const string LOGO_RESOURCE = "PriroTia.Icon.png";

        private static GameObject _panel;
        private static int _buildOnFrame = -1;
        private static ProductManagerApp _app;
        private static Font _font;
        private static Sprite _logo;
        private static float _nextRefresh;
        private static float _detailHeldUntil;

        /// <summary>
        /// Holds a reference to every listener added to a button, for as long as the class lives.
        /// It is never cleared, so each build adds to it.
        /// </summary>
        private static readonly List<System.Action> Handlers = new List<System.Action>();

        // Set when the app's layout is built.
        private static Image _statusDot;
        private static Text _statusText;
        private static Text _statusDetail;
        private static Text _overlayValue;
        private static Text _messagesValue;
        private static Text _indicatorValue;
        private static Text _secondsValue;
        private static Text _reconnectLabel;
        private static readonly List<Text> EffectNameRows = new List<Text>();
        private static readonly List<Text> EffectTimeRows = new List<Text>();

        // Creates the app under the apps canvas, or reuses one that is already there.
        internal static void OnHomeScreenStart(HomeScreen homeScreen)
        {
            try
            {
                // Drops every reference from a previous home screen first. This way a failure
                // later in this method leaves nothing half set.
                Reset();

                AppsCanvas canvas = FindAppsCanvas(homeScreen);
                if (canvas == null)
                {
                    PriroTiaMod.Instance?.Logger.Warning("Phone app: no AppsCanvas, skipping.");
                    return;
                }

                _font = FindFont(homeScreen, canvas);

                // A panel left over from an earlier start is reused rather than cloned a second
                // time. FindTemplate skips this name for the same reason.
                Transform existing = canvas.transform.Find(PANEL_NAME);
                if (existing != null)
                {
                    _panel = existing.gameObject;
                    _app = _panel.GetComponent<ProductManagerApp>();
                }
                else
                {
                    GameObject template = FindTemplate(canvas);
                    if (template == null)
                    {
                        PriroTiaMod.Instance?.Logger.Warning("Phone app: no template app to clone, skipping.");
                        return;
                    }

                    _panel = UnityEngine.Object.Instantiate<GameObject>(template, canvas.transform);
                    _panel.name = PANEL_NAME;

                    ProductManagerApp app = _panel.GetComponent<ProductManagerApp>();
                    _app = app;
                    if (app != null)
                    {
                        app.AppName = APP_TITLE;
                        app.IconLabel = APP_TITLE;
                        app.AvailableInTutorial = true;

                        // The logo is cached after the first load, so StyleIcon gets the same
                        // sprite later.
                        Sprite logo = LoadLogo();
                        if (logo != null)
                            app.AppIcon = logo;
                    }

                    _panel.SetActive(true);
                }

                // The layout and the icon are done on the next frame.
                _buildOnFrame = Time.frameCount + 1;
                PriroTiaMod.Instance?.Logger.Msg("Phone app: 'PriroTia' ready on the home screen.");
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance?.Logger.Warning($"Phone app: could not be created: {ex}");
                Reset();
            }
        }

        // Called each frame; updates the content while the phone is open.
        public static void Tick()
        {
            try
            {
                if (_panel == null) return;

                // A value of -1 means there is nothing pending. The build runs exactly once, and
                // only after the frame set in OnHomeScreenStart.
                if (_buildOnFrame >= 0)
                {
                    if (Time.frameCount < _buildOnFrame) return;
                    _buildOnFrame = -1;
                    Build();
                }

                // With no ProductManagerApp component the content refreshes regardless of open
                // state. Otherwise it refreshes only while the app is open.
                if (_app != null && !_app.isOpen) return;

                float now = Time.realtimeSinceStartup;
                if (now < _nextRefresh) return;
                // This uses real time, so the 0.2 s throttle still runs when game time is paused
                // or scaled.
                _nextRefresh = now + REFRESH_INTERVAL;

                Refresh();
            }
            catch (Exception ex)
            {
                // Any exception drops all references through Reset, so later ticks return at once
                // instead of failing every frame.
                PriroTiaMod.Instance?.Logger.Warning("Phone app: update failed, disabling: " + ex.Message);
                Reset();
            }
        }

        private static void Reset()
        {
            _panel = null;
            _app = null;
            _buildOnFrame = -1;
            _nextRefresh = 0f;
            _detailHeldUntil = 0f;
            _statusDot = null;
            _statusText = null;
            _statusDetail = null;
            _overlayValue = null;
            _messagesValue = null;
            _indicatorValue = null;
            _secondsValue = null;
            _reconnectLabel = null;
            EffectNameRows.Clear();
            EffectTimeRows.Clear();
        }

        private static AppsCanvas FindAppsCanvas(HomeScreen homeScreen)
        {
            try
            {
                Transform parent = homeScreen.transform.parent;
                if (parent != null)
                {
                    // Searches siblings of the home screen, including inactive ones, before
                    // falling back to a scene-wide search. Any error in this lookup also falls
                    // through to that search.
                    AppsCanvas inHierarchy = parent.GetComponentInChildren<AppsCanvas>(true);
                    if (inHierarchy != null) return inHierarchy;
                }
            }
            catch { }

            return UnityEngine.Object.FindObjectOfType<AppsCanvas>();
        }

        private static GameObject FindTemplate(AppsCanvas canvas)
        {
            ProductManagerApp[] all = canvas.GetComponentsInChildren<ProductManagerApp>(true);
            foreach (ProductManagerApp app in all)
            {
                if (app == null) continue;
                // Skips our own clone, so a reused panel is never taken as the template.
                if (app.gameObject.name == PANEL_NAME) continue;
                return app.gameObject;
            }
            return null;
        }

        private static Font FindFont(HomeScreen homeScreen, AppsCanvas canvas)
        {
            try
            {
                // The game's own font is preferred so the app matches the phone. Unity's built-in
                // fonts are only used when no Text in the hierarchy has a font. A null result
                // leaves every label without a font.
                Text clock = homeScreen.timeText;
                if (clock != null && clock.font != null) return clock.font;

                Text[] all = canvas.GetComponentsInChildren<Text>(true);
                foreach (Text text in all)
                    if (text != null && text.font != null) return text.font;
            }
            catch { }

            try
            {
                return Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            }
            catch { }

            try
            {
                return Resources.GetBuiltinResource<Font>("Arial.ttf");
            }
            catch
            {
                return null;
            }
        }

        private static void Build()
        {
            ProductManagerApp pma = _panel.GetComponent<ProductManagerApp>();
            RectTransform container = pma != null ? pma.appContainer : null;
            if (container == null)
            {
                // This is a fallback for clones whose appContainer field is not set. The child's
                // name is looked up as it stands.
                Transform c = _panel.transform.Find("Container");
                container = c != null ? c.TryCast<RectTransform>() : null;
            }
            if (container == null)
            {
                PriroTiaMod.Instance?.Logger.Warning("Phone app: the cloned app has no container, skipping.");
                Reset();
                return;
            }

            // This walks backwards because Destroy is deferred. The template's own content stays
            // visible until the end of this frame.
            for (int i = container.childCount - 1; i >= 0; i--)
                UnityEngine.Object.Destroy(container.GetChild(i).gameObject);

            // The space the app is actually given.
            Rect area = VisibleArea(container);
            float areaW = area.width * SAFE_AREA;
            float areaH = area.height * SAFE_AREA;
            if (areaH < 1f || areaW < 1f)
            {
                // Not sized yet; use a default screen.
                areaW = 480f;
                areaH = 270f;
            }

            // Lay out on a virtual screen VIRTUAL_HEIGHT tall, centred on the visible area and
            // scaled down to fit it.
            float fit = VIRTUAL_HEIGHT / areaH;
            PriroTiaMod.Instance?.Logger.Msg(
                $"Phone app: laid out for a {areaW:0}x{areaH:0} screen at ({area.center.x:0}, {area.center.y:0})."
            );

            RectTransform screen = Child(container, "PriroTiaScreen")
                .GetComponent<RectTransform>();
            screen.anchorMin = new Vector2(0.5f, 0.5f);
            screen.anchorMax = new Vector2(0.5f, 0.5f);
            screen.pivot = new Vector2(0.5f, 0.5f);
            screen.sizeDelta = new Vector2(areaW * fit, VIRTUAL_HEIGHT);
            // Both centres are in container space. This offset moves the screen onto the mask's
            // centre, even when the mask sits off the container's centre.
            screen.anchoredPosition = area.center - container.rect.center;
            screen.localScale = new Vector3(1f / fit, 1f / fit, 1f);

            float h = VIRTUAL_HEIGHT;
            float w = areaW * fit;

            // This box starts 4% outside the top-left corner and is 108% in size, so the card
            // bleeds 4% past every edge of the screen.
            Fill(Box(screen, "Card", -w * 0.04f, -h * 0.04f, w * 1.08f, h * 1.08f),
                CcTheme.Fade(CcTheme.Slate800, 0.94f));

            const float sideMargin = 0.075f;
            // With the default area, 1067/600 ≈ 1.78 counts as landscape. Narrower screens stack
            // both columns at the full width.
            bool landscape = w / h > 1.3f;
            float tall = h;
            int fsBig = Mathf.RoundToInt(tall * 0.072f);
            int fsBody = Mathf.RoundToInt(tall * 0.050f);
            int fsSmall = Mathf.RoundToInt(tall * 0.038f);

            float margin = tall * sideMargin;  // Indent from each edge.
            float gap = landscape ? tall * 0.060f : 0f;
            float halfW = landscape ? (w - margin * 2f - gap) / 2f : w - margin * 2f;

            // Left column: title, status and running effects. Right column: settings.
            float x = margin;
            float right = landscape ? (margin + halfW + gap) : margin;

            float yL = margin * 0.7f;
            // In portrait, yR is set from yL after the status card is placed, so the settings sit
            // below it.
            float yR = landscape ? (margin * 0.7f) : 0f;

            yL = AddTitle(screen, x, yL, halfW, tall, fsBig, fsSmall);
            yL += tall * 0.020f;
            yL = AddStatusCard(screen, x, yL, halfW, tall, fsBody, fsSmall);
            if (!landscape) yR = yL + tall * 0.040f;

            yR = AddSectionLabel(screen, right, yR, halfW, tall, fsSmall, "DISPLAY");
            yR = AddToggleRow(screen, right, yR, halfW, tall, fsBody, "On-screen overlay",
                out _overlayValue, ToggleOverlay);
            yR = AddToggleRow(screen, right, yR, halfW, tall, fsBody, "Effect messages",
                out _messagesValue, ToggleMessages);
            yR = AddToggleRow(screen, right, yR, halfW, tall, fsBody, "Message time",
                out _secondsValue, CycleSeconds);
            yR += tall * 0.020f;
            AddButtonRow(screen, right, yR, halfW, tall, fsBody, "Reconnect",
                out _reconnectLabel, Reconnect);

            // In portrait, the running-effects list goes under the settings. In landscape it
            // continues in the left column.
            if (!landscape) yL = yR + tall * 0.100f;
            else yL += tall * 0.045f;

            yL = AddSectionLabel(screen, x, yL, halfW, tall, fsSmall, "RUNNING NOW");
            for (int i = 0; i < MAX_EFFECT_ROWS; i++)
                yL = AddEffectRow(screen, x, yL, halfW, tall, fsBody);

            StyleIcon();
            // This runs once right away, so the labels never show their placeholder text until the
            // first tick.
            Refresh();
        }

        // Relabels the cloned app's icon, recolours its frame and puts the logo on it.
        // Best effort - a missing icon leaves the app unlabelled but working.
        private static void StyleIcon()
        {
            try
            {
                Button icon = _app?.appIconButton;
                if (icon == null) return;

                GameObject go = icon.gameObject;
                go.name = "PriroTiaAppIcon";

                Transform labelChild = go.transform.Find("Label");
                Text label = labelChild != null
                    ? labelChild.GetComponent<Text>()
                    : go.GetComponentInChildren<Text>(true);
                if (label != null) label.text = APP_TITLE;

                Image frame = go.GetComponent<Image>();
                if (frame != null) frame.color = CcTheme.Royal100;

                Sprite logo = LoadLogo();
                if (logo == null) return;

                // This path is tried first. After that, the first Image below the icon is taken,
                // skipping the icon's own frame, so the logo never replaces the frame colour.
                Transform imgChild = go.transform.Find("Mask/Image");
                Image img = imgChild != null ? imgChild.GetComponent<Image>() : null;

                if (img == null)
                {
                    Image[] all = go.GetComponentsInChildren<Image>(true);
                    foreach (Image candidate in all)
                    {
                        if (candidate == null) continue;
                        if (candidate.gameObject == go) continue;
                        img = candidate;
                        break;
                    }
                }

                if (img == null) return;

                img.sprite = logo;
                img.color = Color.white;
                img.preserveAspect = true;
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance?.Logger.Warning("Phone app: could not restyle the icon: " + ex.Message);
            }
        }

        // The area of the container the phone actually shows, in container space: the rect of the
        // nearest mask above it. Falls back to the whole container.
        private static Rect VisibleArea(RectTransform container)
        {
            try
            {
                RectTransform limiter = null;
                // GetComponentInParent also matches the container itself. The instance-id check
                // below then rejects that case, and the whole container is used.
                RectMask2D mask2D = container.GetComponentInParent<RectMask2D>();
                if (mask2D != null) limiter = mask2D.rectTransform;

                if (limiter == null)
                {
                    Mask mask = container.GetComponentInParent<Mask>();
                    if (mask != null) limiter = mask.rectTransform;
                }

                if (limiter != null && limiter.GetInstanceID() != container.GetInstanceID())
                {
                    Il2CppStructArray<Vector3> corners = new Il2CppStructArray<Vector3>(4);
                    limiter.GetWorldCorners(corners);

                    // World corners come in the order bottom-left, top-left, top-right,
                    // bottom-right. So 0 and 2 are opposite corners. Min/max keeps the rect valid
                    // if the container is flipped.
                    Vector3 a = container.InverseTransformPoint(corners[0]);
                    Vector3 c = container.InverseTransformPoint(corners[2]);

                    Rect local = Rect.MinMaxRect(
                        Mathf.Min(a.x, c.x), Mathf.Min(a.y, c.y),
                        Mathf.Max(a.x, c.x), Mathf.Max(a.y, c.y));

                    // A degenerate mask of 1 unit or less falls back to the container rect.
                    if (local.width > 1f && local.height > 1f)
                        return local;
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance?.Logger.Warning("Phone app: could not measure the screen: " + ex.Message);
            }

            return container.rect;
        }

        // ----- layout ------------------------------------------------------

        private static float AddTitle(RectTransform parent, float x, float y, float w, float h,
            int big, int small)
        {
            float bandH = h * 0.100f;

            GameObject title = Box(parent, "Title", x, y, w, bandH);
            // The title and the version share one band. One is aligned left and the other right,
            // so they don't overlap on a normal width.
            MakeText(title.gameObject, APP_TITLE.ToUpperInvariant(), big,
                CcTheme.White100, TextAnchor.MiddleLeft, FontStyle.Bold);

            // This version string is only shown when the mod instance is absent.
            string version = PriroTiaMod.Instance?.Version ?? "1.3.0.0";
            GameObject ver = Box(parent, "Version", x, y, w, bandH);
            MakeText(ver.gameObject, "v" + version, small,
                CcTheme.White300, TextAnchor.MiddleRight, FontStyle.Normal);

            return y + bandH;
        }

        private static float AddStatusCard(RectTransform parent, float x, float y, float w, float h,
            int normal, int small)
        {
            float cardH = h * 0.200f;

            GameObject card = Box(parent, "Status", x, y, w, cardH);
            Fill(card, CcTheme.Slate600);
            RectTransform cardRt = card.GetComponent<RectTransform>();

            float pad = cardH * 0.18f;
            float dot = cardH * 0.20f;

            // The dot is nudged down by 35% of its size so it lines up with the state text line.
            GameObject dotRt = Box(cardRt, "Dot", pad, pad + dot * 0.35f, dot, dot);
            _statusDot = dotRt.gameObject.AddComponent<Image>();
            _statusDot.color = CcTheme.White300;
            _statusDot.raycastTarget = false;

            float textLeft = pad + dot + pad * 0.6f;
            float textW = w - textLeft - pad;

            GameObject state = Box(cardRt, "State", textLeft, pad * 0.6f, textW, cardH * 0.42f);
            _statusText = MakeText(state.gameObject, "Starting up", normal,
                CcTheme.White100, TextAnchor.MiddleLeft, FontStyle.Bold);

            GameObject detail = Box(cardRt, "Detail",
                pad, cardH * 0.52f, w - pad * 2f, cardH * 0.40f);
            _statusDetail = MakeText(detail.gameObject, string.Empty, small,
                CcTheme.White300, TextAnchor.MiddleLeft, FontStyle.Normal);

            return y + cardH;
        }

        private static float AddSectionLabel(RectTransform parent, float x, float y, float w, float h,
            int small, string text)
        {
            float secH = h * 0.070f;

            GameObject section = Box(parent, "Section", x, y, w, secH);
            MakeText(section.gameObject, text, small,
                CcTheme.Royal50, TextAnchor.MiddleLeft, FontStyle.Bold);

            return y + secH;
        }

        private static float AddToggleRow(RectTransform parent, float x, float y, float w, float h,
            int normal, string label, out Text value, System.Action onClick)
        {
            return AddRow(parent, x, y, w, h, normal, label, out value, onClick, true);
        }

        private static float AddButtonRow(RectTransform parent, float x, float y, float w, float h,
            int normal, string label, out Text value, System.Action onClick)
        {
            return AddRow(parent, x, y, w, h, normal, label, out value, onClick, false);
        }

        private static float AddRow(RectTransform parent, float x, float y, float w, float h,
            int normal, string label, out Text value, System.Action onClick, bool showValue)
        {
            float rowH = h * 0.115f;
            float rowPad = rowH * 0.25f;

            GameObject row = Box(parent, "Row", x, y, w, rowH);
            Image bg = Fill(row, showValue ? CcTheme.Slate700 : CcTheme.Royal200);
            RectTransform rowRt = row.GetComponent<RectTransform>();

            float rowInner = w - rowPad * 2f;

            GameObject labelRt = Box(rowRt, "Label", rowPad, 0f, rowInner, rowH);
            MakeText(labelRt.gameObject, label, normal,
                CcTheme.White200, TextAnchor.MiddleLeft, FontStyle.Normal);

            // The label and the value fill the same rect. Left versus right alignment keeps them
            // apart.
            GameObject valueRt = Box(rowRt, "Value", rowPad, 0f, rowInner, rowH);
            value = MakeText(valueRt.gameObject, showValue ? "--" : ">", normal,
                CcTheme.White300, TextAnchor.MiddleRight, FontStyle.Bold);

            // The whole row is the button, and its background is the click target. Texts have
            // raycastTarget off, so clicks reach the row.
            Button button = row.AddComponent<Button>();
            button.targetGraphic = bg;
            System.Action action = () => { Click(onClick); };
            Handlers.Add(action);
            button.onClick.AddListener(action);

            // Each row advances y by its height plus a gap of 2.2% of the virtual height.
            return y + rowH + h * 0.022f;
        }

        private static float AddEffectRow(RectTransform parent, float x, float y, float w,
            float h, int normal)
        {
            float rowH = h * 0.085f;

            GameObject row = Box(parent, "Effect", x, y, w, rowH);
            RectTransform rowOuter = row.GetComponent<RectTransform>();

            GameObject name = Box(rowOuter, "Name", 0f, 0f, w, rowH);
            EffectNameRows.Add(MakeText(name.gameObject, string.Empty, normal,
                CcTheme.White200, TextAnchor.MiddleLeft, FontStyle.Normal));

            GameObject time = Box(rowOuter, "Time", 0f, 0f, w, rowH);
            EffectTimeRows.Add(MakeText(time.gameObject, string.Empty, normal,
                CcTheme.White100, TextAnchor.MiddleRight, FontStyle.Bold));

            return y + rowH;
        }

        // ----- content -----------------------------------------------------

        private static void Refresh()
        {
            PriroTiaMod mod = PriroTiaMod.Instance;
            bool connected = mod?.ClientConnected ?? false;

            if (_statusDot != null)
                _statusDot.color = connected ? CcTheme.Teal200 : CcTheme.Red200;

            if (_statusText != null)
            {
                _statusText.text = connected ? "Connected" : "Not connected";
                _statusText.color = connected ? CcTheme.Teal200 : CcTheme.Red200;
            }

            if (_statusDetail != null && Time.realtimeSinceStartup >= _detailHeldUntil)
            {
                _statusDetail.text = connected
                    ? $"Game state: {mod?.GameStateManager?.CurrentState}"
                    : $"Waiting for the app on {NetworkClient.CV_HOST}:{NetworkClient.CV_PORT}";
            }

            if (_overlayValue != null) SetToggleText(_overlayValue, Overlay.Visible);
            if (_messagesValue != null) SetToggleText(_messagesValue, ModSettings.ShowMessages);
            if (_indicatorValue != null) SetToggleText(_indicatorValue, ModSettings.ShowIndicator);

            if (_secondsValue != null)
            {
                _secondsValue.text = $"{ModSettings.MessageSeconds:0}s";
                _secondsValue.color = CcTheme.White100;
            }

            if (_reconnectLabel != null)
                _reconnectLabel.color = connected ? CcTheme.White300 : CcTheme.White100;

            RefreshEffects();
        }

        private static void RefreshEffects()
        {
            // Nothing is done before the layout is built.
            if (EffectNameRows.Count == 0) return;

            Overlay.ActiveEffect[] active = Scheduler.ActiveTimedEffects();

            // Fixed rows; unused ones are blanked rather than rebuilt each refresh.
            for (int i = 0; i < EffectNameRows.Count; i++)
            {
                Text nameText = EffectNameRows[i];
                Text timeText = EffectTimeRows[i];
                if (nameText == null || timeText == null) continue;

                // Example: 4 rows and 6 effects. Rows 0–2 show effects, and the last row reads "+3
                // more" (6 − 4 + 1), which counts the effect that row would have shown.
                bool overflow = i == EffectNameRows.Count - 1 && active.Length > EffectNameRows.Count;
                if (overflow)
                {
                    nameText.text = $"+{active.Length - EffectNameRows.Count + 1} more";
                    nameText.color = CcTheme.White300;
                    timeText.text = string.Empty;
                    continue;
                }

                if (i >= active.Length)
                {
                    // With no effects, only the first row shows a message and the rest are blank.
                    nameText.text = (i == 0 && active.Length == 0) ? "Nothing running" : string.Empty;
                    nameText.color = CcTheme.White300;
                    timeText.text = string.Empty;
                    continue;
                }

                Overlay.ActiveEffect effect = active[i];
                nameText.text = effect.Label;
                nameText.color = effect.Paused ? CcTheme.White300 : CcTheme.White200;

                timeText.text = effect.Paused ? "paused" : FormatTime(effect.Remaining);
                timeText.color = effect.Paused ? CcTheme.Yellow300 : CcTheme.White100;
            }
        }

        private static void SetToggleText(Text text, bool on)
        {
            text.text = on ? "ON" : "OFF";
            text.color = on ? CcTheme.Teal200 : CcTheme.White300;
        }

        private static string FormatTime(float seconds)
        {
            // Negative time shows as 0s. The time is rounded up, so 59.2 s shows as "1:00" and 125
            // s shows as "2:05".
            if (seconds < 0f) seconds = 0f;
            int total = Mathf.CeilToInt(seconds);
            if (total < 60) return $"{total}s";
            return $"{total / 60}:{total % 60:00}";
        }

        // ----- actions -----------------------------------------------------

        private static void Click(System.Action action)
        {
            try
            {
                action();
                // After every click, the values are redrawn at once, without waiting for the next
                // throttled tick. A thrown action is logged and skips this redraw.
                Refresh();
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance?.Logger.Warning("Phone app: " + ex.Message);
            }
        }

        private static void ToggleOverlay()
        {
            Overlay.Visible = !Overlay.Visible;
        }

        private static void ToggleMessages()
        {
            ModSettings.ShowMessages = !ModSettings.ShowMessages;
        }

        private static void ToggleIndicator()
        {
            ModSettings.ShowIndicator = !ModSettings.ShowIndicator;
        }

        private static void CycleSeconds()
        {
            ModSettings.CycleMessageSeconds();
        }

        private static void Reconnect()
        {
            PriroTiaMod mod = PriroTiaMod.Instance;
            if (mod == null) return;

            // A missing client counts as a failed request.
            bool ok = mod.Client?.RequestReconnect() ?? false;
            // Refresh leaves the line below on screen as long as the banner shows.
            _detailHeldUntil = Time.realtimeSinceStartup + ModSettings.MessageSeconds;
            if (ok)
            {
                if (_statusDetail != null) _statusDetail.text = "Reconnecting...";
                Overlay.Show("Reconnecting to PriroTia...", true);
            }
            else if (_statusDetail != null)
            {
                _statusDetail.text = $"The PriroTia app is not running.";
            }
        }

        // ----- ui helpers --------------------------------------------------

        private static GameObject Box(RectTransform parent, string name, float x, float y,
            float w, float h)
        {
            GameObject go = Child(parent, name);
            RectTransform rt = go.GetComponent<RectTransform>();

            // Top-left anchor and pivot. Here y grows downward, so it is negated for Unity's
            // upward y axis.
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            rt.sizeDelta = new Vector2(w, h);
            rt.anchoredPosition = new Vector2(x, -y);

            return go;
        }

        private static Image Fill(GameObject go, Color color)
        {
            Image image = go.AddComponent<Image>();
            image.color = color;
            return image;
        }

        private static GameObject Child(RectTransform parent, string name)
        {
            GameObject go = new GameObject(name);
            // The worldPositionStays value of false keeps local coordinates, so the layout numbers
            // are not offset by the parent's transform.
            go.transform.SetParent(parent, false);
            // The RectTransform replaces the plain Transform. Box and Build read it straight back
            // with GetComponent.
            go.AddComponent<RectTransform>();
            return go;
        }

        private static Text MakeText(GameObject go, string content, int size, Color color,
            TextAnchor anchor, FontStyle style)
        {
            Text text = go.AddComponent<Text>();
            text.font = _font;
            text.fontSize = size;
            text.fontStyle = style;
            text.color = color;
            text.alignment = anchor;
            text.text = content;
            text.raycastTarget = false;
            // Overflow on both axes means text is never wrapped or cut by its box. Long effect
            // names can run past the row instead.
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            text.verticalOverflow = VerticalWrapMode.Overflow;
            return text;
        }

        private static Sprite LoadLogo()
        {
            if (_logo != null) return _logo;

            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                using (Stream stream = assembly.GetManifestResourceStream(LOGO_RESOURCE))
                {
                    if (stream == null)
                    {
                        PriroTiaMod.Instance?.Logger.Warning(
                            $"Phone app: '{LOGO_RESOURCE}' is not in the assembly.");
                        return null;
                    }

                    // Read may return fewer bytes than asked, so it loops until the buffer is full
                    // or the stream ends.
                    byte[] bytes = new byte[stream.Length];
                    int read = 0;
                    while (read < bytes.Length)
                    {
                        int count = stream.Read(bytes, read, bytes.Length - read);
                        if (count <= 0) break;
                        read += count;
                    }

                    // The 2x2 size is a placeholder. LoadImage resizes the texture to the decoded
                    // image.
                    Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    // HideAndDontSave keeps the texture out of scene unloads, so the cached sprite
                    // stays valid across home screens.
                    texture.hideFlags = HideFlags.HideAndDontSave;
                    texture.filterMode = FilterMode.Bilinear;
                    texture.wrapMode = TextureWrapMode.Clamp;

                    if (!ImageConversion.LoadImage(texture, bytes))
                    {
                        UnityEngine.Object.Destroy(texture);
                        PriroTiaMod.Instance?.Logger.Warning(
                            "Phone app: the icon resource did not decode.");
                        return null;
                    }

                    _logo = Sprite.Create(texture,
                        new Rect(0f, 0f, texture.width, texture.height),
                        new Vector2(0.5f, 0.5f));
                    return _logo;
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance?.Logger.Warning("Phone app: could not load the icon: " + ex.Message);
                return null;
            }
        }
    }
}
