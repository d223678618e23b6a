using System.Reflection;
using ConnectorLib.JSON;
using Photon.Pun;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("beeSwarm", 0f, true)]
    public class BeeSwarm : Effect
    {
        public BeeSwarm(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        /// <summary>
        /// Spawned as a room object, so the swarm belongs to the room rather than to this player.
        /// </summary>
        public override EffectResponse Start(EffectRequest request)
        {
            Character localCharacter = Character.localCharacter;
            if (!localCharacter || localCharacter.data.dead || localCharacter.data.fullyPassedOut)
            {
                return EffectResponse.Failure(request.ID, StandardErrors.Busy);
            }

            // Spawn bee swarm at player location
            var swarmObject = PhotonNetwork.InstantiateRoomObject("BeeSwarm", 
                localCharacter.transform.position, 
                localCharacter.transform.rotation, 
                0, null);

            var swarmComponent = swarmObject.GetComponent<global::BeeSwarm>();
            
            // Get angry immediately
            var getAngryMethod = typeof(global::BeeSwarm).GetMethod("GetAngry", BindingFlags.NonPublic | BindingFlags.Instance);
            // The argument 15 is passed to GetAngry. The call is skipped when the method lookup
            // returns null.
            getAngryMethod?.Invoke(swarmComponent, new object[] { 15f });
            
            return EffectResponse.Success(request.ID);
        }
    }
}
