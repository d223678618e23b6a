/*
 * Handles the six redraft effects. When a draft is open and no other room override is pending, it
 * stores the requested colour in the shared Harmony.Patches fields, sets the draft timer to 30,
 * and sends events to the picker state machine so it picks a plan again. Any unmet condition or
 * any exception returns Retry, so the request can be tried again later.
 */
using PriroTia.Harmony;
using ConnectorLib.JSON;
using HutongGames.PlayMaker;
using UnityEngine;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("redraft_red", "redraft_green", "redraft_blue", "redraft_purple", "redraft_yellow", "redraft_orange")]
    public class RedraftColor : Effect
    {
        public RedraftColor(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                // Retry until a draft is in progress and the previous redraft's timer has run down
                // to zero.
                if (Harmony.Patches.drafting == false || Harmony.Patches.drafttimer > 0)
                {
                    return EffectResponse.Retry(request.ID);
                }
                if (Harmony.Patches.roomover != "" || Harmony.Patches.roomcolor != "")
                {
                    return EffectResponse.Retry(request.ID);
                }
                // The colour is the text after the first underscore, so "redraft_blue" gives
                // "blue".
                string param = request.code.Split('_')[1];

                PlayMakerFSM script = PriroTiaMod.getScript("MASTER PICKER - OVERRIDE");
                FsmInt slot = PriroTiaMod.getVariableInt(script, "SLOT");
                if (slot == null)
                {
                    return EffectResponse.Retry(request.ID);
                }
                string s = "";
                Harmony.Patches.currentSlot = 0;
                Harmony.Patches.drafttimer = 30;
                // Setting roomcolor makes the check above retry any further redraft until
                // roomcolor is cleared again.
                Harmony.Patches.roomcolor = param;
                Harmony.Patches.coloronce = true;
                slot.Value = 1;
                script.SendEvent("Pick a Plan");
                script.SendEvent("Update");

                Harmony.Patches.ShowMsg(request.viewer, "{viewer} redrafted " + param + " rooms");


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
