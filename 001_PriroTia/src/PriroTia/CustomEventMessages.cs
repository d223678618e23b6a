using System.Collections.Generic;

namespace PriroTia
{
    /// <summary>A host handler of CustomEventSystem: takes the event's data and returns its outcome.</summary>
    public delegate EventResult CustomEventHandler(Dictionary<string, object> data);

    /// <summary>A client's named request as the host queues it: its id, event name, data and sender.</summary>
    public class EventRequest
    {
        public string Id { get; set; }
        public string EventName { get; set; }
        public Dictionary<string, object> Data { get; set; }
        public int SenderId { get; set; }
    }

    /// <summary>The host's answer to a request, as the requester's callback receives it.</summary>
    public class EventResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public Dictionary<string, object> Data { get; set; }
    }
}
