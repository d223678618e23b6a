/*
 * Stand-in for a loaded `Mimic.*` session: a hub, a room and a maintenance room, the game's tables,
 * the local player alive as host; another player may take over as host with the local game as client.
 */
using Mimic.Actors;
using UnityEngine;

namespace StandIn;

public static partial class World
{
    public static ProtoActor AddMimicPlayer(int actorID, string name, string voiceUID = null)
    {
        var actor = new GameObject(name).AddComponent<ProtoActor>();
        actor.ActorID = actorID;
        actor.UID = actorID;
        actor.nickName = name;
        actor.netSyncActorData = new() { actorName = name, hp = 100, maxHP = 100, stamina = 100, maxStamina = 100, MoveSpeedWalk = 300, MoveSpeedRun = 600 };
        Hub.s.PData.main.Players.Add(actor);
        Room.Add(new VActor(actor) { VoiceUID = voiceUID });
        return actor;
    }

    /// <summary>
    /// Another player hosts the session: their game joins this process as host and the local game
    /// becomes its client. Returns the host's avatar; <see cref="EndHosting"/> makes the local game host again.
    /// </summary>
    public static ProtoActor HostedBy(int actorID, string name, string voiceUID)
    {
        Hub local = Hub.s;
        ProtoActor host = AddMimicPlayer(actorID, name, voiceUID);
        Hub hostHub = new GameObject("HostHub").AddComponent<Hub>();
        hostHub.ShareWorldOf(local);
        hostHub.PData.ClientMode = ReluNetwork.ConstEnum.NetworkClientMode.H;
        hostHub.PData.main = new GameObject("HostGameMain").AddComponent<GameMain>();
        hostHub.PData.main.MyAvatar = host;
        hostHub.PData.main.Players.AddRange(local.PData.main.Players);
        local.PData.ClientMode = ReluNetwork.ConstEnum.NetworkClientMode.C;
        NetworkManagerV2.Session.Add(hostHub);
        return host;
    }

    public static void EndHosting(ProtoActor host)
    {
        NetworkManagerV2.Session.RemoveAll(h => h != Hub.s);
        Hub.s.PData.ClientMode = ReluNetwork.ConstEnum.NetworkClientMode.H;
        RemoveMimicPlayer(host);
    }

    public static void RemoveMimicPlayer(ProtoActor actor)
    {
        Hub.s.PData.main.Players.Remove(actor);
        Room.Remove(actor.UID);
        UnityEngine.Object.Destroy(actor.gameObject);
    }

    public static IVroom Room { get; private set; }

    public static IVroom MaintenanceRoom { get; private set; }

    private static void LoadMimic()
    {
        Hub.s = new GameObject("Hub").AddComponent<Hub>();
        Hub.s.PData.ClientMode = ReluNetwork.ConstEnum.NetworkClientMode.H;
        NetworkManagerV2.Session.Clear();
        NetworkManagerV2.Session.Add(Hub.s);
        Hub.s.PData.main = new GameObject("GameMain").AddComponent<GameMain>();
        Room = new IVroom();
        Hub.s.VWorld.VRoomManager.Add(1, Room);
        Hub.s.VWorld.VRoomManager.Add(Hub.s.VWorld.VRoomManager.MaintenanceRoomUID = 2, MaintenanceRoom = new IVroom());
        Hub.s.Data.ExcelDataManager.MonsterInfoDict[20001] = "Monster 20001";
        Hub.s.Data.ExcelDataManager.ItemInfoDict[1] = "Item 1";
        Hub.s.Data.ExcelDataManager.ItemInfoDict[3005] = "Item 3005";
        Hub.s.PData.main.MyAvatar = AddMimicPlayer(1, "Host");
        Hub.s.PData.main.MyAvatar.isAvatar = true;
        Steamworks.SteamClient.SteamId = 10;
        Physics.gravity = new Vector3(0, -9.81f, 0);
    }
}
