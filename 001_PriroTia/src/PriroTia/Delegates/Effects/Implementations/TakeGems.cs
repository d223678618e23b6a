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
    /// Takes one gem from the HUD counter held in the GEMS FSM int.
    /// </summary>
    [Effect("takegems")]
    public class TakeGems : Effect
    {
        public TakeGems(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                FirstPersonController p = FirstPersonController.Active;
                // Retry until an active controller exists and the player can move.
                if (p == null || !p.CanMove)
                    return EffectResponse.Retry(request.ID);
                GameObject gameObject = GameObject.Find("/__SYSTEM/HUD/Gems");
                PlayMakerFSM component = gameObject.GetComponent<PlayMakerFSM>();
                var goldVar = component.FsmVariables.GetFsmInt("GEMS");
                if (goldVar == null)
                    return EffectResponse.Retry(request.ID);
                // With zero gems the request fails instead of waiting.
                if (goldVar.Value < 1)
                {
                    return EffectResponse.Failure(request.ID, "Not enough gems to take.");
                }

                // With at least one gem, subtracting one never goes below zero.
                int newgold = Math.Max(0, goldVar.Value - 1);
                goldVar.Value = newgold;
                // Set the label text to the new count so the HUD matches GEMS.
                GameObject gameObjectHp = GameObject.Find("/__SYSTEM/HUD/Gems/Gems Icon/Gem #");
                TextMeshPro hpCount = gameObjectHp.GetComponent<TextMeshPro>();
                hpCount.SetText(newgold.ToString());


                Harmony.Patches.ShowMsg(request.viewer, "{viewer} took a gem");

            }
            catch (Exception e)
            {
                // Find returns null for a missing HUD object, so the next call throws; the request
                // is logged and retried.
                PriroTiaMod.mls.LogError($"{e.Message}");
                return EffectResponse.Retry(request.ID);
            }

            return EffectResponse.Success(request.ID);

        }
    }

    /// <summary>
    /// Takes 5 gems. Any positive count passes the check, and the result is clamped at zero.
    /// </summary>
    [Effect("takegemsbig")]
    public class TakeGemsBig : Effect
    {
        public TakeGemsBig(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                FirstPersonController p = FirstPersonController.Active;
                if (p == null || !p.CanMove)
                    return EffectResponse.Retry(request.ID);
                GameObject gameObject = GameObject.Find("/__SYSTEM/HUD/Gems");
                PlayMakerFSM component = gameObject.GetComponent<PlayMakerFSM>();
                var goldVar = component.FsmVariables.GetFsmInt("GEMS");
                if (goldVar == null)
                    return EffectResponse.Retry(request.ID);
                if (goldVar.Value < 1)
                {
                    return EffectResponse.Failure(request.ID, "Not enough gems to take.");
                }

                // Clamp at zero: 4 gems minus 5 gives 0, not -1.
                int newgold = Math.Max(0, goldVar.Value - 5);
                goldVar.Value = newgold;
                GameObject gameObjectHp = GameObject.Find("/__SYSTEM/HUD/Gems/Gems Icon/Gem #");
                TextMeshPro hpCount = gameObjectHp.GetComponent<TextMeshPro>();
                hpCount.SetText(newgold.ToString());


                Harmony.Patches.ShowMsg(request.viewer, "{viewer} took 5 gems");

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
