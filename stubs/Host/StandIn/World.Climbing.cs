/*
 * Stand-in for the loaded world of the climbing game: a room of which the local player is the
 * master client (joined once the game's networking has started); the local character alive, with
 * its afflictions, movement, animations, balloons, hip and head, body parts, a renderer and a hat,
 * three item slots (two full, the first one held and selected) and a backpack; a dead teammate
 * (actor 2) whose ghost watches the local character; the rain, snow and wind zones and the
 * day-night manager; and the prefabs that the effects spawn: every item, the bee swarm, the
 * hazards (a vine in live edit, a shaky rock, a sleeping scorpion that may not move), the
 * tumbleweed, the tick bug, the zombie, the scoutmaster and the tornado.
 */
using Photon.Pun;
using UnityEngine;
using PhotonPlayer = Photon.Realtime.Player;

namespace StandIn
{
    public static partial class World
    {
        private static readonly string[] s_climbingItems =
        [
            "Airplane Food", "Anti-Rope Spool", "Antidote", "Apple Berry Green", "Apple Berry Red", "Apple Berry Yellow", "Backpack",
            "Bandages", "Beehive", "Berrynana Blue", "Berrynana Brown", "Berrynana Pink", "Berrynana Yellow", "BingBong", "Binoculars",
            "Bugle", "Bugle_Magic", "Bugle_Scoutmaster Variant", "ClimbingSpike", "Clusterberry Black", "Clusterberry Red",
            "Clusterberry Yellow", "Clusterberry_UNUSED", "ChainShooter", "Compass", "Cure-All", "Cursed Skull", "Egg", "Energy Drink",
            "FireWood", "FirstAidKit", "Flag_Plantable_Seagull", "Flag_Plantable_Turtle", "Flare", "Granola Bar", "Guidebook",
            "Heat Pack", "Item_Coconut", "Item_Coconut_half", "Item_Honeycomb", "Kingberry Green", "Kingberry Purple",
            "Kingberry Yellow", "Lantern", "Lantern_Faerie", "Lollipop", "MagicBean", "Marshmallow", "MedicinalRoot",
            "Mushroom Chubby", "Mushroom Cluster", "Mushroom Cluster Poison", "Mushroom Glow", "Mushroom Lace",
            "Mushroom Lace Poison", "Mushroom Normie", "Mushroom Normie Poison", "Napberry", "NestEgg", "PandorasBox", "Passport",
            "Pepper Berry", "Pirate Compass", "PortableStovetopItem", "RopeShooter", "RopeShooterAnti", "RopeSpool",
            "ScoutCookies", "ScoutEffigy", "ShelfShroom", "Shell Big", "Stone", "Toy", "TrailMix", "Warp Compass",
            "Winterberry Orange", "Winterberry Yellow", "BounceShroom", "HealingDart Variant", "GuidebookPage",
            "GuidebookPage_0_Intro", "GuidebookPage_1_Mushrooms", "GuidebookPage_2_Campfire", "GuidebookPage_3_Revival",
            "GuidebookPage_4_BodyHeat Variant", "GuidebookPage_5_Sleepy Variant", "GuidebookPage_6_Awake Variant",
            "GuidebookPage_7_Crashout Variant", "GuidebookPage_8_FirstTeams", "GuidebookPageScroll Variant", "HealingPuffShroom",
            "Berrynana Peel Blue Variant", "Berrynana Peel Brown Variant", "Berrynana Peel Pink Variant", "Berrynana Peel Yellow",
            "Bugfix", "Balloon", "BalloonBunch", "ScoutCannonItem", "Parasol", "Sunscreen", "AloeVera", "Dynamite", "Frisbee",
            "Flag_Plantable_Checkpoint", "RescueHook", "EggTurkey",
        ];

        /// <summary>The local character and the dead teammate (actor 2).</summary>
        public static Character Climber, Teammate;

