/*
 * Stand-in for the Photon networking library (Photon.Pun, Photon.Realtime): a room of players in
 * which the local game is the master client or another player's client, views whose RPCs run
 * locally when they reach the local player and are kept, with their sender, when they go to
 * another player; a message from another player is delivered with DeliverRPC. Joining a room
 * calls the joined-room callbacks.
 */
using System.Reflection;
using UnityEngine;

namespace Photon.Realtime
{
    public partial class Player
    {
        public int ActorNumber { get; init; }
        public string NickName { get; set; }

        public bool IsMasterClient => Photon.Pun.PhotonNetwork.CurrentRoom?.MasterClientId == ActorNumber;
    }

    public partial class Room
    {
        public readonly Dictionary<int, Player> Players = new();
        public int MasterClientId { get; set; }

        public Player GetPlayer(int id) => Players.TryGetValue(id, out Player player) ? player : null;
    }
}

namespace Photon.Pun
{
    using Photon.Realtime;

    public enum RpcTarget { All, MasterClient, AllBuffered }

    public enum ViewSynchronization { UnreliableOnChange }

    [AttributeUsage(AttributeTargets.Method)]
    public partial class PunRPC : Attribute { }

    public partial struct PhotonMessageInfo
    {
        public Player Sender;
    }

    public partial class PhotonStream { }

    public partial interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    /// <summary>An RPC that went to another player: who sent it, to whom, the method and its arguments.</summary>
    public sealed record SentRpc(Player Sender, Player To, string Method, object[] Args);

    public static partial class PhotonNetwork
    {
        public static bool IsConnected { get; set; }
        public static Room CurrentRoom { get; set; }
        public static Player LocalPlayer { get; set; }

        /// <summary>Every RPC sent to another player, oldest first.</summary>
        public static readonly List<SentRpc> Sent = new();

        public static bool InRoom => CurrentRoom != null;
        public static bool IsMasterClient => LocalPlayer?.IsMasterClient ?? false;

        /// <summary>Joins a room of the given players, the local one among them, and calls the joined-room callbacks.</summary>
        public static void JoinRoom(Player local, int masterClientId, params Player[] others)
        {
            IsConnected = true;
            LocalPlayer = local;
            CurrentRoom = new Room { MasterClientId = masterClientId };
            foreach (Player player in others.Prepend(local)) CurrentRoom.Players[player.ActorNumber] = player;
            lock (Sent) Sent.Clear();
            foreach (MonoBehaviourPunCallbacks callbacks in UnityEngine.Object.FindObjectsOfType<MonoBehaviourPunCallbacks>()) callbacks.OnJoinedRoom();
        }

        public static void LeaveRoom()
        {
            CurrentRoom = null;
            LocalPlayer = null;
            IsConnected = false;
        }

        public static GameObject InstantiateRoomObject(string prefabName, Vector3 position, Quaternion rotation) =>
            InstantiateRoomObject(prefabName, position, rotation, 0);
    }

    public partial class MonoBehaviourPunCallbacks : MonoBehaviour
    {
        public virtual void OnEnable() { }
        public virtual void OnJoinedRoom() { }
    }

    public partial class PhotonView : MonoBehaviour
    {
        public int ViewID { get; set; }
        public ViewSynchronization Synchronization { get; set; }
        public List<Component> ObservedComponents { get; set; }
        public Player Owner { get; set; }

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            Room room = PhotonNetwork.CurrentRoom;
            IEnumerable<Player> to = room == null ? [] : target == RpcTarget.MasterClient ? [room.GetPlayer(room.MasterClientId)] : room.Players.Values;
            foreach (Player player in to.ToArray()) RPC(methodName, player, parameters);
        }

        public void RPC(string methodName, Player targetPlayer, params object[] parameters)
        {
            if (targetPlayer == null) return;
            if (targetPlayer == PhotonNetwork.LocalPlayer) DeliverRPC(PhotonNetwork.LocalPlayer, methodName, parameters);
            else lock (PhotonNetwork.Sent) PhotonNetwork.Sent.Add(new SentRpc(PhotonNetwork.LocalPlayer, targetPlayer, methodName, parameters));
        }

        /// <summary>The RPC arrives from the sender: the view's [PunRPC] method of that name runs, given the sender where it asks for it.</summary>
        public void DeliverRPC(Player sender, string methodName, params object[] parameters)
        {
            foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToArray())
                foreach (MethodInfo method in behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (method.Name != methodName || method.GetCustomAttribute<PunRPC>() == null) continue;
                    ParameterInfo[] ps = method.GetParameters();
                    if (ps.Length == parameters.Length + 1 && ps[^1].ParameterType == typeof(PhotonMessageInfo))
                        method.Invoke(behaviour, parameters.Append(new PhotonMessageInfo { Sender = sender }).ToArray());
                    else if (ps.Length == parameters.Length)
                        method.Invoke(behaviour, parameters);
                }
        }
    }
}
