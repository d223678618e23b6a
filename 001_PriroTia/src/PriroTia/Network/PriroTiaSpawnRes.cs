namespace PriroTia.Network
{
    /// <summary>
    /// Reply to a spawn request, echoing its request and effect ids so the caller can pair the two.
    /// </summary>
    public class PriroTiaSpawnRes
    {
        public string? RequestId { get; set; }
        public string? EffectRequestId { get; set; }
        public string? EffectCode { get; set; }
        public bool Success { get; set; }
        public string? ErrorMessage { get; set; }
        public int? ActorId { get; set; }
    }
}
