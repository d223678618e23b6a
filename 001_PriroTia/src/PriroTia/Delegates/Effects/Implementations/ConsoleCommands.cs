using ConnectorLib.JSON;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.PlayerScripts.Health;
using Il2CppScheduleOne.Vehicles;
using Il2CppSystem.Collections.Generic;
using BepinControl;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    using PlayerHealth = Il2CppScheduleOne.PlayerScripts.Health.PlayerHealth;
    /// <summary>
    /// Each code is "command_arg". The text before the first underscore picks the command and the
    /// text after it is the single argument. For example, "setTime_0700" gives command "setTime"
    /// and arg "0700".
    /// </summary>
    [Effect("spawnVehicle_shitbox", "spawnVehicle_veeper", "spawnVehicle_bruiser", "spawnVehicle_dinkler",
        "spawnVehicle_hounddog", "spawnVehicle_cheetah",
        "clearWanted", "lowerWanted", "raiseWanted",
        "setTime_0700", "setTime_1200", "setTime_2000",
        "setLawIntensity_0", "setLawIntensity_10",
        "teleport_rv", "teleport_townhall", "teleport_motel", "teleport_barn", "teleport_docks", "teleport_laundromat", "teleport_postoffice", "teleport_bungalow"
    )]
    public class ConsoleCommands : Effect
    {
        public ConsoleCommands(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            var parts = request.code.Split('_');
            string command = parts.Length > 0 ? parts[0] : request.code;
            // With no underscore, arg is empty and is still passed to Execute as a one-element
            // list.
            string arg = parts.Length > 1 ? parts[1] : string.Empty;

            var player = PriroTia.Harmony.PlayerPatch.PlayerReference.Instance;
            var health = player.GetComponentInChildren<PlayerHealth>();
            if (!health.IsAlive)
            {
                return EffectResponse.Failure(request.ID, "Unable to trigger while player is dead.");
            }

            // These are substring checks. "teleport" matches every teleport code, "Time" matches
            // setTime, and "spawnVehicle" matches the spawn codes.
            if (command.Contains("teleport") && player.CurrentVehicle != null)
            {
                return EffectResponse.Failure(request.ID, "Unable to teleport while player is in a vehicle.");
            }

            // Time changes run only on the host. A non-host refreshes effects through
            // GameStateManager and then fails.
            if (command.Contains("Time"))
            {
                if (!player.IsHost)
                {
                    GameStateManager.UpdateEffects();
                }

                if (!player.IsHost)
                {
                    return EffectResponse.Failure(request.ID, "Can only adjust time on the host.");
                }
            }

            if (command.Contains("spawnVehicle"))
            {
                bool validLocation = false;
                // Cast downward for up to two units, starting one unit above the player. The nearest
                // hit not under the player's transform decides the result. Only objects whose name
                // contains Main, Sidewalk, Concrete, Roof or Road allow a spawn.
                Vector3 origin = player.transform.position + Vector3.up;
                Vector3 direction = Vector3.down;
                float maxDistance = 2f;
                var hits = Physics.RaycastAll(origin, direction, maxDistance);
                float closestDistance = float.MaxValue;
                foreach (var hit in hits)
                {
                    if (!hit.collider.transform.IsChildOf(player.transform) && hit.distance < closestDistance)
                    {
                        closestDistance = hit.distance;
                        string name = hit.collider.gameObject.name;
                        // Only the nearest non-player collider counts, even if its name does not
                        // match, so a matching surface further along the ray never counts.
                        validLocation = name.Contains("Main") || name.Contains("Sidewalk") || name.Contains("Concrete") || name.Contains("Roof") || name.Contains("Road");
                    }
                }

                if (!validLocation)
                {
                    // Retry rather than Failure, because the player may move onto a road later.
                    return EffectResponse.Retry(request.ID, "Can only spawn while the player is on the road/sidewalk.");
                }

                if (!player.IsHost)
                {
                    GameStateManager.UpdateEffects();
                }

                if (!player.IsHost)
                {
                    return EffectResponse.Failure(request.ID, "Can only spawn cars on the host player.");
                }
            }

            // Wanted level checks
            if (command == "lowerWanted" || command == "raiseWanted" || command == "clearWanted")
            {
                // The pursuit level is compared by its enum name. Clear and lower need a level
                // other than None, and raise needs a level below Lethal.
                var pursuitLevel = player.CrimeData.CurrentPursuitLevel.ToString();
                if (pursuitLevel == "None" && (command == "lowerWanted" || command == "clearWanted"))
                {
                    return EffectResponse.Failure(request.ID, "Player is not currently wanted.");
                }
            }

            // Wanted level checks
            if (command == "lowerWanted" || command == "raiseWanted")
            {
                var pursuitLevel = player.CrimeData.CurrentPursuitLevel.ToString();
                if (pursuitLevel == "Lethal" && command == "raiseWanted")
                {
                    return EffectResponse.Failure(request.ID, "Player is at highest wanted level.");
                }

            }

            // Dispatch the command
            if (!string.IsNullOrEmpty(command))
            {
                // The command object is built by name and its Execute(List<string>) is called by
                // reflection. An unknown command or a missing method does nothing, and Success is
                // still reported.
                object commandObj = CommandFactory.CreateCommand(command);
                if (commandObj != null)
                {
                    var execMethod = commandObj.GetType().GetMethod("Execute", new System.Type[] { typeof(List<string>) });
                    if (execMethod != null)
                    {
                        var args = new List<string>();
                        if (arg != null) args.Add(arg);
                        execMethod.Invoke(commandObj, new object[] { args });
                    }
                }
            }

            // Update UI messages for specific commands
            if (command == "lowerWanted" || command == "raiseWanted" || command == "clearWanted")
            {
                StatusEffectSystem.CustomUIMessage((command == "lowerWanted" ? "Lowered" : (command == "raiseWanted" ? "Raised" : "Cleared")) + " wanted level!");
            }
            else if (command.Contains("spawnVehicle"))
            {
                StatusEffectSystem.CustomUIMessage($"Spawned {arg}!");
            }
            else if (command.Contains("Time"))
            {
                // Any arg other than 0700 or 1200 is shown as Dusk.
                string timeName = arg == "0700" ? "Dawn" : (arg == "1200" ? "Noon" : "Dusk");
                StatusEffectSystem.CustomUIMessage($"Set time to {timeName}");
            }

            return EffectResponse.Success(request.ID);
        }
    }
}
