using ConnectorLib.JSON;
using PriroTia.Network;
using Mimic.Actors;

namespace PriroTia.Delegates.Effects.Implementations
{
    [EffectAttribute(new string[] { "restoreStamina", "restoreStamina_.*" })]
    public class RestoreStamina : Effect
    {
        public RestoreStamina(PriroTiaMod mod, NetworkClient client) : base(mod, client)
        {
        }

        public override EffectResponse Start(EffectRequest request)
        {
            // The "restoreStamina_.*" pattern lets suffixed codes land here. The code is forwarded
            // unchanged, with a null code falling back to the base name.
            return ClientHostCommunication.HandleClientHostRequest(request, request.code ?? "restoreStamina", 
                (req) => EffectExecutor.ExecuteRestoreStamina(req, Mod.Logger));
        }
    }
}
