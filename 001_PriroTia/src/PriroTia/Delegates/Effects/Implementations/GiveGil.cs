using System;
using System.Collections.Generic;
using ConnectorLib.JSON;
using System.Collections.Concurrent;
using UnityEngine;
using Last.Management;

using Last.Battle;
using Last.Defaine;
using Last.Entity.Field;
using Last.Map;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// The amount is read from the code's suffix, so every listed code must end in "_" and a whole
    /// number.
    /// </summary>
    [Effect(new string[] { "givegil_100", "givegil_1000" })]
    public class GiveGil : Effect
    {

        public GiveGil(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                if (!PriroTiaMod.BattleSubstateCheck())
                {
                    return EffectResponse.Retry(request.ID);
                }

                // "givegil_1000" splits into ["givegil", "1000"], which gives 1000.
                int anum = Int32.Parse(request.code.Split('_')[1]);

                UserDataManager.instance.OwendGil += anum;

                PriroTiaMod._msgs.Enqueue(request.viewer + " gave you " + anum.ToString() + " gil");
                AudioManager.instance.PlaySe(910, 0f, 0f, 0f);
                return EffectResponse.Success(request.ID);

            }
            catch (Exception e)
            {
                // Any exception, including a failed parse, becomes a retry rather than a failure.
                PriroTiaMod.LogDebug($"effect error: {e}");
                return EffectResponse.Retry(request.ID);
            }
        }
    }
}
