using System.Timers;

namespace BepinControl
{
    /// <summary>
    /// Carries the effect's remaining time in milliseconds alongside the normal response.
    /// </summary>
    public class TimedResponse : CrowdResponse
    {
        public int timeRemaining;

        public TimedResponse(uint id, int dur, Status status = Status.STATUS_SUCCESS, string message = "") : base(id, status, message)
        {
            this.timeRemaining = dur;
        }
    }
}
