using ConnectorLib.JSON;
using PriroTia.Harmony;
using HutongGames.PlayMaker;
using System;
using TMPro;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Adds 25 gold and shows a notice naming the viewer.
    /// </summary>
    [Effect("addcoinsbig")]
    public class AddCoinsBig : Effect
    {
        public AddCoinsBig(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override ConnectorLib.JSON.EffectResponse Start(ConnectorLib.JSON.EffectRequest request)
        {
            try
            {
                UnityStandardAssets.Characters.FirstPerson.FirstPersonController instance = UnityStandardAssets.Characters.FirstPerson.FirstPersonController.Active;
                // Answers Retry while there is no active controller or it cannot move, so the
                // request is not reported as failed.
                if (instance == null || !instance.CanMove)
                    return EffectResponse.Retry(request.ID, null);

                PlayMakerFSM coins = GameObject.Find("/__SYSTEM/HUD/Gold").GetComponent<PlayMakerFSM>();
                FsmInt coinsTick = coins.FsmVariables.GetFsmInt("GOLD");
                if (coinsTick == null)
                    return EffectResponse.Retry(request.ID, null);
                else
                {
                    // The compound assignment already stores the sum. The next line writes the
                    // same value again.
                    var newValue = coinsTick.Value += 25;
                    coinsTick.Value = newValue;
                    // The HUD text is set from the same sum, keeping the display in step with the
                    // GOLD variable.
                    var tmp = GameObject.Find("/__SYSTEM/HUD/Gold/Gold Icon/Gold #").GetComponent<TextMeshPro>();
                    tmp.SetText(newValue.ToString(), true);
                }
                PriroTia.Harmony.Patches.ShowMsg(request.viewer, "{viewer} gave you 25 coins");
            }
            catch (Exception ex)
            {
                // Exceptions, such as a missing HUD object, are logged and answered with Retry
                // instead of failure.
                PriroTiaMod.mls.LogError($"{ex.Message}");
                return EffectResponse.Retry(request.ID, null);
            }

            return EffectResponse.Success(request.ID, null);
        }
    }
}
