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
    /// Damages one slot, the whole party or one random member for a fifth of that member's max HP.
    /// </summary>
    [Effect("smalldamage_1", "smalldamage_2", "smalldamage_3", "smalldamage_4", "smalldamage_5", "smalldamage_all", "smalldamage_random")]
    public class SmallDamage : Effect
    {
        public SmallDamage(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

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
                    bool damaged = false;
                    for (int id = 0; id < 4; id++)
                    {
                        Last.Data.User.OwnedCharacterData data = UserDataManager.Instance().GetMemberData(id);
                        if (data == null)
                        {
                            continue;
                        }
                        int max_hp = data.parameter.ConfirmedMaxHp();
                        // Integer division truncates: a max HP of 523 gives 104 damage. A max HP
                        // below 5 gives 0.
                        int dmg = max_hp / 5;
                        bool KOd = PriroTiaMod.KOcheck(id);
                        if (!KOd)
                        {
                            // changeHP takes a signed amount, and the negated value makes this
                            // damage.
                            if (PriroTiaMod.changeHP(id, 0 - dmg))
                                damaged = true;
                        }
                    }
                    // Retry when no living member was changed, so the effect is not consumed on an
                    // empty or fully KO'd party.
                    if (!damaged)
                    {
                        return EffectResponse.Retry(request.ID);
                    }
                    PriroTiaMod._msgs.Enqueue(request.viewer + " damaged your team");
                }
                else if (request.code.Split('_')[1] == "random")
                {
                    bool dmg_one = false;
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
                        int dmg = max_hp / 5;
                        if (!KOd)
                        {
                            if (!dmg_one)
                            {
                                // If changeHP fails for a member, the next living member in
                                // shuffled order is tried. Only one member is ever damaged.
                                if (PriroTiaMod.changeHP(rand_num[i], 0 - dmg))
                                {
                                    dmg_one = true;
                                    PriroTiaMod._msgs.Enqueue(request.viewer + " damaged " + data.Name);
                                }
                            }
                        }
                    }
                    if (!dmg_one)
                    {
                        return EffectResponse.Retry(request.ID);
                    }
                }
                else
                {
                    // The slot in the code is 1-based: "smalldamage_1" is member index 0.
                    Last.Data.User.OwnedCharacterData data = UserDataManager.Instance().GetMemberData(int.Parse(request.code.Split('_')[1]) - 1);
                    if (data == null)
                    {
                        return EffectResponse.Retry(request.ID);
                    }
                    int max_hp = data.parameter.ConfirmedMaxHp();
                    int dmg = max_hp / 5;
                    // A KO'd target is retried, not damaged.
                    if (PriroTiaMod.KOcheck(int.Parse(request.code.Split('_')[1]) - 1))
                    {
                        return EffectResponse.Retry(request.ID);
                    }
                    if (!PriroTiaMod.changeHP(int.Parse(request.code.Split('_')[1]) - 1, 0 - dmg))
                    {
                        return EffectResponse.Retry(request.ID);
                    }
                    PriroTiaMod._msgs.Enqueue(request.viewer + " damaged " + data.Name);
                }
                AudioManager.instance.PlaySe(37);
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
