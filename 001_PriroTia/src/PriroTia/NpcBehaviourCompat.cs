using System;
using System.Linq;
using System.Reflection;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.NPCs.Behaviour;
using Il2CppScheduleOne.Police;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.Tools;

namespace PriroTia
{
    using Player = Il2CppScheduleOne.PlayerScripts.Player;
    /// <summary>
    /// Compatibility layer for NPC behaviour methods that have shifted between
    /// mod framework/game revisions. We keep a list of known names, then fall
    /// back to any zero-arguments method whose name looks like the start/patrol
    /// method we're after, in case the game renames things.
    /// </summary>
    internal static class NpcBehaviourCompat
    {
        /// <summary>
        /// Instance methods only, public or not: a static start method is never matched, while a
        /// private one on the behaviour can be.
        /// </summary>
        private static readonly BindingFlags MethodFlags =
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Tried in this order and the first name that exists with no parameters wins, so earlier
        /// entries take precedence. A name that only exists as an overload with parameters is
        /// skipped.
        /// </summary>
        private static readonly string[] FootPatrolStartMethods =
        {
            "Begin",
            "StartPatrol",
            "BeginPatrol",
            "Activate",
            "EnableBehaviour",
            "Enable",
            "Resume",
            "Initialize"
        };

        /// <summary>
        /// Kicks a <see cref="FootPatrolBehaviour"/> into actually running, not
        /// just have its component switched on, by invoking its start method.
        /// </summary>
        public static bool TryStartFootPatrol(FootPatrolBehaviour patrol)
        {
            // patrol must not be null: GetType() throws on null before anything is logged.
            var method = ResolveZeroArgMethod(patrol.GetType(), FootPatrolStartMethods);
            if (method == null)
            {
                PriroTiaMod.Instance.Logger.Warning(
                    $"Unable to find a patrol start method on '{patrol.GetType().FullName}'. Patrol component was enabled only.");
                return false;
            }

            try
            {
                // Reflection wraps an exception thrown inside the invoked method in a
                // TargetInvocationException, so the logged text carries the real cause as its
                // inner exception.
                method.Invoke(patrol, null);
                PriroTiaMod.Instance.Logger.Msg($"Started foot patrol using '{method.Name}'.");
                return true;
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.Error(
                    $"Failed to invoke '{method.Name}' on '{patrol.GetType().FullName}': {ex}");
                return false;
            }
        }

        /// <summary>
        /// Sets how likely an NPC is to fight back when attacked. Goes through
        /// the NPC's AggressionController, setting both its default and its
        /// current value.
        /// </summary>
        public static void SetAggression(NPC npc, float value)
        {
            if (npc == null) return;

            try
            {
                var aggression = npc.AggressionController;
                if (aggression == null)
                {
                    PriroTiaMod.Instance.Logger.Warning(
                        $"'{npc.name}' has no AggressionController - aggression left unchanged.");
                    return;
                }

                // Both the default and the live value are written, so the new value holds now and
                // also wherever the controller goes back to its default.
                aggression.SetDefaultValue(value);
                aggression.Value = value;
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown. The caller gets no result either way.
                PriroTiaMod.Instance.Logger.Error(
                    $"Failed to set aggression on '{npc.name}': {ex}");
            }
        }

        /// <summary>
        /// Makes a police officer start chasing the player on foot. Tries the
        /// networked call first, falls back to BeginFootPursuit directly if the
        /// networked call leaves no pursuit target or throws.
        /// </summary>
        public static bool SicOfficerOnPlayer(PoliceOfficer officer, Player player, bool includeColleagues = true)
        {
            if (officer == null || player == null) return false;

            // Both pursuit calls take the PlayerCode, not the Player object, so an empty code
            // cannot start a pursuit by either route.
            var playerCode = player.PlayerCode;
            if (string.IsNullOrEmpty(playerCode))
            {
                PriroTiaMod.Instance.Logger.Warning("Player has no PlayerCode - cannot start a foot pursuit.");
                return false;
            }

            try
            {
                // includeColleagues only reaches this networked call. The direct fallback below
                // takes just the player code.
                officer.BeginFootPursuit_Networked(playerCode, includeColleagues);
                // An NPC that isn't networked yet swallows this call quietly
                // instead of starting the pursuit - don't count it as a success.
                if (officer.PursuitTarget != null) return true;
                PriroTiaMod.Instance.Logger.Warning(
                    $"BeginFootPursuit_Networked left '{officer.name}' with no pursuit target - trying the direct call.");
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.Warning(
                    $"BeginFootPursuit_Networked failed on '{officer.name}' ({ex.Message}) - falling back to the direct call.");
            }

            try
            {
                // This path counts as a success as soon as the call returns without throwing.
                // PursuitTarget is not checked here.
                officer.BeginFootPursuit(playerCode);
                return true;
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.Error(
                    $"Failed to start a foot pursuit on '{officer.name}': {ex}");
                return false;
            }
        }

        /// <summary>
        /// Exact names are tried first, in list order, and each must take no parameters. Otherwise
        /// this picks the first zero-argument method whose name contains any of the keywords,
        /// ignoring case. GetMethods returns methods in no fixed order, so with several keyword
        /// matches the one chosen is not fixed. Returns null when nothing matches.
        /// </summary>
        private static MethodInfo ResolveZeroArgMethod(Type type, System.Collections.Generic.IEnumerable<string> candidateNames)
        {
            foreach (var name in candidateNames)
            {
                var method = type.GetMethod(name, MethodFlags, null, Type.EmptyTypes, null);
                if (method != null) return method;
            }

            return type.GetMethods(MethodFlags)
                .Where(method => method.GetParameters().Length == 0)
                .FirstOrDefault(method =>
                    method.Name.Contains("Patrol", StringComparison.OrdinalIgnoreCase) ||
                    method.Name.Contains("Begin", StringComparison.OrdinalIgnoreCase) ||
                    method.Name.Contains("Start", StringComparison.OrdinalIgnoreCase) ||
                    method.Name.Contains("Resume", StringComparison.OrdinalIgnoreCase) ||
                    method.Name.Contains("Activate", StringComparison.OrdinalIgnoreCase));
        }
    }
}
