using Il2CppFishNet;
using Il2CppInterop.Runtime;
using Il2CppScheduleOne.Console;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.PlayerScripts.Health;
using Il2CppSystem.Collections.Generic;
using static PriroTia.Harmony.PlayerPatch;
using EffectRequest = ConnectorLib.JSON.EffectRequest;
using EffectResponse = ConnectorLib.JSON.EffectResponse;

namespace PriroTia.Delegates.Effects.Implementations
{
    using Player = Il2CppScheduleOne.PlayerScripts.Player;
    using PlayerHealth = Il2CppScheduleOne.PlayerScripts.Health.PlayerHealth;
    using PlayerInventory = Il2CppScheduleOne.PlayerScripts.PlayerInventory;
    [EffectAttribute(new string[6]
        {
        "giveCash_100",
        "giveCash_1000",
        "giveCash_10000",
        "takeCash_100",
        "takeCash_1000",
        "takeCash_10000"
    })]
    public class UpdateCash : Effect
    {
        public UpdateCash(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }
        public override EffectResponse Start(EffectRequest request)
        {
            Player player = PlayerReference.Instance;

            if(!player.GetComponentInChildren<PlayerHealth>().IsAlive)
                return EffectResponse.Failure(request.ID, "Unable to give/take cash when the player is dead.");

            PlayerInventory inventory = player.GetComponentInChildren<PlayerInventory>();
            // A code such as "takeCash_1000" gives "1000". A code with no underscore gives an
            // empty string.
            string amount = request.code.Split('_').Length > 1 ? request.code.Split('_')[1] : string.Empty;
            
            if (amount == null)
                return EffectResponse.Failure(request.ID, "Invalid cash amount.");
            
            if (request.code.Contains("takeCash"))
            {
                // The sign is carried in the argument, so ChangeCashCommand receives "-1000" for a
                // take.
                amount = "-" + amount;

                // A take is refused when current cash is below the amount. For example, 600
                // against takeCash_1000 fails and leaves the cash untouched.
                if (inventory.cashSlot.ItemInstance.Quantity < -int.Parse(amount))
                    return EffectResponse.Failure(request.ID, "Not enough cash to take.");
            }

            List<string> args = new List<string>();

            args.Add(amount);

            // The command object is allocated directly as an IL2CPP object and wrapped, then
            // executed with the single amount argument.
            new ChangeCashCommand(IL2CPP.il2cpp_object_new(Il2CppClassPointerStore<ChangeCashCommand>.NativeClassPtr)).Execute(args);

            return EffectResponse.Success(request.ID);
        }
    }
}
