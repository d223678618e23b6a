namespace PriroTia.Network
{
    /// <summary>
    /// Request for a spawn or player-targeted effect; the nullable fields let one shape carry
    /// items, monsters, currency, speed or stamina, and fields a given spawn type does not use stay
    /// null.
    /// </summary>
    public class PriroTiaSpawnReq
    {
        public string? RequestId { get; set; }
        public string? EffectCode { get; set; }
        public string? EffectRequestId { get; set; }
        public int? RequesterActorId { get; set; }
        public string? RequesterVoiceUID { get; set; }
        public string? SpawnType { get; set; }
        public int? ItemId { get; set; }
        public int? MonsterId { get; set; }
        public int? CurrencyAmount { get; set; }
        public float? SpeedMultiplier { get; set; }
        public long? StaminaAmount { get; set; }
        public float PositionX { get; set; }
        public float PositionY { get; set; }
        public float PositionZ { get; set; }
        public float RotationYaw { get; set; }
        public bool IsIndoor { get; set; }
        public int? TargetPlayerActorId { get; set; }
    }
}
