using ConnectorLib.JSON;
using PriroTia.Common;
using System;
using PriroTia.Harmony;
using BepInEx;
using BepInEx.Core.Logging.Interpolation;
using System.Security.Policy;
using UnityStandardAssets.Characters.FirstPerson;
using UnityEngine;
using TMPro;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Takes 5 coins from the HUD gold counter.
    /// </summary>
    [Effect("takecoins")]
    public class TakeCoins : Effect
    {
        public TakeCoins(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                FirstPersonController p = FirstPersonController.Active;
                // Retry while there is no active controller or the player can't move, so the
                // effect waits instead of failing.
                if (p == null || !p.CanMove)
                    return EffectResponse.Retry(request.ID);
                GameObject gameObject = GameObject.Find("/__SYSTEM/HUD/Gold");
                PlayMakerFSM component = gameObject.GetComponent<PlayMakerFSM>();
                // The FSM int GOLD holds the count; the HUD text label is set separately below.
                var goldVar = component.FsmVariables.GetFsmInt("GOLD");
                if (goldVar == null)
                    return EffectResponse.Retry(request.ID);
                // Zero coins fails outright instead of retrying. Any positive count is accepted,
                // even one below the amount taken.
                if (goldVar.Value < 1)
                {
                    return EffectResponse.Failure(request.ID, "Not enough coins to take.");
                }

                // Clamp at zero: 3 coins minus 5 gives 0, not -2.
                int newgold = Math.Max(0, goldVar.Value - 5);
                goldVar.Value = newgold;
                // Write the new value into the label so the count on screen matches GOLD.
                GameObject gameObjectHp = GameObject.Find("/__SYSTEM/HUD/Gold/Gold Icon/Gold #");
                TextMeshPro hpCount = gameObjectHp.GetComponent<TextMeshPro>();
                hpCount.SetText(newgold.ToString());

                
                Harmony.Patches.ShowMsg(request.viewer, "{viewer} took 5 coins");

            }
            catch (Exception e)
            {
                // If a HUD object is missing, Find returns null, the next call throws, and the
                // request is logged and retried.
                PriroTiaMod.mls.LogError($"{e.Message}");
                return EffectResponse.Retry(request.ID);
            }

            return EffectResponse.Success(request.ID);

        }
    }

    /// <summary>
    /// Same as TakeCoins but takes 25 coins; 10 coins becomes 0.
    /// </summary>
    [Effect("takecoinsbig")]
    public class TakeCoinsBig : Effect
    {
        public TakeCoinsBig(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                FirstPersonController p = FirstPersonController.Active;
                if (p == null || !p.CanMove)
                    return EffectResponse.Retry(request.ID);
                GameObject gameObject = GameObject.Find("/__SYSTEM/HUD/Gold");
                PlayMakerFSM component = gameObject.GetComponent<PlayMakerFSM>();
                var goldVar = component.FsmVariables.GetFsmInt("GOLD");
                if (goldVar == null)
                    return EffectResponse.Retry(request.ID);
                if (goldVar.Value < 1)
                {
                    return EffectResponse.Failure(request.ID, "Not enough coins to take.");
                }

                int newgold = Math.Max(0, goldVar.Value - 25);
                goldVar.Value = newgold;
                GameObject gameObjectHp = GameObject.Find("/__SYSTEM/HUD/Gold/Gold Icon/Gold #");
                TextMeshPro hpCount = gameObjectHp.GetComponent<TextMeshPro>();
                hpCount.SetText(newgold.ToString());


                Harmony.Patches.ShowMsg(request.viewer, "{viewer} took 25 coins");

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
