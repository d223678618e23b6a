/*
 * Stand-in for the `Mimic.*` game's actors, rooms, session hub, data tables, packet channel and
 * network types that the mod reads and changes. Plain state: HP, stamina, speed, scale, position
 * and pollution are held so that a change can be read back; the server-side actor (VActor) and
 * the client view (ProtoActor) share one NetSyncActorData, as the game's sync would leave them.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mimic.Actors;
using ReluProtocol;
using ReluProtocol.Enum;
using UnityEngine;

namespace Mimic.Actors
{
    public partial class NetSyncActorData
    {
        public string actorName;
        public long hp, maxHP, stamina, maxStamina, conta, maxConta;
        public long MoveSpeedWalk, MoveSpeedRun;
    }

    public enum InputBlockReason { None, SystemMenu, CCForcedStop }

    public enum TeleportReason { None, Teleporting }

    public partial class ProtoActor : MonoBehaviour
    {
        public int ActorID;
        public long UID;
        public bool dead;
        public string nickName;
        public string puppetName;
        public int playerMasterID;
        public bool dontMoveFlag;
        public bool isAvatar;
        public NetSyncActorData netSyncActorData = new();
        public readonly HashSet<InputBlockReason> BlockedInputs = new();
        private FakeJumper fakeJumper = new();
        public FakeJumper Jumper => fakeJumper;
        public Mimic.Audio.IndoorOutdoorDetector indoorOutdoorDetector;

        public void UpdateHp(long hp, long maxHP) { netSyncActorData.hp = hp; netSyncActorData.maxHP = maxHP; }
        public void UpdateStamina(long stamina, long maxStamina) { netSyncActorData.stamina = stamina; netSyncActorData.maxStamina = maxStamina; }
        public void UpdateConta(long conta, long maxConta) { netSyncActorData.conta = conta; netSyncActorData.maxConta = maxConta; }
        public void Teleport(Vector3 position, Vector3 eulerAngles, bool keepVelocity) => transform.position = position;
        public void DontMove() => dontMoveFlag = true;
        public void CancelDontMove() => dontMoveFlag = false;
        public void BlockInput(InputBlockReason reason) => BlockedInputs.Add(reason);
        public void UnblockInput(InputBlockReason reason) => BlockedInputs.Remove(reason);
        public bool IsMoveInputBlocked() => BlockedInputs.Count > 0;
        public void TrySendMoveStop() { }
        public void InvalidateMoveSyncTarget() { }
        public bool AmIAvatar() => isAvatar;
        public Mimic.Audio.IndoorOutdoorDetector GetIndoorOutdoorDetector() => indoorOutdoorDetector;
        /// <summary>The stick's direction this frame, as the player's input gives it.</summary>
        public Vector2 MoveInput;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector2 GetMovementInput() => MoveInput;

        public partial class FakeJumper
        {
            public int Jumps;
            private void SendStartJump() => Jumps++;
            public void OnJumpSig() => Jumps++;
        }
    }

    public enum StatType { None, STAMINA, STAT_STA, STAT_WALK, STAT_RUN }

    public partial class StatController(NetSyncActorData data)
    {
        public readonly Dictionary<StatType, long> DebugStats = new();

        public long GetSpecificStatValue(StatType type) => type is StatType.STAMINA or StatType.STAT_STA ? data.maxStamina : DebugStats.GetValueOrDefault(type);
        public long GetCurrentStamina() => data.stamina;
        public void RecoverStamina(long amount) => data.stamina = Math.Min(data.maxStamina, data.stamina + amount);
        public void ConsumeStamina(long amount) => data.stamina = Math.Max(0, data.stamina - amount);
        public void AddDebugStat(StatType type, long delta) => DebugStats[type] = DebugStats.GetValueOrDefault(type) + delta;
        public void AdjustHP(long delta, bool byServer) => data.hp = Math.Clamp(data.hp + delta, 0, data.maxHP);
        public void AdjustHP() { }
        public void InstantChargeHP(long amount, bool byServer) => AdjustHP(amount, byServer);
        public void InstantChargeHP() => data.hp = data.maxHP;
        public long GetCurrentConta() => data.conta;
        public void IncreaseConta(long amount) => data.conta += amount;
    }

    /// <summary>The crowd-control conditions on one actor, added and dispelled by kind.</summary>
    public partial class AbnormalController
    {
        private long m_lastSyncID;
        public readonly List<AbnormalCCInputArgs> CCs = new();

        public long GetNewAbnormalSyncID() => ++m_lastSyncID;
        public bool AddCC(AbnormalCCInputArgs args) { CCs.Add(args); return true; }
        public void DispelCC(Bifrost.ConstEnum.CCType type) => CCs.RemoveAll(cc => cc.CCType == type);
    }
}

namespace Mimic.Audio
{
    public partial class IndoorOutdoorDetector : MonoBehaviour
    {
        public bool IsIndoor;
    }
}

namespace ReluNetwork.ConstEnum
{
    public enum NetworkClientMode { None, H, C }
}

namespace ReluProtocol
{
    public partial class PosWithRot
    {
        public Vector3 pos;
        public Vector3 rot;
        public float x { get => pos.x; set => pos.x = value; }
        public float y { get => pos.y; set => pos.y = value; }
        public float z { get => pos.z; set => pos.z = value; }
        public PosWithRot Clone() => new() { pos = pos, rot = rot };
    }
}

namespace ReluProtocol.Enum
{
    public enum ReasonOfSpawn { None }
}

namespace ReluProtocol.C2S
{
    public partial class JoinServerSig : IMsg
    {
        public long playerUID;
        public ulong steamID;
        public string nickName;
        public string voiceUID;
    }

    public partial class LeaveServerSig : IMsg
    {
        public ulong steamID;
        public string nickName;
        public string voiceUID;
    }
}

namespace Mirage
{
    public partial class NetworkIdentity : MonoBehaviour { }
}

/// <summary>The server-side actor: stats, position and conditions of one ProtoActor.</summary>
public partial class VActor(ProtoActor actor)
{
    public ProtoActor Actor { get; } = actor;
    public IVroom VRoom;
    public int ObjectID => Actor.ActorID;
    public StatController StatControlUnit { get; } = new(actor.netSyncActorData);
    public Mimic.Actors.AbnormalController AbnormalControlUnit { get; } = new();
    public PosWithRot Position => new() { pos = Actor.transform.position };
    public long InvincibleMs;
    public string VoiceUID { get; set; }
    public void SetInvincible(long durationMs) => InvincibleMs = durationMs;
    public void Teleport(PosWithRot to, TeleportReason reason) => Actor.transform.position = to.pos;
}

public partial class GameRoomProperty
{
    public Vector2 Min = new(-1000, -1000), Max = new(1000, 1000);
}

public partial class ItemElement
{
    public int ItemMasterID;
}

public partial class IVroom
{
    private Dictionary<long, VActor> _vPlayerDict = new();
    public GameRoomProperty Property = new();
    public readonly List<(int monsterID, PosWithRot at)> Monsters = new();
    public readonly List<(ItemElement item, PosWithRot at)> Items = new();
    public bool AIControlEnabled = true;
    public long EndTimeMs, CurrentTime;
    public int Currency;

    public void Add(VActor actor) => (_vPlayerDict[actor.Actor.UID] = actor).VRoom = this;
    public void Remove(long uid) => _vPlayerDict.Remove(uid);
    public VActor FindActorByObjectID(int objectID) => _vPlayerDict.Values.FirstOrDefault(v => v.ObjectID == objectID);
    public VActor FindPlayerByUID(long uid) => _vPlayerDict.GetValueOrDefault(uid);
    public ItemElement GetNewItemElement(int itemMasterID, bool isExclusive, int count, int a, int b, int c) => new() { ItemMasterID = itemMasterID };
    public int CreateMonster(int monsterID, PosWithRot at, bool isIndoor, string ownerMemberKey, string appointedMemberKeyForTag, ReasonOfSpawn reason) { Monsters.Add((monsterID, at)); return Monsters.Count; }
    public int SpawnLootingObject(ItemElement item, PosWithRot at, bool isIndoor, ReasonOfSpawn reason) { Items.Add((item, at)); return Items.Count; }
    public void EnableAIControl(bool enable) => AIControlEnabled = enable;
    public void OverwriteEndTime(long plusMs) => EndTimeMs += plusMs;
    public void ResetCurrentTime() => CurrentTime = 0;
    /// <summary>The host's packet to every player of the session.</summary>
    public void SendToAllPlayers(IMsg msg, VActor except) => NetworkManagerV2.Deliver(msg, NetworkManagerV2.Session);
    public void RecoverAllMemberConta() { foreach (var v in _vPlayerDict.Values) v.Actor.netSyncActorData.conta = 0; }
    /// <summary>The maintenance room's shared money; the client's count (GameMain.CurrentCurrency) follows it.</summary>
    public void AddCurrency(int amount) => Hub.s.PData.main.CurrentCurrency = Currency += amount;
}

public partial class VRoomManager
{
    private Dictionary<long, IVroom> _vrooms = new();
    public long MaintenanceRoomUID;
    public void Add(long id, IVroom room) => _vrooms[id] = room;
    public long GetMaintenenceRoomUID() => MaintenanceRoomUID;
}

public partial class VWorld
{
    public VRoomManager VRoomManager { get; } = new();
}

public partial class GameMainBase : MonoBehaviour
{
    /// <summary>A packet reaches this player's game, which hands it to the OnPacket for its kind.</summary>
    public void Receive(IMsg msg)
    {
        if (msg is ReluProtocol.C2S.JoinServerSig join) OnPacket(join);
        else if (msg is ReluProtocol.C2S.LeaveServerSig leave) OnPacket(leave);
        else if (msg is RelayPacket relay) OnPacket(relay);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] protected void OnPacket(ReluProtocol.C2S.JoinServerSig sig) { }
    [MethodImpl(MethodImplOptions.NoInlining)] protected void OnPacket(ReluProtocol.C2S.LeaveServerSig sig) { }
    [MethodImpl(MethodImplOptions.NoInlining)] protected void OnPacket(RelayPacket packet) { }
}

public partial class GameMain : GameMainBase
{
    public ProtoActor MyAvatar;
    public int CurrentCurrency { get; set; }
    public readonly List<ProtoActor> Players = new();
    public ProtoActor GetMyAvatar() => MyAvatar;
    public List<ProtoActor> GetAllPlayers() => Players;
    public readonly List<Vector3> IndoorTeleporters = new(), OutdoorTeleporters = new();
    public List<Vector3> GetTeleporterPositions(bool isIndoor) => isIndoor ? IndoorTeleporters : OutdoorTeleporters;
}

public partial class PData
{
    public ReluNetwork.ConstEnum.NetworkClientMode ClientMode { get; set; }
    public GameMain main { get; set; }
}

/// <summary>
/// The game's packet channel. The games of one session's players live in this process, each with
/// its own hub; a packet reaches each receiving game with that game's hub current meanwhile.
/// </summary>
public partial class NetworkManagerV2
{
    public static readonly List<Hub> Session = new();

    /// <summary>A client's packet to the host.</summary>
    public void SendNoCallback(IMsg msg) => Deliver(msg, Session.Where(h => h.PData.ClientMode == ReluNetwork.ConstEnum.NetworkClientMode.H));

    public static void Deliver(IMsg msg, IEnumerable<Hub> to)
    {
        Hub sender = Hub.s;
        foreach (Hub hub in to.ToList())
        {
            Hub.s = hub;
            hub.PData.main.Receive(msg);
        }
        Hub.s = sender;
    }
}

public partial class UIManager
{
    public BlinkAnimation blinkAnimation = new();
    public BlinkAnimation GetBlinkAnimation() => blinkAnimation;
}

public partial class BlinkAnimation
{
    public bool EyeClosed;
    public void CloseEye() => EyeClosed = true;
    public void OpenEye() => EyeClosed = false;
}

public partial class Hub : MonoBehaviour
{
    public static Hub s;
    private PData pdata = new();
    private NetworkManagerV2 netman2 { get; set; } = new();
    private VWorld vworld { get; set; } = new();
    private UIManager uiman { get; set; } = new();
    private DataManager dataman { get; set; } = new();

    /// <summary>Another player's game in this process: the server's world and tables are the one session's.</summary>
    public void ShareWorldOf(Hub other) => (vworld, dataman) = (other.vworld, other.dataman);

    public PData PData => pdata;
    public VWorld VWorld => vworld;
    public NetworkManagerV2 Network => netman2;
    public DataManager Data => dataman;
    public UIManager UI => uiman;
}

public partial class DataManager
{
    public ExcelDataManager ExcelDataManager { get; } = new();
}

/// <summary>The game's tables: monsters and items by master id.</summary>
public partial class ExcelDataManager
{
    public Dictionary<int, string> MonsterInfoDict { get; } = new();
    public Dictionary<int, string> ItemInfoDict { get; } = new();
    public string GetMonsterInfo(int id) => MonsterInfoDict.GetValueOrDefault(id);
    public string GetItemInfo(int id) => ItemInfoDict.GetValueOrDefault(id);
}
