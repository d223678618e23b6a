/*
 * Two effect classes tagged givetarot and taketarot pass mod and client to the Effect base and
 * forward requests to GameEffects.GiveTarot and, for taketarot, RemoveTarot, returning the
 * response unchanged.
 */
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations
{
    [EffectAttribute("givetarot")]
    public class GiveTarotEffect : Effect
    {
        public GiveTarotEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.GiveTarot(request);
    }

    [EffectAttribute("taketarot")]
    public class RemoveTarotEffect : Effect
    {
        public RemoveTarotEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.RemoveTarot(request);
    }
}
