using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace PriroTia.Delegates.Effects
{
    /// <summary>
    /// Manages UI display for effects in the top-right corner.
    /// Shows a semi-transparent black rectangle with effect name and duration countdown.
    /// </summary>
    public static class EffectUIManager
    {
        // Track active effects and their UI elements
        private static Dictionary<string, ActiveEffectInfo> _activeEffects = new Dictionary<string, ActiveEffectInfo>();
        
        // UI container
        private static GameObject _rootCanvas;
        private static GameObject _notificationContainer;
        private static bool _initialized = false;

        /// <summary>
        /// Information about an active effect UI element.
        /// </summary>
        private class ActiveEffectInfo
        {
            public string EffectName { get; set; }
            public float Duration { get; set; }
            public float StartTime { get; set; }
            public GameObject UIElement { get; set; }
            public TextMeshProUGUI TextComponent { get; set; }
            public LayoutElement LayoutElement { get; set; }
            public bool IsInstant { get; set; }
        }

        /// <summary>
        /// Initialize the notification system UI.
        /// </summary>
        public static void Initialize(ManualLogSource logger)
        {
            // Initialization runs once. If it threw partway through, the flag stays false and the
            // next show call retries, creating another root object.
            if (_initialized) return;

            try
            {
                // Create root canvas
                _rootCanvas = new GameObject("PriroTiaEffectUI");
                // The canvas survives scene loads, so notifications stay visible across level
                // changes and the static references remain valid.
                UnityEngine.Object.DontDestroyOnLoad(_rootCanvas);
                
                Canvas canvas = _rootCanvas.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                // A high sorting order draws this overlay canvas above other screen-space canvases
                // with a lower order.
                canvas.sortingOrder = 1000; // High priority to appear on top
                
                CanvasScaler scaler = _rootCanvas.AddComponent<CanvasScaler>();
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                // UI units are scaled from a 1920x1080 reference, so the pixel offsets and font
                // sizes below keep their proportions at other resolutions.
                scaler.referenceResolution = new Vector2(1920, 1080);
                
                _rootCanvas.AddComponent<GraphicRaycaster>();
                
                // Add update component
                _rootCanvas.AddComponent<EffectUIUpdateComponent>();
                
                // Create notification container
                _notificationContainer = new GameObject("NotificationContainer");
                _notificationContainer.transform.SetParent(_rootCanvas.transform, false);
                
                RectTransform containerRect = _notificationContainer.AddComponent<RectTransform>();
                containerRect.anchorMin = new Vector2(1, 1); // Top-right
                containerRect.anchorMax = new Vector2(1, 1);
                containerRect.pivot = new Vector2(1, 1);
                // The container is inset 20 px from the top-right corner in reference units.
                // Entries are placed relative to it.
                containerRect.anchoredPosition = new Vector2(-20, -20);
                
                _initialized = true;
                logger?.Msg("EffectUIManager initialized");
            }
            catch (Exception ex)
            {
                logger?.Error($"EffectUIManager.Initialize error: {ex}");
            }
        }

        /// <summary>
        /// Show a notification for an effect with duration.
        /// </summary>
        public static void ShowEffectNotification(string effectName, float durationSeconds, ManualLogSource logger)
        {
            try
            {
                if (!_initialized)
                {
                    Initialize(logger);
                }

                // This check covers the case where Initialize failed. The show methods then log
                // and return instead of throwing on a null parent.
                if (_notificationContainer == null)
                {
                    logger?.Error("EffectUIManager: Notification container is null");
                    return;
                }

                // Check if this effect is already being displayed
                // Use effect name as key (not counting)
                if (_activeEffects.ContainsKey(effectName))
                {
                    // Effect already exists - reset its timer
                    ActiveEffectInfo info = _activeEffects[effectName];
                    // Re-triggering an active effect restarts its countdown from now with the new
                    // duration. It does not add to the time that was left, and it does not create
                    // a second entry.
                    info.StartTime = Time.time;
                    info.Duration = durationSeconds;
                    info.IsInstant = false;
                    
                    // Update text to show new duration
                    info.TextComponent.text = $"{effectName}: {durationSeconds:F1}s";
                    
                    // Update width for new text length
                    if (info.LayoutElement != null)
                    {
                        // Same width rule as the per-frame update: text width plus 20 px of
                        // padding, clamped to 80..800. A 150 px label gives 170, a 50 px label
                        // gives 80, and a 900 px label gives 800.
                        info.LayoutElement.preferredWidth = Mathf.Clamp(
                            info.TextComponent.preferredWidth + 20, 
                            80, 
                            800);
                    }
                    
                    logger?.Msg($"EffectUIManager: Reset timer for existing {effectName} ({durationSeconds}s)");
                    return;
                }

                // Create new effect notification
                GameObject effectObj = new GameObject($"Effect_{effectName}");
                effectObj.transform.SetParent(_notificationContainer.transform, false);

                // Add rect transform
                RectTransform rect = effectObj.AddComponent<RectTransform>();
                rect.anchorMin = new Vector2(1, 1);
                rect.anchorMax = new Vector2(1, 1);
                // The right-middle pivot makes the box grow leftward from the right edge as its
                // width changes.
                rect.pivot = new Vector2(1, 0.5f);
                rect.sizeDelta = new Vector2(200, 40);
                
                // Position based on count (vertical stacking)
                int activeCount = _activeEffects.Count;
                // A new entry is placed below the current count of entries. This matches
                // RepositionEffects only while no removal has reordered the others.
                rect.anchoredPosition = new Vector2(0, -20 - (activeCount * 50));

                // Add content size fitter for auto-width
                ContentSizeFitter sizeFitter = effectObj.AddComponent<ContentSizeFitter>();
                // The row width follows the preferred width of the row's own LayoutElement, which
                // is set from the text's width.
                sizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                sizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;

                // Add black background
                Image bg = effectObj.AddComponent<Image>();
                bg.color = new Color(0, 0, 0, 0.7f);

                // Create text child
                GameObject textObj = new GameObject("Text");
                textObj.transform.SetParent(effectObj.transform, false);
                
                RectTransform textRect = textObj.AddComponent<RectTransform>();
                textRect.anchorMin = new Vector2(1, 0);
                textRect.anchorMax = new Vector2(1, 1);
                textRect.pivot = new Vector2(1, 0.5f);
                // The text spans from 800 px left of the row's right edge up to 10 px inside it,
                // so text grows leftward and is never cut off by the row width.
                textRect.offsetMin = new Vector2(-800, 0);
                textRect.offsetMax = new Vector2(-10, 0);
                
                // Add layout element to let text determine width
                LayoutElement layoutElement = effectObj.AddComponent<LayoutElement>();
                layoutElement.preferredWidth = 200; // Initial width
                layoutElement.minWidth = 80;        // Minimum width
                // The LayoutElement's preferredWidth is overwritten every frame from the measured
                // text width. The initial 200 applies only until the first update.
                layoutElement.flexibleWidth = 1;    // Allow to stretch

                TextMeshProUGUI text = textObj.AddComponent<TextMeshProUGUI>();
                text.text = $"{effectName}: {durationSeconds:F1}s";
                text.fontSize = 24;
                text.color = Color.white;
                text.alignment = TextAlignmentOptions.Right;
                text.enableWordWrapping = false;
                // With wrapping off and overflow allowed, a long name stays on one line even past
                // the 800 px width clamp.
                text.overflowMode = TextOverflowModes.Overflow; // Allow text to overflow
                
                // Store in dictionary
                _activeEffects[effectName] = new ActiveEffectInfo
                {
                    EffectName = effectName,
                    Duration = durationSeconds,
                    StartTime = Time.time,
                    UIElement = effectObj,
                    TextComponent = text,
                    LayoutElement = layoutElement,
                    IsInstant = false
                };

                logger?.Msg($"EffectUIManager: Showing notification for {effectName} ({durationSeconds}s)");
            }
            catch (Exception ex)
            {
                logger?.Error($"EffectUIManager.ShowEffectNotification error: {ex}");
            }
        }

        /// <summary>
        /// Remove the notification for an effect.
        /// </summary>
        public static void RemoveEffect(string effectName, ManualLogSource logger)
        {
            try
            {
                // Direct lookup by effect name
                if (_activeEffects.TryGetValue(effectName, out ActiveEffectInfo info))
                {
                    // Destroy UI element
                    if (info.UIElement != null)
                    {
                        // Destroy is deferred to the end of the frame. The entry is removed from
                        // tracking right away, so it is not processed again.
                        UnityEngine.Object.Destroy(info.UIElement);
                    }

                    // Remove from tracking
                    _activeEffects.Remove(effectName);
                    
                    // Reposition remaining notifications
                    RepositionEffects();
                    
                    logger?.Msg($"EffectUIManager: Removed notification for {effectName}");
                    return;
                }
                
                // Also check for instant key variant
                string instantKey = null;
                // This fallback matches on the stored EffectName when the key lookup misses.
                // Because both show methods store under effectName, the first lookup normally
                // finds the entry.
                foreach (var kvp in _activeEffects)
                {
                    if (kvp.Value.EffectName == effectName)
                    {
                        instantKey = kvp.Key;
                        break;
                    }
                }
                
                if (instantKey != null)
                {
                    ActiveEffectInfo instantInfo = _activeEffects[instantKey];
                    if (instantInfo.UIElement != null)
                    {
                        UnityEngine.Object.Destroy(instantInfo.UIElement);
                    }
                    _activeEffects.Remove(instantKey);
                    RepositionEffects();
                    logger?.Msg($"EffectUIManager: Removed notification for {effectName}");
                }
            }
            catch (Exception ex)
            {
                logger?.Error($"EffectUIManager.RemoveEffect error: {ex}");
            }
        }

        /// <summary>
        /// Update all active effects (called every frame from Update).
        /// </summary>
        public static void UpdateAllEffects(ManualLogSource logger)
        {
            try
            {
                var toRemove = new List<string>();

                // Iterating a snapshot means a change to the dictionary during the pass cannot
                // break the enumeration. Removals are collected and run after the loop for the
                // same reason.
                foreach (var kvp in _activeEffects.ToList())
                {
                    string effectKey = kvp.Key;
                    ActiveEffectInfo info = kvp.Value;

                    // Skip if UI element was destroyed externally
                    if (info.UIElement == null || info.TextComponent == null)
                    {
                        // An entry whose GameObject or text has already been destroyed is queued
                        // for removal. This frees the key and its slot in the stack.
                        toRemove.Add(effectKey);
                        continue;
                    }

                    // Calculate remaining time
                    float elapsed = Time.time - info.StartTime;
                    // Remaining time is floored at zero, so an entry is dropped on the first frame
                    // its duration has fully elapsed. For example, with a duration of 5 s started
                    // at time 10, at time 15.02 the remaining value is 0 and the entry is removed.
                    float remaining = Mathf.Max(0f, info.Duration - elapsed);

                    // Remove if expired
                    if (remaining <= 0f)
                    {
                        toRemove.Add(effectKey);
                        continue;
                    }

                    // Update text with countdown (one decimal place)
                    // For instant effects, don't update text since it stays constant
                    if (!info.IsInstant)
                    {
                        // The key is used here, not EffectName. For timed entries the two are
                        // always equal, because the dictionary key is effectName.
                        info.TextComponent.text = $"{effectKey}: {remaining:F1}s";
                    }
                    
                    // Update width dynamically based on new text
                    if (info.LayoutElement != null && info.TextComponent != null)
                    {
                        // Recalculate preferred width based on current text
                        float textWidth = info.TextComponent.preferredWidth;
                        
                        // Add padding (20px total) and clamp between min/max
                        float newWidth = textWidth + 20f;
                        // The countdown text changes width every frame (for example "9.9s" versus
                        // "10.0s"). Recomputing the width here keeps the background fitted to the
                        // current text.
                        info.LayoutElement.preferredWidth = Mathf.Clamp(newWidth, 80, 800);
                    }
                }

                // Remove expired effects
                foreach (string key in toRemove)
                {
                    // Removal goes through RemoveEffect so that each expired entry destroys its UI
                    // and re-stacks the rest.
                    RemoveEffect(key, logger);
                }
            }
            catch (Exception ex)
            {
                logger?.Error($"EffectUIManager.UpdateAllEffects error: {ex}");
            }
        }

        /// <summary>
        /// Reposition all effects (vertical stacking from top).
        /// </summary>
        private static void RepositionEffects()
        {
            try
            {
                int index = 0;
                // Sort by key to maintain consistent ordering
                var sortedEffects = _activeEffects.OrderBy(e => e.Key);
                
                foreach (var kvp in sortedEffects)
                {
                    ActiveEffectInfo info = kvp.Value;
                    if (info.UIElement != null)
                    {
                        RectTransform rect = info.UIElement.GetComponent<RectTransform>();
                        if (rect != null)
                        {
                            // Position at top, stacking downward (40px height + 10px spacing)
                            float yOffset = -20 - (index * 50);
                            rect.anchoredPosition = new Vector2(0, yOffset);
                        }
                    }
                    // The index advances even when an entry's UI is missing, so that entry still
                    // keeps its slot.
                    index++;
                }
            }
            catch (Exception ex)
            {
                // This method takes no logger parameter, so the mod's shared logger is used if it
                // exists.
                var logger = PriroTia.PriroTiaMod.Instance?.Logger;
                logger?.Error($"EffectUIManager.RepositionEffects error: {ex}");
            }
        }

        /// <summary>
        /// Show an instant notification (shown for 2 seconds).
        /// </summary>
        public static void ShowInstantNotification(string effectName, ManualLogSource logger)
        {
            try
            {
                if (!_initialized)
                {
                    Initialize(logger);
                }

                if (_notificationContainer == null)
                {
                    logger?.Error("EffectUIManager: Notification container is null");
                    return;
                }

                // Check if instant effect already being displayed
                string instantKey = null;
                foreach (var kvp in _activeEffects)
                {
                    // Only an instant entry with this name is reused. A timed entry with the same
                    // name fails this check.
                    if (kvp.Value.EffectName == effectName && kvp.Value.IsInstant)
                    {
                        instantKey = kvp.Key;
                        break;
                    }
                }

                if (instantKey != null)
                {
                    // Reset timer for existing instant effect
                    ActiveEffectInfo info = _activeEffects[instantKey];
                    info.StartTime = Time.time;
                    // Re-triggering an instant effect restarts its fixed 2 s display window. The
                    // text is not rewritten, because it holds only the name.
                    info.Duration = 2.0f; // 2 seconds for instant effects
                    logger?.Msg($"EffectUIManager: Reset timer for existing instant {effectName}");
                    return;
                }

                if (_activeEffects.ContainsKey(effectName))
                {
                    RemoveEffect(effectName, logger);
                }

                // Use 2 seconds for instant effects (no duration)
                float displayDuration = 2.0f;

                // Create new instant notification
                GameObject effectObj = new GameObject($"Effect_{effectName}_Instant");
                effectObj.transform.SetParent(_notificationContainer.transform, false);

                // Add rect transform
                RectTransform rect = effectObj.AddComponent<RectTransform>();
                rect.anchorMin = new Vector2(1, 1);
                rect.anchorMax = new Vector2(1, 1);
                rect.pivot = new Vector2(1, 0.5f);
                rect.sizeDelta = new Vector2(200, 40);
                
                // Position based on count (vertical stacking)
                int activeCount = _activeEffects.Count;
                rect.anchoredPosition = new Vector2(0, -20 - (activeCount * 50));

                // Add content size fitter for auto-width
                ContentSizeFitter sizeFitter = effectObj.AddComponent<ContentSizeFitter>();
                sizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
                sizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;

                // Add black background
                Image bg = effectObj.AddComponent<Image>();
                bg.color = new Color(0, 0, 0, 0.7f);

                // Create text child
                GameObject textObj = new GameObject("Text");
                textObj.transform.SetParent(effectObj.transform, false);
                
                RectTransform textRect = textObj.AddComponent<RectTransform>();
                textRect.anchorMin = new Vector2(1, 0);
                textRect.anchorMax = new Vector2(1, 1);
                textRect.pivot = new Vector2(1, 0.5f);
                textRect.offsetMin = new Vector2(-800, 0);
                textRect.offsetMax = new Vector2(-10, 0);
                
                // Add layout element to let text determine width
                LayoutElement layoutElement = effectObj.AddComponent<LayoutElement>();
                layoutElement.preferredWidth = 200; // Initial width
                layoutElement.minWidth = 80;        // Minimum width
                layoutElement.flexibleWidth = 1;    // Allow to stretch

                TextMeshProUGUI text = textObj.AddComponent<TextMeshProUGUI>();
                // Instant entries show the name with no countdown. UpdateAllEffects skips
                // rewriting text when IsInstant is set.
                text.text = $"{effectName}";
                text.fontSize = 24;
                text.color = Color.white;
                text.alignment = TextAlignmentOptions.Right;
                text.enableWordWrapping = false;
                text.overflowMode = TextOverflowModes.Overflow; // Allow text to overflow
                
                // Store in dictionary
                _activeEffects[effectName] = new ActiveEffectInfo
                {
                    EffectName = effectName,
                    Duration = displayDuration,
                    StartTime = Time.time,
                    UIElement = effectObj,
                    TextComponent = text,
                    LayoutElement = layoutElement,
                    IsInstant = true
                };

                logger?.Msg($"EffectUIManager: Showing instant notification for {effectName}");
            }
            catch (Exception ex)
            {
                logger?.Error($"EffectUIManager.ShowInstantNotification error: {ex}");
            }
        }

        /// <summary>
        /// Clear all active notifications.
        /// </summary>
        public static void ClearAll(ManualLogSource logger)
        {
            try
            {
                // Remove effects directly
                var keys = _activeEffects.Keys.ToList();
                foreach (string key in keys)
                {
                    RemoveEffect(key, logger);
                }
            }
            catch (Exception ex)
            {
                logger?.Error($"EffectUIManager.ClearAll error: {ex}");
            }
        }
    }

    /// <summary>
    /// MonoBehaviour to update effects every frame.
    /// </summary>
    internal class EffectUIUpdateComponent : MonoBehaviour
    {
        void Update()
        {
            // Driving updates from a component on the persistent canvas means the countdown ticks
            // every frame for as long as that canvas exists.
            EffectUIManager.UpdateAllEffects(PriroTia.PriroTiaMod.Instance?.Logger);
        }
    }
}
