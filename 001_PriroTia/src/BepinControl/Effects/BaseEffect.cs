using UnityEngine;

namespace BepinControl.Effects
{
    public abstract class BaseEffect
    {
        protected readonly ControlClient client;
        protected readonly CrowdRequest request;

        protected BaseEffect(ControlClient client, CrowdRequest request)
        {
            this.client = client;
            this.request = request;
        }

        public abstract CrowdResponse Execute();

        /// <summary>
        /// Wraps a status and optional message in a response carrying this request's ID.
        /// </summary>
        protected CrowdResponse CreateResponse(CrowdResponse.Status status, string message = "")
        {
            return new CrowdResponse(request.GetReqID(), status, message);
        }
    }
}
