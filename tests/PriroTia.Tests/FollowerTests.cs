/*
 * Drives the follower game's effects end to end: codes go through the fixture's app, and the tests
 * check DataManager followers and brains, the player's Health, relic and tarot, enemies,
 * structures and faith. InDungeon and World.ReturnToBase move the world between a crusade room and
 * the base, because most codes retry in the wrong place. Run and Status wait for the first message
 * with the request's id that carries a status. RunFor writes raw requests with a viewer and
 * parameters under its own ids. The later tests pin the boundaries: heart sums, the fervour range,
 * faith caps, poop weights, ailment stacking and empty tarot or relic slots.
 */
using Lamb.UI;
using MMBiomeGeneration;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PriroTia.Tests;

using World = StandIn.World;

/// <summary>
/// The FollowerBrain family's effects through the running mod: followers, curses and spells,
/// resources, the player's hearts and ailments, relics and tarot, enemies, buildings, faith, hunger
/// and loyalty, special poops, the onboarding hook and the hit guards; then the rules they rest on.
/// </summary>
[Collection("mod")]
public class FollowerTests(ModFixture fx)
{
    private static PlayerFarming Player => World.FollowerPlayer;
    private static Health PlayerHealth => Player.GetComponent<Health>();
    private static DataManager Data => DataManager.Instance;
    /// <summary>
    /// A brain is fetched or created for each follower in Data.Followers on every access, so each
    /// read sees the current list.
    /// </summary>
    private static List<FollowerBrain> Brains => Data.Followers.Select(FollowerBrain.GetOrCreateBrain).ToList();

    /// <summary>Sends the code and returns the status it is answered with.</summary>
    private string Run(string code) => Status(fx.App.Send(code));

    /// <summary>
    /// The id must match and the status must be present, so other messages, and any with this id
    /// but no status, are skipped.
    /// </summary>
    private string Status(uint id) => (string)fx.App.WaitFor(m => (uint?)m["id"] == id && m["status"] != null)["status"];

    private void Ok(params string[] codes)
    {
        // The code is the assertion message, so a failure names the code that did not succeed.
        foreach (string code in codes) Assert.True("Success" == Run(code), code);
    }

    /// <summary>
    /// Ids for hand-written requests. The counter is static, so it keeps growing across the tests
    /// in this class.
    /// </summary>
    private static uint s_nextId = 50_000;

    /// <summary>Sends the code for the viewer, with the parameters, and returns the status.</summary>
    private JObject RunFor(string viewer, string code, JObject parameters = null)
    {
        // Post-increment: the current value is used as this request's id, then the counter moves
        // on.
        uint id = s_nextId++;
        fx.App.Write(new ConnectorLib.JSON.EffectRequest { id = id, code = code, viewer = viewer, parameters = parameters });
        return fx.App.WaitFor(m => (uint?)m["id"] == id && m["status"] != null);
    }

    /// <summary>Runs body in the crusade room, then goes back to base.</summary>
    private static void InDungeon(Action body)
    {
        // Entering comes before the try, and the finally returns to base even when the body
        // throws.
        World.EnterDungeon();
        try { body(); }
        finally { World.ReturnToBase(); }
    }

