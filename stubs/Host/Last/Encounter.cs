/*
 * Stand-in for the encounter, enemy, monster master and message types of the `Last.*` game that
 * the viewer battle reads and changes. Plain state: a map's encounter table, the monsters' names
 * and stats, and the enemies of the battle an executed encounter begins.
 */
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Last.Battle;
using Last.Data.Master;
using Last.Entity.Field;
using Last.Management;
using Last.Map;

namespace Last.Data
{
    /// <summary>A unit's level and stats; with no equipment or buffs the confirmed values are the base ones.</summary>
    public partial class CharacterParameterBase
    {
        public int currentHP;
        public int maxHP;
        public int BaseLevel;
        public int BaseAttack;
        public int BaseDefense;

        public int BaseMaxHp { get => maxHP; set => maxHP = value; }

        public int ConfirmedLevel() => BaseLevel;
        public int ConfirmedMaxHp() => maxHP;
        public int ConfirmedAttack() => BaseAttack;
        public int ConfirmedDefense() => BaseDefense;
    }
}

namespace Last.Data.Master
{
    /// <summary>A monster's master row: the message key of its name, and its stats.</summary>
    public partial class Monster
    {
        public string MesIdName;
        public int Lv;
        public int Hp;
        public int Attack;
        public int Defense;
    }

    /// <summary>A group of up to nine monsters by master id; 0 marks an empty slot.</summary>
    public partial class MonsterParty
    {
        public int Monster1, Monster2, Monster3, Monster4, Monster5, Monster6, Monster7, Monster8, Monster9;
    }
}

namespace Last.Management
{
    public enum GameSubStates { None, InGame_Field }

    public partial class GameStateTracker
    {
        public GameSubStates CurrentSubState { get; set; }
    }

    /// <summary>The master rows, by id.</summary>
    public partial class MasterManager
    {
        private static MasterManager s_instance;
        public readonly Dictionary<int, Monster> Monsters = new();

        public static MasterManager Instance => s_instance ??= new MasterManager();

        internal static void Reset() => s_instance = new MasterManager();
    }

    /// <summary>The game's texts by message key, monster names among them.</summary>
    public partial class MessageManager : UnityEngine.MonoBehaviour
    {
        private readonly Il2CppSystem.Collections.Generic.Dictionary<string, string> m_messages = new();

        public Il2CppSystem.Collections.Generic.Dictionary<string, string> GetMessageDictionary() => m_messages;
    }
}

namespace Last.Battle
{
    public partial class BattleSpriteEntity
    {
        public UnityEngine.Sprite Sprite { get; private set; }
        public void SetSprite(UnityEngine.Sprite sprite) => Sprite = sprite;
    }

    public partial class BattleUnitDataInfo
    {
        public BattleSpriteEntity BattleSpriteEntity = new();
    }

    public partial class BattleEnemyData : BattleUnitData
    {
        public Monster MonsterMaster;
    }

    public partial class BattlePlugManager
    {
        internal readonly List<BattleEnemyData> enemyUnits = new();

        public Il2CppReferenceArray<BattleEnemyData> GetEnemyUnits() => enemyUnits.ToArray();

        /// <summary>A battle against the party's monsters, each at its master stats.</summary>
        internal void Begin(MonsterParty party)
        {
            enemyUnits.Clear();
            int[] slots = [party.Monster1, party.Monster2, party.Monster3, party.Monster4, party.Monster5, party.Monster6, party.Monster7, party.Monster8, party.Monster9];
            foreach (int id in slots.Where(id => id > 0))
            {
                Monster monster = MasterManager.Instance.Monsters[id];
                var enemy = new BattleEnemyData { MonsterMaster = monster };
                var parameter = enemy.BattleUnitDataInfo.Parameter;
                parameter.BaseLevel = monster.Lv;
                parameter.BaseMaxHp = parameter.currentHP = monster.Hp;
                parameter.BaseAttack = monster.Attack;
                parameter.BaseDefense = monster.Defense;
                enemyUnits.Add(enemy);
            }
            playerUnits.Clear();
            var members = Last.Management.UserDataManager.Instance().Members;
            for (int i = 0; i < members.Count; i++)
            {
                var unit = new BattlePlayerData { corpsIndex = i, owned = members[i] };
                unit.BattleUnitDataInfo.Parameter.maxHP = members[i].parameter.maxHP;
                unit.BattleUnitDataInfo.Parameter.currentHP = members[i].parameter.currentHP;
                playerUnits.Add(unit);
            }
            new UnityEngine.GameObject("BattleController").AddComponent<BattleController>();
            inBattle = true;
        }

