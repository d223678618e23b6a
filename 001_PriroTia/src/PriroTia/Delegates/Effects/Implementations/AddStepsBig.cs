using PriroTia.Harmony;
using ConnectorLib.JSON;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityStandardAssets.Characters.FirstPerson;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("addstepsbig")]
    public class AddStepsBig : Effect
    {
        public AddStepsBig(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                FirstPersonController firstPersonController = FirstPersonController.Active;

                if (firstPersonController == null || !firstPersonController.CanMove)
                {
                    return EffectResponse.Retry(request.ID);
                }

                // STEPS is read only as a presence check on the Steps FSM; if it is absent, the
                // request is retried.
                PlayMakerFSM script = PriroTiaMod.getScript("Steps");
                FsmInt num = PriroTiaMod.getVariableInt(script, "STEPS");
                if (num == null)
                {
                    return EffectResponse.Retry(request.ID);
                }
                int steps = num.Value;
                script = PriroTiaMod.getScript("EatPopup");
                // On EatPopup, "+Steps" holds the popup label and AddSteps the amount.
                FsmString text = PriroTiaMod.getVariableString(script, "+Steps");
                text.value = "+25";
                num = PriroTiaMod.getVariableInt(script, "AddSteps");
                // The label is written again after "Event 5", and AddSteps is set to 25, so both
                // read the new values when "Update" is sent.
                script.SendEvent("Event 5");
                num.value = 25;
                PriroTiaMod.mls.LogError("steps text: - " + text.value);
                text.value = "+25";
                script.SendEvent("Update");

                Harmony.Patches.ShowMsg(request.viewer, "{viewer} gave you 25 steps");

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
