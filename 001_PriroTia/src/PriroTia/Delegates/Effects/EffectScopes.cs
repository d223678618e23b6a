using System;
using System.Collections.Generic;

namespace PriroTia.Delegates.Effects
{
    // Effects fall into two buckets:
    //   - LocalPlayer: only affects the player running the mod.
    //   - Everyone:    affects all players in the session.
    public static class EffectScopes
    {
        /// <summary>
        /// This set is empty, so only the prefixes below can mark an effect as Everyone.
        /// </summary>
        static readonly HashSet<string> EVERYONE_IDS = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        static readonly string[] EVERYONE_PREFIXES = new string[]
        {
            "setTime_",
            "setLawIntensity_",
        };

        /// <summary>
        /// Null or empty codes count as LocalPlayer. Matching is case-insensitive, so
        /// "SETTIME_noon" is Everyone.
        /// </summary>
        public static EffectScope Of(string code)
        {
            if (string.IsNullOrEmpty(code))
                return EffectScope.LocalPlayer;

            if (EVERYONE_IDS.Contains(code))
                return EffectScope.Everyone;

            // Prefix match: any code starting with "setTime_" or "setLawIntensity_" is Everyone,
            // whatever its suffix.
            foreach (var p in EVERYONE_PREFIXES)
                if (code.StartsWith(p, StringComparison.OrdinalIgnoreCase))
                    return EffectScope.Everyone;

            return EffectScope.LocalPlayer;
        }

        public static bool AffectsEveryone(string code) => Of(code) == EffectScope.Everyone;
    }
}
