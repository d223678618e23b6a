namespace PriroTia.Network
{
    /// <summary>
    /// Scale change for one actor; IsRemoval set means the multiplier is withdrawn.
    /// </summary>
    public class PriroTiaScaleChange
    {
        public int ActorID { get; set; }
        public float ScaleMultiplier { get; set; }
        public bool IsRemoval { get; set; }
    }
}
