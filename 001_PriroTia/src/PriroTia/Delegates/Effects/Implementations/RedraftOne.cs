using PriroTia.Harmony;
using ConnectorLib.JSON;
using HutongGames.PlayMaker;
using UnityEngine;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("redraft_1", "redraft_2", "redraft_3")]
    public class RedraftOne : Effect
    {
        public RedraftOne(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                // Retried until a draft is active and drafttimer has returned to zero.
                if (Harmony.Patches.drafting == false || Harmony.Patches.drafttimer > 0)
                {
                    return EffectResponse.Retry(request.ID);
                }

                PlayMakerFSM script = PriroTiaMod.getScript("MASTER PICKER - OVERRIDE");
                string s = "Pick a Plan";
                // The slot number is the part after the underscore.
                string param = request.code.Split('_')[1];
                FsmInt slot = PriroTiaMod.getVariableInt(script, "SLOT");
                if (slot == null)
                {
                    return EffectResponse.Retry(request.ID);
                }
                slot.Value = 1;

                // drafttimer 30 makes other redraft effects retry until it is zero again.
                Harmony.Patches.currentSlot = 0;
                Harmony.Patches.drafttimer = 30;

                // The 1-based slot in the code maps to the 0-based slotlock, e.g. "redraft_3"
                // gives 2. Any other value leaves slotlock unchanged.
                switch (param)
                {
                    case "1":
                        Harmony.Patches.slotlock = 0;
                        break;
                    case "2":
                        Harmony.Patches.slotlock = 1;
                        break;
                    case "3":
                        Harmony.Patches.slotlock = 2;
                        break;
                }
                // SLOT, currentSlot, drafttimer and slotlock are all set before "Pick a Plan", then
                // "Update", is sent.
                script.SendEvent(s);
                script.SendEvent("Update");

                Harmony.Patches.ShowMsg(request.viewer, "{viewer} redrafted a room");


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
