using PriroTia.Harmony;
using ConnectorLib.JSON;
using HutongGames.PlayMaker;
using TMPro;
using UnityEngine;
using UnityStandardAssets.Characters.FirstPerson;
using System;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("addkeysbig")]
    public class AddKeysBig : Effect
    {
        public AddKeysBig(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                FirstPersonController firstPersonController = FirstPersonController.Active;

                // Same gate as the single key: with no active controller, or one that cannot move,
                // the request is retried rather than failed.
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
                // checked turns overflow into an exception, caught below and answered with a
                // retry, so KEYS is never written.
                int increase = checked(key.Value + 5);
                key.Value = increase;

                // Change Key count text
                TextMeshPro text = GameObject.Find("/__SYSTEM/HUD/Keys/Keys Icon/Key #").GetComponent<TextMeshPro>();
                text.SetText(increase.ToString());

                Harmony.Patches.ShowMsg(request.viewer, "{viewer} gave you 5 keys");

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
