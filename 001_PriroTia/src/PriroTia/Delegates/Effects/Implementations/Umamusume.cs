using System.Linq;
using System.Collections.Generic;
using Last.Battle;
using Last.Data.User;
using Last.Defaine;
using Last.Management;

namespace PriroTia.Delegates.Effects.Implementations;

/// <summary>
/// Clears a fixed set of conditions. With "_all" it clears every party slot; with "_random" it
/// clears the first eligible member in a shuffled order. The text after the underscore picks the
/// mode.
/// </summary>
[EffectAttribute("statusremoveall_all", "statusremoveall_random")]
public class StatusRemoveAll : Effect
{
    public StatusRemoveAll(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            BattlePlugManager bpm = BattlePlugManager.instance;
            bool actionTaken = false;
            ConditionType[] conditionList = { ConditionType.POISON, ConditionType.BURN, ConditionType.SHORT_UNIT_IM_HEAL,
                                              ConditionType.SLEEP, ConditionType.STRIKE_BACK, ConditionType.NORMALITY_COUNT,
                                              ConditionType.COUNTDOWN_GAUGE_00, ConditionType.DRAIN};
            // Outside battle these numeric ids go to Character.RemoveCondition, while in battle
            // the ConditionType values above are used.
            int[] intConditionList = { 10, 9, 7, 16, 6, 410, 12, 8 };
            // Checked first, so a failing check changes nothing and the request is retried.
            if (!PriroTiaMod.BattleSubstateCheck())
            {
                return EffectResponse.Retry(request.ID);
            }

            // A code with any other suffix touches nothing, leaving actionTaken false, so the
            // request is retried.
            if (request.code.Split('_')[1] == "all")
            {
                // Party slots are 0 to 3. Empty slots (null member) and members for whom KOcheck
                // is true are skipped.
                for (int slot = 0; slot < 4; slot++)
                {
                    OwnedCharacterData member = UserDataManager.Instance().GetMemberData(slot);

                    if (member == null) continue;

                    bool isDown = PriroTiaMod.KOcheck(slot);

                    if (isDown == false)
                    {
                        if (bpm.IsBattle())
                        {
                            Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<BattlePlayerData> battleChars = BattlePlugManager.instance.GetPlayerUnits();
                            foreach (var item in battleChars)
                            {
                                OwnedCharacterData memberData = item.GetOwnedCharacterData();
                                // Battle units are matched to the slot by corpsIndex. Only
                                // conditions the unit currently has are removed.
                                if (item.corpsIndex == slot)
                                {
                                    foreach (var condition in conditionList)
                                    {
                                        if (item.BattleUnitDataInfo.GetConditionType().Contains(condition))
                                        {
                                            bpm.BattleConditionController.InterruptRemoveCondition(item, condition);
                                            actionTaken = true;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Outside battle every id is removed without a check, so any eligible
                            // member counts as an action even if it had no condition.
                            foreach (int condition in intConditionList)
                            {
                                Character.RemoveCondition(member.Id, condition, null);
                                actionTaken = true;
                            }
                        }


                    }

                }
                if (actionTaken)
                    PriroTiaMod._msgs.Enqueue($"{request.viewer} removed your team's statuses");
            }
            else if (request.code.Split('_')[1] == "random")
            {
                
                int[] intList = { 0, 1, 2, 3 };
                // Random sort keys shuffle slots 0 to 3, so the target is the first non-null,
                // non-KO member in that order.
                List<int> shuffledSlots = intList.OrderBy(x => PriroTiaMod.rnd.Next()).ToList();

                for (int slot = 0; slot < 4; slot++)
                {
                    OwnedCharacterData member = UserDataManager.Instance().GetMemberData(shuffledSlots[slot]);

                    if (member == null) continue;

                    bool isDown = PriroTiaMod.KOcheck(shuffledSlots[slot]);

                    if (isDown == false)
                    {
                        // Once one member has been acted on, the remaining shuffled members are
                        // passed over.
                        if (!actionTaken)
                        { 
                            if(bpm.IsBattle())
                            {
                                Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<BattlePlayerData> battleChars = BattlePlugManager.instance.GetPlayerUnits();
                                foreach (var item in battleChars)
                                {
                                    var memberData = item.GetOwnedCharacterData();
                                    if (item.corpsIndex == shuffledSlots[slot])
                                    {
                                        foreach (var condition in conditionList)
                                        {
                                            // In battle actionTaken is set only when the member
                                            // has a listed condition. A member with none leaves it
                                            // false, so the next shuffled member is tried.
                                            if (item.BattleUnitDataInfo.GetConditionType().Contains(condition))
                                            {
                                                bpm.BattleConditionController.InterruptRemoveCondition(item, condition);
                                                actionTaken = true;
                                            }
                                        }
                                        if (actionTaken)
                                            PriroTiaMod._msgs.Enqueue($"{request.viewer} removed {memberData.Name}'s statuses");
                                    }
                                }
                            }
                            else
                            {
                                foreach (int condition in intConditionList)
                                {
                                    Character.RemoveCondition(member.Id, condition, null);
                                    actionTaken = true;
                                }
                                PriroTiaMod._msgs.Enqueue($"{request.viewer} removed {member.Name}'s statuses");
                            }
                            

                            

                            
                        }
                        
                    }
                }
                
                
            }

            // When nothing was removed the request is retried, and the sound plays only on
            // success.
            if(!actionTaken)
            {
                return EffectResponse.Retry(request.ID);
            }
            AudioManager.instance.PlaySe(931);
            return EffectResponse.Success(request.ID);
        }
        catch (Exception ex)
        {
            PriroTiaMod.LogDebug($"effect error: {ex}");
            return EffectResponse.Retry(request.ID);
        }
    }
}

/// <summary>
/// Same flow as StatusRemoveAll, but it removes only poison.
/// </summary>
[EffectAttribute("statusremovepoison_all", "statusremovepoison_random")]
public class StatusRemovePoison : Effect
{
    public StatusRemovePoison(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            BattlePlugManager bpm = BattlePlugManager.instance;
            bool actionTaken = false;
            ConditionType poisonCondition = ConditionType.POISON;

            if (!PriroTiaMod.BattleSubstateCheck())
            {
                return EffectResponse.Retry(request.ID);
            }

            if (request.code.Split('_')[1] == "all")
            {
                for (int slot = 0; slot < 4; slot++)
                {
                    OwnedCharacterData member = UserDataManager.Instance().GetMemberData(slot);

                    if (member == null) continue;

                    bool isDown = PriroTiaMod.KOcheck(slot);

                    if (isDown == false)
                    {
                        if (bpm.IsBattle())
                        {
                            Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<BattlePlayerData> battleChars = BattlePlugManager.instance.GetPlayerUnits();
                            foreach (var item in battleChars)
                            {
                                var memberData = item.GetOwnedCharacterData();
                                if (item.corpsIndex == slot)
                                {
                                    if (item.BattleUnitDataInfo.GetConditionType().Contains(poisonCondition))
                                    {
                                        bpm.BattleConditionController.InterruptRemoveCondition(item, poisonCondition);
                                        actionTaken = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Outside battle the removal runs without a check and counts as an
                            // action for each eligible member.
                            Character.RemoveCondition(member.Id, 10, null);
                            actionTaken = true;
                        }
                    }

                }
                if (actionTaken)
                    PriroTiaMod._msgs.Enqueue($"{request.viewer} removed your team's poison");
            }
            else if (request.code.Split('_')[1] == "random")
            {

                int[] intList = { 0, 1, 2, 3 };
                List<int> shuffledSlots = intList.OrderBy(x => PriroTiaMod.rnd.Next()).ToList();

                for (int slot = 0; slot < 4; slot++)
                {
                    OwnedCharacterData member = UserDataManager.Instance().GetMemberData(shuffledSlots[slot]);

                    if (member == null) continue;

                    bool isDown = PriroTiaMod.KOcheck(shuffledSlots[slot]);

                    if (isDown == false)
                    {
                        if (!actionTaken)
                        {
                            if (bpm.IsBattle())
                            {
                                Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<BattlePlayerData> battleChars = BattlePlugManager.instance.GetPlayerUnits();
                                foreach (var item in battleChars)
                                {
                                    var memberData = item.GetOwnedCharacterData();
                                    if (item.corpsIndex == shuffledSlots[slot])
                                    {
                                        // In battle the random pick counts only if the member has
                                        // poison; otherwise the next shuffled member is tried.
                                        if (item.BattleUnitDataInfo.GetConditionType().Contains(poisonCondition))
                                        {
                                            bpm.BattleConditionController.InterruptRemoveCondition(item, poisonCondition);
                                            actionTaken = true;
                                            PriroTiaMod._msgs.Enqueue($"{request.viewer} removed {memberData.Name}'s poison");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                Character.RemoveCondition(member.Id, 10, null);
                                actionTaken = true;
                                PriroTiaMod._msgs.Enqueue($"{request.viewer} removed {member.Name}'s poison");
                            }
                        }

                    }
                }


            }

            if (!actionTaken)
            {
                return EffectResponse.Retry(request.ID);
            }

            AudioManager.instance.PlaySe(168);
            return EffectResponse.Success(request.ID);
        }
        catch (Exception ex)
        {
            PriroTiaMod.LogDebug($"effect error: {ex}");
            return EffectResponse.Retry(request.ID);
        }
    }
}

/// <summary>
/// The code suffix is the amount taken: "takegil_100" takes 100 and "takegil_1000" takes 1000.
/// </summary>
[EffectAttribute("takegil_100", "takegil_1000")]
public class TakeGil : Effect
{
    public TakeGil(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            if (!PriroTiaMod.BattleSubstateCheck())
            {
                return EffectResponse.Retry(request.ID);
            }
            // With no gil the request is retried rather than taking from an empty purse.
            if (UserDataManager.instance.OwendGil <= 0)
            {
                return EffectResponse.Retry(request.ID);

            }
            // A non-numeric suffix makes int.Parse throw, which the catch turns into Retry.
            int takeNum = int.Parse(request.code.Split('_')[1]);
            int calc = UserDataManager.instance.OwendGil - takeNum;
            // Clamped at zero, so 250 gil minus 1000 leaves 0, not -750. The message still reports
            // the full takeNum.
            UserDataManager.instance.OwendGil = (calc < 0) ? 0 : calc;
            PriroTiaMod._msgs.Enqueue($"{request.viewer} took {takeNum.ToString()} gil");
            AudioManager.instance.PlaySe(4);
            return EffectResponse.Success(request.ID);
        }
        catch (Exception ex)
        {
            PriroTiaMod.LogDebug($"effect error: {ex}");
            return EffectResponse.Retry(request.ID);
        }
    }
}
