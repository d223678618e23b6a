using ConnectorLib.JSON;
using PriroTia.Harmony;
using HutongGames.PlayMaker;
using System;
using TMPro;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Adds 5 gold and shows a notice naming the viewer.
    /// </summary>
    [Effect("addcoins")]
    public class AddCoins : Effect
    {
        public AddCoins(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override ConnectorLib.JSON.EffectResponse Start(ConnectorLib.JSON.EffectRequest request)
        {
            try
            {
                UnityStandardAssets.Characters.FirstPerson.FirstPersonController instance = UnityStandardAssets.Characters.FirstPerson.FirstPersonController.Active;
                // Answers Retry rather than failure while there is no active first-person
                // controller or it cannot move, so the request can be tried again later.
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
                    var newValue = coinsTick.Value += 5;
                    coinsTick.Value = newValue;
                    // The HUD number is set from the same sum, so the shown count matches the FSM
                    // variable.
                    var tmp = GameObject.Find("/__SYSTEM/HUD/Gold/Gold Icon/Gold #").GetComponent<TextMeshPro>();
                    tmp.SetText(newValue.ToString(), true);
                }
                PriroTia.Harmony.Patches.ShowMsg(request.viewer, "{viewer} gave you 5 coins");
            }
            catch(Exception ex)
            {
                // Any exception is logged and answered with Retry. That includes a HUD object
                // missing from the scene, which makes GetComponent run on null.
                PriroTiaMod.mls.LogError($"{ex.Message}");
                return EffectResponse.Retry(request.ID, null);
            }
            
            return EffectResponse.Success(request.ID, null);
        }
    }
}
