using PriroTia.Harmony;
using ConnectorLib.JSON;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityStandardAssets.Characters.FirstPerson;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("addsteps")]
    public class AddSteps : Effect
    {
        public AddSteps(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                FirstPersonController firstPersonController = FirstPersonController.Active;

                if (firstPersonController == null || !firstPersonController.CanMove)
                {
                    return EffectResponse.Retry(request.ID);
                }

                // STEPS is read only to confirm the Steps FSM is present; if it is missing, the
                // request is retried.
                PlayMakerFSM script = PriroTiaMod.getScript("Steps");
                FsmInt num = PriroTiaMod.getVariableInt(script, "STEPS");
                if (num == null)
                {
                    return EffectResponse.Retry(request.ID);
                }
                int steps = num.Value;
                PriroTiaMod.dumpScript("Step Updater");
                PriroTiaMod.dumpScript("EatPopup");
                // Steps are granted through the EatPopup FSM. AddSteps is written before "Event 0"
                // is sent, so the event sees the value 5.
                script = PriroTiaMod.getScript("EatPopup");
                num = PriroTiaMod.getVariableInt(script, "AddSteps");
                num.value = 5;
                script.SendEvent("Event 0");

                Harmony.Patches.ShowMsg(request.viewer, "{viewer} gave you 5 steps");

            }
            catch (Exception e)
            {
                PriroTiaMod.mls.LogError($"{e.Message}");
                return EffectResponse.Retry(request.ID);
            }

            return EffectResponse.Success(request.ID);
        }
    }
}
