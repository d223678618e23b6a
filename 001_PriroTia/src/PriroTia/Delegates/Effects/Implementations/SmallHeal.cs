using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Last.Battle;
using ConnectorLib.JSON;
using Last.Data.User;
using Last.Management;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Heals one slot, the whole party or one random member by a quarter of that member's max HP.
    /// </summary>
    [Effect("smallheal_1", "smallheal_2", "smallheal_3", "smallheal_4", "smallheal_5", "smallheal_all", "smallheal_random")]
    public class SmallHeal : Effect
    {
        public SmallHeal(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                if (!PriroTiaMod.BattleSubstateCheck())
                {
                    return EffectResponse.Retry(request.ID);
                }

                if (request.code.Split('_')[1] == "all")
                {
                    bool healed = false;
                    for (int id = 0; id < 4; id++)
                    {
                        Last.Data.User.OwnedCharacterData data = UserDataManager.Instance().GetMemberData(id);
                        if (data == null)
                        {
                            continue;
                        }
                        int max_hp = data.parameter.ConfirmedMaxHp();
                        // Integer division truncates: a max HP of 523 heals 130. A max HP below 4
                        // heals 0.
                        int heal = max_hp / 4;
                        bool KOd = PriroTiaMod.KOcheck(id);
                        // KO'd members are not healed. Bringing them back is left to the revive
                        // effect.
                        if (!KOd)
                        {
                            if (PriroTiaMod.changeHP(id, heal))
                                healed = true;
                        }
                    }
                    // Retry when no living member was changed, so the effect is not consumed.
                    if (!healed)
                    {
                        return EffectResponse.Retry(request.ID);
                    }
                    PriroTiaMod._msgs.Enqueue(request.viewer + " healed your team");
                }
                else if (request.code.Split('_')[1] == "random")
                {
                    bool heal_one = false;
                    int[] numbers = { 0, 1, 2, 3 };
                    List<int> rand_num = numbers.OrderBy(x => PriroTiaMod.rnd.Next()).ToList();
                    for (int i = 0; i < 4; i++)
                    {
                        Last.Data.User.OwnedCharacterData data = UserDataManager.Instance().GetMemberData(rand_num[i]);
                        if (data == null)
                        {
                            continue;
                        }
                        bool KOd = PriroTiaMod.KOcheck(rand_num[i]);
                        int max_hp = data.parameter.ConfirmedMaxHp();
                        int heal = max_hp / 4;
                        if (!KOd)
                        {
                            if (!heal_one)
                            {
                                // If changeHP fails for a member, the next living member in
                                // shuffled order is tried. Only one member is ever healed.
                                if (PriroTiaMod.changeHP(rand_num[i], heal))
                                {
                                    heal_one = true;
                                    PriroTiaMod._msgs.Enqueue(request.viewer + " healed " + data.Name);
                                }
                            }
                        }
                    }
                    if (!heal_one)
                    {
                        return EffectResponse.Retry(request.ID);
                    }
                }
                else
                {
                    // The slot in the code is 1-based: "smallheal_1" is member index 0.
                    Last.Data.User.OwnedCharacterData data = UserDataManager.Instance().GetMemberData(int.Parse(request.code.Split('_')[1]) - 1);
                    if (data == null)
                    {
                        return EffectResponse.Retry(request.ID);
                    }
                    int max_hp = data.parameter.ConfirmedMaxHp();
                    // Same value as max_hp / 4.
                    int heal = data.parameter.ConfirmedMaxHp() / 4;
                    if (PriroTiaMod.KOcheck(int.Parse(request.code.Split('_')[1]) - 1))
                    {
                        return EffectResponse.Retry(request.ID);
                    }
                    if (!PriroTiaMod.changeHP(int.Parse(request.code.Split('_')[1]) - 1, heal))
                    {
                        return EffectResponse.Retry(request.ID);
                    }
                    PriroTiaMod._msgs.Enqueue(request.viewer + " healed " + data.Name);
                }
                AudioManager.instance.PlaySe(204);
                return EffectResponse.Success(request.ID);
            }
            catch (Exception e)
            {
                PriroTiaMod.LogDebug($"effect error: {e}");
                return EffectResponse.Retry(request.ID);
            }
        }
    }
}
