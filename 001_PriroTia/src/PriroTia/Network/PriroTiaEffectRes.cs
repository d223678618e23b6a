namespace PriroTia.Network
{
    /// <summary>
    /// Reply to an effect request, matched to it by RequestId and EffectRequestId.
    /// </summary>
    public class PriroTiaEffectRes
    {
        public string? RequestId { get; set; }
        public string? EffectRequestId { get; set; }
        public string? EffectCode { get; set; }
        public bool Success { get; set; }
        public string? ErrorMessage { get; set; }
    }
}
