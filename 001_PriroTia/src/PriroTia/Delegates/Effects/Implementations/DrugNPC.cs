using Il2CppScheduleOne.PlayerScripts.Health;
using Il2CppScheduleOne.PlayerScripts;
using ConnectorLib.JSON;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.DevUtilities;
using System.Linq;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    using PlayerHealth = Il2CppScheduleOne.PlayerScripts.Health.PlayerHealth;
    [Effect("drugNPC")]
    public class DrugNPC : Effect
    {
        public DrugNPC(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            var player = PriroTia.Harmony.PlayerPatch.PlayerReference.Instance;
            var health = player.GetComponentInChildren<PlayerHealth>();
            if (!health.IsAlive)
            {
                return EffectResponse.Failure(request.ID, "No valid NPC found.");
            }

            var npcManager = NetworkSingleton<NPCManager>.Instance;
            if (npcManager == null)
            {
                return EffectResponse.Failure(request.ID, "No valid NPC found.");
            }

            var npcs = NPCManager.NPCRegistry;
            if (npcs == null || npcs.Count == 0)
            {
                return EffectResponse.Failure(request.ID, "No valid NPC found.");
            }

            System.Collections.Generic.List<NPC> validNPCs = new System.Collections.Generic.List<NPC>();
            // Skip null entries, names containing "Clone" in any case, and objects inactive in the
            // hierarchy.
            foreach (var child in npcs)
            {
                if (child == null) continue;
                var obj = child;
                if (obj == null) continue;
                if (obj.name.Contains("Clone", System.StringComparison.OrdinalIgnoreCase)) continue;
                if (!obj.gameObject.activeInHierarchy) continue;
                validNPCs.Add(obj);
            }

            if (validNPCs.Count == 0)
            {
                return EffectResponse.Failure(request.ID, "No valid NPC found.");
            }

            Vector3 playerPos = player.transform.position;
            NPC closest = null;
            float closestDist = float.MaxValue;
            foreach (var n in validNPCs)
            {
                float d = Vector3.Distance(playerPos, n.transform.position);
                if (d < closestDist)
                {
                    closestDist = d;
                    closest = n;
                }
            }

            if (closest == null)
            {
                return EffectResponse.Failure(request.ID, "No valid NPC found.");
            }

            // Only an NPC closer than 2 units can be drugged. The strictly nearest one is picked,
            // and on a tie the earlier registry entry wins.
            if (closestDist >= 2.0f)
            {
                return EffectResponse.Failure(request.ID, "The closest NPC is too far away.");
            }

            // Get list of all available status names
            var statusNames = StatusFactory.StatusTypes.Keys.ToList();
            
            // Generate random number of drugs (1 to count of available drugs)
            // Random.Range is exclusive for max, so use count + 1 to include all values
            int numDrugsToApply = UnityEngine.Random.Range(1, statusNames.Count + 1);

            // Fisher-Yates shuffle the list to get random drugs without duplicates
            for (int i = 0; i < statusNames.Count; i++)
            {
                // Range(i, Count) includes i, so an entry can stay in place. Afterwards the first
                // numDrugsToApply entries form a random set with no repeats.
                int randomIndex = UnityEngine.Random.Range(i, statusNames.Count);
                var temp = statusNames[i];
                statusNames[i] = statusNames[randomIndex];
                statusNames[randomIndex] = temp;
            }

            // Apply N random drugs
            try
            {
                // An exception from one status skips the remaining ones, but Success is still
                // reported.
                for (int i = 0; i < numDrugsToApply; i++)
                {
                    var statusObj = StatusFactory.CreateStatus(statusNames[i]);
                    if (statusObj != null)
                    {
                        var applyMethod = statusObj.GetType().GetMethod("ApplyToNPC");
                        if (applyMethod != null)
                        {
                            applyMethod.Invoke(statusObj, new object[] { closest });
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                // Ignore reflection errors
            }

            BepinControl.StatusEffectSystem.CustomUIMessage($"Drugged {closest.name}!");

            return EffectResponse.Success(request.ID);
        }
    }
}
