using PriroTia.Harmony;
using ConnectorLib.JSON;
using HutongGames.PlayMaker;
using TMPro;
using UnityEngine;
using UnityStandardAssets.Characters.FirstPerson;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("addkeys")]
    public class AddKeys : Effect
    {
        public AddKeys(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                FirstPersonController firstPersonController = FirstPersonController.Active;

                // Keys are only granted while a first-person controller exists and can move;
                // otherwise the request is retried later instead of failing.
                if (firstPersonController == null || !firstPersonController.CanMove)
                {
                    return EffectResponse.Retry(request.ID);
                }

                // Increase key count
                PlayMakerFSM script = GameObject.Find("/__SYSTEM/HUD/Keys").GetComponent<PlayMakerFSM>();
                FsmInt key = script.FsmVariables.GetFsmInt("KEYS");
                if (key == null)
                {
                    return EffectResponse.Retry(request.ID);
                }
                // checked makes overflow throw, so the catch logs it and retries while KEYS is
                // left unchanged.
                int increase = checked(key.Value + 1);
                key.Value = increase;

                // Change Key count text
                TextMeshPro text = GameObject.Find("/__SYSTEM/HUD/Keys/Keys Icon/Key #").GetComponent<TextMeshPro>();
                text.SetText(increase.ToString());

                Harmony.Patches.ShowMsg(request.viewer, "{viewer} gave you a key");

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
