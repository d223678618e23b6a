/*
 * Effect classes for poison, ice, electric and charm, each paired with a rem class. Every class
 * takes one EffectAttribute id, passes mod and client to the Effect base and forwards its
 * EffectRequest to the GameEffects method of the same name, returning that response unchanged.
 */
using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Applying and removing are separate ids and handlers, so poison and rempoison never share a
    /// code path here; the same holds for ice, electric and charm.
    /// </summary>
    [EffectAttribute("poison")]
    public class PoisonEffect : Effect
    {
        public PoisonEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.Poison(request);
    }

    [EffectAttribute("rempoison")]
    public class RemPoisonEffect : Effect
    {
        public RemPoisonEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.RemPoison(request);
    }

    /// <summary>
    /// ice and remice call Ice and RemIce directly; this class keeps no record of what was applied.
    /// </summary>
    [EffectAttribute("ice")]
    public class IceEffect : Effect
    {
        public IceEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.Ice(request);
    }

    [EffectAttribute("remice")]
    public class RemIceEffect : Effect
    {
        public RemIceEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.RemIce(request);
    }

    [EffectAttribute("electric")]
    public class ElectricEffect : Effect
    {
        public ElectricEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.Electric(request);
    }

    [EffectAttribute("remelectric")]
    public class RemElectricEffect : Effect
    {
        public RemElectricEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.RemElectric(request);
    }

    /// <summary>
    /// charm and remcharm finish the pairs; neither class tracks whether charm is active, so
    /// repeated or unmatched requests go to the handlers as sent.
    /// </summary>
    [EffectAttribute("charm")]
    public class CharmEffect : Effect
    {
        public CharmEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.Charm(request);
    }

    [EffectAttribute("remcharm")]
    public class RemCharmEffect : Effect
    {
        public RemCharmEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.RemCharm(request);
    }

}