    [Fact]
    public void FollowerCodesAddKillReviveSickenDissentLevelSleepAndMess()
    {
        World.ReturnToBase();
        int count = Data.Followers.Count;
        // A follower added during a crusade gets data and a base simulation but no spawned
        // Follower, so FindFollowerByID returns null.
        InDungeon(() => Ok("addfollower"));
        FollowerInfo added = Data.Followers[^1];
        Assert.Equal(count + 1, Data.Followers.Count);
        Assert.Null(FollowerManager.FindFollowerByID(added.ID));
        Assert.Contains(FollowerManager.SimFollowersAtLocation(FollowerLocation.Base), s => s.Brain.Info == added);

        CultFaithManager.StaticFaith = 40f;
        // addself_Fox for alice is expected to add a follower named after the viewer with skin
        // character 4, Fox skin, full satiation and the skin unlocked. It also raises cult faith
        // by 5, from 40 to 45.
        Assert.Equal("Success", (string)RunFor("alice", "addself_Fox")["status"]);
        FollowerInfo alice = Data.Followers[^1];
        Assert.Equal(("alice", 4, "Fox", 100f), (alice.Name, alice.SkinCharacter, alice.SkinName, alice.Satiation));
        Assert.True(DataManager.GetFollowerSkinUnlocked("Fox"));
        Assert.Equal(45f, CultFaithManager.StaticFaith);
        // addself with no species in the code and no parameters retries.
        Assert.Equal("Retry", Run("addself"));

        int living = Data.Followers.Count(f => f.HP > 0);
        Ok("killfollower");
        Assert.Equal(living - 1, Data.Followers.Count(f => f.HP > 0));
        FollowerInfo dead = Data.Followers_Dead.Single();
        // Revive returns the single dead follower to Followers and spawns it with a life
        // expectancy from 70 to 79. No dead worshipper is left behind.
        Ok("revivefollower");
        Assert.Empty(Data.Followers_Dead);
        Assert.Contains(dead, Data.Followers);
        Assert.NotNull(FollowerManager.FindFollowerByID(dead.ID));
        Assert.InRange(dead.LifeExpectancy, 70, 79);
        Assert.False(DeadWorshipper.DeadWorshippers.Any());

        Ok("injure");
        FollowerBrain ill = Brains.Single(b => b.HasThought(Thought.Ill));
        Ok("uninjure");
        Assert.Equal(Thought.None, ill.Info.CursedState);
        Assert.DoesNotContain(Brains, b => b.HasThought(Thought.Ill));
        Ok("adddissenter");
        FollowerBrain dissenter = Brains.Single(b => b.HasThought(Thought.Dissenter));
        Ok("remdissenter");
        // Removing a dissenter is expected to turn the Dissenter thought into Reeducated.
        Assert.True(dissenter.HasThought(Thought.Reeducated));
        Assert.False(dissenter.HasThought(Thought.Dissenter));

        int levels = Data.Followers.Sum(f => f.XPLevel);
        Ok("levelup");
        // levelup and leveldown each move one follower's level, so the total changes by exactly
        // one.
        Assert.Equal(levels + 1, Data.Followers.Sum(f => f.XPLevel));
        Ok("leveldown");
        Assert.Equal(levels, Data.Followers.Sum(f => f.XPLevel));

        Ok("sleep");
        Assert.All(Brains.Where(b => b.Info.HP > 0), b => Assert.True(b.Sleeping));
        Assert.True(FollowerBrain.GetOrCreateBrain(dead).Sleeping);
        int poops = StructureManager.Structures.Count(s => s.Data.Type == StructureBrain.TYPES.POOP);
        Ok("mess");
        // mess is expected to add one poop for each living follower.
        Assert.Equal(poops + Data.Followers.Count(f => f.HP > 0), StructureManager.Structures.Count(s => s.Data.Type == StructureBrain.TYPES.POOP));
    }

    [Fact]
    public void CurseCodesChangeTheCurseLevelFervourAndCastSpells() => InDungeon(() =>
    {
        // Curse level 2 and a curse set by hand give a known start. curseup raises both level and
        // spell level to 3 and plays the weapon-pickup animation.
        Data.CurrentRunCurseLevel = 2;
        Player.currentCurse = (EquipmentType)500;
        Ok("curseup");
        Assert.Equal((3, 3, "weapon-pickup"), (Data.CurrentRunCurseLevel, Player.playerSpells.SpellLevel, Player.Spine.AnimationState.Tracks[0]));
        Ok("cursedown");
        Assert.Equal(2, Data.CurrentRunCurseLevel);
        Ok("curse_1103");
        Assert.Equal((EquipmentType)1103, Player.currentCurse);

        FaithAmmo ammo = Player.playerSpells.faithAmmo;
        // Starting from 3, fervour_50 gives 9 and fervour_-20 then gives 7. The top of the range
        // is 12, as the fervour range test shows.
        ammo.Ammo = 3f;
        Ok("fervour_50");
        Assert.Equal(9f, ammo.Ammo);
        Ok("fervour_-20");
        Assert.Equal(7f, ammo.Ammo);

        // Casts take their aim from the player's look angle. Casting must leave the chosen curse
        // 1103 in place.
        Player.GetComponent<StateMachine>().LookAngle = 90f;
        Ok("castblast", "castfireball", "castprojectile", "castslash", "casttentacle");
        Assert.Equal(["Spell_EnemyBlast", "Spell_Fireball", "Spell_ProjectileAOE", "Spell_MegaSlash", "Spell_Tentacle"], Player.playerSpells.Casts.TakeLast(5).Select(c => c.spell));
        Assert.All(Player.playerSpells.Casts, c => Assert.Equal(90f, c.aim));
        Assert.Equal((EquipmentType)1103, Player.currentCurse);
    });

