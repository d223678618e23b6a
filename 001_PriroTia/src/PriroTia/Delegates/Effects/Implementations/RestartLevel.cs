using ConnectorLib.JSON;
using System;
using System.Linq;
using Il2CppScheduleOne.PlayerScripts.Health;
using PriroTia.Delegates;
using PriroTia.Delegates.Effects;

using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using PriroTia.Harmony;
namespace PriroTia.Delegates.Effects.Implementations
{
    using Player = Il2CppScheduleOne.PlayerScripts.Player;
    using PlayerHealth = Il2CppScheduleOne.PlayerScripts.Health.PlayerHealth;
    [Effect("level_restart")]
    public class RestartLevel : Effect
    {
        public RestartLevel(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
            
        }
        public override EffectResponse Start(EffectRequest request)
        {
            PriroTiaMod.mls.LogInfo("Passing out?");
            Player player = PlayerPatch.PlayerReference.Instance;
            PlayerHealth m_PlayerHealth = new();

            // Find all NPCs in the scene
            var npcs = UnityEngine.Object.FindObjectsOfType<NPC>();

            // Find a specific NPC by name
            var npc = npcs.FirstOrDefault(n => n.name == "YourNPCName");

            // Check if the NPC exists
            if (npc != null)
            {
                // Send a text message via the NPC
                npc.SendTextMessage("Hello Customer!");
                PriroTiaMod.mls.LogInfo("Message sent via NPC.");
            }
            else
            {
                // Reached when no NPC in the scene has this exact name, including when the scene
                // holds no NPCs at all.
                PriroTiaMod.mls.LogWarning("NPC not found!");
            }

            // Success is returned whether or not the NPC was found, so this effect never reports a
            // failure back to the requester.
            return EffectResponse.Success(request.ID);
        }
    }
}
