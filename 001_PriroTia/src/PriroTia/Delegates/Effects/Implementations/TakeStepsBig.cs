using ConnectorLib.JSON;
using PriroTia.Delegates.Effects;
using PriroTia.Harmony;
using HutongGames.PlayMaker;
using System;
using UnityStandardAssets.Characters.FirstPerson;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Only the id is given here, while the speed effects also pass 30 and a list of ids.
    /// </summary>
    [EffectAttribute("takestepsbig")]
    public class TakeStepsBig : Effect
    {
        public TakeStepsBig(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                FirstPersonController localPlayer = FirstPersonController.Active;
                // With no active player, or one that cannot move, the request is retried rather
                // than used up.
                if (localPlayer == null || !localPlayer.CanMove)
                {
                    return EffectResponse.Retry(request.ID);
                }
                PlayMakerFSM fsm = PriroTiaMod.getScript("Steps");

                FsmInt newSteps = PriroTiaMod.getVariableInt(fsm, "STEPS");
                // A missing STEPS variable is retried, not treated as zero steps.
                if (newSteps == null)
                {
                    return EffectResponse.Retry(request.ID);
                }
                int steps = newSteps.Value;

                // At least 28 steps are required, so 28 leaves 3 after the 25 are removed. Fewer
                // steps retries the request.
                if (steps < 28) return EffectResponse.Retry(request.ID);

                fsm = PriroTiaMod.getScript("EatPopup");
                FsmString text = PriroTiaMod.getVariableString(fsm, "+Steps");
                text.value = "-25";

                newSteps = PriroTiaMod.getVariableInt(fsm, "AddSteps");
                fsm.SendEvent("Event 5");
                newSteps.value = -25;

                PriroTiaMod.mls.LogError($"steps text: - {text.value}");
                text.value = "-25";
                fsm.SendEvent("Update");
                Harmony.Patches.ShowMsg(request.viewer, "{viewer} took 25 steps");
            }
            catch (Exception ex)
            {
                PriroTiaMod.mls.LogError($"{ex.Message}");
                return EffectResponse.Retry(request.ID);
            }
            // Success is reached only if no step above threw.
            return EffectResponse.Success(request.ID);
        }
    }
}
