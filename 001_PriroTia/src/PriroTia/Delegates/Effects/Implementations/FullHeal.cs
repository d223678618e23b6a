using ConnectorLib.JSON;
using PriroTia.Common;
using Last.Data.User;
using Last.Management;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect(new[] { "fullheal_1", "fullheal_2", "fullheal_3", "fullheal_4", "fullheal_5", "fullheal_all", "fullheal_random" })]

    public class FullHeal : Effect
    {
        #region Constructors

        /// <summary>
        /// Constructor to inherit variables and functions from the main Mod class
        /// </summary>
        /// <param name="mod">Parent PriroTia Mod class</param>
        /// <param name="client">Network client for PriroTia services</param>
        public FullHeal(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }
        #endregion

        #region Methods

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                if (!PriroTiaMod.BattleSubstateCheck())
                {
                    return EffectResponse.Retry(request.ID, null);
                }


                // Takes the text after the first underscore, so "fullheal_3" gives "3" and
                // "fullheal_random" gives "random".
                string type = request.code.Split('_')[1];
                int index = 0;

                if (type == "all")
                {
                    // This branch ignores setHP's result and always reports success, even if every
                    // slot is empty or KO'd.
                    for (index = 0; index < 4; index++)
                    {
                        OwnedCharacterData data = UserDataManager.Instance().GetMemberData(index);
                        if (data == null)
                        { continue; }

                        bool isdead = PriroTiaMod.KOcheck(index);
                        if (!isdead)
                        {
                            int hp = data.parameter.ConfirmedMaxHp();
                            PriroTiaMod.setHP(index, hp);
                        }
                    }
                    PriroTiaMod._msgs.Enqueue(request.viewer + " fully healed your team");
                }

                else if (type == "random")
                {
                    //randomize team order
                    bool consumed = false;
                    int[] array = new int[] { 0, 1, 2, 3 };
                    // Sorting by a random key shuffles the four slot numbers, so each slot has an
                    // equal chance of being tried first.
                    List<int> randomIndices = array.OrderBy(x => PriroTiaMod.rnd.Next()).ToList();

                    for (int i = 0; i < 4; i++)
                    {
                        OwnedCharacterData data = UserDataManager.Instance().GetMemberData(randomIndices[i]);
                        if (data == null)
                        { continue; }

                        bool isdead = PriroTiaMod.KOcheck(randomIndices[i]);
                        int hp = data.parameter.ConfirmedMaxHp();
                        if (!isdead)
                        {
                            // Only the first successful heal counts. If setHP fails for one
                            // member, the next living member in the shuffled order is tried.
                            if (consumed == false)
                            {
                                if (PriroTiaMod.setHP(randomIndices[i], hp))
                                {
                                    consumed = true;
                                    PriroTiaMod._msgs.Enqueue(request.viewer + " fully healed " + data.Name);
                                }
                            }
                        }
                    }

                    // Retries when no living member could be healed, so the viewer is not charged
                    // for nothing.
                    if (!consumed)
                        return EffectResponse.Retry(request.ID, null);
                }
                else
                {
                    // Codes are 1-based and member slots are 0-based, so "3" selects slot 2.
                    // Non-numeric text throws here and ends up as a retry.
                    index = int.Parse(type) - 1;
                    OwnedCharacterData data = UserDataManager.Instance().GetMemberData(index);
                    if (data == null)
                        return EffectResponse.Retry(request.ID, null);

                    bool isdead = PriroTiaMod.KOcheck(index);
                    if (isdead)
                        return EffectResponse.Retry(request.ID, null);

                    int hp = data.parameter.ConfirmedMaxHp();
                    if (!PriroTiaMod.setHP(index, hp))
                        return EffectResponse.Retry(request.ID, null);
                    PriroTiaMod._msgs.Enqueue(request.viewer + " fully healed " + data.Name);
                }
                // Reached only after a heal went through, because every retry path returns before
                // this.
                Il2CppSystem.SingletonMonoBehaviour<AudioManager>.instance.PlaySe(276, 0f, 0f, 0f);
                return EffectResponse.Success(request.ID, null);
            }
            catch (Exception ex)
            {
                // Any exception is logged and retried instead of failed.
                PriroTiaMod.LogDebug($"effect error: {ex}");
                return EffectResponse.Retry(request.ID, null);
            }

        }
        #endregion
    }
}
