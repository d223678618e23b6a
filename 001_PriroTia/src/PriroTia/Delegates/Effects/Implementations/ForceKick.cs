using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("force_kick", 30, true)]
    public class ForceKick : Effect
    {
        public ForceKick(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            // Start succeeds without acting.
            return EffectResponse.Success(request.ID);
        }
        public override EffectResponse Tick(EffectRequest request)
        {
            // The first tick ends the effect.
            return EffectResponse.Finished(request.ID);
        }
    }
}