    [Fact]
    public void ResourceCodesDropPickupsAtThePlayerOrTakeFromTheInventory()
    {
        // Ten single gold pickups are expected. At least one sits at the player's position moved
        // to z -1, with an angle from 180 up to but not including 360.
        Player.transform.position = new Vector3(2, 3, 0);
        int coins = Object.FindObjectsOfType<PickUp>().Count(p => p.type == InventoryItem.ITEM_TYPE.GOLD_REWARD);
        Ok("coins_10");
        PickUp[] dropped = Object.FindObjectsOfType<PickUp>().Where(p => p.type == InventoryItem.ITEM_TYPE.GOLD_REWARD).ToArray();
        Assert.Equal(coins + 10, dropped.Length);
        Assert.Contains(dropped, p => p.transform.position == new Vector3(2, 3, -1) && p.quantity == 1 && p.Angle is >= 180 and < 360);

        InventoryItem wood = Inventory.GetItemByType(InventoryItem.ITEM_TYPE.WOOD), gold = Inventory.GetItemByType(InventoryItem.ITEM_TYPE.GOLD_REWARD);
        (int woodHeld, int goldHeld) = (wood.quantity, gold.quantity);
        // Negative resource codes take from the inventory instead of dropping pickups. A second
        // coins_-100 retries and leaves the gold as it was.
        Ok("wood_-25");
        Assert.Equal(woodHeld - 25, wood.quantity);
        Ok("coins_-100");
        Assert.Equal(goldHeld - 100, gold.quantity);
        Assert.Equal("Retry", Run("coins_-100"));
        Assert.Equal(goldHeld - 100, gold.quantity);
        (wood.quantity, gold.quantity) = (woodHeld, goldHeld);
    }

    [Fact]
    public void HealthCodesHurtHealAndMoveTheHeartPools() => InDungeon(() =>
    {
        // The hearts are fixed at 5 of 6 HP with no extra hearts. damage4 takes this to 1, heal
        // adds one, heal4 adds four to reach 6, and healall fills to totalHP.
        Health h = PlayerHealth;
        (h.HP, h.totalHP, h.SpiritHearts, h.TotalSpiritHearts, h.BlueHearts, h.BlackHearts) = (5, 6, 0, 0, 0, 0);
        Ok("damage4");
        Assert.Equal(1f, h.HP);
        Ok("heal");
        Assert.Equal(2f, h.HP);
        Ok("heal4");
        Assert.Equal(6f, h.HP);
        h.HP = 3;
        Ok("healall");
        Assert.Equal(6f, h.HP);

        Ok("givespirit", "giveblue", "giveblack");
        // Each give code is expected to add two of its kind. For spirit hearts that means both the
        // total and the current count.
        Assert.Equal((2f, 2f, 2f, 2f), (h.TotalSpiritHearts, h.SpiritHearts, h.BlueHearts, h.BlackHearts));
        Ok("takespirit", "takeblue", "takeblack");
        Assert.Equal((0f, 0f, 0f, 0f), (h.TotalSpiritHearts, h.SpiritHearts, h.BlueHearts, h.BlackHearts));
        // takehearts clears both the spirit and the blue hearts given just before.
        Ok("giveblue", "givespirit", "takehearts");
        Assert.Equal((0f, 0f, 0f), (h.TotalSpiritHearts, h.SpiritHearts, h.BlueHearts));

        h.BlueHearts = 3;
        // damageall with 3 blue hearts removes those and leaves the player at 1 HP. money100 then
        // costs one HP, from 3 to 2. HP is set back to 6 at the end.
        Ok("damageall");
        Assert.Equal((1f, 0f), (h.HP, h.BlueHearts));
        h.HP = 3;
        Ok("money100");
        Assert.Equal(2f, h.HP);
        h.HP = 6;
    });

    [Fact]
    public void AilmentCodesAfflictAndCureThePlayer() => InDungeon(() =>
    {
        Health h = PlayerHealth;
        foreach (string ailment in new[] { "poison", "ice", "electric", "charm" })
        {
            // Each ailment is read from its counter field, and electric's is electrifiedCounter.
            // -1 means no ailment is active.
            string counter = (ailment == "electric" ? "electrified" : ailment) + "Counter";
            Ok(ailment);
            Assert.True(h.IsAilemented, ailment);
            Assert.NotEqual(-1, (int)GameEffects.getProperty(h, counter));
            Ok("rem" + ailment);
            Assert.Equal(-1, (int)GameEffects.getProperty(h, counter));
            Assert.False(h.IsAilemented, ailment);
        }
    });

    [Fact]
    public void RelicAndTarotCodesGiveChargeDrainAndTake() => InDungeon(() =>
    {
        PlayerRelic relic = Player.playerRelic;
        Ok("giverelic");
        Assert.NotNull(relic.CurrentRelic);
        Ok("chargerelic");
        // Charging fills the relic to 10 and draining empties it to 0.
        Assert.Equal(10f, relic.ChargedAmount);
        Ok("drainrelic");
        Assert.Equal(0f, relic.ChargedAmount);
        Ok("takerelic");
        Assert.Null(relic.CurrentRelic);

        // Trinkets already held go back into the deck, so givetarot has cards to draw. The engine
        // runs for at most 10 steps until two cards are held, and taketarot then removes one.
        TarotCards.Deck.AddRange(Player.RunTrinkets);
        Player.RunTrinkets.Clear();
        Ok("givetarot");
        StandIn.Engine.RunUntil(() => Player.RunTrinkets.Count == 2, 10);
        Assert.Equal(2, Player.RunTrinkets.Count);
        Ok("taketarot");
        Assert.Single(Player.RunTrinkets);
    });

