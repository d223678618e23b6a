using ConnectorLib.JSON;
using PriroTia.Delegates.Effects;
using PriroTia.Harmony;
using UnityStandardAssets.Characters.FirstPerson;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// 30 is the duration in seconds. The same four speed ids are listed on UltraSlowMove too.
    /// </summary>
    [EffectAttribute("ufastmove", 30f, new[] { "slowmove", "fastmove", "uslowmove", "ufastmove" })]
    public class UltraFastMove : Effect
    {
        // These hold the unmultiplied speeds saved by Start. A walk speed of 0 means nothing is
        // saved, and Tick then does nothing.
        public static float oldwalk = 0;
        public static float oldrun = 0;

        // A walk speed of 5 becomes 30 while active.
        public const float mult = 6f;

        public UltraFastMove(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                FirstPersonController localPlayer = FirstPersonController.Active;
                if (localPlayer == null)
                {
                    return EffectResponse.Retry(request.ID);
                }

                // The base speeds are saved before multiplying, so Stop can restore them and Tick
                // can recompute from them.
                oldwalk = localPlayer.m_WalkSpeed;
                oldrun = localPlayer.m_RunSpeed;

                localPlayer.m_WalkSpeed *= mult;
                localPlayer.m_RunSpeed *= mult;

                localPlayer._actualRunSpeed = localPlayer.m_RunSpeed;
                localPlayer._actualWalkSpeed = localPlayer.m_WalkSpeed;

                Harmony.Patches.ShowMsg(request.viewer, "{viewer} increased your movement speed");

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

                // The _actual fields are kept equal to the restored speeds.
                localPlayer._actualRunSpeed = localPlayer.m_RunSpeed;
                localPlayer._actualWalkSpeed = localPlayer.m_WalkSpeed;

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
                if (localPlayer == null || !localPlayer.CanMove)
                {
                    return EffectResponse.Retry(request.ID);
                }

                // The speed is recomputed from the saved base rather than multiplied again.
                // Repeated ticks therefore stay at 6x instead of growing to 36x, 216x and so on.
                localPlayer.m_WalkSpeed = oldwalk * mult;
                localPlayer.m_RunSpeed = oldrun * mult;

                // The _actual fields follow the boosted speeds each tick.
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