        /// <summary>The battle ends: the units leave with their HP, and the field comes back.</summary>
        public void End()
        {
            foreach (BattlePlayerData unit in playerUnits) unit.owned.parameter.currentHP = unit.BattleUnitDataInfo.Parameter.currentHP;
            playerUnits.Clear();
            enemyUnits.Clear();
            UnityEngine.Object.Destroy(UnityEngine.Object.FindObjectOfType<BattleController>());
            inBattle = false;
        }
    }
}

namespace Last.Entity.Field
{
    /// <summary>The party's walking entity on the field map.</summary>
    public partial class FieldPlayer
    {
    }
}

namespace Last.Map
{
    /// <summary>A map's encounter table: monster parties by row, from 1.</summary>
    public partial class EncountTable
    {
        public Il2CppSystem.Collections.Generic.Dictionary<int, MonsterParty> encountDic = new();

        public bool IsEncountData() => encountDic.Count > 0;

        public MonsterParty GetEncountData(int row, bool isForce) => encountDic.TryGetValue(row, out MonsterParty party) ? party : null;
    }

    public partial class EncountInfo
    {
        public EncountTable Table = new();
    }

    /// <summary>The draw of the next encounter: whether it is on, which row and key it holds, who ran it.</summary>
    public partial class EncountLot
    {
        public bool enabled;
        public int row;
        public int keyIndex;
        public FieldPlayer player;

        public void SetEnable(bool enable) => enabled = enable;
        public void PrepareEncount(int encountRow, int key) => (row, keyIndex) = (encountRow, key);
        public void RunEncount(FieldPlayer runner) => player = runner;
    }
}

public partial class FieldController
{
    public FieldPlayer playerEntity;
    public EncountInfo encountInfo = new();
    public EncountLot encountLot = new();

    public FieldPlayer GetPlayerEntity() => playerEntity;

    public EncountInfo Last_Map_IMapEncounter_GetEncountInfo(FieldPlayer player, bool isForce) => encountInfo;

    public void SetupEncountData() => encountLot = new EncountLot();

    public void Last_Map_IMapEncounter_ExcuteEncount(MonsterParty party, int keyIndex) => BattlePlugManager.instance.Begin(party);
}

namespace StandIn
{
    public static partial class World
    {
        /// <summary>On the field in game, with a player entity, three monsters named in the messages and a table of three parties.</summary>
        private static void LoadLastEncounters()
        {
            GameStateTracker tracker = GameStateTracker.Instance;
            tracker.CurrentState = GameStates.InGame;
            tracker.CurrentSubState = GameSubStates.InGame_Field;
            MasterManager.Reset();
            var messages = new UnityEngine.GameObject("MessageManager").AddComponent<MessageManager>().GetMessageDictionary();
            (string name, int lv, int hp, int attack, int defense)[] monsters = [("Goblin", 3, 40, 8, 4), ("Wolf", 5, 60, 12, 5), ("Bat", 2, 25, 6, 2)];
            for (int i = 0; i < monsters.Length; i++)
            {
                var (name, lv, hp, attack, defense) = monsters[i];
                string key = "mes_monster_" + name.ToLowerInvariant();
                MasterManager.Instance.Monsters[i + 1] = new Monster { MesIdName = key, Lv = lv, Hp = hp, Attack = attack, Defense = defense };
                messages[key] = name;
            }
            FieldController field = UnityEngine.Object.FindObjectOfType<FieldMap>().fieldController;
            field.playerEntity = new FieldPlayer();
            field.encountInfo.Table.encountDic[1] = new MonsterParty { Monster1 = 1 };
            field.encountInfo.Table.encountDic[2] = new MonsterParty { Monster1 = 1, Monster2 = 2 };
            field.encountInfo.Table.encountDic[3] = new MonsterParty { Monster1 = 1, Monster2 = 2, Monster3 = 3 };
        }
    }
}
