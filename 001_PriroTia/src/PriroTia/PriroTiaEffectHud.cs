/*
 * Draws an on-screen overlay: a countdown row for each running timed effect at the top left, and a
 * framed stack of short notices at the bottom right. The static Notify methods are the entry
 * points. They write into the single instance, which registers itself in Awake, and do nothing
 * until Init has supplied the mod and its config. A timed effect arrives either with a local
 * tracker, whose state and remaining time drive its row, or as a mirrored entry carrying only an
 * end time. Update prunes expired toasts and finished effects each frame, and OnGUI lays out and
 * paints what remains.
 */
using System;
using System.Collections.Generic;
using PriroTia.Delegates.Effects;
using ConnectorLib.JSON;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PriroTia;

/// <summary>Overlay for timed effects (countdown) and fleeting instant-effect toasts.</summary>
public sealed class PriroTiaEffectHud : MonoBehaviour
{
    /// <summary>
    /// Set by Init. While it is null, Update, OnGUI and the Notify methods do nothing.
    /// </summary>
    private PriroTiaMod? _mod;
    /// <summary>
    /// A 1x1 white texture, tinted through DrawTexture's color argument to paint solid rectangles.
    /// It is created in Init and destroyed with the component.
    /// </summary>
    private Texture2D? _white;
    /// <summary>Game UI font. Fallback: <see cref="GUI.skin"/> default.</summary>
    private Font? _gameFont;
    /// <summary>
    /// Static so the missing-font notice is logged at most once, even across instances.
    /// </summary>
    private static bool s_loggedMissingGameFont;
    /// <summary>
    /// Counts repaints spent retrying the font lookup, up to 12.
    /// </summary>
    private int _fontResolveAttempts;
    /// <summary>
    /// Styles are built lazily and shared by all rows. Their font size is reassigned on every
    /// fetch, and InvalidateStyles drops them so a newly found font is picked up.
    /// </summary>
    private GUIStyle? _body;
    private GUIStyle? _bodyBold;
    /// <summary>
    /// Timed effects with a local tracker, keyed by request id.
    /// </summary>
    private readonly Dictionary<uint, ActiveTimed> _activeTimed = new();
    /// <summary>
    /// Timed effects known only by end time, keyed by request id. Such a row is hidden while an
    /// _activeTimed entry with the same id exists.
    /// </summary>
    private readonly Dictionary<uint, MirrorTimed> _mirrorTimed = new();
    /// <summary>
    /// Toast text with its expiry in unscaled time, oldest first, never more than 8.
    /// </summary>
    private readonly List<(float KillAt, string Text)> _toasts = new();

    private sealed class ActiveTimed
    {
        public TimedEffectState? Tracker;
        public string Title = "";
        public string Summary = "";
    }

    private sealed class MirrorTimed
    {
        public float EndRealtimeSinceStartup;
        public string Title = "";
        public string Summary = "";
    }

    public static PriroTiaEffectHud? Instance { get; private set; }

    /// <summary>
    /// The last instance to wake becomes the one the static Notify methods write to.
    /// </summary>
    private void Awake() => Instance = this;

    private void OnDestroy()
    {
        // Clears the static only if it still points here, so a newer instance survives an older
        // one's destruction.
        if (Instance == this)
        {
            Instance = null;
        }

        if (_white != null)
        {
            Destroy(_white);
        }
    }

    internal void Init(PriroTiaMod mod)
    {
        _mod = mod;
        TryLoadGameFont(mod, logOnFailure: false);
        // Textures are not reclaimed by garbage collection, which is why OnDestroy destroys this
        // one explicitly.
        _white = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        _white.SetPixel(0, 0, Color.white);
        _white.Apply();
    }

