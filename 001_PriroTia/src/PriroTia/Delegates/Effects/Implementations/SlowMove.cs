using ConnectorLib.JSON;
using PriroTia.Common;
using System;
using PriroTia.Harmony;
using BepInEx;
using BepInEx.Core.Logging.Interpolation;
using System.Security.Policy;
using UnityStandardAssets.Characters.FirstPerson;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Speeds saved on Start are static, so they are shared by every SlowMove instance and survive
    /// between Start, Tick and Stop.
    /// </summary>
    [Effect("slowmove", 30f, "slowmove", "fastmove", "uslowmove", "ufastmove")]
    public class SlowMove : Effect
    {
        /// <summary>
        /// A saved walk speed of zero marks "no slow active"; Tick skips its work on zero and Stop
        /// resets both values to zero.
        /// </summary>
        public static float oldwalk = 0f;
        public static float oldrun = 0f;
        public const float mult = 0.5f;

        public SlowMove(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                FirstPersonController p = FirstPersonController.Active;
                if (p == null || !p.CanMove)
                    return EffectResponse.Retry(request.ID);

                // Save the speeds before halving them so Stop can put them back, e.g. walk 6
                // becomes 3 and is restored to 6.
                if (oldwalk == 0)
                {
                    oldwalk = p.m_WalkSpeed;
                    oldrun = p.m_RunSpeed;
                }

                p.m_WalkSpeed = oldwalk * mult;
                p.m_RunSpeed = oldrun * mult;

                // The _actual speeds are set to match the m_ speeds at every step that changes
                // them.
                p._actualRunSpeed = p.m_RunSpeed;
                p._actualWalkSpeed = p.m_WalkSpeed;
                Harmony.Patches.ShowMsg(request.viewer, "{viewer} decreased your movement speed");
            }
            catch (Exception e)
            {
                PriroTiaMod.mls.LogError($"{e.Message}");
                return EffectResponse.Retry(request.ID);
            }
            return EffectResponse.Success(request.ID);
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            try
            {
                FirstPersonController p = FirstPersonController.Active;
                // Clear the saved speeds even with no controller, so Tick stops reapplying the
                // slow.
                if (p == null)
                {
                    oldwalk = 0;
                    oldrun = 0;
                    return EffectResponse.Finished(request.ID);
                }

                 p.m_WalkSpeed = oldwalk;
                 p.m_RunSpeed = oldrun;

                p._actualRunSpeed = p.m_RunSpeed;
                p._actualWalkSpeed = p.m_WalkSpeed;

                oldwalk = 0;
                oldrun = 0;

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
            if (oldwalk == 0)
                return null;

            try
            {
                FirstPersonController p = FirstPersonController.Active;
                if (p == null)
                    return null;

                // Work from the saved speeds rather than the current ones, so repeated ticks don't
                // compound: 6 stays at 3 instead of going 3, 1.5, 0.75.
                p.m_WalkSpeed =  oldwalk * mult;
                p.m_RunSpeed =  oldrun * mult;

                p._actualRunSpeed = p.m_RunSpeed;
                p._actualWalkSpeed = p.m_WalkSpeed;

            }
            catch (Exception e)
            {
                PriroTiaMod.mls.LogError($"{e.Message}");
            }

            return null;
        }
    }
}