    [Fact]
    public void EnemyCodesSpawnIntoTheRoomAndChestAndKill() => InDungeon(() =>
    {
        Health patroller = World.Patroller.health;
        patroller.HP = 3;
        Transform room = World.DungeonRoom.generateRoom.transform;
        List<Health> chest = Interaction_Chest.Instance.Enemies;
        int enemies = chest.Count;
        Ok("spawn");
        Ok("spawn3");
        // spawn adds one enemy and spawn3 adds three, so the chest tracks four more. Each is
        // active, parented to the room, a clone and not flashing red.
        Assert.Equal(enemies + 4, chest.Count);
        foreach (Health spawned in chest.Skip(enemies))
        {
            Assert.True(spawned.gameObject.activeInHierarchy);
            Assert.Equal(room, spawned.transform.parent);
            Assert.EndsWith("(Clone)", spawned.name);
            Assert.All(spawned.GetComponentsInChildren<SimpleSpineFlash>(true), f => Assert.False(f.FlashingRed));
        }
        // Twenty picks must each succeed and return a prefab rather than a clone.
        Assert.All(Enumerable.Range(0, 20), _ => Assert.True(EnemySpawnHelper.TryPickEnemyPrefab(out GameObject picked) && !picked.name.EndsWith("(Clone)")));

        Ok("spawnhelp");
        // spawnhelp is expected to add the follower behind the newest demon.
        Assert.Contains(Data.Followers, f => f.ID == BiomeGenerator.Instance.Demons[^1].followerId);
        Ok("killenemies");
        Assert.All(chest.Skip(enemies).Append(patroller), h => Assert.Equal(0f, h.HP));
        patroller.HP = 3;
        Ok("killenemy");
        Assert.Equal(0f, patroller.HP);
        // The template is set to 0 HP before a spawn, and killenemy must still succeed afterwards.
        World.EnemyTemplate.GetComponent<Health>().HP = 0;
        Ok("spawn");
        Ok("killenemy");
        patroller.HP = 3;
        // killboss retries outside a boss room, and succeeds once IsBoss is set.
        Assert.Equal("Retry", Run("killboss"));
        World.DungeonRoom.IsBoss = true;
        try
        {
            Ok("killboss");
            Assert.Equal(0f, patroller.HP);
        }
        finally { World.DungeonRoom.IsBoss = false; }
    });

    [Fact]
    public void BaseCodesBuildResetCooldownsAndGrow()
    {
        World.ReturnToBase();
        // Exactly one build site exists of each kind. The XOR checks that build advances one of
        // them: site 0 to 30 or project 10 to 60. buildall then advances both.
        var site = StructureManager.GetAllStructuresOfType<Structures_BuildSite>().Single();
        var project = StructureManager.GetAllStructuresOfType<Structures_BuildSiteProject>().Single();
        (site.BuildProgress, project.BuildProgress) = (0f, 10f);
        Ok("build");
        Assert.True(site.BuildProgress == 30f ^ project.BuildProgress == 60f);
        Ok("buildall");
        Assert.Equal((30f, 60f), (site.BuildProgress, project.BuildProgress));
        Data.LastUsedSermonRitualDayIndex = [3, -1, 7];
        Ok("cooldowns");
        // cooldowns sets every sermon and ritual day index to -1.
        Assert.Equal([-1, -1, -1], Data.LastUsedSermonRitualDayIndex);
        int weeds = StructureManager.WeedUpdates.GetValueOrDefault(FollowerLocation.Base);
        Ok("grow");
        // grow queues five weed updates at the base.
        Assert.Equal(weeds + 5, StructureManager.WeedUpdates[FollowerLocation.Base]);
    }

