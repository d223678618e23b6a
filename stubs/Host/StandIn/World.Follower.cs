/*
 * Stand-in for the loaded world of the FollowerBrain game: the player at base (its location manager
 * registered) with a curse, fervour, a weapon and some of each resource; three followers and one
 * dead one with its corpse; buildings (a bed, two build sites); the species table; a crusade's
 * biome with a start room and a room holding an enemy template, a patroller with its hit flashes
 * and the chest. The terminal's `crusade` and `base` (typed lines) and the tests move the player
 * between the base and the crusade room.
 */
using MMBiomeGeneration;
using MMRoomGeneration;
using Lamb.UI;
using RoboRyanTron.Unite2017.Audio;
using Spine.Unity;
using UnityEngine;

namespace StandIn
{
    public static partial class World
    {
        private static readonly string[] s_species =
        [
            "Cat", "Dog", "Pig", "Deer", "Fox", "Axolotl", "Starfish", "Fish", "Shrew", "Crab", "Snail", "Nightwolf",
            "Butterfly", "Squirrel", "Shrimp", "Koala", "Owl", "Volvy", "Snake", "Poop", "Seal", "Lemur", "Caterpillar",
            "Worm", "Sozo", "Abomination", "Mushroom", "Bee", "Tapir", "Turtle", "Monkey", "Narwal", "Cthulhu", "Webber",
            "Lion", "Penguin", "Kiwi", "Pelican", "DeerSkull", "BatDemon", "Crow", "Moose", "Gorilla", "Mosquito",
            "Goldfish", "Possum", "Hammerhead", "Llama", "Tiger", "Sphynx", "LadyBug", "StarBunny",
        ];

        public static PlayerFarming FollowerPlayer { get; private set; }

        /// <summary>The crusade room the tests enter (the start room is left of it).</summary>
        public static BiomeRoom DungeonRoom { get; private set; }

        /// <summary>The inactive enemy the generated room keeps as a template.</summary>
        public static GameObject EnemyTemplate { get; private set; }

        public static EnemyPatroller Patroller { get; private set; }

        private static LocationManager s_baseManager;

        /// <summary>The player walks into the crusade room; the base's location manager is gone.</summary>
        public static void EnterDungeon()
        {
            PlayerFarming.Location = (FollowerLocation)7;
            BiomeGenerator.Instance.CurrentRoom = DungeonRoom;
            LocationManager.LocationManagers.Remove(FollowerLocation.Base);
        }

        /// <summary>The player is back at the cult base, which its location manager holds.</summary>
        public static void ReturnToBase()
        {
            PlayerFarming.Location = FollowerLocation.Base;
            BiomeGenerator.Instance.CurrentRoom = null;
            LocationManager.LocationManagers[FollowerLocation.Base] = s_baseManager;
        }

        private static void LoadFollower()
        {
            Health.team2.Clear();
            FollowerBrain.AllBrains.Clear();
            FollowerManager.UniqueFollowers.Clear();
            FollowerManager.SimFollowers.Clear();
            StructureManager.Structures.Clear();
            StructureManager.CollapsibleTypes.Clear();
            StructureManager.WeedUpdates.Clear();
            StructuresData.BuildDurations.Clear();
            DeadWorshipper.DeadWorshippers.Clear();
            LocationManager.LocationManagers.Clear();
            BiomeRoom.Rooms.Clear();
            TarotCards.Deck.Clear();
            EquipmentManager.Relics.Clear();
            TrinketManager.PoisonImmunePlayers.Clear();
            Inventory.items.Clear();
            DataManager.UnlockedFollowerSkins.Clear();
            DataManager.BlackList.Clear();
            FollowerInfo.LastID = 0;
            MMTools.ActivateMiniMap.DisableTeleporting = false;

            DataManager.Instance = new DataManager { EnabledSpells = true, CurrentRunCurseLevel = 2, CurrentRunWeaponLevel = 1, LastUsedSermonRitualDayIndex = [3, -1, 7] };
            UIManager.Instance = new UIManager();
            new GameObject("HUD").AddComponent<HUD_Manager>();
            new GameObject("BiomeConstants").AddComponent<BiomeConstants>();
            new GameObject("AudioManager").AddComponent<AudioManager>();
            new GameObject("CultFaith").AddComponent<CultFaithManager>();
            new GameObject("Notifications").AddComponent<NotificationCentre>();
            new GameObject("RoomManager").AddComponent<RoomManager>();
            new GameObject("ObjectPool").AddComponent<ObjectPool>();
            CultFaithManager.StaticFaith = 40f;

            s_baseManager = new GameObject("Base").AddComponent<LocationManager>();
            LoadFollowerPlayer();
            LoadFollowerCult();
            LoadFollowerBiome();
            ReturnToBase();
            new Terminal.ConsoleCommand("crusade", "The player walks into the crusade room.", _ => EnterDungeon());
            new Terminal.ConsoleCommand("base", "The player goes back to the cult base.", _ => ReturnToBase());
        }

