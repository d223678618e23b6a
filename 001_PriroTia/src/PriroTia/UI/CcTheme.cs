/*
 * Holds the phone app's fixed colours, each fully opaque since no alpha is given, plus Fade to set
 * an alpha.
 */
using UnityEngine;

namespace PriroTia.UI
{
    /// <summary>The colours of the phone app.</summary>
    public static class CcTheme
    {
        /// <summary>
        /// Within each family a higher number is darker: Slate800 is the darkest slate, Royal50 the
        /// lightest royal, and White100 is pure white.
        /// </summary>
        public static readonly Color Slate800 = new Color(0.11f, 0.13f, 0.18f);
        public static readonly Color Slate700 = new Color(0.16f, 0.19f, 0.25f);
        public static readonly Color Slate600 = new Color(0.22f, 0.26f, 0.33f);
        public static readonly Color Royal50 = new Color(0.78f, 0.82f, 1f);
        public static readonly Color Royal100 = new Color(0.55f, 0.62f, 1f);
        public static readonly Color Royal200 = new Color(0.33f, 0.42f, 0.93f);
        public static readonly Color White100 = new Color(1f, 1f, 1f);
        public static readonly Color White200 = new Color(0.88f, 0.9f, 0.93f);
        public static readonly Color White300 = new Color(0.68f, 0.71f, 0.76f);
        /// <summary>
        /// Teal, red and yellow are single accent colours with no other shades.
        /// </summary>
        public static readonly Color Teal200 = new Color(0.3f, 0.85f, 0.76f);
        public static readonly Color Red200 = new Color(0.96f, 0.4f, 0.4f);
        public static readonly Color Yellow300 = new Color(0.98f, 0.8f, 0.3f);

        /// <summary>The colour with the given opacity.</summary>
        public static Color Fade(Color color, float alpha) => new Color(color.r, color.g, color.b, alpha);
    }
}
