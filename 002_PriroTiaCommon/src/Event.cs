using System.Collections.Generic;

namespace PriroTia.Common
{
    /// <summary>
    /// A posted log event as handed to Log.EventPosted; Message is the JSON or plain text given.
    /// </summary>
    public class Event
    {
        public string Message { get; init; }

        public LogLevel Level { get; init; }

        public string Source { get; init; }

        public IEnumerable<string> Tags { get; init; }
    }
}
