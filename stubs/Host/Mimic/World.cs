/* Stand-in for a loaded `Mimic.*` session: a hub, one room, the local player alive as host. */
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
        Room.Add(new VActor(actor));
        return actor;
    }

    public static IVroom Room { get; private set; }

    private static void LoadMimic()
    {
        Hub.s = new GameObject("Hub").AddComponent<Hub>();
        Hub.s.PData.ClientMode = ReluNetwork.ConstEnum.NetworkClientMode.H;
        Hub.s.PData.main = new GameObject("GameMain").AddComponent<GameMain>();
        Room = new IVroom();
        Hub.s.VWorld.VRoomManager.Add(1, Room);
        Hub.s.PData.main.MyAvatar = AddMimicPlayer(1, "Host");
        Hub.s.PData.main.MyAvatar.isAvatar = true;
        Physics.gravity = new Vector3(0, -9.81f, 0);
    }
}