    private void DrawSolidToastFrame(Rect r, float scale)
    {
        if (_white == null)
        {
            return;
        }

        Color outlineLight = new Color(0.96f, 0.96f, 1f, 1f);
        Color fillDark = new Color(0.12f, 0.12f, 0.15f, 1f);
        // The stroke never drops below 2 px; at scale 1 it is 2.75.
        float stroke = Mathf.Max(2f, 2.75f * scale);

        // The whole rect is filled light first, and the inset dark fill then leaves a light border
        // one stroke wide.
        GUI.DrawTexture(r, _white, ScaleMode.StretchToFill, false, 0f, outlineLight, 0f, 0f);

        Rect inner = new Rect(r.x + stroke, r.y + stroke, r.width - 2f * stroke, r.height - 2f * stroke);
        // A rect no wider or taller than two strokes gets no fill and shows as solid outline.
        if (inner.width > 0f && inner.height > 0f)
        {
            GUI.DrawTexture(inner, _white, ScaleMode.StretchToFill, false, 0f, fillDark, 0f, 0f);
        }
    }

    private void TryLoadGameFont(PriroTiaMod mod, bool logOnFailure)
    {
        // Explicit Bungee resource path first, then name scan.
        _gameFont = Resources.Load<Font>("Fonts/Bungee-Regular");
        if (_gameFont == null)
        {
            Font[] all = Resources.FindObjectsOfTypeAll<Font>();
            foreach (Font f in all)
            {
                if (f == null || string.IsNullOrEmpty(f.name))
                {
                    continue;
                }

                // The fallback takes the first loaded font whose name contains the same substring,
                // ignoring case.
                if (f.name.IndexOf("Bungee", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }

                _gameFont = f;
                break;
            }
        }

        // Failure is logged only when the caller asks for it, and never more than once.
        if (_gameFont == null && logOnFailure && !s_loggedMissingGameFont)
        {
            s_loggedMissingGameFont = true;
            mod.Logger.LogInfo(
                "PriroTia HUD: no Bungee font found; using skin default (try after load if still wrong).");
        }

        // Styles built earlier still hold the default font, so they are dropped and rebuilt.
        if (_gameFont != null)
        {
            InvalidateStyles();
        }
    }

    private void MaybeResolveFontAgain()
    {
        // Runs from OnGUI while no font is found. Each call bumps the attempt count up to 12, and
        // a lookup runs only on every third (3, 6, 9, 12). Only the twelfth lookup asks for a log
        // on failure.
        if (_gameFont != null || _mod == null || _fontResolveAttempts >= 12)
        {
            return;
        }

        _fontResolveAttempts++;
        if (_fontResolveAttempts % 3 != 0)
        {
            return;
        }

        TryLoadGameFont(_mod, _fontResolveAttempts >= 12);
    }

    private void InvalidateStyles() => _body = _bodyBold = null;

    /// <summary>
    /// While the HUD is off in config nothing is pruned, so existing entries wait until it is
    /// turned back on.
    /// </summary>
    private void Update()
    {
        if (_mod == null || !_mod.ConfigShowEffectHud.Value)
        {
            return;
        }

        float now = Time.unscaledTime;
        // The loop runs backwards so RemoveAt does not shift entries still to be checked.
        for (int i = _toasts.Count - 1; i >= 0; i--)
        {
            if (_toasts[i].KillAt <= now)
            {
                _toasts.RemoveAt(i);
            }
        }

        // Ids are gathered first because a Dictionary cannot be changed while it is enumerated.
        List<uint>? dead = null;
        foreach (KeyValuePair<uint, ActiveTimed> kv in _activeTimed)
        {
            // A null tracker yields a null state and is never pruned here. Only Ended or Aborted
            // trackers are pruned.
            switch (kv.Value.Tracker?.State)
            {
                case TimedEffectState.EffectState.Ended:
                case TimedEffectState.EffectState.Aborted:
                    dead ??= new List<uint>();
                    dead.Add(kv.Key);
                    break;
            }
        }

        if (dead != null)
        {
            foreach (uint id in dead)
            {
                _ = _activeTimed.Remove(id);
            }
        }

        // Mirrored entries use real time since startup and toasts use unscaled time, so neither
        // follows Time.timeScale.
        float rnow = Time.realtimeSinceStartup;
        List<uint>? deadMirror = null;
        foreach (KeyValuePair<uint, MirrorTimed> kv in _mirrorTimed)
        {
            if (rnow >= kv.Value.EndRealtimeSinceStartup)
            {
                deadMirror ??= new List<uint>();
                deadMirror.Add(kv.Key);
            }
        }

        if (deadMirror != null)
        {
            foreach (uint id in deadMirror)
            {
                _ = _mirrorTimed.Remove(id);
            }
        }
    }

    /// <summary>
    /// Queues a toast with the effect's title for a successful instant effect; failed responses
    /// show nothing.
    /// </summary>
    internal static void NotifyInstant(string code, EffectResponse response)
    {
        if (Instance?._mod == null || !Instance._mod.ConfigShowEffectHud.Value)
        {
            return;
        }

        if (response.status != EffectStatus.Success)
        {
            return;
        }

        // The title is shown whether or not the lookup reports success.
        _ = PriroTiaEffectPresentation.TryGet(code, out string title, out string summary);
        float end = Time.unscaledTime + Instance._mod.ConfigEffectToastSeconds.Value;
        Instance._toasts.Add((end, title));
        // Past 8 toasts, the oldest are dropped first.
        while (Instance._toasts.Count > 8)
        {
            Instance._toasts.RemoveAt(0);
        }
    }

    /// <summary>
    /// Registers a running timed effect with its tracker and shows a brief toast. Effects that are
    /// not yet Running are ignored.
    /// </summary>
    internal static void NotifyTimedStarted(TimedEffectState state, EffectResponse response)
    {
        if (Instance?._mod == null || !Instance._mod.ConfigShowEffectHud.Value)
        {
            return;
        }

        if (response.status != EffectStatus.Success)
        {
            return;
        }

        if (state.State != TimedEffectState.EffectState.Running)
        {
            return;
        }

        _ = PriroTiaEffectPresentation.TryGet(state.Request.code, out string title, out string summary);
        uint id = state.Request.id;
        Instance._activeTimed[id] = new ActiveTimed { Tracker = state, Title = title, Summary = summary };
        // The start toast lasts at most 2.25 s, even when the configured toast time is longer.
        float shortToast = Mathf.Min(2.25f, Instance._mod.ConfigEffectToastSeconds.Value);
        Instance._toasts.Add((Time.unscaledTime + shortToast, title));
        while (Instance._toasts.Count > 8)
        {
            Instance._toasts.RemoveAt(0);
        }
    }

    /// <summary>
    /// Removes both kinds of entry, so a finished effect leaves no mirrored row behind.
    /// </summary>
    internal static void NotifyTimedEnded(uint requestId)
    {
        if (Instance == null)
        {
            return;
        }

        _ = Instance._activeTimed.Remove(requestId);
        _ = Instance._mirrorTimed.Remove(requestId);
    }

    /// <summary>
    /// Removes only the mirrored row. A tracked entry stays until its tracker ends or
    /// NotifyTimedEnded runs.
    /// </summary>
    internal static void NotifyMirrorTimedEnded(uint requestId)
    {
        if (Instance == null)
        {
            return;
        }

        _ = Instance._mirrorTimed.Remove(requestId);
    }

    /// <summary>Countdown for a timed effect that has no local tracker.</summary>
    internal static void NotifyNetworkTimed(string code, uint requestId, float durationSeconds)
    {
        if (Instance?._mod == null || !Instance._mod.ConfigShowEffectHud.Value)
        {
            return;
        }

        _ = PriroTiaEffectPresentation.TryGet(code, out string title, out string summary);
        // The duration is floored at 0.05 s, so a zero or negative value still makes a short-lived
        // entry.
        float endRt = Time.realtimeSinceStartup + Mathf.Max(0.05f, durationSeconds);
        // The same request id replaces an earlier countdown.
        Instance._mirrorTimed[requestId] = new MirrorTimed
        {
            EndRealtimeSinceStartup = endRt,
            Title = title,
            Summary = summary
        };
        float shortToast = Mathf.Min(2.25f, Instance._mod.ConfigEffectToastSeconds.Value);
        Instance._toasts.Add((Time.unscaledTime + shortToast, title));
        while (Instance._toasts.Count > 8)
        {
            Instance._toasts.RemoveAt(0);
        }
    }

    private void OnGUI()
    {
        if (_mod == null || !_mod.ConfigShowEffectHud.Value || _white == null)
        {
            return;
        }

        // Layout and drawing run only on Repaint; the overlay handles no input events.
        if (Event.current.type != EventType.Repaint)
        {
            return;
        }

        MaybeResolveFontAgain();

        int prevDepth = GUI.depth;
        // A lower GUI.depth draws above other scripts' OnGUI output. The previous value is
        // restored on both exits.
        GUI.depth = -2000;

        // Scale is screen height over 1080 times the configured factor, clamped to 0.55–2.2. A
        // 1080 px screen at factor 1 gives 1; 2160 px at factor 1.5 gives 3, clamped to 2.2.
        float scale = Mathf.Clamp(Screen.height / 1080f * _mod.ConfigEffectHudScale.Value, 0.55f, 2.2f);
        // An unclamped height ratio for the configured pixel offsets, which are given for a
        // 1080-high screen.
        float stackScale = Screen.height / 1080f;
        float refToastFont = 16.5f * scale;
        float pad = Mathf.RoundToInt(10f * scale);
        float lineGap = Mathf.RoundToInt(7f * scale);
        float rowGap = Mathf.Max(4f, 5f * scale);
        float heavyD = ToastShadowOffset(scale);

        // Active timed effects — countdown (top-left).
        if (_activeTimed.Count > 0 || _mirrorTimed.Count > 0)
        {
            float y = Mathf.Max(0f, _mod.ConfigTimedHudTopOffsetPx.Value * stackScale);
            // Rows start at the configured left offset but never left of 40 × scale. At scale 1
            // with a 20 px setting, x is 40.
            float x
                = Mathf.Max(_mod.ConfigTimedHudTicketStripLeftPx.Value * stackScale, 4f * scale + 36f * scale),
                lineH = Mathf.Max(20f, 24f * scale);
            GUIStyle timedBoldCenter = StyleBodyBold(scale, true);
            System.Globalization.TextInfo invariantText = System.Globalization.CultureInfo.InvariantCulture.TextInfo;
            float timedRowH = TimedRowHeight(lineH, rowGap);
            float nextY = y;
            // The row width runs to the right screen edge, less a margin of at least 2 px.
            float timedBoxW = Screen.width - x - Mathf.Max(2f, 4f * scale);
            foreach (ActiveTimed timed in _activeTimed.Values)
            {
                TimedEffectState? st = timed.Tracker;
                string pauseSuf = st?.State == TimedEffectState.EffectState.Paused ? "  (PAUSED)" : "";
                // Negative remaining time shows as 0, and a row without a tracker also shows 0.
                double sec = Math.Max(0, st?.TimeRemaining / 1000.0 ?? 0);
                // The F0 format below rounds the seconds, so 2.6 s left shows 3S and 2.4 s shows
                // 2S.
                string upperTitle = invariantText.ToUpper(timed.Title);
                // Name in off-white; countdown is a green accent.
                string line
                    = string.IsNullOrEmpty(pauseSuf)
                        ? $"<color=#FAF6F0>{upperTitle}</color> - <color=#7CFFB2>{sec:F0}S</color>"
                        : $"<color=#FAF6F0>{upperTitle}</color> - <color=#7CFFB2>{sec:F0}S</color><color=#C8CCD4>{pauseSuf}</color>";
                {
                    Rect lr = new Rect(x, nextY, timedBoxW, lineH * 1.1f);
                    DrawLabelSoftShadow(lr, line, timedBoldCenter, scale, true);
                }

                nextY += timedRowH;
            }

            foreach (KeyValuePair<uint, MirrorTimed> kv in _mirrorTimed)
            {
                // Skips mirrored rows already shown from a local tracker, so an effect is not
                // listed twice.
                if (_activeTimed.ContainsKey(kv.Key))
                {
                    continue;
                }

                float rem = Mathf.Max(0f, kv.Value.EndRealtimeSinceStartup - Time.realtimeSinceStartup);
                // Rounded up, so 2.3 s left shows 3S and only a finished countdown shows 0S.
                double sec = rem <= 0f ? 0 : Mathf.CeilToInt(rem);
                string upperTitle = invariantText.ToUpper(kv.Value.Title);
                string line
                    = $"<color=#FAF6F0>{upperTitle}</color> - <color=#7CFFB2>{sec:F0}S</color>";
                {
                    Rect lr = new Rect(x, nextY, timedBoxW, lineH * 1.1f);
                    DrawLabelSoftShadow(lr, line, timedBoldCenter, scale, true);
                }

                nextY += timedRowH;
            }

            GUI.color = Color.white;
        }

        // With no toasts the rest is skipped, so the depth is restored here.
        if (_toasts.Count == 0)
        {
            GUI.depth = prevDepth;
            return;
        }

        GUIStyle stBody = StyleBody(scale);
        // Toasts use the 16.5 × scale reference size, overriding the 12.5 × scale that StyleBody
        // just set.
        float toastFs = Mathf.RoundToInt(refToastFont);
        stBody.fontSize = Mathf.Max(1, Mathf.RoundToInt(toastFs));

        float titlePadX = Mathf.RoundToInt(pad);
        float titlePadY = Mathf.RoundToInt(lineGap);

        float maxTextW = 0f;
        for (int i = 0; i < _toasts.Count; i++)
        {
            // The box width follows the widest toast, so all rows share one frame.
            maxTextW = Mathf.Max(maxTextW, MeasureToastContentWidth(stBody, _toasts[i].Text, heavyD, scale));
        }

        // The width is capped at 52% of the screen width, beyond which toasts wrap. It is floored
        // at the padding plus 4 × scale, so the frame never collapses.
        float boxW = Mathf.Min(maxTextW + titlePadX * 2f, Screen.width * 0.52f);
        boxW = Mathf.Max(boxW, titlePadX * 2f + 4f * scale);

        float innerW = Mathf.Max(1f, boxW - titlePadX * 2f);
        // Row heights are measured at the final inner width and kept per index, so drawing reuses
        // them for the same toasts.
        float[] rowH = new float[_toasts.Count];
        float barH = 0f;
        for (int i = 0; i < _toasts.Count; i++)
        {
            rowH[i] = MeasureToastRowHeight(stBody, _toasts[i].Text, innerW, heavyD, scale);
            barH += rowH[i];
        }

        float boxH = titlePadY * 2f + barH;
        // Bottom-right anchor.
        float marginBottom = _mod.ConfigToastBottomMarginPx.Value * stackScale;
        // The box sits flush with the right edge, raised by the scaled configured margin from the
        // bottom.
        float boxX = Screen.width - boxW;
        float boxY = Screen.height - boxH - marginBottom;

        Rect outer = new Rect(boxX, boxY, boxW, boxH);
        DrawSolidToastFrame(outer, scale);

        // Off-white text on the dark frame.
        GUI.color = new Color(0.95f, 0.96f, 0.98f, 1f);
        float toastY = outer.y + titlePadY;
        // Drawn from the end of the list, so the newest toast is at the top of the box and the
        // oldest at the bottom.
        for (int i = _toasts.Count - 1; i >= 0; i--)
        {
            float rh = rowH[i];
            Rect toastRowRect = new Rect(outer.x + titlePadX, toastY, innerW, rh);
            // Toasts keep the style's rich-text setting, which StyleBody turns on.
            DrawLabelSoftShadow(toastRowRect, _toasts[i].Text, stBody, scale, stBody.richText);
            toastY += rh;
        }

        GUI.color = Color.white;
        GUI.depth = prevDepth;
    }

    /// <summary>
    /// This is the row pitch: at scale 1, a line height of 24 and a gap of 5 give 30.44 px.
    /// </summary>
    private static float TimedRowHeight(float line, float gap) => line * 1.06f + gap;

    /// <summary>
    /// OnGUI clamps scale to at most 2.2, so scale × 0.45 stays under 1 and the offset there is
    /// always 1 px.
    /// </summary>
    private static float ToastShadowOffset(float scale) => Mathf.Max(1f, scale * 0.45f);

    /// <summary>
    /// Takes the largest of the single-line width and the min/max widths. It then adds shadow room
    /// on both sides, padding of at least 4 px, and 22% of the font size. For example, 200 px of
    /// text at font 17 and scale 1 gives 200 + 2 + 6 + 4 = 212.
    /// </summary>
    private static float MeasureToastContentWidth(GUIStyle st, string text, float shadowD, float scale)
    {
        GUIContent gc = new GUIContent(text);
        float preferred = Mathf.Ceil(st.CalcSize(gc).x);
        st.CalcMinMaxWidth(gc, out float mn, out float mx);
        preferred = Mathf.Max(preferred, Mathf.Ceil(mn), Mathf.Ceil(mx));
        preferred += shadowD * 2f + Mathf.Max(6f * scale, 4f);
        preferred += Mathf.Ceil(st.fontSize * 0.22f);
        return preferred;
    }

    /// <summary>
    /// Takes the wrapped text height at the given width, at least 1.34 × the font size, then adds
    /// the shadow offset and 2 px. One line at font 17 gives at least 23 + 3 = 26.
    /// </summary>
    private static float MeasureToastRowHeight(GUIStyle st, string text, float textW, float shadowD, float scale)
    {
        float h = Mathf.Ceil(st.CalcHeight(new GUIContent(text), textW));
        h = Mathf.Max(h, Mathf.Ceil(st.fontSize * 1.34f));
        h += Mathf.Ceil(shadowD + 2f);
        return h;
    }

    /// <summary>
    /// Two offset ~42% black layers, then full-color.
    /// </summary>
    private static void DrawLabelSoftShadow(Rect r, string text, GUIStyle st, float scale, bool rich)
    {
        // Sets richText on the shared style, so the choice carries over to later uses of that
        // style.
        st.richText = rich;
        float d = ToastShadowOffset(scale);
        Color prev = GUI.color;
        Color shadow = new Color(0f, 0f, 0f, 0.42f);
        // The shadow layers go down-right and down-left first, and the full-color label drawn last
        // covers them. The tint is restored before that last label.
        GUI.color = shadow;
        GUI.Label(new Rect(r.x + d, r.y + d, r.width, r.height), text, st);
        GUI.Label(new Rect(r.x - d, r.y + d, r.width, r.height), text, st);
        GUI.color = prev;
        GUI.Label(r, text, st);
    }

    /// <summary>
    /// The style is built once, but its size is reset on every call because OnGUI may change it
    /// afterwards.
    /// </summary>
    private GUIStyle StyleBody(float scale)
    {
        if (_body == null)
        {
            _body = new GUIStyle(GUI.skin.label)
            {
                alignment = TextAnchor.UpperLeft,
                wordWrap = true,
                richText = true
            };
            if (_gameFont != null)
            {
                _body.font = _gameFont;
            }
        }

        _body.fontSize = Mathf.RoundToInt(12.5f * scale);
        return _body;
    }

    /// <summary>
    /// The timed flag picks 17 × scale for countdown rows and 12 × scale otherwise.
    /// </summary>
    private GUIStyle StyleBodyBold(float scale, bool timed)
    {
        if (_bodyBold == null)
        {
            _bodyBold = new GUIStyle(GUI.skin.label)
            {
                fontStyle = FontStyle.Normal,
                alignment = TextAnchor.UpperLeft,
                wordWrap = true,
                richText = true
            };
            if (_gameFont != null)
            {
                _bodyBold.font = _gameFont;
            }
        }

        _bodyBold.fontSize = Mathf.RoundToInt(
            (timed ? 17f : 12f) * scale);
        return _bodyBold;
    }
}
