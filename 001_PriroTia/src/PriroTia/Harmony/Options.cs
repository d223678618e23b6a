namespace PriroTia.Harmony
{
    /// <summary>
    /// Options that the Harmony hooks read. njsScale scales the note jump speed in
    /// BeatmapObjectSpawnMovementData.Init; at 1 the hook leaves Init as it is.
    /// </summary>
    public static class Options
    {
        public static float njsScale = 1;
    }
}
