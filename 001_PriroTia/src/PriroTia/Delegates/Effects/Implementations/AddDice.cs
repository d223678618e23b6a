using ConnectorLib.JSON;
using PriroTia.Harmony;
using HutongGames.PlayMaker;
using System;
using TMPro;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Adds one die to the BONES counter and shows a notice naming the viewer.
    /// </summary>
    [Effect("adddice")]
    public class AddDice : Effect
    {
        public AddDice(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override ConnectorLib.JSON.EffectResponse Start(ConnectorLib.JSON.EffectRequest request)
        {
            try
            {
                UnityStandardAssets.Characters.FirstPerson.FirstPersonController instance = UnityStandardAssets.Characters.FirstPerson.FirstPersonController.Active;
                // Answers Retry while there is no active controller or it cannot move, so the
                // request can be tried again later.
                if (instance == null || !instance.CanMove)
                    return EffectResponse.Retry(request.ID, null);

                PlayMakerFSM dice = GameObject.Find("/__SYSTEM/HUD/Bones").GetComponent<PlayMakerFSM>();
                FsmInt coinsTick = dice.FsmVariables.GetFsmInt("BONES");
                if (coinsTick == null)
                    return EffectResponse.Retry(request.ID, null);
                else
                {
                    // The compound assignment already stores the sum. The next line writes the
                    // same value again.
                    var newValue = coinsTick.Value += 1;
                    coinsTick.Value = newValue;
                    // The HUD text is set from the same sum, keeping the shown count equal to
                    // BONES.
                    var tmp = GameObject.Find("/__SYSTEM/HUD/Bones/Bones Icon/Bone #").GetComponent<TextMeshPro>();
                    tmp.SetText(newValue.ToString(), true);
                }
                PriroTia.Harmony.Patches.ShowMsg(request.viewer, "{viewer} gave you a die");
            }
            catch(Exception ex)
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
