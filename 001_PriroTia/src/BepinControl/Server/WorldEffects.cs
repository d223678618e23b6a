using ConnectorLib.JSON;

namespace BepinControl.Server
{
    /// <summary>
    /// The effects that change the server's own copy of the world (the time of day); a dedicated
    /// server runs them through EffectDelegates and reports them in the wire vocabulary.
    /// </summary>
    internal static class WorldEffects
    {
        internal static bool Handles(string code) => code == "skiptoday" || code == "skiptonight";

        internal static (string status, string message) Run(string code)
        {
            EffectResponse response = ControlClient.Delegate[code](ControlClient.Instance, new EffectRequest { code = code });
            return (response.status.ToString().ToLowerInvariant(), response.message ?? "");
        }
    }
}