        private static void LoadFollowerPlayer()
        {
            var obj = new GameObject("Player") { tag = "Player" };
            obj.AddComponent<StateMachine>();
            PlayerFarming player = FollowerPlayer = obj.AddComponent<PlayerFarming>();
            player.playerController = obj.AddComponent<PlayerController>();
            player.playerWeapon = obj.AddComponent<PlayerWeapon>();
            player.playerSpells = obj.AddComponent<PlayerSpells>();
            player.Spine = obj.AddComponent<SkeletonAnimation>();
            player.CameraBone = new GameObject("CameraBone");
            player.CameraBone.transform.parent = obj.transform;
            Health health = obj.AddComponent<Health>();
            health.isPlayer = true;
            health.team = Health.Team.PlayerTeam;
            health.HP = health.totalHP = 6f;
            player.currentCurse = (EquipmentType)500;
            player.currentWeapon = (EquipmentType)200;
            player.currentWeaponLevel = 1;
            player.CurrentWeaponInfo.WeaponData.PickupAnimationKey = "weapon-pickup";
            player.playerSpells.faithAmmo.Total = 12f;
            player.playerSpells.faithAmmo.Ammo = 6f;
            player.playerRelic.RequiredChargeAmount = 10f;
            EquipmentManager.Relics.Add(new RelicData { RelicType = RelicType.Blessed });
            EquipmentManager.Relics.Add(new RelicData { RelicType = RelicType.Damned });
            foreach (string card in new[] { "Hearts", "Swords", "Moon" }) TarotCards.Deck.Add(new TarotCards.TarotCard { Name = card });
            foreach (InventoryItem.ITEM_TYPE item in new[] { InventoryItem.ITEM_TYPE.GOLD_REWARD, InventoryItem.ITEM_TYPE.WOOD, InventoryItem.ITEM_TYPE.STONE, InventoryItem.ITEM_TYPE.BONE, InventoryItem.ITEM_TYPE.MEAT, InventoryItem.ITEM_TYPE.BERRY })
                Inventory.items.Add(new InventoryItem { type = item, quantity = 100 });
        }

