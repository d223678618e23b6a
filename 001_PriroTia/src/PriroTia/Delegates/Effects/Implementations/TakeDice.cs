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
    /// Takes one die from the HUD counter, which is stored in the BONES FSM int.
    /// </summary>
    [Effect("takedice")]
    public class TakeDice : Effect
    {
        public TakeDice(PriroTiaMod mod, NetworkClient client) : base(mod, client)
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
                GameObject gameObject = GameObject.Find("/__SYSTEM/HUD/Bones");
                PlayMakerFSM component = gameObject.GetComponent<PlayMakerFSM>();
                var goldVar = component.FsmVariables.GetFsmInt("BONES");
                if (goldVar == null)
                    return EffectResponse.Retry(request.ID);
                // With no dice the request fails instead of retrying.
                if (goldVar.Value < 1)
                {
                    return EffectResponse.Failure(request.ID, "Not enough dice to take.");
                }

                // One die taken from 1 leaves 0; the clamp only matters for the larger amount.
                int newgold = Math.Max(0, goldVar.Value - 1);
                goldVar.Value = newgold;
                // Write the new count into the TextMeshPro label so the HUD shows it.
                GameObject gameObjectHp = GameObject.Find("/__SYSTEM/HUD/Bones/Bones Icon/Bone #");
                TextMeshPro hpCount = gameObjectHp.GetComponent<TextMeshPro>();
                hpCount.SetText(newgold.ToString());


                Harmony.Patches.ShowMsg(request.viewer, "{viewer} took a die");

            }
            catch (Exception e)
            {
                // A missing HUD object or component throws; it is logged and the request retried.
                PriroTiaMod.mls.LogError($"{e.Message}");
                return EffectResponse.Retry(request.ID);
            }

            return EffectResponse.Success(request.ID);

        }
    }

    /// <summary>
    /// Takes 5 dice. Any positive count is accepted, and the result is clamped at zero, so 2 dice
    /// becomes 0.
    /// </summary>
    [Effect("takedicebig")]
    public class TakeDiceBig : Effect
    {
        public TakeDiceBig(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                FirstPersonController p = FirstPersonController.Active;
                if (p == null || !p.CanMove)
                    return EffectResponse.Retry(request.ID);
                GameObject gameObject = GameObject.Find("/__SYSTEM/HUD/Bones");
                PlayMakerFSM component = gameObject.GetComponent<PlayMakerFSM>();
                var goldVar = component.FsmVariables.GetFsmInt("BONES");
                if (goldVar == null)
                    return EffectResponse.Retry(request.ID);
                if (goldVar.Value < 1)
                {
                    return EffectResponse.Failure(request.ID, "Not enough dice to take.");
                }

                // Clamp at zero: 2 minus 5 gives 0, not -3.
                int newgold = Math.Max(0, goldVar.Value - 5);
                goldVar.Value = newgold;
                GameObject gameObjectHp = GameObject.Find("/__SYSTEM/HUD/Bones/Bones Icon/Bone #");
                TextMeshPro hpCount = gameObjectHp.GetComponent<TextMeshPro>();
                hpCount.SetText(newgold.ToString());


                Harmony.Patches.ShowMsg(request.viewer, "{viewer} took 5 dice");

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
