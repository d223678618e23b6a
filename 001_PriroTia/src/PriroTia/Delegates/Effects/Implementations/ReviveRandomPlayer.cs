using ConnectorLib.JSON;
using PriroTia.Common;
using Photon.Pun;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("revive_random_player", 0, true)]
    public class ReviveRandomPlayer : Effect
    {
        private PriroTiaMod cd;

        public ReviveRandomPlayer(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
            cd = mod;
        }

        /// <summary>
        /// Picks one character at random among all that are dead or fully passed out, the local one
        /// included. It revives that character from this client through the character's own
        /// PhotonView.
        /// </summary>
        public override EffectResponse Start(EffectRequest request)
        {
            cd.Logger.LogInfo("[ReviveRandomPlayer] Starting revive random player effect");
            
            // Null entries are skipped so destroyed characters still listed are never chosen.
            var dead = Character.AllCharacters.Where(c => c != null && (c.data.dead || c.data.fullyPassedOut)).ToList();
            cd.Logger.LogInfo($"[ReviveRandomPlayer] Found {dead.Count} revivable players");

            if (dead.Count == 0)
            {
                cd.Logger.LogWarning("[ReviveRandomPlayer] No revivable players found");
                return EffectResponse.Failure(request.ID, "No revivable players found");
            }

            // Unity's integer Random.Range excludes the upper bound, so with 3 candidates the
            // index is 0, 1 or 2.
            var character = dead[Random.Range(0, dead.Count)];
            var pw = character.photonView;

            // Without a view there is nothing to send the revive RPC through.
            if (pw == null)
            {
                cd.Logger.LogError($"[ReviveRandomPlayer] Chosen player {character.name} has no PhotonView");
                return EffectResponse.Failure(request.ID, "Chosen player has no PhotonView");
            }

            // Log detailed player state information
            var playerDead = character.data.dead;
            // These values are only logged and never change which branch runs.
            var playerFullyPassedOut = character.data.fullyPassedOut;
            var playerPassedOut = character.data.passedOut;
            var isGhost = character.Ghost != null;
            var viewId = pw.ViewID;
            // A view with no owner is logged as owner -1.
            var ownerId = pw.Owner?.ActorNumber ?? -1;
            var isMine = pw.IsMine;

            cd.Logger.LogInfo($"[ReviveRandomPlayer] Chosen player: {character.name}");
            cd.Logger.LogInfo($"[ReviveRandomPlayer]   - dead: {playerDead}");
            cd.Logger.LogInfo($"[ReviveRandomPlayer]   - fullyPassedOut: {playerFullyPassedOut}");
            cd.Logger.LogInfo($"[ReviveRandomPlayer]   - passedOut: {playerPassedOut}");
            cd.Logger.LogInfo($"[ReviveRandomPlayer]   - isGhost: {isGhost}");
            cd.Logger.LogInfo($"[ReviveRandomPlayer]   - PhotonView ID: {viewId}");
            cd.Logger.LogInfo($"[ReviveRandomPlayer]   - Owner ID: {ownerId}");
            cd.Logger.LogInfo($"[ReviveRandomPlayer]   - IsMine: {isMine}");

            // Same precedence as the local revive: dead wins over fully passed out.
            if (character.data.dead)
            {
                cd.Logger.LogInfo("[ReviveRandomPlayer] Attempting to revive from dead state");
                
                // For dead players, follow the same pattern as the manual revive
                try
                {
                    // Status is cleared before the position is worked out. If the RPC then throws,
                    // the cleared status stays cleared.
                    character.refs.afflictions.ClearAllStatus(false);
                    cd.Logger.LogInfo("[ReviveRandomPlayer] Cleared all status effects");

                    // Get ghost position using the same logic as PlayerRevive
                    Vector3 ghostPosition;
                    var ghost = character.Ghost;
                    if (ghost != null)
                    {
                        // Try to get the best position from ghost's target player
                        if (ghost.m_target != null)
                        {
                            // Four units above the spectated player's head, as in the local
                            // revive.
                            ghostPosition = ghost.m_target.Head + Vector3.up * 4f; // Use target player's head + 4 up
                            cd.Logger.LogInfo($"[ReviveRandomPlayer] Using target player's head + 4 up for revive: {ghostPosition}");
                        }
                        else if (ghost.transform != null)
                        {
                            // If no target player, place at ground level below ghost
                            var ghostPos = ghost.transform.position;
                            // Casts up to 100 units below the ghost. Ground at y=20 gives y=24.
                            var hitGround = Physics.Raycast(ghostPos, Vector3.down, out var groundHit, 100f);
                            if (hitGround)
                            {
                                ghostPosition = groundHit.point + Vector3.up * 4f;
                                cd.Logger.LogInfo($"[ReviveRandomPlayer] Using ground level + 4 up below ghost: {ghostPosition} (ghost was at {ghostPos}, ground at {groundHit.point})");
                            }
                            else
                            {
                                // If no ground found, just lower by 10 and then up 4
                                ghostPosition = new Vector3(ghostPos.x, ghostPos.y - 10f, ghostPos.z) + Vector3.up * 4f;
                                cd.Logger.LogInfo($"[ReviveRandomPlayer] No ground found, using ghost position lowered + 4 up: {ghostPosition}");
                            }
                        }
                        else
                        {
                            ghostPosition = character.Head + Vector3.up * 4f;
                            cd.Logger.LogInfo($"[ReviveRandomPlayer] Ghost transform is null, using head position + 4 up: {ghostPosition}");
                        }
                    }
                    else
                    {
                        ghostPosition = character.Head + Vector3.up * 4f;
                        cd.Logger.LogInfo($"[ReviveRandomPlayer] Ghost is null, using head position + 4 up: {ghostPosition}");
                    }

                    // Sent through the chosen character's view, so it also reaches characters
                    // owned by other clients. RpcTarget.All has every client run it.
                    pw.RPC(
                        "RPCA_ReviveAtPosition",
                        RpcTarget.All,
                        new object[]
                        {
                            ghostPosition,
                            false,
                            -1
                        }
                    );
                    cd.Logger.LogInfo($"[ReviveRandomPlayer] Successfully sent RPCA_ReviveAtPosition RPC to player {character.name} at position {ghostPosition}");
                }
                catch (System.Exception ex)
                {
                    // An exception from clearing status or sending the RPC is logged with its
                    // stack trace and returned as a failure.
                    cd.Logger.LogError($"[ReviveRandomPlayer] RPC failed: {ex.Message}");
                    cd.Logger.LogError($"[ReviveRandomPlayer] Stack trace: {ex.StackTrace}");
                    return EffectResponse.Failure(request.ID, $"RPC failed: {ex.Message}");
                }
                return EffectResponse.Success(request.ID);
            }
            else if (character.data.fullyPassedOut)
            {
                cd.Logger.LogInfo("[ReviveRandomPlayer] Attempting to revive from fullyPassedOut state");
                
                // For passed out players, revive at current body location
                try
                {
                    character.refs.afflictions.ClearAllStatus(false);
                    cd.Logger.LogInfo("[ReviveRandomPlayer] Cleared all status effects");

                    // Revive slightly above the head
                    Vector3 revivePosition = character.Head + Vector3.up * 4f;
                    cd.Logger.LogInfo($"[ReviveRandomPlayer] Using head position + 4 up for revive: {revivePosition}");

                    pw.RPC(
                        "RPCA_ReviveAtPosition",
                        RpcTarget.All,
                        new object[]
                        {
                            revivePosition,
                            false,
                            -1
                        }
                    );
                    cd.Logger.LogInfo($"[ReviveRandomPlayer] Successfully sent RPCA_ReviveAtPosition RPC to player {character.name} at position {revivePosition}");
                }
                catch (System.Exception ex)
                {
                    cd.Logger.LogError($"[ReviveRandomPlayer] RPC failed: {ex.Message}");
                    cd.Logger.LogError($"[ReviveRandomPlayer] Stack trace: {ex.StackTrace}");
                    return EffectResponse.Failure(request.ID, $"RPC failed: {ex.Message}");
                }
                return EffectResponse.Success(request.ID);
            }

            // Not reached after the filter above, but keeps every path returning a response.
            cd.Logger.LogWarning($"[ReviveRandomPlayer] Player {character.name} is not dead or passed out");
            return EffectResponse.Failure(request.ID, "Player is not dead");
        }
    }
}
