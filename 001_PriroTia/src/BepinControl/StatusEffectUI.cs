using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BepinControl
{
    public class StatusEffectUI
    {
        private GameObject uiObject;
        private TextMeshProUGUI nameText;
        private TextMeshProUGUI durationText;
        private Image timerCircle;
        private float duration;
        private float startTime;
        private bool isActive = true;

        /// <summary>
        /// The timer counts from Time.time at construction, so it is game time and pauses when the
        /// time scale is zero.
        /// </summary>
        public StatusEffectUI(GameObject uiObject, string effectName, float duration)
        {
            this.uiObject = uiObject;
            this.duration = duration;
            this.startTime = Time.time;

            // Find components
            this.nameText = uiObject.transform.Find("EffectName")?.GetComponent<TextMeshProUGUI>();
            this.durationText = uiObject.transform.Find("DurationText")?.GetComponent<TextMeshProUGUI>();
            this.timerCircle = uiObject.transform.Find("TimerCircle")?.GetComponent<Image>();

            // If any of the three child parts is missing, Initialize is skipped and the name and
            // text are never set; UpdateTimer then does nothing when the circle is missing.
            if (this.nameText == null)
            {
                return;
            }

            if (this.timerCircle == null)
            {
                return;
            }

            if (this.durationText == null)
            {
                return;
            }

            Initialize(effectName);
        }

        public void Initialize(string effectName)
        {
            nameText.text = effectName;
            UpdateDurationText(duration);

            // Initialize timer circle
            if (timerCircle != null)
            {
                timerCircle.type = Image.Type.Filled;
                timerCircle.fillMethod = Image.FillMethod.Radial360;
                timerCircle.fillOrigin = (int)Image.Origin360.Top;
                timerCircle.fillClockwise = false;
                timerCircle.fillAmount = 1f;

                // Force the layout and mesh to update
                Canvas.ForceUpdateCanvases();
            }
        }

        private void UpdateDurationText(float remainingTime)
        {
            if (durationText != null)
            {
                durationText.text = $"{remainingTime:F1}s";
            }
        }

        public void UpdateTimer()
        {
            if (!isActive || timerCircle == null)
            {
                return;
            }

            float elapsed = Time.time - startTime;
            float remaining = duration - elapsed;

            // The object destroys itself when time runs out; isActive is cleared first so later
            // calls return early.
            if (remaining <= 0)
            {
                isActive = false;
                UnityEngine.Object.Destroy(uiObject);
                return;
            }

            // Calculate the fill amount (1.0 to 0.0)
            float fillAmount = Mathf.Clamp01(remaining / duration);

            UpdateDurationText(remaining);

            // Update the fill amount
            timerCircle.fillAmount = fillAmount;
            // Marking the graphic dirty and forcing a rebuild makes the new fill visible in the
            // same frame.
            timerCircle.SetAllDirty();

            LayoutRebuilder.ForceRebuildLayoutImmediate(timerCircle.rectTransform);

            Canvas.ForceUpdateCanvases();
        }

        public bool IsActive()
        {
            return isActive;
        }

        public void Destroy()
        {
            if (uiObject != null)
            {
                UnityEngine.Object.Destroy(uiObject);
            }
            isActive = false;
        }
    }
}
