using ConnectorLib.JSON;
using PriroTia.Delegates.Effects;
using PriroTia.Harmony;
using UnityStandardAssets.Characters.FirstPerson;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// 30 is the duration in seconds. The id list matches UltraFastMove.
    /// </summary>
    [EffectAttribute("uslowmove", 30f, new[] { "slowmove", "fastmove", "uslowmove", "ufastmove" })]
    public class UltraSlowMove : Effect
    {
        public static float oldwalk = 0;
        public static float oldrun = 0;

        // A walk speed of 4 becomes 1 while active.
        public const float mult = 0.25f;

        public UltraSlowMove(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                FirstPersonController localPlayer = FirstPersonController.Active;
                // Unlike UltraFastMove, Start also retries while the player cannot move.
                if (localPlayer == null || !localPlayer.CanMove)
                {
                    return EffectResponse.Retry(request.ID);
                }

                // The base speeds are saved before scaling, so Stop restores them and Tick
                // recomputes from them.
                oldwalk = localPlayer.m_WalkSpeed;
                oldrun = localPlayer.m_RunSpeed;

                localPlayer.m_WalkSpeed *= mult;
                localPlayer.m_RunSpeed *= mult;

                localPlayer._actualRunSpeed = localPlayer.m_RunSpeed;
                localPlayer._actualWalkSpeed = localPlayer.m_WalkSpeed;

                Harmony.Patches.ShowMsg(request.viewer, "{viewer} decreased your movement speed");

            }
            catch (Exception ex)
            {
                PriroTiaMod.mls.LogError($"{ex.Message}");
                return EffectResponse.Retry(request.ID);
            }
            return EffectResponse.Success(request.ID);
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            try
            {
                FirstPersonController localPlayer = FirstPersonController.Active;
                if (localPlayer == null)
                {

                    // With no player there is nothing to restore, so only the saved speeds are
                    // cleared.
                    oldwalk = 0;
                    oldrun = 0;
                    return EffectResponse.Finished(request.ID);
                }

                localPlayer.m_WalkSpeed = oldwalk;
                localPlayer.m_RunSpeed = oldrun;

                localPlayer._actualRunSpeed = localPlayer.m_RunSpeed;
                localPlayer._actualWalkSpeed = localPlayer.m_WalkSpeed;

                // Zeroing marks that no speeds are saved, so later ticks skip reapplying the
                // slowdown.
                oldwalk = 0;
                oldrun = 0;

                Harmony.Patches.ShowMsg(request.viewer, "Movement speed has worn off");

            }
            catch (Exception ex)
            {
                PriroTiaMod.mls.LogError($"{ex.Message}");
            }
            return EffectResponse.Finished(request.ID);
        }
        public override EffectResponse Tick(EffectRequest request)
        {
            if (oldwalk == 0) return null;
            try
            {
                FirstPersonController localPlayer = FirstPersonController.Active;
                // With no player the tick is skipped and no retry is returned.
                if (localPlayer == null) return null;

                // The speed is recomputed from the saved base each tick, so it stays at a quarter
                // instead of shrinking further.
                localPlayer.m_WalkSpeed = oldwalk * mult;
                localPlayer.m_RunSpeed = oldrun * mult;

                localPlayer._actualRunSpeed = localPlayer.m_RunSpeed;
                localPlayer._actualWalkSpeed = localPlayer.m_WalkSpeed;

            }
            catch (Exception ex)
            {
                PriroTiaMod.mls.LogError($"{ex.Message}");
            }

            return null;
        }
    }
}
