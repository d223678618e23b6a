using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BepinControl
{
    /// <summary>
    /// Duration stays fixed while RemainingTime is writable; both start equal.
    /// </summary>
    public class StatusEffect
    {
        public string Name { get; private set; }
        public float Duration { get; private set; }
        public float RemainingTime { get; set; }
        public GameObject UIElement { get; set; }

        public StatusEffect(string name, float duration)
        {
            Name = name;
            Duration = duration;
            RemainingTime = duration;
        }
    }
}
