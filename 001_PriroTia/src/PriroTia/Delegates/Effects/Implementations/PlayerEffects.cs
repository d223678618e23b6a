/*
 * Effect classes for actions on the player: damage, healing, death, the spirit, blue and black
 * give and take pairs, hearts and relics. Each is tagged by EffectAttribute with a single id,
 * passes mod and client to the Effect base, and forwards its EffectRequest to the GameEffects
 * method of the same name, returning that EffectResponse as is. No class keeps state or checks the
 * request, so any limits live in the GameEffects methods.
 */
using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// damage, damage4 and damageall are three ids with three handlers; whatever distinguishes them
    /// is inside the GameEffects methods, not in these classes.
    /// </summary>
    [EffectAttribute("damage")]
    public class DamageEffect : Effect
    {
        public DamageEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.Damage(request);
    }

    [EffectAttribute("damage4")]
    public class Damage4Effect : Effect
    {
        public Damage4Effect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.Damage4(request);
    }

    [EffectAttribute("damageall")]
    public class DamageAllEffect : Effect
    {
        public DamageAllEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.DamageAll(request);
    }

    /// <summary>
    /// heal, heal4 and healall follow the damage pattern, each with its own handler.
    /// </summary>
    [EffectAttribute("heal")]
    public class HealEffect : Effect
    {
        public HealEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.Heal(request);
    }

    [EffectAttribute("heal4")]
    public class Heal4Effect : Effect
    {
        public Heal4Effect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.Heal4(request);
    }

    [EffectAttribute("healall")]
    public class HealAllEffect : Effect
    {
        public HealAllEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.HealAll(request);
    }

    /// <summary>
    /// kill has a handler separate from the damage ones, so it does not go through Damage or
    /// DamageAll.
    /// </summary>
    [EffectAttribute("kill")]
    public class KillEffect : Effect
    {
        public KillEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.Kill(request);
    }

    /// <summary>
    /// Spirit, blue and black each have a give class and a take class with separate handlers, so
    /// give and take never share a handler, unlike the signed resource ids.
    /// </summary>
    [EffectAttribute("givespirit")]
    public class GiveSpiritEffect : Effect
    {
        public GiveSpiritEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        /// <summary>
        /// Start returns whatever GiveSpirit returns; an exception thrown inside it is not caught
        /// by this class.
        /// </summary>
        public override EffectResponse Start(EffectRequest request) => GameEffects.GiveSpirit(request);
    }

    [EffectAttribute("takespirit")]
    public class TakeSpiritEffect : Effect
    {
        public TakeSpiritEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.TakeSpirit(request);
    }

    [EffectAttribute("giveblue")]
    public class GiveBlueEffect : Effect
    {
        public GiveBlueEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.GiveBlue(request);
    }

    [EffectAttribute("takeblue")]
    public class TakeBlueEffect : Effect
    {
        public TakeBlueEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.TakeBlue(request);
    }

    [EffectAttribute("giveblack")]
    public class GiveBlackEffect : Effect
    {
        public GiveBlackEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.GiveBlack(request);
    }

    [EffectAttribute("takeblack")]
    public class TakeBlackEffect : Effect
    {
        public TakeBlackEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.TakeBlack(request);
    }

    /// <summary>
    /// takehearts forwards to TakeHearts; nothing here checks how many hearts remain.
    /// </summary>
    [EffectAttribute("takehearts")]
    public class TakeHeartsEffect : Effect
    {
        public TakeHeartsEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.TakeHearts(request);
    }

    /// <summary>
    /// The four relic ids split into giving, taking, draining and charging, each routed to its own
    /// method; none reads the player's current relic here.
    /// </summary>
    [EffectAttribute("giverelic")]
    public class GiveRelicEffect : Effect
    {
        public GiveRelicEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.GiveRelic(request);
    }

    [EffectAttribute("takerelic")]
    public class TakeRelicEffect : Effect
    {
        public TakeRelicEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.TakeRelic(request);
    }

    [EffectAttribute("drainrelic")]
    public class DrainRelicEffect : Effect
    {
        public DrainRelicEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.DrainRelic(request);
    }

    [EffectAttribute("chargerelic")]
    public class ChargeRelicEffect : Effect
    {
        public ChargeRelicEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        /// <summary>
        /// chargerelic, the last relic effect, forwards to ChargeRelic with the request unchanged.
        /// </summary>
        public override EffectResponse Start(EffectRequest request) => GameEffects.ChargeRelic(request);
    }
}
