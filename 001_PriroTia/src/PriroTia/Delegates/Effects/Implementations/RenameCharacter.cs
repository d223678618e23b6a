using System;
using ConnectorLib.JSON;
using System.Collections.Concurrent;
using UnityEngine;
using Last.Management;
using Last.Battle;
using Last.Data;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Last.Data.User;
using static Last.Management.OwnedCharacterClient;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// "rename_n" renames party slot n-1 to the viewer's name.
    /// </summary>
    [Effect(new string[] { "rename_1", "rename_2", "rename_3", "rename_4" })]
    public class RenameCharacter : Effect
    {
        public RenameCharacter(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                if (!PriroTiaMod.BattleSubstateCheck())
                {
                    return EffectResponse.Retry(request.ID);
                }

                // "rename_2" gives 2, which becomes slot 1 below.
                int charIndex = Int32.Parse(request.code.Split('_')[1]);

                var ownerCharacterClient = new OwnedCharacterClient();

                OwnedCharacterData charData = UserDataManager.Instance().GetMemberData(charIndex - 1);
                // An empty slot is retried.
                if (charData == null)
                {
                    return EffectResponse.Retry(request.ID);
                }

                // The old name is read before UpdateName so the message can show both names.
                string oldName = charData.Name;
                ownerCharacterClient.UpdateName(charData.Id, request.viewer);

                PriroTiaMod._msgs.Enqueue("Renamed " + oldName + " to " + request.viewer);

                AudioManager.instance.PlaySe(12, 0f, 0f, 0f);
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
