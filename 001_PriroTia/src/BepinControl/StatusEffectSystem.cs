using System;
using System.Collections.Generic;
using PriroTia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BepinControl
{
    /// <summary>
    /// Singleton that owns the overlay canvas and lists the active effect timers shown beside the
    /// energy UI.
    /// </summary>
    public class StatusEffectSystem : MonoBehaviour
    {
        private static StatusEffectSystem _instance;
        private List<StatusEffect> activeEffects = new List<StatusEffect>();
        private GameObject effectPrefab;
        private RectTransform container;
        private bool isAnchored = false;
        private const string ENERGY_OBJECT_NAME = "Energy";

        public static StatusEffectSystem Instance
        {
            get
            {
                // Looks up an existing object by name first so a second system is not created.
                if (_instance == null)
                {
                    GameObject systemObject = GameObject.Find("StatusEffectSystem");
                    if (systemObject != null)
                    {
                        _instance = systemObject.GetComponent<StatusEffectSystem>();
                    }
                    else
                    {
                        CreateInstance();
                    }
                }
                return _instance;
            }
        }

        private static void CreateInstance()
        {
            GameObject go = new GameObject("StatusEffectSystem");
            _instance = go.AddComponent<StatusEffectSystem>();
            _instance.Initialize();
        }

        private void Initialize()
        {
            // Create a canvas; the container is later positioned next to the energy UI
            GameObject canvasObj = new GameObject("StatusEffectCanvas");
            canvasObj.transform.SetParent(this.transform);
            Canvas canvas = canvasObj.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A high sorting order draws the overlay above the game's other screen-space canvases.
            canvas.sortingOrder = 100;
            canvasObj.AddComponent<CanvasScaler>();
            canvasObj.AddComponent<GraphicRaycaster>();

            // Create container
            GameObject containerObj = new GameObject("EffectsContainer");
            containerObj.transform.SetParent(canvasObj.transform, false);
            container = containerObj.AddComponent<RectTransform>();
            container.anchorMin = new Vector2(0, 1);
            container.anchorMax = new Vector2(0, 1);
            container.pivot = new Vector2(0.5f, 1);
            // Kept far offscreen until TryAnchorToEnergyUI moves it next to the energy display.
            container.anchoredPosition = new Vector2(-5000, -5000); // Hide offscreen initially
            container.sizeDelta = new Vector2(250, 500);

            // Add vertical layout group to container
            VerticalLayoutGroup layout = containerObj.AddComponent<VerticalLayoutGroup>();
            layout.spacing = 0f;
            layout.childAlignment = TextAnchor.UpperLeft;
            layout.childControlHeight = true;
            layout.childControlWidth = true;
            layout.childForceExpandHeight = false;
            layout.childForceExpandWidth = false;
            layout.padding = new RectOffset(5, 5, 0, 0);

            // Create the effect prefab
            CreateEffectPrefab();
        }

        private void CreateEffectPrefab()
        {
            // Create the main UI object
            effectPrefab = new GameObject("StatusEffectUI");
            RectTransform mainRT = effectPrefab.AddComponent<RectTransform>();
            mainRT.sizeDelta = new Vector2(240, 30);

            LayoutElement layoutElement = effectPrefab.AddComponent<LayoutElement>();
            layoutElement.minHeight = 30;
            layoutElement.minWidth = 240;
            layoutElement.preferredHeight = 30;
            layoutElement.preferredWidth = 240;
            layoutElement.flexibleWidth = 0;
            layoutElement.flexibleHeight = 0;

            // Create timer circle
            GameObject timerCircle = new GameObject("TimerCircle");
            timerCircle.transform.SetParent(effectPrefab.transform, false);
            RectTransform circleRT = timerCircle.AddComponent<RectTransform>();
            circleRT.sizeDelta = new Vector2(16, 16);
            circleRT.anchoredPosition = new Vector2(45, 0);

            // First create and apply the Image component
            Image timerCircleImage = timerCircle.AddComponent<Image>();

            // Create and apply the sprite
            Texture2D tex = new Texture2D(32, 32);
            // Each pixel within 15.5 of the centre of the 32x32 texture is opaque, which draws a
            // filled white disc that the Image colour tints.
            Vector2 center = new Vector2(16, 16);
            float radius = 15.5f;

            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    float distance = Vector2.Distance(new Vector2(x, y), center);
                    float alpha = distance <= radius ? 1 : 0;
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            }
            tex.Apply();

            var sprite = Sprite.Create(tex, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
            timerCircleImage.sprite = sprite;

            // Configure Image component properties
            timerCircleImage.type = Image.Type.Filled;
            timerCircleImage.fillMethod = Image.FillMethod.Radial360;
            timerCircleImage.fillOrigin = (int)Image.Origin360.Top;
            timerCircleImage.fillClockwise = false;
            timerCircleImage.fillAmount = 1f;

            // Default colours; they are replaced below when the game's HealthMax text is found.
            timerCircleImage.color = new Color(0.2f, 1f, 0.2f, 0.9f); // Green color to match REPO

            timerCircleImage.raycastTarget = false;

            // Add and configure circle outlines to match REPO's style
            var outline1 = timerCircle.AddComponent<Outline>();
            outline1.effectColor = new Color(0f, 1f, 0.2f, 0.6f); // Darker green glow
            outline1.effectDistance = new Vector2(1, 1);
            outline1.useGraphicAlpha = true;

            var outline2 = timerCircle.AddComponent<Outline>();
            outline2.effectColor = new Color(0.2f, 1f, 0.2f, 0.3f); // Lighter green border
            outline2.effectDistance = new Vector2(2, 2);
            outline2.useGraphicAlpha = true;

            // Create text container
            GameObject nameContainer = new GameObject("EffectName");
            nameContainer.transform.SetParent(effectPrefab.transform, false);
            RectTransform nameContainerRT = nameContainer.AddComponent<RectTransform>();
            nameContainerRT.sizeDelta = new Vector2(180, 30);
            nameContainerRT.anchoredPosition = new Vector2(80, 0); // Move right to make room for the circle

            GameObject nameObj = new GameObject("Text");
            nameObj.transform.SetParent(nameContainerRT, false);
            RectTransform nameRT = nameObj.AddComponent<RectTransform>();
            nameRT.sizeDelta = new Vector2(180, 30);
            nameRT.anchoredPosition = Vector2.zero;

            var textComponent = nameObj.AddComponent<TextMeshProUGUI>();

            // Match the alignment settings from REPO's energy text
            textComponent.alignment = TextAlignmentOptions.Left;
            textComponent.margin = new Vector4(70, 0, 0, 0); // Indent from the circle
            textComponent.fontSize = 16;

            // Try to match the game's existing style
            GameObject statusUI = GameObject.Find("Health");
            if (statusUI != null)
            {
                TextMeshProUGUI healthMaxText = statusUI.transform.Find("HealthMax")?.GetComponent<TextMeshProUGUI>();
                if (healthMaxText != null)
                {
                    textComponent.font = healthMaxText.font;

                    // Use the health text color for the main mod color
                    textComponent.color = healthMaxText.color;

                    // Also apply the color to the timer circle
                    timerCircleImage.color = healthMaxText.color;

                    // Make the outline color semi-transparent
                    if (outline1 != null)
                    {
                        Color baseColor = healthMaxText.color;
                        baseColor.a = 0.6f; // semi-transparent
                        outline1.effectColor = baseColor;
                    }

                    if (outline2 != null)
                    {
                        Color baseColor = healthMaxText.color;
                        baseColor.a = 0.3f; // even more transparent
                        outline2.effectColor = baseColor;
                    }
                }
            }


            textComponent.enableVertexGradient = false;

            var textOutline = nameObj.AddComponent<Outline>();
            textOutline.effectColor = new Color(textComponent.color.r, textComponent.color.g, textComponent.color.b, 0.4f);
            textOutline.effectDistance = new Vector2(1f, 1f);
            textOutline.useGraphicAlpha = true;

            // Add the UI component
            effectPrefab.AddComponent<StatusEffectUIComponent>();

            // The template stays inactive and survives scene loads; each effect is an active clone
            // of it.
            effectPrefab.SetActive(false);
            DontDestroyOnLoad(effectPrefab);
        }

        public void AddEffect(string name, float duration)
        {
            // Reset anchoring state so StatusEffectSystem re-parents and re-positions
            // itself to EnergyUI on the next Update tick.
            isAnchored = false;

            var effect = new StatusEffect(name, duration);

            GameObject effectUI = GameObject.Instantiate(effectPrefab, container);
            effectUI.SetActive(true);

            effect.UIElement = effectUI;
            effectUI.GetComponent<StatusEffectUIComponent>().Initialize(name, duration);

            // The first text component in the clone is the name text, set here again in case the
            // UI object returned early.
            var textComponent = effectUI.GetComponentInChildren<TextMeshProUGUI>();
            if (textComponent != null)
            {
                textComponent.text = name;
            }

            activeEffects.Add(effect);
        }

        public void RemoveEffect(StatusEffect effect)
        {
            if (activeEffects.Contains(effect))
            {
                activeEffects.Remove(effect);
                if (effect.UIElement != null)
                {
                    GameObject.Destroy(effect.UIElement);
                }
            }
        }

        /// <summary>
        /// Shows an effect's banner on the UI for ModSettings.MessageSeconds while effect messages
        /// are on; an empty text clears the banners.
        /// </summary>
        public static void CustomUIMessage(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                Instance.ClearAllEffects();
                return;
            }
            Overlay.Show(message, false);
        }

        // Clear all effects
        public void ClearAllEffects()
        {
            // Iterates over a copy because RemoveEffect changes the list.
            foreach (var effect in new List<StatusEffect>(activeEffects))
            {
                RemoveEffect(effect);
            }
            activeEffects.Clear();
        }

        private void OnDestroy()
        {
            // The template persists across scenes, so it goes with the system. Its circle sprite
            // stays: the effects cloned from it still show it until they run out.
            if (effectPrefab != null) Destroy(effectPrefab);
        }

        void Update()
        {
            if (!isAnchored)
            {
                TryAnchorToEnergyUI();
            }
        }
        private GameObject FindActiveEnergyObject()
        {
            // Passing true includes inactive objects; only the first active one named Energy is
            // used, since several may exist.
            var allTransforms = UnityEngine.Object.FindObjectsOfType<Transform>(true);
            var energyObjects = new List<GameObject>();
            foreach (var t in allTransforms)
                if (t.gameObject.name == ENERGY_OBJECT_NAME)
                    energyObjects.Add(t.gameObject);

            foreach (var go in energyObjects)
                if (go.activeInHierarchy)
                    return go;

            return null;
        }

        private void TryAnchorToEnergyUI()
        {
            GameObject energyObject = FindActiveEnergyObject();

            // Don't lock isAnchored if the energy object hasn't loaded yet
            if (energyObject == null)
                return;

            if (energyObject != null)
            {
                RectTransform energyRT = energyObject.GetComponent<RectTransform>();
                if (energyRT != null)
                {
                    // Find style reference from HealthMax and apply to the UI
                    TextMeshProUGUI healthMaxText = energyObject.transform.Find("HealthMax")?.GetComponent<TextMeshProUGUI>();
                    if (healthMaxText != null)
                    {
                        var textComponents = container.GetComponentsInChildren<TextMeshProUGUI>(true);
                        foreach (var text in textComponents)
                        {
                            text.font = healthMaxText.font;
                            text.color = healthMaxText.color;
                            text.enableVertexGradient = false;
                        }

                        var timerCircles = container.GetComponentsInChildren<Image>(true);
                        foreach (var image in timerCircles)
                        {
                            if (image.name == "TimerCircle")
                            {
                                image.color = healthMaxText.color;
                            }
                        }
                    }

                    // Reparenting to the energy element's parent puts the container in the same
                    // coordinate space as energyRT.
                    container.transform.SetParent(energyRT.parent, false);

                    Vector2 position = energyRT.anchoredPosition;
                    // Centres the container under the energy element shifted 10 right: a 100-wide
                    // energy element and 250-wide container give x + 50 - 125 + 10 = x - 65.
                    position.x += (energyRT.rect.width * 0.5f) - (container.rect.width * 0.5f) + 10;
                    // Moves down by the energy element's height less 10, e.g. 40 high gives y -
                    // 30.
                    position.y -= (energyRT.rect.height - 10);
                    container.anchoredPosition = position;

                    isAnchored = true;
                }
            }
        }
    }
}
