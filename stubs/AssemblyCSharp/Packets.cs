/*
 * Stand-in for the `Mimic.*` game's packet and crowd-control types that the mod finds by name in
 * Assembly-CSharp. Plain state: a relay packet carries the JSON body it was given; the CC input
 * arguments hold what the caller fills in.
 */
namespace ReluProtocol
{
    public partial interface IMsg { }
}

/// <summary>A packet the game relays between the players of a session; the body is free JSON.</summary>
public partial class RelayPacket : ReluProtocol.IMsg
{
    public string relayBodyJson { get; set; }
}

namespace Bifrost.ConstEnum
{
    public enum CCType { None, Bind, Stun, Slow }
}

public partial class AbnormalCCInputArgs
{
    public long SyncID;
    public Bifrost.ConstEnum.CCType CCType;
    public int CasterObjectID;
    public bool Dispelable;
    public long Duration;
    public object CurrentPos;
}
