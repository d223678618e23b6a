using System;
using ConnectorLib.JSON;
using PriroTia.Harmony;
using PriroTia.Network;
using Mimic;
using Mimic.Actors;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [EffectAttribute("randomTeleport")]
    public partial class RandomTeleport : Effect
    {
        public RandomTeleport(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        /// <summary>
        /// The host teleports directly. A client picks the target from its own data and sends the
        /// position with the current yaw.
        /// </summary>
        public override EffectResponse Start(EffectRequest request)
        {
            // CRITICAL: Validate player exists and is alive
            ProtoActor localPlayer = GameHelpers.GetLocalPlayer();
            if (localPlayer == null || localPlayer.dead)
            {
                return EffectResponse.Retry(request.ID);
            }

            // Client-Host Communication Pattern: RandomTeleport modifies position, so must be host-authoritative
            if (!GameHelpers.IsHost())
            {
                // Client - get available teleporter position
                System.Collections.Generic.List<Vector3> teleporters = GameHelpers.GetTeleporterPositions(GameHelpers.IsIndoor(localPlayer));
                
                // The actor ID slot is null because no puppet is involved.
                Vector3 clientTargetPosition;
                // With no teleporters, each of X and Z shifts by up to 10 and Y stays the same.
                // For example, (5,0,5) with offsets (-3,7) gives (2,0,12).
                if (teleporters == null || teleporters.Count == 0)
                {
                    // Fallback to random position near player if no teleporters found
                    Vector3 currentPosition = localPlayer.transform.position;
                    var randomOffset = new Vector3(
                        UnityEngine.Random.Range(-10f, 10f),
                        0f,
                        UnityEngine.Random.Range(-10f, 10f)
                    );
                    clientTargetPosition = currentPosition + randomOffset;
                }
                else
                {
                    // Select random teleporter from client data
                    int randomIndex = UnityEngine.Random.Range(0, teleporters.Count);
                    // The int overload of Random.Range excludes its upper bound, so the index
                    // stays within 0..Count-1.
                    clientTargetPosition = teleporters[randomIndex];
                }

                // Use shared pattern for client-host communication
                return ClientHostCommunication.HandleClientHostTeleportRequest(
                    request,
                    "randomTeleport",
                    ProcessRandomTeleport,
                    (clientTargetPosition, localPlayer.transform.rotation.eulerAngles.y, (int?)null));
            }
            else
            {
                // Host - execute the effect directly
                return ProcessRandomTeleport(request);
            }
        }
    }
}
