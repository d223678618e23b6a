/*
 * Works out how much of the day timer is left and decides whether time may be added to it or taken
 * from it, then builds the messages shown when a change is refused. Remaining time is the day
 * duration minus the networked elapsed timer, never below zero. Adding is checked against a cap
 * that is the smaller of the day duration and 300 s. Removing must leave at least 5 s on the
 * clock. The Describe methods recompute the same values the checks use, so the numbers in a
 * message match the decision.
 */
using UnityEngine;

namespace PriroTia
{
    internal static class GwyfDayTimerRules
    {
        public const float MaxRemainingSeconds = 300f;
        public const float MinRemainingAfterRemoveSeconds = 5f;

        public static float GetRemainingSeconds(GameSettings gs, GameManager gm)
        {
            // Example: dayDuration 600 and timer 450 give 150; once the timer passes the duration
            // the result stays 0.
            return Mathf.Max(0f, gs.dayDuration - gm.Network_timer);
        }

        public static float GetMaxAllowedRemainingSeconds(GameSettings gs)
        {
            // A 120 s day caps at 120; a 600 s day caps at 300.
            return Mathf.Min(gs.dayDuration, MaxRemainingSeconds);
        }

        /// <summary>
        /// Adding is allowed while the remaining time stays within the cap (min of day duration and 300 s).
        /// </summary>
        public static bool CanAddRemainingSeconds(GameSettings gs, GameManager gm, float addSeconds)
        {
            // A zero or negative amount cannot raise the remaining time, so it is always allowed.
            if (addSeconds <= 0f)
                return true;

            float rem = GetRemainingSeconds(gs, gm);
            float maxRem = GetMaxAllowedRemainingSeconds(gs);
            // The 0.01 tolerance stops float rounding from rejecting an exact fit: remaining 250
            // plus 50 against a cap of 300 gives 300 <= 300.01, so it is allowed.
            return rem + addSeconds <= maxRem + 0.01f;
        }

        /// <summary>
        /// Removing is allowed when at least removeSeconds + 5 s remain on the clock.
        /// </summary>
        public static bool CanRemoveRemainingSeconds(GameSettings gs, GameManager gm, float removeSeconds)
        {
            if (removeSeconds <= 0f)
                return true;

            float rem = GetRemainingSeconds(gs, gm);
            // Example: removing 30 needs remaining >= 34.99, so 35 s passes and 34 s fails.
            return rem >= removeSeconds + MinRemainingAfterRemoveSeconds - 0.01f;
        }

        public static string FormatMinutesSeconds(float totalSeconds)
        {
            totalSeconds = Mathf.Max(0f, totalSeconds);
            // Rounds to the nearest whole second: 89.6 becomes 90, shown as "1:30", while 59.4
            // becomes 59, shown as "59s".
            int total = Mathf.FloorToInt(totalSeconds + 0.5f);
            int min = total / 60;
            int sec = total % 60;
            return min > 0 ? $"{min}:{sec:00}" : $"{sec}s";
        }

        public static string DescribeCannotAddTime(GameSettings gs, GameManager gm, float tryAddSeconds)
        {
            float rem = GetRemainingSeconds(gs, gm);
            float maxRem = GetMaxAllowedRemainingSeconds(gs);
            return "Cannot add time: the day timer is already at the maximum allowed remaining time (~"
                   + FormatMinutesSeconds(rem)
                   + " on the clock, cap ~"
                   + FormatMinutesSeconds(maxRem)
                   + "; adding ~"
                   + FormatMinutesSeconds(tryAddSeconds) + " would exceed it).";
        }

        public static string DescribeCannotRemoveTime(GameSettings gs, GameManager gm, float removeSeconds)
        {
            float rem = GetRemainingSeconds(gs, gm);
            float need = removeSeconds + MinRemainingAfterRemoveSeconds;
            return "Cannot remove time: the day timer is too low (~"
                   + FormatMinutesSeconds(rem)
                   + " remaining). Need at least ~"
                   + FormatMinutesSeconds(need)
                   + " on the clock to remove ~"
                   + FormatMinutesSeconds(removeSeconds)
                   + " while keeping ~"
                   + FormatMinutesSeconds(MinRemainingAfterRemoveSeconds)
                   + " left.";
        }
    }
}