    [Fact]
    public void FaithHungerAndLoyaltyCodesMoveTheCultAndEveryFollower()
    {
        World.ReturnToBase();
        foreach (FollowerInfo f in Data.Followers) (f.Faith, f.Satiation, f.Starvation) = (50f, 50f, 5f);
        CultFaithManager.StaticFaith = 40f;
        // faithup adds 10 to cult faith, from 40 to 50, and 10 to every follower's faith. The bar
        // shows 50 / 85, and 85 is the cap the faith caps test reaches.
        Ok("faithup");
        Assert.Equal(50f, CultFaithManager.StaticFaith);
        Assert.All(Data.Followers, f => Assert.Equal(60f, f.Faith));
        Assert.Equal(50f / 85f, CultFaithManager.Instance.BarController.Size);
        Assert.Equal(NotificationBase.Flair.Positive, CultFaithManager.Instance.BarController.Notification.Flair);
        Ok("faithdown");
        Assert.Equal(40f, CultFaithManager.StaticFaith);
        Assert.All(Data.Followers, f => Assert.Equal(50f, f.Faith));

        FollowerBrain starving = FollowerBrain.GetOrCreateBrain(Data.Followers[0]);
        starving.AddThought(Thought.Malnourished);
        // hungerdown is expected to raise satiation by 10, from 50 to 60, clear starvation and
        // drop Malnourished. hungerup brings satiation back to 50.
        Ok("hungerdown");
        Assert.All(Data.Followers, f => Assert.Equal((60f, 0f), (f.Satiation, f.Starvation)));
        Assert.False(starving.HasThought(Thought.Malnourished));
        Ok("hungerup");
        Assert.All(Data.Followers, f => Assert.Equal(50f, f.Satiation));

        foreach (FollowerBrain b in Brains) b.Stats.Adoration = 5f;
        // loyaltyup adds 10 adoration, from 5 to 15, with the BlessedbyAltar action. A spawned
        // follower's bar shows 0.15 for 15.
        Ok("loyaltyup");
        Assert.All(Brains, b => Assert.Equal(15f, b.Stats.Adoration));
        FollowerBrain spawned = Brains.First(b => FollowerManager.FindFollowerByID(b.Info.ID) != null);
        Assert.Contains(FollowerBrain.AdorationActions.BlessedbyAltar, spawned.Adorations);
        Assert.Equal(0.15f, FollowerManager.FindFollowerByID(spawned.Info.ID).AdorationUI.BarController.Size);
        // Two loyaltydown steps go from 15 to 5 and then to 0, which shows adoration floors at 0.
        Ok("loyaltydown", "loyaltydown");
        Assert.All(Brains, b => Assert.Equal(0f, b.Stats.Adoration));
    }

    /// <summary>Adds followers known only as data, for effects that act on many; removed afterwards.</summary>
    private static void WithExtraFollowers(int count, Action body)
    {
        // These followers exist only as data. RemoveAll with extra.Contains removes exactly these
        // objects, even if the body fails.
        var extra = Enumerable.Range(0, count).Select(_ => FollowerInfo.NewCharacter(FollowerLocation.Base, "extra")).ToList();
        Data.Followers.AddRange(extra);
        try { body(); }
        finally { Data.Followers.RemoveAll(extra.Contains); }
    }

    [Fact]
    public void ForcePoopAndPukeLeavesSpecialPoopsAndMessPlainOnes()
    {
        World.ReturnToBase();
        WithExtraFollowers(40, () =>
        {
            int living = Data.Followers.Count(f => f.HP > 0);
            // All poop types in the range are cleared first, so only the poops this code makes are
            // counted.
            StructureManager.Structures.RemoveAll(s => s.Data.Type is >= StructureBrain.TYPES.POOP and <= StructureBrain.TYPES.SHRINE_2_POOP_STACK);
            Ok("forcepoopandpuke");
            var poops = StructureManager.Structures.Where(s => s.Data.Type is >= StructureBrain.TYPES.POOP and <= StructureBrain.TYPES.SHRINE_2_POOP_STACK).ToList();
            // One poop per living follower, with at least one special type. The ForceSpecialPoops
            // flag must be off again afterwards.
            Assert.Equal(living, poops.Count);
            Assert.Contains(poops, s => s.Data.Type != StructureBrain.TYPES.POOP);
            Assert.False(PriroTiaMod.ForceSpecialPoops);
            Ok("mess");
            // A following mess makes only plain poops: the last living-count structures are all
            // POOP.
            Assert.All(StructureManager.Structures.Skip(StructureManager.Structures.Count - living), s => Assert.Equal(StructureBrain.TYPES.POOP, s.Data.Type));
        });
    }

    [Fact]
    public void AnEnabledEnemyOnboardingIsHeldByThePlugin()
    {
        // The first enabled onboarding is held. A second instance does not replace it, and
        // disabling then re-enabling the first keeps it held.
        var onboarding = new GameObject("Onboarding").AddComponent<EnemyOnboarding>();
        Assert.Same(onboarding, PriroTiaMod.eo);
        var other = new GameObject("Onboarding 2").AddComponent<EnemyOnboarding>();
        onboarding.gameObject.SetActive(false);
        onboarding.gameObject.SetActive(true);
        Assert.Same(onboarding, PriroTiaMod.eo);
        Object.Destroy(onboarding.gameObject);
        Object.Destroy(other.gameObject);
    }

