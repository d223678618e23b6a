namespace BepinControl
{
    /// <summary>
    /// One viewer request as the BaseEffect effects read it: its id, its effect code and its
    /// duration in milliseconds (0 when it has none).
    /// </summary>
    public class CrowdRequest
    {
        public int id;
        public string code;
        public int duration;

        public uint GetReqID() => (uint)id;
    }

    /// <summary>
    /// A BaseEffect's answer to one request: its id, status and message.
    /// </summary>
    public class CrowdResponse
    {
        public enum Status { STATUS_SUCCESS, STATUS_FAILURE, STATUS_RETRY }

        public uint id;
        public Status status;
        public string message;

        public CrowdResponse(uint id, Status status = Status.STATUS_SUCCESS, string message = "")
        {
            this.id = id;
            this.status = status;
            this.message = message;
        }
    }

    public static class CrowdDelegates
    {
        /// <summary>Milliseconds a request waits for the host's answer or the game thread.</summary>
        public const int SERVER_TIMEOUT = 5000;
    }
}
