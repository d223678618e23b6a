namespace PriroTia.Network
{
    /// <summary>
    /// Bind toggle for one actor; IsRemoval set means the bind is lifted.
    /// </summary>
    public class PriroTiaBindState
    {
        public int TargetActorID { get; set; }
        public bool IsRemoval { get; set; }
    }
}