    [Fact]
    public void KillingAPatrollerDropsGoneFlashesAndSurvivesAFlashWithoutSkeleton() => InDungeon(() =>
    {
        EnemyPatroller patroller = World.Patroller;
        patroller.health.HP = 3;
        SimpleSpineFlash[] before = patroller.SimpleSpineFlashes;
        SimpleSpineFlash kept = World.AddFlash(patroller.gameObject), destroyed = World.AddFlash(patroller.gameObject);
        SimpleSpineFlash hidden = World.AddFlash(patroller.gameObject), broken = World.AddFlash(patroller.gameObject);
        // Four flashes are set up: one kept, one destroyed, one whose object is inactive, and one
        // with no Spine. After a kill only the kept one and the one without a Spine remain. The
        // kept one flashes red with green 0.5, and the one without a Spine must not stop the kill.
        Object.Destroy(destroyed);
        hidden.gameObject.SetActive(false);
        broken.Spine = null;
        patroller.SimpleSpineFlashes = [kept, destroyed, hidden, broken];
        try
        {
            Ok("killenemy");
            Assert.Equal(0f, patroller.health.HP);
            Assert.Equal([kept, broken], patroller.SimpleSpineFlashes);
            Assert.True(kept.FlashingRed);
            Assert.Equal(0.5f, kept.Spine.Skeleton.Color.g);
        }
        finally
        {
            // The original flash array is put back and the added objects are destroyed, so later
            // tests see the patroller as before.
            patroller.SimpleSpineFlashes = before;
            foreach (SimpleSpineFlash f in new[] { kept, hidden, broken }) Object.Destroy(f.gameObject);
        }
    });

    [Fact]
    public void CrusadeCodesRetryAtBaseAndBaseCodesInACrusade()
    {
        World.ReturnToBase();
        // Crusade codes retry at base. Inside a crusade, base codes retry, while forcepoopandpuke
        // answers Failure.
        foreach (string code in new[] { "heal", "poison", "curseup", "fervour_20", "castblast", "giverelic", "givetarot", "spawn", "killenemy" })
            Assert.True("Retry" == Run(code), code);
        InDungeon(() =>
        {
            foreach (string code in new[] { "build", "cooldowns", "grow", "killfollower", "levelup", "sleep", "mess" })
                Assert.True("Retry" == Run(code), code);
            Assert.Equal("Failure", Run("forcepoopandpuke"));
        });
    }

    [Fact]
    public void HeartSumsDecideWhetherDamageAndHealingLand() => InDungeon(() =>
    {
        Health h = PlayerHealth;
        try
        {
            (h.HP, h.totalHP, h.SpiritHearts, h.TotalSpiritHearts, h.BlueHearts, h.BlackHearts) = (1, 6, 0, 0, 0, 0);
            // With 1 HP and 1 blue heart, money100 retries. damage4 with HP 2 and black 2, four in
            // all, retries. One more spirit heart makes five, and then it lands.
            h.BlueHearts = 1;
            Assert.Equal("Retry", Run("money100"));
            (h.HP, h.BlueHearts, h.BlackHearts) = (2, 0, 2);
            Assert.Equal("Retry", Run("damage4"));
            h.SpiritHearts = 1;
            Ok("damage4");

            (h.HP, h.SpiritHearts, h.TotalSpiritHearts, h.BlueHearts) = (6, 0, 2, 0);
            // heal lands at full HP when spirit hearts have room (0 of 2) and retries once they
            // are full (2 of 2).
            Ok("heal");
            (h.HP, h.SpiritHearts) = (6, 2);
            Assert.Equal("Retry", Run("heal"));

            (h.TotalSpiritHearts, h.SpiritHearts) = (4, 3);
            // takespirit removes two from the total, 4 to 2, and the current count 3 is capped to
            // 2.
            Ok("takespirit");
            Assert.Equal((2f, 2f), (h.TotalSpiritHearts, h.SpiritHearts));
            (h.TotalSpiritHearts, h.SpiritHearts, h.BlueHearts, h.BlackHearts) = (0, 1, 0, 0);
            // One current spirit heart with no total, and no blue or black hearts, leaves
            // takehearts and takeblue with nothing to take, so both retry.
            Assert.Equal("Retry", Run("takehearts"));
            Assert.Equal("Retry", Run("takeblue"));
        }
        finally { (h.HP, h.totalHP, h.SpiritHearts, h.TotalSpiritHearts, h.BlueHearts, h.BlackHearts) = (6, 6, 0, 0, 0, 0); }
    });