        private static void LoadFollowerCult()
        {
            WorshipperData.Instance = new WorshipperData();
            foreach (string species in s_species)
                WorshipperData.Instance.Characters.Add(new WorshipperData.SkinAndData
                {
                    Title = species,
                    Skin = { new WorshipperData.CharacterSkin { Skin = species } },
                    SlotAndColours = { new WorshipperData.SlotAndColour() },
                });

            int level = 1;
            foreach (string name in new[] { "Ada", "Bo", "Cyd" })
            {
                FollowerInfo info = FollowerInfo.NewCharacter(FollowerLocation.Base, name);
                info.Faith = info.Satiation = 50f;
                info.XPLevel = level;
                level += 4;
                FollowerManager.CreateNewFollower(info, new Vector3(info.ID, 0, 0));
            }

            FollowerInfo dead = FollowerInfo.NewCharacter(FollowerLocation.Base, "Dax");
            dead.Age = 50;
            dead.LifeExpectancy = 45;
            DataManager.Instance.Followers_Dead.Add(dead);
            DataManager.Instance.Followers_Dead_IDs.Add(dead.ID);
            var corpse = new GameObject("Corpse").AddComponent<DeadWorshipper>();
            corpse.followerInfo = dead;
            corpse.Spine = corpse.gameObject.AddComponent<SkeletonAnimation>();
            corpse.Structure = corpse.gameObject.AddComponent<Structure>();
            corpse.Structure.Brain = new StructureBrain { Data = { Type = StructureBrain.TYPES.GRAVE, Location = FollowerLocation.Base } };
            StructureManager.Structures.Add(corpse.Structure.Brain);
            DeadWorshipper.DeadWorshippers.Add(corpse);

            StructureManager.CollapsibleTypes.Add(StructureBrain.TYPES.BED_2);
            StructureManager.Structures.Add(new Structures_Bed { Data = { Type = StructureBrain.TYPES.BED_2, Location = FollowerLocation.Base } });
            StructuresData.BuildDurations[StructureBrain.TYPES.FARM_PLOT] = 30f;
            StructuresData.BuildDurations[StructureBrain.TYPES.SHRINE] = 60f;
            StructureManager.Structures.Add(new Structures_BuildSite { Data = { Type = StructureBrain.TYPES.BUILD_SITE, ToBuildType = StructureBrain.TYPES.FARM_PLOT, Location = FollowerLocation.Base } });
            StructureManager.Structures.Add(new Structures_BuildSiteProject { Data = { Type = StructureBrain.TYPES.BUILD_SITE, ToBuildType = StructureBrain.TYPES.SHRINE, Location = FollowerLocation.Base }, BuildProgress = 10f });
        }

        private static void LoadFollowerBiome()
        {
            new GameObject("BiomeGenerator").AddComponent<BiomeGenerator>();
            BiomeRoom.Rooms.Add(new BiomeRoom { x = 0, y = 0 });
            GenerateRoom layout = new GameObject("Room").AddComponent<GenerateRoom>();
            DungeonRoom = new BiomeRoom { x = 1, y = 0, generateRoom = layout };
            BiomeRoom.Rooms.Add(DungeonRoom);

            EnemyTemplate = new GameObject("Bat");
            EnemyTemplate.transform.parent = layout.transform;
            EnemyTemplate.SetActive(false);
            Health template = EnemyTemplate.AddComponent<Health>();
            template.team = Health.Team.Team2;
            template.HP = template.totalHP = 2f;
            EnemyTemplate.AddComponent<UnitObject>().HasModifier = true;
            DropLootOnDeath loot = EnemyTemplate.AddComponent<DropLootOnDeath>();
            loot.LootToDrop = InventoryItem.ITEM_TYPE.XP_TRINKET;
            AddFlash(EnemyTemplate).FlashingRed = true;

            var patroller = new GameObject("Patroller");
            patroller.transform.parent = layout.transform;
            Health health = patroller.AddComponent<Health>();
            health.team = Health.Team.Team2;
            health.HP = health.totalHP = 3f;
            Health.team2.Add(health);
            Patroller = patroller.AddComponent<EnemyPatroller>();
            Patroller.SimpleSpineFlashes = [AddFlash(patroller), AddFlash(patroller)];

            var chest = new GameObject("Chest");
            chest.transform.parent = layout.transform;
            chest.AddComponent<Interaction_Chest>();
        }

        /// <summary>A hit flash on a child of the object, tinting a skeleton of its own.</summary>
        public static SimpleSpineFlash AddFlash(GameObject owner)
        {
            var obj = new GameObject(owner.name + " flash");
            obj.transform.parent = owner.transform;
            SimpleSpineFlash flash = obj.AddComponent<SimpleSpineFlash>();
            flash.Spine = obj.AddComponent<SkeletonAnimation>();
            return flash;
        }
    }
}
