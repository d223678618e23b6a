/*
 * Stand-in for the Photon networking members the climbing game's effects call: the player list,
 * a change of master client, objects instantiated over the network from the world's prefabs (as
 * player objects, room objects or items) and destroyed, and whether a view is the local
 * player's.
 */
using UnityEngine;

namespace Photon.Pun
{
    using Photon.Realtime;

    public static partial class PhotonNetwork
    {
        public static Player[] PlayerList => CurrentRoom?.Players.Values.ToArray() ?? [];
    }

    public partial class MonoBehaviourPunCallbacks
    {
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
    }
}

namespace Photon.Pun
{
    using Photon.Realtime;

    public static partial class PhotonNetwork
    {
        private static int s_lastViewID = 1000;

        /// <summary>A copy of the world's prefab of that name with a new view owned by the local player.</summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null) =>
            Spawn(prefabName, position, rotation, LocalPlayer);

        /// <summary>A copy of the prefab with a new view that belongs to the room.</summary>
        public static GameObject InstantiateRoomObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data = null) =>
            Spawn(prefabName, position, rotation, null);

        /// <summary>An item copied from the prefab with a new view that belongs to the room.</summary>
        public static GameObject InstantiateItemRoom(string prefabName, Vector3 position, Quaternion rotation) =>
            Spawn(prefabName, position, rotation, null);

        public static void Destroy(GameObject targetGo) => UnityEngine.Object.Destroy(targetGo);

        private static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, Player owner)
        {
            GameObject prefab = Resources.Load<GameObject>(prefabName);
            if (prefab == null) return null;
            GameObject copy = UnityEngine.Object.Instantiate(prefab, position, rotation, null);
            PhotonView view = copy.GetComponent<PhotonView>() ?? copy.AddComponent<PhotonView>();
            AllocateViewID(view);
            view.Owner = owner;
            return copy;
        }

        /// <summary>Gives the view the next view number that no other view holds.</summary>
        public static bool AllocateViewID(PhotonView view)
        {
            view.ViewID = Interlocked.Increment(ref s_lastViewID);
            return true;
        }
    }

    public partial class PhotonView
    {
        /// <summary>The local player's own view, or a room object's while the local player is the master client.</summary>
        public bool IsMine => Owner == null ? PhotonNetwork.IsMasterClient : Owner == PhotonNetwork.LocalPlayer;
    }
}
