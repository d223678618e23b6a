namespace PriroTia
{
    public static class ArrayEx
    {
        /// <summary>
        /// Returns one shared zero-length array per element type, so repeated calls allocate
        /// nothing.
        /// </summary>
        public static T[] Empty<T>() => EmptySingleton<T>.Instance;

        private static class EmptySingleton<T>
        {
            public static readonly T[] Instance = new T[0];
        }
    }
}
