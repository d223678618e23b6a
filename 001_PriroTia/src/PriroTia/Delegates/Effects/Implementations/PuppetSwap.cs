using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ConnectorLib.JSON;
using PriroTia.Network;
using Mimic.Actors;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [EffectAttribute("puppetSwap", 0f)]
    public partial class PuppetSwap : Effect
    {
        /// <summary>
        /// Only Stop writes this here, resetting it to null, so a value held lasts for one run of
        /// the effect.
        /// </summary>
        private ProtoActor swappedPuppet;

        public PuppetSwap(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        /// <summary>
        /// A missing or dead player gets Retry, not Failure. A client picks the puppet from its own
        /// game data and sends only its ActorID to the host. The host runs the swap directly.
        /// </summary>
        public override EffectResponse Start(EffectRequest request)
        {
            // CRITICAL: Validate player exists and is alive
            ProtoActor localPlayer = GameHelpers.GetLocalPlayer();
            if (localPlayer == null || localPlayer.dead)
            {
                return EffectResponse.Retry(request.ID);
            }

            // Client-Host Communication Pattern: PuppetSwap modifies game state, so must be host-authoritative
            if (!GameHelpers.IsHost())
            {
                // Client - use shared pattern to send request to host
                return ProcessPuppetSwapAsClient(request);
            }
            else
            {
                // Host - execute the effect directly
                return ProcessPuppetSwapAsHost(request);
            }
        }

        /// <summary>
        /// Process PuppetSwap as client by finding matching puppet using local game data, then sending puppet actorID to host
        /// </summary>
        private EffectResponse ProcessPuppetSwapAsClient(EffectRequest request)
        {
            try
            {
                // On client: Get local TPP player and find matching puppet using game data (not Unity physics)
                ProtoActor localPlayer = GameHelpers.GetLocalPlayer();
                if (localPlayer == null || localPlayer.dead)
                {
                    return EffectResponse.Retry(request.ID);
                }

                // Find matching puppet on client using playerMasterID
                ProtoActor matchingPuppet = FindMatchingPuppet(localPlayer);
                // Finding no puppet is reported as Failure rather than Retry. Only the ActorID
                // slot of the tuple below carries data; position and rotation are sent as zero.
                if (matchingPuppet == null)
                {
                    Mod.Logger.Msg("PuppetSwap: No matching puppet found on client");
                    return EffectResponse.Failure(request.ID);
                }

                // Use shared pattern for client-host communication
                // Send puppet actorID to host, which will call ProcessPuppetSwapAsHost with that puppet
                return ClientHostCommunication.HandleClientHostTeleportRequest(
                    request,
                    "puppetSwap",
                    ProcessPuppetSwapAsHost,
                    (Vector3.zero, 0f, matchingPuppet.ActorID));
            }
            catch (Exception ex)
            {
                Mod.Logger.Error($"PuppetSwap client error: {ex}");
                return EffectResponse.Failure(request.ID);
            }
        }

        /// <summary>
        /// Find matching puppet on client using playerMasterID. Also tries TPP puppetname as fallback.
        /// </summary>
        private ProtoActor FindMatchingPuppet(ProtoActor localPlayer)
        {
            // Never throws. Any error, or no candidate, returns null.
            try
            {
                int playerMasterID = localPlayer.playerMasterID;
                // A master ID of zero or below counts as missing, so no search is made.
                if (playerMasterID <= 0)
                {
                    Mod.Logger.Error("PuppetSwap: Player master ID is invalid");
                    return null;
                }

                // Get TPP player's puppetname from game data as another fallback
                string tppPuppetName = null;
                // This lookup is optional. If any step is missing or throws, tppPuppetName stays
                // null and matching uses only the master ID and the generic puppet name. A failure
                // here is a warning and does not stop the search.
                try
                {
                    Hub hub = GameHelpers.GetHub();
                    if (hub != null)
                    {
                        // dataman is non-public on Hub, so it is read through reflection.
                        PropertyInfo datamanProp = typeof(Hub).GetProperty("dataman", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (datamanProp != null)
                        {
                            object data = datamanProp.GetValue(hub);
                            if (data != null)
                            {
                                PropertyInfo excelDataManagerProp = data.GetType().GetProperty("ExcelDataManager", BindingFlags.Public | BindingFlags.Instance);
                                if (excelDataManagerProp != null)
                                {
                                    object excelDataManager = excelDataManagerProp.GetValue(data);
                                    if (excelDataManager != null)
                                    {
                                        MethodInfo getPlayerInfoMethod = excelDataManager.GetType().GetMethod("GetPlayerInfo", new[] { typeof(int) });
                                        if (getPlayerInfoMethod != null)
                                        {
                                            object playerInfo = getPlayerInfoMethod.Invoke(excelDataManager, new object[] { playerMasterID });
                                            if (playerInfo != null)
                                            {
                                                PropertyInfo tppPuppetNameProp = playerInfo.GetType().GetProperty("TppPuppetName", BindingFlags.Public | BindingFlags.Instance);
                                                if (tppPuppetNameProp != null)
                                                {
                                                    tppPuppetName = tppPuppetNameProp.GetValue(playerInfo) as string;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Mod.Logger.Warning($"PuppetSwap: Could not get TPP puppet name: {ex.Message}");
                }

                // Find all ProtoActors that are puppets (not players)
                ProtoActor[] allActors = UnityEngine.Object.FindObjectsOfType<ProtoActor>();
                // Actor IDs of all players are collected so that no player actor is picked as a
                // puppet, even one sharing the master ID.
                HashSet<int> playerActorIds = GameHelpers.GetAllPlayers()
                    .Where(player => player != null)
                    .Select(player => player.ActorID)
                    .ToHashSet();

                // Get TPP position for distance checks
                Vector3 localPlayerPosition = localPlayer.transform.position;

                // Find puppets that match - prioritize playerMasterID match, then puppetname match
                List<ProtoActor> matchingPuppets = allActors
                    .Where(p => p != null && p != localPlayer &&
                                !playerActorIds.Contains(p.ActorID) && // Exclude player actors
                                !p.dead && p.gameObject.activeInHierarchy &&
                                Vector3.Distance(localPlayerPosition, p.transform.position) <= 75f && // Reasonable distance
                                (p.playerMasterID == playerMasterID || // Primary: playerMasterID match
                                 (!string.IsNullOrEmpty(tppPuppetName) && !string.IsNullOrEmpty(p.puppetName) && p.puppetName == tppPuppetName) || // Fallback: TPP puppetname match
                                 (!string.IsNullOrEmpty(p.puppetName) && p.puppetName == "prefab_MimicPuppet"))) // Fallback: common puppet name
                    .OrderBy(p => p.playerMasterID == playerMasterID ? 0 :
                                  (!string.IsNullOrEmpty(tppPuppetName) && p.puppetName == tppPuppetName) ? 1 : 2) // Master ID match first, then TPP puppetname
                    .ThenBy(p => Vector3.Distance(localPlayerPosition, p.transform.position)) // Closest first
                    .ToList();

                // The list is sorted by match kind, then distance, so index 0 is the best candidate;
                // one at exactly 75 units still counts. Any puppet named prefab_MimicPuppet qualifies
                // whatever its master ID, but ranks below a master ID or TPP puppetname match.
                Mod.Logger.Msg($"PuppetSwap: Found {matchingPuppets.Count} puppets matching (playerMasterID: {playerMasterID}, TPP puppetName: '{tppPuppetName}') out of {allActors.Length} total actors");
                
                // Return best match
                return matchingPuppets.Count > 0 ? matchingPuppets[0] : null;
            }
            catch (Exception ex)
            {
                Mod.Logger.Error($"PuppetSwap FindMatchingPuppet error: {ex}");
                return null;
            }
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            swappedPuppet = null;
            return EffectResponse.Finished(request.ID);
        }
    }
}
