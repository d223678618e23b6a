using JetBrains.Annotations;

namespace PriroTia
{
    public static class StringEx
    {
        /// <summary>
        /// True for null, empty, or only whitespace characters; usable as an extension on a null
        /// string.
        /// </summary>
        public static bool IsNullOrWhiteSpace([CanBeNull] this string str)
        {
            if (string.IsNullOrEmpty(str))
                return true;
            foreach (char ch in str)
            {
                if (!char.IsWhiteSpace(ch))
                    return false;
            }
            return true;
        }
    }
}
