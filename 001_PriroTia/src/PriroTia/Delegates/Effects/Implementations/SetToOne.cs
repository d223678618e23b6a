using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Last.Battle;
using ConnectorLib.JSON;
using Last.Management;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// One class serves the per-slot, whole-party and random codes. The text after '_' selects the
    /// mode.
    /// </summary>
    [Effect("settoone_1", "settoone_2", "settoone_3", "settoone_4", "settoone_5", "settoone_all", "settoone_random")]
    public class SetToOne : Effect
    {
        public SetToOne(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                if (!PriroTiaMod.BattleSubstateCheck())
                {
                    return EffectResponse.Retry(request.ID);
                }

                // For "settoone_3" the suffix is "3". Any suffix other than "all", "random" or a
                // number makes int.Parse throw, which the catch turns into Retry.
                if (request.code.Split('_')[1] == "all")
                {
                    bool set_to_one = false;
                    // KO'd and empty slots are skipped. The effect counts as done if at least one
                    // living member's HP was set.
                    for (int id = 0; id < 4; id++)
                    {
                        Last.Data.User.OwnedCharacterData data = UserDataManager.Instance().GetMemberData(id);
                        if (data == null)
                        {
                            continue;
                        }
                        bool KOd = PriroTiaMod.KOcheck(id);
                        if (!KOd)
                        {
                            if (PriroTiaMod.setHP(id, 1))
                                set_to_one = true;
                        }
                    }
                    // No member changed, so Retry keeps the request from being reported as a
                    // success.
                    if (!set_to_one)
                    {
                        return EffectResponse.Retry(request.ID);
                    }
                    PriroTiaMod._msgs.Enqueue(request.viewer + " set your team's hp to 1");
                }
                else if (request.code.Split('_')[1] == "random")
                {
                    bool set_to_one = false;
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
                        if (!KOd)
                        {
                            // Only the first living member in shuffled order is set to 1.
                            if (!set_to_one)
                            {
                                // If setHP fails for the chosen member, the whole request retries
                                // instead of moving on to the next member.
                                if (!PriroTiaMod.setHP(rand_num[i], 1))
                                {
                                    return EffectResponse.Retry(request.ID);
                                }
                                set_to_one = true;
                                PriroTiaMod._msgs.Enqueue(request.viewer + " set " + data.Name + "'s hp to 1");
                            }
                        }
                    }
                    if (!set_to_one)
                    {
                        return EffectResponse.Retry(request.ID);
                    }
                }
                else
                {
                    // The slot in the code is 1-based: "settoone_1" maps to member index 0.
                    Last.Data.User.OwnedCharacterData data = UserDataManager.Instance().GetMemberData(int.Parse(request.code.Split('_')[1]) - 1);
                    if (data == null)
                    {
                        return EffectResponse.Retry(request.ID);
                    }
                    bool KOd = PriroTiaMod.KOcheck(int.Parse(request.code.Split('_')[1]) - 1);
                    // A KO'd target is retried rather than given HP.
                    if (KOd)
                    {
                        return EffectResponse.Retry(request.ID);
                    }
                    if (!PriroTiaMod.setHP(int.Parse(request.code.Split('_')[1]) - 1, 1))
                    {
                        return EffectResponse.Retry(request.ID);
                    }
                    PriroTiaMod._msgs.Enqueue(request.viewer + " set " + data.Name + "'s hp to 1");
                }
                AudioManager.instance.PlaySe(412);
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
