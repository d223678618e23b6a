using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Each code listed here must have a matching case below for the effect to do anything.
    /// </summary>
    [Effect("launch", "launch_big", "shove_forward", "shove_back", "shove_left", "shove_right")]
    public class Launch : Effect
    {
        public Launch(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }
        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                // Get the egg if exists
                var egg = World.instance.GetEgg();
                // A missing egg or rigidbody means the effect can't act yet. Retry lets it be
                // requested again later instead of being dropped.
                if (egg == null) return EffectResponse.Retry(request.ID);

                // Get rigidbody, if not null
                var rigidbody = egg.coreData.GetRigidBody();
                if (rigidbody == null) return EffectResponse.Retry(request.ID);

                switch (request.code)
                {
                    // Add pretty big force upward
                    case "launch":
                        // ForceMode.Acceleration ignores the rigidbody's mass, so the egg gets the
                        // same velocity change whatever its mass. That makes 1000 here and 2000
                        // for launch_big directly comparable.
                        rigidbody.AddForce(UnityEngine.Vector3.up * 1000, UnityEngine.ForceMode.Acceleration);
                        // The {op} and {viewer} placeholders are left in the text for ShowMsg to
                        // fill in.
                        PriroTiaMod.ShowMsg(request.viewer, "<color=#FF6B6B{op}>{viewer}</color> <color=#FFFFFF{op}> launched your egg!</color>!", "");
                        break;

                    // Add absurd force upward
                    case "launch_big":
                        rigidbody.AddForce(UnityEngine.Vector3.up * 2000, UnityEngine.ForceMode.Acceleration);
                        PriroTiaMod.ShowMsg(request.viewer, "<color=#FF6B6B{op}>{viewer}</color> <color=#FFFFFF{op}> launched your egg!</color>!", "");
                        break;

                    // Add medium force forward
                    case "shove_forward":
                        // The shove directions follow the egg's own facing, not world axes. Back
                        // and left use the forward and right vectors negated.
                        rigidbody.AddForce(rigidbody.transform.forward * 1000, UnityEngine.ForceMode.Acceleration);
                        PriroTiaMod.ShowMsg(request.viewer, "<color=#FF6B6B{op}>{viewer}</color> <color=#FFFFFF{op}> shoved your egg!</color>!", "");
                        break;

                    // Add medium force backward
                    case "shove_back":
                        rigidbody.AddForce(rigidbody.transform.forward * -1000, UnityEngine.ForceMode.Acceleration);
                        PriroTiaMod.ShowMsg(request.viewer, "<color=#FF6B6B{op}>{viewer}</color> <color=#FFFFFF{op}> shoved your egg!</color>!", "");
                        break;

                    // Add medium force left
                    case "shove_left":
                        rigidbody.AddForce(rigidbody.transform.right * -1000, UnityEngine.ForceMode.Acceleration);
                        PriroTiaMod.ShowMsg(request.viewer, "<color=#FF6B6B{op}>{viewer}</color> <color=#FFFFFF{op}> shoved your egg!</color>!", "");
                        break;

                    // Add medium force right
                    case "shove_right":
                        rigidbody.AddForce(rigidbody.transform.right * 1000, UnityEngine.ForceMode.Acceleration);
                        PriroTiaMod.ShowMsg(request.viewer, "<color=#FF6B6B{op}>{viewer}</color> <color=#FFFFFF{op}> shoved your egg!</color>!", "");
                        break;
                }
                // Return success
                return EffectResponse.Success(request.ID);
            }
            catch (System.Exception e)
            {
                // Log error to debug
                PriroTiaMod.LogDebug($"Effect error: {e}");
                // Any exception, including one thrown after the force was already applied, is
                // reported as Retry rather than failure, so the same request may be started again.
                return EffectResponse.Retry(request.ID);
            }
        }
    }
}