        /// <summary>Loads the climbing world again: the objects of the last load are destroyed.</summary>
        public static void LoadClimbing()
        {
            foreach (GameObject old in s_climbingObjects) UnityEngine.Object.Destroy(old);
            int first = UnityEngine.Object.Live.Count;
            Character.AllCharacters.Clear();
            GameNotifications.shown.Clear();
            foreach (string item in s_climbingItems) Prefab<Item>(item);
            Prefab<global::BeeSwarm>("BeeSwarm");
            Prefab("VinePlane").AddComponent<VinePlane>().liveEdit = true;
            Prefab<ShakyRock>("ShakyRock");
            Scorpion scorpion = Prefab("Scorpion").AddComponent<Scorpion>();
            scorpion.sleeping = scorpion.forceNoMovement = true;
            Prefab<TumbleWeed>("TumbleWeed");
            Prefab("MushroomZombie");
            Prefab<BugfixOnYou>("BugfixOnYou");
            Prefab<Scoutmaster>("Character_Scoutmaster");
            Prefab<Tornado>("Tornado");

            PhotonPlayer local = Avatars[0].GetComponent<PhotonView>().Owner;
            Climber = NewCharacter("Scout", local, new Vector3(0, 10, 0));
            Character.localCharacter = Character.observedCharacter = Climber;
            Player player = Climber.player;
            player.itemSlots[0].prefab = Resources.Load<GameObject>("Apple Berry Red").GetComponent<Item>();
            player.itemSlots[1].prefab = Resources.Load<GameObject>("RopeSpool").GetComponent<Item>();
            player.backpackSlot.prefab = Resources.Load<GameObject>("Backpack").GetComponent<Item>();
            Climber.data.currentItem = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Apple Berry Red"), Climber.transform.position, Quaternion.identity, null).GetComponent<Item>();
            Climber.data.currentItem.name = "Apple Berry Red";
            Climber.refs.items.currentSelectedSlot = new Option<byte> { IsSome = true, Value = 0 };

            Teammate = NewCharacter("Scout 2", new PhotonPlayer { ActorNumber = 2, NickName = "player2" }, new Vector3(0, 10, 20));
            Teammate.data.dead = true;
            Teammate.Ghost = new GameObject("Ghost").AddComponent<PlayerGhost>();
            Teammate.Ghost.m_target = Climber;

            foreach (string zone in new[] { "RainStorm", "SnowStorm", "WindStorm" })
            {
                var go = new GameObject(zone);
                go.AddComponent<PhotonView>();
                go.AddComponent<WindChillZone>();
                go.SetActive(false);
            }
            DayNightManager.instance = new GameObject("DayNightManager").AddComponent<DayNightManager>();
            AppDomain.CurrentDomain.TypeResolve -= GameTypes;
            AppDomain.CurrentDomain.TypeResolve += GameTypes;
            new GameObject("Offline Room").AddComponent<ClimbingRoom>();
            s_climbingObjects = UnityEngine.Object.Live.Skip(first).OfType<GameObject>().Where(g => !g.destroyed).ToList();
        }

        private static List<GameObject> s_climbingObjects = new();

        /// <summary>The game's types that the effects look up by name (in its assembly) are these stand-ins.</summary>
        private static System.Reflection.Assembly GameTypes(object sender, ResolveEventArgs args) =>
            args.Name is "WindChillZone" or "StormVisual" or "StormVisual+StormType" or "DayNightManager" or "TornadoSpawner" ? typeof(WindChillZone).Assembly : null;

        private static void Prefab<T>(string name) where T : Component, new() => Prefab(name).AddComponent<T>();

        private static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<PhotonView>();
            Resources.prefabs[name] = go;
            return go;
        }

        private static Character NewCharacter(string name, PhotonPlayer owner, Vector3 position)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            go.AddComponent<PhotonView>().Owner = owner;
            Character character = go.AddComponent<Character>();
            character.m_faction = Character.Faction.Players;
            character.characterName = name;
            character.refs.afflictions = go.AddComponent<CharacterAfflictions>();
            character.refs.animations = go.AddComponent<CharacterAnimations>();
            character.refs.items = go.AddComponent<CharacterItems>();
            go.AddComponent<CharacterMovement>();
            go.AddComponent<CharacterBalloons>();
            Child(go, "Hip", position);
            Child(go, "Head", position + Vector3.up * 1.6f);
            foreach (BodypartType part in Enum.GetValues<BodypartType>())
                character.bodyparts[part] = Child(go, part.ToString(), position).gameObject.AddComponent<Rigidbody>();
            Child(go, "Body", position).gameObject.AddComponent<Renderer>();
            Child(go, "Hat", position);
            character.player = new GameObject("Player " + owner.ActorNumber).AddComponent<Player>();
            Character.AllCharacters.Add(character);
            // Not the survival game's characters and players.
            Character.s_characters.Remove(character);
            Character.s_characters.Remove(character.player);
            Player.s_players.Remove(character.player);
            return character;
        }

        private static Transform Child(GameObject parent, string name, Vector3 position)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            child.transform.position = position;
            return child.transform;
        }

        /// <summary>The game joins its room once its networking has started: the local player is the master client.</summary>
        private sealed class ClimbingRoom : MonoBehaviour
        {
            private void Start()
            {
                if (!PhotonNetwork.InRoom) PhotonNetwork.JoinRoom(Avatars[0].GetComponent<PhotonView>().Owner, 1);
            }
        }
    }
}
