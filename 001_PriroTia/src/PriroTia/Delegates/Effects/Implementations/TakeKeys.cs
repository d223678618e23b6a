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
    /// Takes one key from the HUD counter held in the KEYS FSM int.
    /// </summary>
    [Effect("takekeys")]
    public class TakeKeys : Effect
    {
        public TakeKeys(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                FirstPersonController p = FirstPersonController.Active;
                // Retry while no controller is active or the player can't move.
                if (p == null || !p.CanMove)
                    return EffectResponse.Retry(request.ID);
                GameObject gameObject = GameObject.Find("/__SYSTEM/HUD/Keys");
                PlayMakerFSM component = gameObject.GetComponent<PlayMakerFSM>();
                var goldVar = component.FsmVariables.GetFsmInt("KEYS");
                if (goldVar == null)
                    return EffectResponse.Retry(request.ID);
                // With zero keys the request fails instead of retrying.
                if (goldVar.Value < 1)
                {
                    return EffectResponse.Failure(request.ID, "Not enough keys to take.");
                }

                // With at least one key present, the result is never below zero.
                int newgold = Math.Max(0, goldVar.Value - 1);
                goldVar.Value = newgold;
                // Write the new count into the label so the HUD shows the change.
                GameObject gameObjectHp = GameObject.Find("/__SYSTEM/HUD/Keys/Keys Icon/Key #");
                TextMeshPro hpCount = gameObjectHp.GetComponent<TextMeshPro>();
                hpCount.SetText(newgold.ToString());


                Harmony.Patches.ShowMsg(request.viewer, "{viewer} took a key");

            }
            catch (Exception e)
            {
                // A missing HUD object makes the next call throw; the request is logged and
                // retried.
                PriroTiaMod.mls.LogError($"{e.Message}");
                return EffectResponse.Retry(request.ID);
            }

            return EffectResponse.Success(request.ID);

        }
    }

    /// <summary>
    /// Takes 5 keys. Any positive count is accepted; the result is clamped at zero.
    /// </summary>
    [Effect("takekeysbig")]
    public class TakeKeysBig : Effect
    {
        public TakeKeysBig(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                FirstPersonController p = FirstPersonController.Active;
                if (p == null || !p.CanMove)
                    return EffectResponse.Retry(request.ID);
                GameObject gameObject = GameObject.Find("/__SYSTEM/HUD/Keys");
                PlayMakerFSM component = gameObject.GetComponent<PlayMakerFSM>();
                var goldVar = component.FsmVariables.GetFsmInt("KEYS");
                if (goldVar == null)
                    return EffectResponse.Retry(request.ID);
                if (goldVar.Value < 1)
                {
                    return EffectResponse.Failure(request.ID, "Not enough keys to take.");
                }

                // Clamp at zero: 3 keys minus 5 gives 0, not -2.
                int newgold = Math.Max(0, goldVar.Value - 5);
                goldVar.Value = newgold;
                GameObject gameObjectHp = GameObject.Find("/__SYSTEM/HUD/Keys/Keys Icon/Key #");
                TextMeshPro hpCount = gameObjectHp.GetComponent<TextMeshPro>();
                hpCount.SetText(newgold.ToString());


                Harmony.Patches.ShowMsg(request.viewer, "{viewer} took 5 keys");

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
