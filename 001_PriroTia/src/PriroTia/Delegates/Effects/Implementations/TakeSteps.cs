using ConnectorLib.JSON;
using PriroTia.Common;
using System;
using PriroTia.Harmony;
using BepInEx;
using BepInEx.Core.Logging.Interpolation;
using System.Security.Policy;
using UnityStandardAssets.Characters.FirstPerson;
using HutongGames.PlayMaker;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("takesteps")]
    public class TakeSteps : Effect
    {

        public TakeSteps(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {

        }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                // Retry while no controller is active or the player can't move.
                FirstPersonController p = FirstPersonController.Active;
                if (p == null || !p.CanMove)
                    return EffectResponse.Retry(request.ID);
                PlayMakerFSM m_Fsm = PriroTiaMod.getScript("Steps");
                FsmInt steps = PriroTiaMod.getVariableInt(m_Fsm, "STEPS");

                if (steps == null)
                {
                    return EffectResponse.Retry(request.ID);
                }
                int curbones = steps.Value;
                // Needs at least 8 steps. Below that the request retries instead of failing,
                // unlike the counter effects; 7 steps retries.
                if (curbones < 8)
                    return EffectResponse.Retry(request.ID);
                // From here m_Fsm is the EatPopup FSM, and steps is reassigned to its AddSteps
                // variable. The change goes through the popup instead of writing STEPS directly.
                m_Fsm = PriroTiaMod.getScript("EatPopup");
                FsmString sign = PriroTiaMod.getVariableString(m_Fsm, "+Steps");
                sign.value = "-5";

                steps = PriroTiaMod.getVariableInt(m_Fsm, "AddSteps");
                m_Fsm.SendEvent("Event 5");
                steps.value = -5;
                PriroTiaMod.mls.LogError($"steps text: - {sign.value}");
                sign.value = "-5";
                m_Fsm.SendEvent("Update");


                Harmony.Patches.ShowMsg(request.viewer, "{viewer} took 5 steps");

            }
            catch (Exception e)
            {
                // Any exception is logged and the request retried.
                PriroTiaMod.mls.LogError($"{e.Message}");
                return EffectResponse.Retry(request.ID);
            }

            return EffectResponse.Success(request.ID);

        }
    }
}
