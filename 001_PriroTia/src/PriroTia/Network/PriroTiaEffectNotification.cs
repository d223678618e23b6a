namespace PriroTia.Network
{
    /// <summary>
    /// Tells a target actor that a timed effect began or, with IsRemoval set, ended.
    /// </summary>
    public class PriroTiaEffectNotification
    {
        public int TargetActorID { get; set; }
        public string? EffectName { get; set; }
        public float DurationSeconds { get; set; }
        public bool IsRemoval { get; set; }
    }
}
