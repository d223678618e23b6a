/*
 * Effect classes for coin, wood, stone, bone, meat and berry changes. Each class takes four ids,
 * two of them with a minus sign, passes mod and client to the Effect base and forwards the request
 * to the matching GameEffects method, returning its response unchanged.
 */
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// Start never reads which of the four ids came in, so any difference between coins_10 and
    /// coins_-100, sign included, can only come from the request given to GameEffects.Coins.
    /// </summary>
    [EffectAttribute("coins_10", "coins_100", "coins_-10", "coins_-100")]
    public class CoinsEffect : Effect
    {
        public CoinsEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.Coins(request);
    }

    /// <summary>
    /// The wood, stone, bone, meat and berries classes repeat that shape, so each handler alone
    /// interprets its four ids.
    /// </summary>
    [EffectAttribute("wood_5", "wood_25", "wood_-5", "wood_-25")]
    public class WoodEffect : Effect
    {
        public WoodEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.Wood(request);
    }

    [EffectAttribute("stone_5", "stone_25", "stone_-5", "stone_-25")]
    public class StoneEffect : Effect
    {
        public StoneEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.Stone(request);
    }

    [EffectAttribute("bone_5", "bone_25", "bone_-5", "bone_-25")]
    public class BoneEffect : Effect
    {
        public BoneEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.Bone(request);
    }

    [EffectAttribute("meat_5", "meat_25", "meat_-5", "meat_-25")]
    public class MeatEffect : Effect
    {
        public MeatEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.Meat(request);
    }

    [EffectAttribute("berries_5", "berries_25", "berries_-5", "berries_-25")]
    public class BerriesEffect : Effect
    {
        public BerriesEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.Berries(request);
    }
}
