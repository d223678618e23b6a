namespace PriroTia.Network
{
    /// <summary>
    /// Generic effect request; the effect-specific parameters travel as raw JSON in
    /// EffectRequestJson.
    /// </summary>
    public class PriroTiaEffectReq
    {
        public string? RequestId { get; set; }
        public string? EffectRequestId { get; set; }
        public int? RequesterActorId { get; set; }
        public string? RequesterVoiceUID { get; set; }
        public string? EffectCode { get; set; }
        public string? EffectRequestJson { get; set; }
    }
}
