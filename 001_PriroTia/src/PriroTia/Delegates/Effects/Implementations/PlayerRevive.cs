using ConnectorLib.JSON;
using PriroTia.Common;
using Photon.Pun;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("player_revive", 0, true)]
    public class PlayerRevive : Effect
    {
        private PriroTiaMod cc;

        public PlayerRevive(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
            cc = mod;
        }

        /// <summary>
        /// Revives only the local character. A dead character comes back near its ghost and a fully
        /// passed-out one above its own head. Any other state fails.
        /// </summary>
        public override EffectResponse Start(EffectRequest request)
        {
            var localCharacter = Character.localCharacter;

            if (!localCharacter)
            {
                return EffectResponse.Failure(request.ID, StandardErrors.DoesNotExist);
            }

            // Check if player is dead or passed out
            if (!localCharacter.data.fullyPassedOut && !localCharacter.data.dead)
            {
                return EffectResponse.Failure(request.ID, "Player is not dead");
            }

            // Dead is tested first, so a character flagged both dead and fully passed out takes
            // the ghost path.
            if (localCharacter.data.dead)
            {
                // For dead players, try to resurrect at ghost location
                Vector3 ghostPosition;
                var ghost = localCharacter.Ghost;
                if (ghost != null)
                {
                    // Try to get the best position from ghost's target player
                    if (ghost.m_target != null)
                    {
                        // Four units above the spectated player's head, so a head at y=100 gives
                        // y=104.
                        ghostPosition = ghost.m_target.Head + Vector3.up * 4f; // Use target player's head + 4 up
                    }
                    else if (ghost.transform != null)
                    {
                        // If no target player, place at ground level below ghost
                        var ghostPos = ghost.transform.position;
                        // The ray reaches at most 100 units below the ghost.
                        var hitGround = Physics.Raycast(ghostPos, Vector3.down, out var groundHit, 100f);
                        if (hitGround)
                        {
                            // Ground hit at y=20 gives a revive height of y=24.
                            ghostPosition = groundHit.point + Vector3.up * 4f;
                        }
                        else
                        {
                            // If no ground found, just lower by 10 and then up 4
                            ghostPosition = new Vector3(ghostPos.x, ghostPos.y - 10f, ghostPos.z) + Vector3.up * 4f;
                        }
                    }
                    else
                    {
                        ghostPosition = localCharacter.Head + Vector3.up * 4f;
                    }
                }
                else
                {
                    ghostPosition = localCharacter.Head + Vector3.up * 4f;
                }

                // Afflictions are cleared locally before the revive RPC goes out.
                localCharacter.refs.afflictions.ClearAllStatus(false);
                // RpcTarget.All makes every client, this one included, run the revive on this
                // character's view. The false and -1 are passed through unchanged.
                localCharacter.photonView.RPC(
                    "RPCA_ReviveAtPosition",
                    RpcTarget.All,
                    new object[]
                    {
                        ghostPosition,
                        false,
                        -1
                    }
                );
                return EffectResponse.Success(request.ID);
            }
            else if (localCharacter.data.fullyPassedOut)
            {
                // For passed out players, revive at current body location
                Vector3 revivePosition = localCharacter.Head + Vector3.up * 4f;

                cc.Logger.LogInfo($"[RevivePlayer] Reviving from fullyPassedOut at position: {revivePosition}");

                localCharacter.refs.afflictions.ClearAllStatus(false);
                localCharacter.photonView.RPC(
                    "RPCA_ReviveAtPosition",
                    RpcTarget.All,
                    new object[]
                    {
                        revivePosition,
                        false,
                        -1
                    }
                );
                return EffectResponse.Success(request.ID);
            }

            // Not reached after the checks above, but keeps every path returning a response.
            return EffectResponse.Failure(request.ID, "Player is not dead");
        }
    }
}