    [Fact]
    public void FervourStaysWithinItsRangeAndNeedsCurses() => InDungeon(() =>
    {
        FaithAmmo ammo = Player.playerSpells.faithAmmo;
        ammo.Ammo = 10f;
        // From 10, fervour_50 stops at the top of 12, and fervour_20 there retries. From 1,
        // fervour_-100 stops at 0, and fervour_-20 there retries.
        Ok("fervour_50");
        Assert.Equal(12f, ammo.Ammo);
        Assert.Equal("Retry", Run("fervour_20"));
        ammo.Ammo = 1f;
        Ok("fervour_-100");
        Assert.Equal(0f, ammo.Ammo);
        Assert.Equal("Retry", Run("fervour_-20"));
        // With spells disabled, both fervour and curse codes retry. The flag is put back in the
        // finally.
        Data.EnabledSpells = false;
        try
        {
            Assert.Equal("Retry", Run("fervour_50"));
            Assert.Equal("Retry", Run("curse_500"));
        }
        finally { Data.EnabledSpells = true; }
        Data.CurrentRunCurseLevel = 1;
        // At curse level 1, cursedown retries.
        Assert.Equal("Retry", Run("cursedown"));
    });

    [Fact]
    public void FaithStopsAtItsCaps()
    {
        World.ReturnToBase();
        foreach (FollowerInfo f in Data.Followers) f.Faith = 95f;
        CultFaithManager.StaticFaith = 78f;
        // From 78, faithup stops at 85 with a full bar, and follower faith stops at 100. From 81
        // the code retries.
        Ok("faithup");
        Assert.Equal(85f, CultFaithManager.StaticFaith);
        Assert.Equal(1f, CultFaithManager.Instance.BarController.Size);
        Assert.All(Data.Followers, f => Assert.Equal(100f, f.Faith));
        CultFaithManager.StaticFaith = 81f;
        Assert.Equal("Retry", Run("faithup"));
        foreach (FollowerInfo f in Data.Followers) f.Faith = 5f;
        CultFaithManager.StaticFaith = 4f;
        // From 4, faithdown stops at 0, and follower faith from 5 also stops at 0. Another
        // faithdown then retries.
        Ok("faithdown");
        Assert.Equal(0f, CultFaithManager.StaticFaith);
        Assert.All(Data.Followers, f => Assert.Equal(0f, f.Faith));
        Assert.Equal("Retry", Run("faithdown"));
        CultFaithManager.StaticFaith = 40f;
    }

    [Fact]
    public void SpecialPoopsFollowTheirWeightsAndTheShrine()
    {
        World.ReturnToBase();
        StructureBrain.TYPES[] Poops()
        {
            // The structures this call adds are read and then removed, so each sample starts from
            // the same structure list.
            int before = StructureManager.Structures.Count;
            Ok("forcepoopandpuke");
            StructureBrain.TYPES[] types = StructureManager.Structures.Skip(before).Select(s => s.Data.Type).ToArray();
            StructureManager.Structures.RemoveRange(before, types.Length);
            return types;
        }
        // 400 extra followers give a sample large enough for the share ranges below to hold.
        WithExtraFollowers(400, () =>
        {
            // Without the first shrine, no SHRINE_POOP_STACK appears. Plain poops make up 20 to 40
            // percent and SHRINE_2 stacks 10 to 30 percent.
            Data.HasBuiltShrine1 = false;
            StructureBrain.TYPES[] types = Poops();
            Assert.DoesNotContain(StructureBrain.TYPES.SHRINE_POOP_STACK, types);
            Assert.InRange(types.Count(t => t == StructureBrain.TYPES.POOP) / (float)types.Length, 0.2f, 0.4f);
            Assert.InRange(types.Count(t => t == StructureBrain.TYPES.SHRINE_2_POOP_STACK) / (float)types.Length, 0.1f, 0.3f);
            Data.HasBuiltShrine1 = true;
            try
            {
                types = Poops();
                // With the shrine built, shrine stacks make up 4 to 16 percent and DOO_DOO stacks
                // 12 to 28 percent.
                Assert.InRange(types.Count(t => t == StructureBrain.TYPES.SHRINE_POOP_STACK) / (float)types.Length, 0.04f, 0.16f);
                Assert.InRange(types.Count(t => t == StructureBrain.TYPES.DOO_DOO_STACK) / (float)types.Length, 0.12f, 0.28f);
            }
            finally { Data.HasBuiltShrine1 = false; }
        });
    }

