using PriroTia.Harmony;
using ConnectorLib.JSON;
using HutongGames.PlayMaker;
using UnityEngine;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("redraftall")]
    public class RedraftAll : Effect
    {
        public RedraftAll(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                // Retried unless drafting is set and drafttimer is zero. Each redraft sets the
                // timer to 30, so back-to-back redrafts wait.
                if (Harmony.Patches.drafting == false || Harmony.Patches.drafttimer > 0)
                {
                    return EffectResponse.Retry(request.ID);
                }
                PlayMakerFSM script = PriroTiaMod.getScript("MASTER PICKER - OVERRIDE");
                FsmInt slot = PriroTiaMod.getVariableInt(script, "SLOT");
                if (slot == null)
                {
                    return EffectResponse.Retry(request.ID);
                }
                // SLOT, currentSlot and drafttimer are all set before "Pick a Plan" is sent, so they
                // are in place when the picker runs.
                slot.Value = 1;

                string s = "";
                Harmony.Patches.currentSlot = 0;
                Harmony.Patches.drafttimer = 30;
                script.SendEvent("Pick a Plan");
                script.SendEvent("Update");

                Harmony.Patches.ShowMsg(request.viewer, "{viewer} redrafted the rooms");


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
