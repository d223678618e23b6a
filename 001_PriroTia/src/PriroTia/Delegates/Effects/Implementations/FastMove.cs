using PriroTia.Harmony;
using ConnectorLib.JSON;
using UnityEngine;
using UnityStandardAssets.Characters.FirstPerson;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("fastmove", 30, "slowmove", "fastmove", "uslowmove", "ufastmove")]
    public class FastMove : Effect
    {
        /// <summary>
        /// Base speeds are saved at Start and restored at Stop. A saved walk speed of zero means no
        /// boost is active, and Tick relies on this.
        /// </summary>
        public static float oldwalk = 0f;
        public static float oldrun = 0f;

        /// <summary>
        /// Speed multiplier, e.g. a walk speed of 5 becomes 15 while the effect lasts.
        /// </summary>
        public const float mult = 3f;
        public FastMove(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }
        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                FirstPersonController firstPersonController = FirstPersonController.Active;

                if (firstPersonController == null) { return EffectResponse.Retry(request.ID); }

                // The unscaled speeds are captured before scaling so Stop can put them back.
                oldwalk = firstPersonController.m_WalkSpeed;
                oldrun = firstPersonController.m_RunSpeed;
                firstPersonController.m_WalkSpeed *= mult;
                firstPersonController.m_RunSpeed *= mult;

                firstPersonController._actualRunSpeed = firstPersonController.m_RunSpeed;
                firstPersonController._actualWalkSpeed = firstPersonController.m_WalkSpeed;
                Harmony.Patches.ShowMsg(request.viewer, "{viewer} increased your movement speed");
                return EffectResponse.Success(request.ID);
            }
            catch (Exception e)
            {
                PriroTiaMod.mls.LogError($"{e.Message}");
                return EffectResponse.Retry(request.ID);
            }
        }
        public override EffectResponse Stop(EffectRequest request)
        {
            try
            {
                FirstPersonController firstPersonController = FirstPersonController.Active;
                
                // With no controller there is nothing to restore. The saved speeds are still
                // cleared so Tick stops reapplying the boost.
                if (firstPersonController == null)
                {
                    oldwalk = 0f;
                    oldrun = 0f;
                    return EffectResponse.Finished(request.ID);
                }

                firstPersonController.m_WalkSpeed = oldwalk;
                firstPersonController.m_RunSpeed = oldrun;
                // The _actual fields are copied from the restored speeds so both pairs agree.
                firstPersonController._actualRunSpeed = firstPersonController.m_RunSpeed;
                firstPersonController._actualWalkSpeed = firstPersonController.m_WalkSpeed;
                // Zeroing marks the boost as over, so Tick returns early from now on.
                oldwalk = 0f;
                oldrun = 0f;
                Harmony.Patches.ShowMsg(request.viewer, "Movement speed has worn off");
            }
            catch (Exception e)
            {
                PriroTiaMod.mls.LogError($"{e.Message}");
            }
            return EffectResponse.Finished(request.ID);
        }

        public override EffectResponse Tick(EffectRequest request)
        {
            // Zero means Start has not saved speeds or Stop has cleared them, so nothing is
            // reapplied.
            if (oldwalk == 0f) { return null; }
            try
            {
                FirstPersonController firstPersonController = FirstPersonController.Active;

                // While the player cannot move, the tick reports a retry and leaves the speeds
                // alone.
                if (firstPersonController == null || !firstPersonController.CanMove)
                {
                    return EffectResponse.Retry(request.ID);
                }

                // Speeds are recomputed from the saved base on every tick, so they hold at three
                // times and never compound, e.g. 5 stays 15 rather than growing to 45.
                firstPersonController.m_WalkSpeed = oldwalk * mult;
                firstPersonController.m_RunSpeed = oldrun * mult;
                firstPersonController._actualRunSpeed = firstPersonController.m_RunSpeed;
                firstPersonController._actualWalkSpeed = firstPersonController.m_WalkSpeed;

                PriroTiaMod.mls.LogError("player can move " + firstPersonController.CanMove);
                PriroTiaMod.mls.LogError("player enabled " + firstPersonController.enabled);
            }
            catch (Exception e)
            {
                PriroTiaMod.mls.LogError($"{e.Message}");
            }
            return null;
        }
    }
}
