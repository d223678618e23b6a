using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BepinControl
{
    /// <summary>
    /// Drives the timer each frame and tears down the UI when the GameObject is destroyed.
    /// </summary>
    public class StatusEffectUIComponent : MonoBehaviour
    {
        private StatusEffectUI ui;

        public void Initialize(string effectName, float duration)
        {
            ui = new StatusEffectUI(gameObject, effectName, duration);
        }

        void Update()
        {
            ui?.UpdateTimer();
        }

        void OnDestroy()
        {
            // Destroying an already destroyed object is guarded by the null check inside Destroy.
            ui?.Destroy();
        }
    }
}
