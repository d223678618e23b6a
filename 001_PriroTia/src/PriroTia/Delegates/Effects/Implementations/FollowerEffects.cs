/*
 * Effect classes for follower and related actions, each tagged by EffectAttribute with id strings.
 * Each forwards its EffectRequest to a matching static GameEffects method and returns that
 * EffectResponse as is. Constructors pass mod and client to the Effect base and store nothing, so
 * the classes hold no shared state and impose no call order; all behaviour, checks and failures
 * live in the GameEffects methods.
 */
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// addfollower and the addself ids go to different handlers: AddFollower here, and AddViewer
    /// for the addself family.
    /// </summary>
    [EffectAttribute("addfollower")]
    public class AddFollowerEffect : Effect
    {
        public AddFollowerEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.AddFollower(request);
    }

    /// <summary>
    /// The bare addself id and every addself_ variant share this class, and Start does not read
    /// which one arrived, so any difference between addself and addself_Cat can only come from the
    /// request passed to AddViewer.
    /// </summary>
    [EffectAttribute("addself", "addself_Cat", "addself_Dog", "addself_Pig", "addself_Deer", "addself_Fox", "addself_Axolotl",
                     "addself_Starfish", "addself_Fish", "addself_Shrew", "addself_Crab", "addself_Snail", "addself_Nightwolf",
                     "addself_Butterfly", "addself_Squirrel", "addself_Shrimp", "addself_Koala", "addself_Owl", "addself_Volvy",
                     "addself_Snake", "addself_Poop", "addself_Seal", "addself_Lemur", "addself_Caterpillar", "addself_Worm",
                     "addself_Sozo", "addself_Abomination", "addself_Mushroom", "addself_Bee", "addself_Tapir", "addself_Turtle",
                     "addself_Monkey", "addself_Narwal", "addself_Cthulhu", "addself_Webber", "addself_Lion", "addself_Penguin",
                     "addself_Kiwi", "addself_Pelican", "addself_DeerSkull", "addself_BatDemon", "addself_Crow", "addself_Moose",
                     "addself_Gorilla", "addself_Mosquito", "addself_Goldfish", "addself_Possum", "addself_Hammerhead",
                     "addself_Llama", "addself_Tiger", "addself_Sphynx", "addself_LadyBug", "addself_StarBunny")]
    public class AddViewerEffect : Effect
    {
        public AddViewerEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.AddViewer(request);
    }

    /// <summary>
    /// killfollower and revivefollower, like injure and uninjure, are separate classes rather than
    /// one toggle, so each direction has its own handler.
    /// </summary>
    [EffectAttribute("killfollower")]
    public class KillFollowerEffect : Effect
    {
        public KillFollowerEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.KillFollower(request);
    }

    [EffectAttribute("revivefollower")]
    public class ReviveFollowerEffect : Effect
    {
        public ReviveFollowerEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.ReviveFollower(request);
    }

    [EffectAttribute("injure")]
    public class InjureFollowerEffect : Effect
    {
        public InjureFollowerEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.InjureFollower(request);
    }

    [EffectAttribute("uninjure")]
    public class UnInjureFollowerEffect : Effect
    {
        public UnInjureFollowerEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.UnInjureFollower(request);
    }

    /// <summary>
    /// adddissenter and remdissenter map to MakeDissenter and RemoveDissenter; the id names and
    /// method names differ, so searching by id alone will not find the handler.
    /// </summary>
    [EffectAttribute("adddissenter")]
    public class MakeDissenterEffect : Effect
    {
        public MakeDissenterEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.MakeDissenter(request);
    }

    [EffectAttribute("remdissenter")]
    public class RemoveDissenterEffect : Effect
    {
        public RemoveDissenterEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.RemoveDissenter(request);
    }

    /// <summary>
    /// sleep and mess each act through a single handler, SleepFollowers or MessFollowers, and this
    /// class picks no target.
    /// </summary>
    [EffectAttribute("sleep")]
    public class SleepFollowersEffect : Effect
    {
        public SleepFollowersEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.SleepFollowers(request);
    }

    [EffectAttribute("mess")]
    public class MessFollowersEffect : Effect
    {
        public MessFollowersEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.MessFollowers(request);
    }

    /// <summary>
    /// levelup and leveldown are separate classes; nothing here caps or checks a level before
    /// LevelUpFollower or LevelDownFollower runs.
    /// </summary>
    [EffectAttribute("levelup")]
    public class LevelUpFollowerEffect : Effect
    {
        public LevelUpFollowerEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.LevelUpFollower(request);
    }

    [EffectAttribute("leveldown")]
    public class LevelDownFollowerEffect : Effect
    {
        public LevelDownFollowerEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.LevelDownFollower(request);
    }

    /// <summary>
    /// forcepoopandpuke reaches ForcePoopAndPuke directly; this class does not touch the
    /// ForceSpecialPoops flag read by the GetPoopType patch.
    /// </summary>
    [EffectAttribute("forcepoopandpuke")]
    public class ForcePoopAndPukeEffect : Effect
    {
        public ForcePoopAndPukeEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.ForcePoopAndPuke(request);
    }

    /// <summary>
    /// money100 sits among the follower effects but only forwards to GameEffects.Money100.
    /// </summary>
    [EffectAttribute("money100")]
    public class Money100Effect : Effect
    {
        public Money100Effect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request) => GameEffects.Money100(request);
    }
}
