/*
 * Effect classes, each tagged by EffectAttribute with one or more id strings and doing no work of
 * its own. The constructor hands mod and client to the Effect base, and Start forwards the
 * incoming EffectRequest to a static GameEffects method of the same name, returning its
 * EffectResponse untouched. Nothing is validated or caught here, so an exception thrown by a
 * GameEffects method leaves Start unchanged. Where one class lists several ids, all of them reach
 * the same handler with the same request, so anything that tells them apart has to come from the
 * request itself.
 */
using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// break and repair are two classes with two handlers; neither Start looks at the request
    /// before passing it on.
    /// </summary>
    [EffectAttribute("break")]
    public class BreakStructureEffect : Effect
    {
        /// <summary>
        /// The constructor only passes mod and client to the Effect base; every class below repeats
        /// this exact shape, so a change to the base constructor must be mirrored in each of them.
        /// </summary>
        public BreakStructureEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        /// <summary>
        /// Start returns whatever BreakStructure returns, success or failure alike, and adds no
        /// handling around the call.
        /// </summary>
        public override EffectResponse Start(EffectRequest request) => GameEffects.BreakStructure(request);
    }

    [EffectAttribute("repair")]
    public class RepairStructureEffect : Effect
    {
        public RepairStructureEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.RepairStructure(request);
    }

    [EffectAttribute("build")]
    public class BuildEffect : Effect
    {
        public BuildEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        /// <summary>
        /// build and buildall go to different GameEffects methods; BuildAll is not expressed here
        /// as repeated Build calls.
        /// </summary>
        public override EffectResponse Start(EffectRequest request) => GameEffects.Build(request);
    }

    [EffectAttribute("buildall")]
    public class BuildAllEffect : Effect
    {
        public BuildAllEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.BuildAll(request);
    }

    [EffectAttribute("cooldowns")]
    public class CooldownsEffect : Effect
    {
        public CooldownsEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        /// <summary>
        /// The request reaches GameEffects.Cooldowns as is; no timing or state is kept in this
        /// class.
        /// </summary>
        public override EffectResponse Start(EffectRequest request) => GameEffects.Cooldowns(request);
    }

    [EffectAttribute("grow")]
    public class GrowPlantsEffect : Effect
    {
        public GrowPlantsEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.GrowPlants(request);
    }

    /// <summary>
    /// Faith, hunger and loyalty each use separate down and up classes, so the direction is fixed
    /// by the id and class chosen, unlike the fervour ids below, where one class takes both signs.
    /// </summary>
    [EffectAttribute("faithdown")]
    public class FaithDownEffect : Effect
    {
        public FaithDownEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.FaithDown(request);
    }

    [EffectAttribute("faithup")]
    public class FaithUpEffect : Effect
    {
        public FaithUpEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.FaithUp(request);
    }

    [EffectAttribute("hungerdown")]
    public class HungerDownEffect : Effect
    {
        public HungerDownEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.HungerDown(request);
    }

    [EffectAttribute("hungerup")]
    public class HungerUpEffect : Effect
    {
        public HungerUpEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.HungerUp(request);
    }

    [EffectAttribute("loyaltydown")]
    public class LoyaltyDownEffect : Effect
    {
        public LoyaltyDownEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.LoyaltyDown(request);
    }

    [EffectAttribute("loyaltyup")]
    public class LoyaltyUpEffect : Effect
    {
        public LoyaltyUpEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.LoyaltyUp(request);
    }

    /// <summary>
    /// curseup and cursedown are separate from the numbered curse_ ids below: they reach CurseUp
    /// and CurseDown, not ChangeCurse.
    /// </summary>
    [EffectAttribute("curseup")]
    public class CurseUpEffect : Effect
    {
        public CurseUpEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.CurseUp(request);
    }

    [EffectAttribute("cursedown")]
    public class CurseDownEffect : Effect
    {
        public CurseDownEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.CurseDown(request);
    }

    /// <summary>
    /// All thirty-nine curse_ ids share this class, and Start ignores which one was sent, so any
    /// difference between, say, curse_500 and curse_1103 can only come from the request handed to
    /// GameEffects.ChangeCurse.
    /// </summary>
    [EffectAttribute("curse_500", "curse_501", "curse_502", "curse_503", "curse_504", "curse_505",
                     "curse_600", "curse_601", "curse_602", "curse_603", "curse_604", "curse_605",
                     "curse_700", "curse_701", "curse_702", "curse_703", "curse_704", "curse_705",
                     "curse_800", "curse_801", "curse_802", "curse_803", "curse_804", "curse_805",
                     "curse_900", "curse_901", "curse_902", "curse_903", "curse_904", "curse_905",
                     "curse_1000", "curse_1001", "curse_1002", "curse_1003", "curse_1004", "curse_1100", "curse_1101",
                     "curse_1102", "curse_1103")]
    public class ChangeCurseEffect : Effect
    {
        public ChangeCurseEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.ChangeCurse(request);
    }

    /// <summary>
    /// Six fervour ids, three of them with a minus sign, share one class, so any difference between
    /// them, sign included, can only come from the request given to GameEffects.Fervour.
    /// </summary>
    [EffectAttribute("fervour_20", "fervour_50", "fervour_100", "fervour_-20", "fervour_-50", "fervour_-100")]
    public class FervourEffect : Effect
    {
        public FervourEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.Fervour(request);
    }

    /// <summary>
    /// The five cast effects are separate classes with separate handlers; they share no code here
    /// beyond the Effect base.
    /// </summary>
    [EffectAttribute("castblast")]
    public class CastBlastEffect : Effect
    {
        public CastBlastEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.CastBlast(request);
    }

    [EffectAttribute("castfireball")]
    public class CastFireballEffect : Effect
    {
        public CastFireballEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.CastFireball(request);
    }

    [EffectAttribute("castprojectile")]
    public class CastProjectileEffect : Effect
    {
        public CastProjectileEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.CastProjectile(request);
    }

    [EffectAttribute("castslash")]
    public class CastSlashEffect : Effect
    {
        public CastSlashEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.CastSlash(request);
    }

    [EffectAttribute("casttentacle")]
    public class CastTentacleEffect : Effect
    {
        public CastTentacleEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.CastTentacle(request);
    }

    /// <summary>
    /// spawn and spawn3 map to SpawnEnemy and SpawnEnemiesPack; the spawn3 class does not call
    /// SpawnEnemy repeatedly, so no repetition happens in this file.
    /// </summary>
    [EffectAttribute("spawn")]
    public class SpawnEnemyEffect : Effect
    {
        public SpawnEnemyEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.SpawnEnemy(request);
    }

    [EffectAttribute("spawn3")]
    public class SpawnEnemiesPackEffect : Effect
    {
        public SpawnEnemiesPackEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.SpawnEnemiesPack(request);
    }

    /// <summary>
    /// spawnhelp goes to its own handler, SpawnHelper, rather than reusing SpawnEnemy.
    /// </summary>
    [EffectAttribute("spawnhelp")]
    public class SpawnHelperEffect : Effect
    {
        public SpawnHelperEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.SpawnHelper(request);
    }

    /// <summary>
    /// killenemies, killenemy and killboss are three ids with three handlers; which targets each
    /// one picks is decided inside GameEffects, not here.
    /// </summary>
    [EffectAttribute("killenemies")]
    public class KillEnemiesEffect : Effect
    {
        public KillEnemiesEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.KillEnemies(request);
    }

    [EffectAttribute("killenemy")]
    public class KillEnemyEffect : Effect
    {
        public KillEnemyEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.KillEnemy(request);
    }

    [EffectAttribute("killboss")]
    public class KillBossEffect : Effect
    {
        public KillBossEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.KillBoss(request);
    }
}
