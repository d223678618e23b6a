/*
 * Temporarily lets the player change equipment anywhere by setting the game's static
 * CheatManager.CanChangeEquipsAnywhere flag in Start and clearing it in Stop.
 */
using System;
using ConnectorLib.JSON;
using GlobalEnums;
using HutongGames.PlayMaker;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("equipany", 10f, true)]
public class EquipAnywhere : Effect
{
    public EquipAnywhere(PriroTiaMod mod, NetworkClient client) : base(mod, client) 
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            // If the flag is already on, the request is retried later instead of applied, so two
            // of these effects never overlap on the one shared flag.
            if (CheatManager.CanChangeEquipsAnywhere)
                return EffectResponse.Retry(request.ID);
        
            CheatManager.CanChangeEquipsAnywhere = true;
            PriroTiaMod.ShowMsg(request.viewer, $"<color=#90EE90>{{viewer}}</color> <color=#FFFFFF>enabled</color> <color=#FFD93D>equip anywhere</color>!", "");
            return EffectResponse.Success(request.ID);
        }
        catch (Exception ex)
        {
            PriroTiaMod.LogDebug($"Equip anywhere error: {ex}");
            return EffectResponse.Retry(request.ID);
        }
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        try
        {
            // The flag is cleared unconditionally, and Stop reports finished even if this throws.
            CheatManager.CanChangeEquipsAnywhere = false;
            PriroTiaMod.ShowMsg(request.viewer, $"<color=#FFD93D>Equip anywhere</color> <color=#FFFFFF>was</color> <color=#FF4500>disabled</color>!", "");
        }
        catch (Exception ex)
        {
            PriroTiaMod.LogDebug($"Equip anywhere effect stop error: {ex}");
        }
        return EffectResponse.Finished(request.ID);
    }
}