    [Fact]
    public void AilmentsDoNotStackAndImmunityRetries() => InDungeon(() =>
    {
        Health h = PlayerHealth;
        // rempoison retries with no poison. ice retries while poisoned, so ailments do not stack.
        Assert.Equal("Retry", Run("rempoison"));
        Ok("poison");
        Assert.Equal("Retry", Run("ice"));
        Ok("rempoison");
        // A player in the poison-immune list, or one that cannot be charmed, makes the matching
        // code retry. Each setting is undone in its finally.
        TrinketManager.PoisonImmunePlayers.Add(Player);
        try { Assert.Equal("Retry", Run("poison")); }
        finally { TrinketManager.PoisonImmunePlayers.Clear(); }
        h.CanBeCharmed = false;
        try { Assert.Equal("Retry", Run("charm")); }
        finally { h.CanBeCharmed = true; }
        Assert.False(h.IsAilemented);
    });

    [Fact]
    public void AddSelfTakesTheSpeciesFromTheParametersFailsForAnUnknownOneAndSpawnsAtAManagedBase()
    {
        World.ReturnToBase();
        // The species can come from parameters as {"species": {"value": "Owl"}}, which gives skin
        // character 16.
        Assert.Equal("Success", (string)RunFor("bob", "addself", new JObject { ["species"] = new JObject { ["value"] = "Owl" } })["status"]);
        Assert.Equal(("bob", 16), (Data.Followers[^1].Name, Data.Followers[^1].SkinCharacter));
        // An unknown species under "Species" fails with a message naming it, and no follower is
        // added.
        JObject unknown = RunFor("carl", "addself", new JObject { ["Species"] = "Unicorn" });
        Assert.Equal(("Failure", "Unknown follower species: Unicorn"), ((string)unknown["status"], (string)unknown["message"]));
        Assert.DoesNotContain(Data.Followers, f => f.Name == "carl");

        Assert.Equal("Success", (string)RunFor("dora", "addself_Crab")["status"]);
        // At the base the new follower is spawned in the Builder outfit, at the player's position.
        Follower dora = FollowerManager.FindFollowerByID(Data.Followers[^1].ID);
        Assert.Equal(("dora", FollowerOutfitType.Builder), (dora.Brain.Info.Name, dora.Brain.Info.Outfit));
        Assert.Equal(Player.transform.position, dora.transform.position);
    }

    [Fact]
    public void TarotAndRelicCodesRetryWithNothingToGiveOrTake() => InDungeon(() =>
    {
        Player.RunTrinkets.Clear();
        Assert.Equal("Retry", Run("taketarot"));
        List<TarotCards.TarotCard> deck = [.. TarotCards.Deck];
        // The deck is cut to its first card. givetarot hands over just that card, and a second
        // givetarot retries. The engine runs a fixed 3 steps because the condition is never met.
        // The finally puts the full deck back.
        TarotCards.Deck.RemoveRange(1, deck.Count - 1);
        try
        {
            Ok("givetarot");
            StandIn.Engine.RunUntil(() => false, 3);
            Assert.Equal([deck[0]], Player.RunTrinkets);
            Assert.Equal("Retry", Run("givetarot"));
        }
        finally { TarotCards.Deck.Clear(); TarotCards.Deck.AddRange(deck); Player.RunTrinkets.Clear(); }

        Assert.Equal("Retry", Run("takerelic"));
        // giverelic retries while a menu is open.
        UIManager.Instance.CurrentMenu = new GameObject("Menu").AddComponent<UIMenuBase>();
        try { Assert.Equal("Retry", Run("giverelic")); }
        finally { UIManager.Instance.CurrentMenu = null; }
        // With a required charge of 0, a given relic cannot be charged, so chargerelic retries.
        Player.playerRelic.RequiredChargeAmount = 0f;
        try
        {
            Ok("giverelic");
            Assert.Equal("Retry", Run("chargerelic"));
        }
        finally { Player.playerRelic.RequiredChargeAmount = 10f; Player.playerRelic.CurrentRelic = null; }
    });

    [Fact]
    public void EnemyCodesRetryInBossAndClearedRooms() => InDungeon(() =>
    {
        Health patroller = World.Patroller.health;
        // With the patroller at 0 HP, both kill codes retry. A completed room makes spawn retry.
        patroller.HP = 0;
        Assert.Equal("Retry", Run("killenemies"));
        Assert.Equal("Retry", Run("killenemy"));
        patroller.HP = 3;
        World.DungeonRoom.Completed = true;
        try { Assert.Equal("Retry", Run("spawn")); }
        finally { World.DungeonRoom.Completed = false; }
        // In a boss room, killenemy and spawn3 retry, and the patroller keeps its 3 HP.
        World.DungeonRoom.IsBoss = true;
        try
        {
            Assert.Equal("Retry", Run("killenemy"));
            Assert.Equal("Retry", Run("spawn3"));
        }
        finally { World.DungeonRoom.IsBoss = false; }
        Assert.Equal(3f, patroller.HP);
    });
}
