/*
 * Declares the codes and Mirror messages used to relay host-only effects, mirror timed-effect
 * countdowns onto the HUD, and ask the server for items or buffs on the streamer's own player.
 */
using Mirror;

namespace PriroTia;

/// <summary>Host-choice effects a client asks the host to run (sent as a number).</summary>
internal enum PriroTiaHostCcEffectCode : ushort
{
    /// <summary>
    /// Enum values travel as numbers, so members must keep their order: inserting or removing one
    /// shifts every later code. None is zero, the value of an unset EffectCode.
    /// </summary>
    None,
    AddDayTime,
    RemoveDayTime,
    GrantAuxiliaryMoney,
    CasinoHouseCrush,
    CasinoHotTable,
    CasinoMaxBetSurge,
    CasinoOopsMaxBets,
}

/// <summary>
/// Sent as the byte Kind of PriroTiaHostCcFromClient, whose EffectCode holds a
/// PriroTiaHostCcEffectCode as a ushort.
/// </summary>
internal enum PriroTiaHostCcKind : byte
{
    Instant,
    TimedStart,
    TimedStop,
}

/// <summary>Buffs and upgrades a streamer asks the server to apply to their own player.</summary>
internal enum PriroTiaStreamerEffectOp : byte
{
    LuckTipsySurge30s,
    LuckTipsyHangover30s,
    BuffDrinkTipsy15s,
    BuffImmunity15s,
    BuffInspiringMelody15s,
    UpgradeInsurance,
    UpgradeBonusDraw,
    UpgradeStakeholder,
    UpgradeNerfGamblersConfidence,
    UpgradeBuffGamblersConfidence,
    UpgradeResetRun,
}

/// <summary>The props a streamer asks the server to spawn near them.</summary>
internal enum PriroTiaSpawnItemKind : byte
{
    Bat,
    Basketball,
    Drink,
    Microphone,
    ImmunityCross,
    CoordinatorCamera,
    GoldenChip,
    DevilsReel,
    AngelsReel,
    TimeMachine,
    Taser,
    QuotaGun,
    MysteryBox,
    UpgradeStakeholder,
    UpgradeInsurance,
    UpgradeBonusDraw,
    UpgradeGamblersConfidence,
    HolyStatue,
    VoiceWand,
    GachaSphere,
    SleddingFrog,
    Bongo,
    Dice,
    ChessPiece,
    BingBong,
    DebtBag,
}

/// <summary>
/// The answer, PriroTiaHostCcToClient, also carries a RequestId. DurationSeconds is in seconds, not
/// the milliseconds the Scheduler counts.
/// </summary>
internal struct PriroTiaHostCcFromClient : NetworkMessage
{
    public byte Kind;
    public ushort EffectCode;
    public uint RequestId;
    public float DurationSeconds;
}

internal struct PriroTiaHostCcToClient : NetworkMessage
{
    public uint RequestId;
    public byte Status;
    public string Message;
}

/// <summary>
/// Two forms of the same countdown: this one names the effect by its numeric code, and the next by
/// its request code string.
/// </summary>
internal struct PriroTiaGlobalTimedHudMsg : NetworkMessage
{
    public uint RequestId;
    public ushort EffectCode;
    public float DurationSeconds;
}

internal struct PriroTiaGlobalTimedHudCodeMsg : NetworkMessage
{
    public uint RequestId;
    public string Code;
    public float DurationSeconds;
}

/// <summary>
/// Carries only the id, so it must match the RequestId of the countdown it removes.
/// </summary>
internal struct PriroTiaGlobalTimedHudRemoveMsg : NetworkMessage
{
    public uint RequestId;
}

internal struct PriroTiaGlobalHudMirrorAnnounceFromClient : NetworkMessage
{
    public uint RequestId;
    public string Code;
    public float DurationSeconds;
}

internal struct PriroTiaGlobalHudMirrorRemoveFromClient : NetworkMessage
{
    public uint RequestId;
}

internal struct PriroTiaItemGiveRequest : NetworkMessage
{
    public PriroTiaSpawnItemKind Kind;
}

internal struct PriroTiaStreamerEffectRequest : NetworkMessage
{
    public PriroTiaStreamerEffectOp Op;
}
