using System.Net.Http.Headers;

namespace PriroTia.Common
{
    public static class HttpRequestHeadersEx
    {
        /// <summary>
        /// Replaces rather than appends, because Add would keep earlier values under the same name.
        /// Add validates the name and throws for content headers.
        /// </summary>
        public static void Set(this HttpRequestHeaders headers, string name, string value)
        {
            if (headers.Contains(name))
                headers.Remove(name);

            headers.Add(name, value);
        }
    }
}
