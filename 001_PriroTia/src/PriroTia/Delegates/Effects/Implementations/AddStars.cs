using PriroTia.Harmony;
using ConnectorLib.JSON;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityStandardAssets.Characters.FirstPerson;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("addstars")]
    public class AddStars : Effect
    {
        public AddStars(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                FirstPersonController firstPersonController = FirstPersonController.Active;

                if (firstPersonController == null || !firstPersonController.CanMove)
                {
                    return EffectResponse.Retry(request.ID);
                }

                // These calls only dump the named scripts; the star total is read from the
                // Observatory clone below.
                PriroTiaMod.dumpScript("OBSERVATORY");
                PriroTiaMod.dumpScript("LAB Experiments");
                PriroTiaMod.dumpScript("Observatory(Clone)001");

                // StarTotal lives on the "Observatory(Clone)001" FSM; if the variable is not found
                // the request is retried.
                PlayMakerFSM script = PriroTiaMod.getScript("Observatory(Clone)001");
                FsmInt star = PriroTiaMod.getVariableInt(script, "StarTotal");
                if (star == null)
                {
                    return EffectResponse.Retry(request.ID);
                }
                // checked throws on overflow, so the catch retries and the total stays as it was.
                star.value = checked(star.value + 1);

                Harmony.Patches.ShowMsg(request.viewer, "{viewer} gave you 1 star");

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
