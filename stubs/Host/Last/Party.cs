/*
 * Stand-in for the party, battle and field types of the `Last.*` game that the mod reads and
 * changes. Plain state: HP, conditions and names are held so that a change can be read back.
 */
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Last.Battle;
using Last.Data.User;
using Last.Defaine;
using Last.Management;

namespace Last.Defaine
{
    public enum ConditionType { None, KO, Dead, Stone, Poison }
}

namespace Last.Data.User
{
    public partial class Condition
    {
        public int ConditionType;
    }

    public partial class CharacterParameter : Last.Data.CharacterParameterBase
    {
        public Il2CppSystem.Collections.Generic.List<Condition> CurrentConditionList = new();

        public Il2CppSystem.Collections.Generic.List<Condition> ConfirmedConditionList() => CurrentConditionList;
    }

    public partial class OwnedCharacterData
    {
        public int Id;
        public string Name;
        public CharacterParameter parameter = new();
    }
}

namespace Last.Management
{
    public partial class UserDataManager
    {
        private static UserDataManager s_instance;
        public readonly List<OwnedCharacterData> Members = new();

        public static UserDataManager Instance() => s_instance ??= new UserDataManager();

        internal static void Reset() => s_instance = new UserDataManager();

        public OwnedCharacterData GetMemberData(int index) => index >= 0 && index < Members.Count ? Members[index] : null;
    }

    public enum GameStates { BootStartup, Title, Field, Battle, GameOver, GameCleared, Tutorial, InGame }

    public partial class GameStateTracker : Il2CppSystem.SingletonMonoBehaviour<GameStateTracker>
    {
        public GameStates CurrentState { get; set; } = GameStates.Field;
    }

    public partial class SystemMessageWindowManager : UnityEngine.MonoBehaviour
    {
        public SystemWindowController systemWindowController = new();
        public bool IsOpen { get; private set; }
        public void Open() => IsOpen = true;
        public void Close() => IsOpen = false;
    }

    public partial class SystemWindowController
    {
        public SystemWindowView view = new();
    }

    public partial class SystemWindowView
    {
        public string Message { get; private set; }
        public void SetMessage(string message) => Message = message;
    }

    public partial class FieldHelpManager : UnityEngine.MonoBehaviour
    {
        public Last.UI.PauseController controller = new();
    }
}

namespace Last.UI
{
    public partial class PauseController
    {
        public PauseView view = new();
    }

    public partial class PauseView
    {
        public UnityEngine.GameObject pauseRoot = new("pauseRoot");
    }

    public partial class BattleUIManager : UnityEngine.MonoBehaviour
    {
        public PauseController pauseController = new();
    }
}

namespace Last.Battle
{
    public partial class BattleUnitParameter : Last.Data.CharacterParameterBase
    {
    }

    public partial class BattleUnitDataInfo
    {
        public BattleUnitParameter Parameter = new();
        public readonly List<ConditionType> Conditions = new();
        public List<ConditionType> GetConditionType() => Conditions;
    }

    public partial class BattlePlayerData
    {
        public int corpsIndex;
        public BattleUnitDataInfo BattleUnitDataInfo = new();
        internal OwnedCharacterData owned;
        public OwnedCharacterData GetOwnedCharacterData() => owned;
    }

    public partial class BattleConditionController
    {
        public void InterruptAddCondition(BattlePlayerData unit, ConditionType type)
        {
            if (!unit.BattleUnitDataInfo.Conditions.Contains(type)) unit.BattleUnitDataInfo.Conditions.Add(type);
        }

        public void InterruptRemoveCondition(BattlePlayerData unit, ConditionType type) => unit.BattleUnitDataInfo.Conditions.Remove(type);
    }

    public partial class BattlePlugManager
    {
        public static BattlePlugManager instance { get; internal set; } = new();

        public BattleConditionController BattleConditionController = new();
        internal readonly List<BattlePlayerData> playerUnits = new();
        internal bool inBattle;

        public bool IsBattle() => inBattle;
        public List<BattlePlayerData> GetPlayerUnits() => playerUnits;
    }

    public static partial class BattleUtility
    {
        /// <summary>The last damage or heal number shown.</summary>
        public static (BattlePlayerData unit, int value, bool heal) LastDamageView { get; private set; }

        public static void CreateDamageView(BattlePlayerData unit, int value, bool isRecovery) => LastDamageView = (unit, value, isRecovery);
    }

    public partial class BattleController : UnityEngine.MonoBehaviour
    {
        public enum BattleState { BattleCommand, BattleAction, BattleEnd }

        public StateMachine<BattleState> stateMachine = new();
    }

    public partial class StateMachine<T>
    {
        public T Current { get; set; }
    }
}

/// <summary>The field map the party walks on.</summary>
public partial class FieldMap : UnityEngine.MonoBehaviour
{
    public FieldController fieldController = new();
}

public partial class FieldPlayerController
{
    public bool InputEnable = true;
}

public partial class FieldController
{
    public Il2CppReferenceArray<FieldPlayerController> FieldPlayerControllerList = new[] { new FieldPlayerController() };

    private static OwnedCharacterData Member(int id) => UserDataManager.Instance().Members.First(m => m.Id == id);

    public void Last_Map_IEntityAccessor_AddHpToPartyCharacter(int id, int value)
    {
        var p = Member(id).parameter;
        p.currentHP = Math.Min(p.maxHP, p.currentHP + value);
    }

    public void Last_Map_IEntityAccessor_SubtractionHpToPartyCharacter(int id, int value, bool zeroAllowed)
    {
        var p = Member(id).parameter;
        p.currentHP = Math.Max(zeroAllowed ? 0 : 1, p.currentHP - value);
    }
}

namespace StandIn
{
    public static partial class World
    {
        /// <summary>On the field with a party of four at full HP, input enabled, no battle.</summary>
        private static void LoadLast()
        {
            UserDataManager.Reset();
            string[] names = ["Hero", "Mage", "Thief", "Knight"];
            for (int i = 0; i < names.Length; i++)
                UserDataManager.Instance().Members.Add(new OwnedCharacterData { Id = i + 1, Name = names[i], parameter = { currentHP = 100, maxHP = 100, BaseLevel = 10 } });
            BattlePlugManager.instance = new BattlePlugManager();
            new UnityEngine.GameObject("GameStateTracker").AddComponent<GameStateTracker>();
            new UnityEngine.GameObject("FieldMap").AddComponent<FieldMap>();
            new UnityEngine.GameObject("SystemMessageWindow").AddComponent<SystemMessageWindowManager>();
            LoadLastEncounters();
        }
    }
}
