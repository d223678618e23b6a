using PriroTia.Common;
using ConnectorLib.JSON;
using Peak.Afflictions;
using Photon.Pun;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Each code is split on '_' and its third part selects the status or affliction, so
    /// "player_status_poison" looks up "poison". Codes listed here but missing from both maps are
    /// rejected as unknown.
    /// </summary>
    [Effect(new string[] { "player_status_poison", "player_status_cold", "player_status_curse", "player_status_drowsy", "player_status_hot", "player_status_hunger", "player_status_injury", "player_status_die", "player_status_crab", "player_status_fast", "player_status_infinite", "player_status_glow", "player_status_exhausted" }, 0f, true)]
    public class PlayerStatus : Effect
    {
        public PlayerStatus(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        private static readonly Dictionary<string, CharacterAfflictions.STATUSTYPE> StatusMap = new Dictionary<string, CharacterAfflictions.STATUSTYPE>
        {
            { "poison", CharacterAfflictions.STATUSTYPE.Poison },
            { "cold", CharacterAfflictions.STATUSTYPE.Cold },
            { "curse", CharacterAfflictions.STATUSTYPE.Curse },
            { "drowsy", CharacterAfflictions.STATUSTYPE.Drowsy },
            { "hot", CharacterAfflictions.STATUSTYPE.Hot },
            { "die", CharacterAfflictions.STATUSTYPE.Injury },
            { "hunger", CharacterAfflictions.STATUSTYPE.Hunger },
            { "injury", CharacterAfflictions.STATUSTYPE.Injury },
            { "crab", CharacterAfflictions.STATUSTYPE.Crab },
        };

        private static readonly Dictionary<string, Affliction.AfflictionType> AfflictionMap = new Dictionary<string, Affliction.AfflictionType>
        {
            { "infinite", Affliction.AfflictionType.InfiniteStamina },
            { "fast", Affliction.AfflictionType.FasterBoi },
            { "glow", Affliction.AfflictionType.Glowing },
            { "exhausted", Affliction.AfflictionType.Exhaustion },
            { "chaos", Affliction.AfflictionType.Chaos },
            { "adjust", Affliction.AfflictionType.AdjustStatus },
            { "adjusttick", Affliction.AfflictionType.AdjustStatusOverTime },
            { "cleareffects", Affliction.AfflictionType.ClearAllStatus }
        };

        public override EffectResponse Start(EffectRequest request)
        {
            Character localCharacter = Character.localCharacter;
            // A missing, dead or fully passed-out character fails the request with CallbackFailed
            // before the code is parsed.
            if (!localCharacter || localCharacter.data.dead || localCharacter.data.fullyPassedOut)
                return EffectResponse.Failure(request.ID, StandardErrors.CallbackFailed);

            string[] split = request.code.Split('_');
            // A code with fewer than three parts cannot name a status.
            if (split.Length < 3)
                return EffectResponse.Failure(request.ID, StandardErrors.UnknownEffect);

            string statusKey = split[2].ToLowerInvariant();

            if (StatusMap.TryGetValue(statusKey, out CharacterAfflictions.STATUSTYPE statusType))
            {
                CharacterAfflictions afflictions = localCharacter.refs.afflictions;
                if (afflictions == null)
                    return EffectResponse.Failure(request.ID, StandardErrors.ResourceFailure);

                float current = afflictions.GetCurrentStatus(statusType);
                float cap = afflictions.GetStatusCap(statusType);

                // Block the effect if the status is already at or above the cap
                if (current >= cap - 0.0001f)
                    return EffectResponse.Failure(request.ID, StandardErrors.AlreadyAtMaximum);

                // "die" maps to the Injury status and adds a full 1.0 instead of 0.2, so a single
                // request fills injury up to its cap, which is then clamped below.
                float add = statusKey == "die" ? 1f : 0.2f;

                // Ensure the applied amount does not exceed the cap
                if (current + add > cap)
                {
                    // The amount is trimmed to the remaining headroom. For example, with current
                    // 0.9 and cap 1.0 the added 0.2 becomes 0.1, so the total lands exactly on the
                    // cap.
                    add = cap - current;
                    if (add <= 0f)
                        return EffectResponse.Failure(request.ID, StandardErrors.AlreadyAtMaximum);
                }

                if (!TryAddStatus(localCharacter.refs.afflictions, statusType, add))
                    return EffectResponse.Failure(request.ID, StandardErrors.ResourceFailure);

                // The change is pushed to the other players only after AddStatus reports success.
                localCharacter.refs.afflictions.PushAfflictions(PhotonNetwork.LocalPlayer);
                return EffectResponse.Success(request.ID);
            }

            if (AfflictionMap.TryGetValue(statusKey, out Affliction.AfflictionType afflictionType))
            {
                // A timed affliction lasts 15 seconds. It is appended to the list without checking
                // for an existing one of the same type, so repeated requests add duplicates.
                var affliction = Affliction.CreateBlankAffliction(afflictionType);
                affliction.totalTime = 15f;
                affliction.character = localCharacter;
                localCharacter.refs.afflictions.afflictionList.Add(affliction);
                localCharacter.refs.afflictions.PushAfflictions(PhotonNetwork.LocalPlayer);
                return EffectResponse.Success(request.ID);
            }

            return EffectResponse.Failure(request.ID, StandardErrors.UnknownEffect);
        }

        private static bool TryAddStatus(CharacterAfflictions afflictions, CharacterAfflictions.STATUSTYPE statusType, float amount)
        {
            if (afflictions == null)
                return false;

            // AddStatus is found by reflection and called by parameter count, so overloads taking
            // three, four or five arguments are all accepted. The first overload named AddStatus
            // decides the result, even if its parameter count does not match.
            MethodInfo[] methods = afflictions.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (MethodInfo method in methods)
            {
                if (!string.Equals(method.Name, "AddStatus", StringComparison.Ordinal))
                    continue;

                ParameterInfo[] parameters = method.GetParameters();
                try
                {
                    switch (parameters.Length)
                    {
                        case 5:
                            return (bool)method.Invoke(afflictions, new object[] { statusType, amount, false, true, true });
                        case 4:
                            return (bool)method.Invoke(afflictions, new object[] { statusType, amount, false, true });
                        case 3:
                            return (bool)method.Invoke(afflictions, new object[] { statusType, amount, false });
                        default:
                            return false;
                    }
                }
                catch
                {
                    return false;
                }
            }

            return false;
        }
    }
}
