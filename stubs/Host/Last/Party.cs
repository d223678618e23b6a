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
    public enum ConditionType
    {
        None, Poison, Dark, Stone, Dead, KO, Down, Dying, HP0, Fright, Pain, Chaos, Poison2, Charm, Agility, HP_AUTO_RECOVERY,
        ATK_UP_SMALL, ATK_UP_MEDIUM, ATK_UP_STRONG, ATK_UP_VERY_STRONG,
        DEF_UP_SMALL, DEF_UP_MEDIUM, DEF_UP_STRONG, DEF_UP_VERY_STRONG, DEF_UP_EXTRA_STRONG, DEF_UP2,
        POISON, BURN, SHORT_UNIT_IM_HEAL, SLEEP, STRIKE_BACK, NORMALITY_COUNT, COUNTDOWN_GAUGE_00, DRAIN
    }
}

namespace Last.Data
{
    public partial class Condition
    {
        public int ConditionType;
    }

    public partial class CharacterParameterBase
    {
        public Il2CppSystem.Collections.Generic.List<Condition> CurrentConditionList = new();

        public Il2CppSystem.Collections.Generic.List<Condition> ConfirmedConditionList() => CurrentConditionList;
    }
}

namespace Last.Data.User
{
    public partial class CharacterParameter : Last.Data.CharacterParameterBase
    {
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
        public static UserDataManager instance => Instance();
        public int OwendGil;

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

    /// <summary>What player and enemy units share: their data, whether they have left the battle, whether they may act, and their pose.</summary>
    public partial class BattleUnitData
    {
        public BattleUnitDataInfo BattleUnitDataInfo = new();
        public bool IsRemove;
        public bool actNotPossible;
        public AnimStateController.StandingState standingState;

        public void SetActNotPossible(bool value) => actNotPossible = value;
        public void SetStandingState(AnimStateController.StandingState state) => standingState = state;
    }

    public partial class AnimStateController
    {
        public enum StandingState { Normal, Dying, Dead }
    }

    public partial class BattlePlayerData : BattleUnitData
    {
        public int corpsIndex;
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
        public Il2CppReferenceArray<BattlePlayerData> GetPlayerUnits() => playerUnits.ToArray();
        public bool isBattle => inBattle;
    }

    public static partial class BattleUtility
    {
        /// <summary>The last damage or heal number shown.</summary>
        public static (BattleUnitData unit, int value, bool heal) LastDamageView { get; private set; }

        public static void CreateDamageView(BattleUnitData unit, int value, bool isHPRecovery, bool isCritical = false) => LastDamageView = (unit, value, isHPRecovery);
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

    public void Last_Map_IEntityAccessor_AddConditionToPartyCharacter(int id, int conditionType) =>
        Member(id).parameter.CurrentConditionList.Add(new Last.Data.Condition { ConditionType = conditionType });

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
        /// <summary>On the field with a party of five at full HP, input enabled, no battle.</summary>
        private static void LoadLast()
        {
            UserDataManager.Reset();
            string[] names = ["Hero", "Mage", "Thief", "Knight", "Monk"];
            for (int i = 0; i < names.Length; i++)
                UserDataManager.Instance().Members.Add(new OwnedCharacterData { Id = i + 1, Name = names[i], parameter = { currentHP = 100, maxHP = 100, BaseLevel = 10 } });
            BattlePlugManager.instance = new BattlePlugManager();
            new UnityEngine.GameObject("GameStateTracker").AddComponent<GameStateTracker>();
            new UnityEngine.GameObject("FieldMap").AddComponent<FieldMap>();
            new UnityEngine.GameObject("SystemMessageWindow").AddComponent<SystemMessageWindowManager>();
            new UnityEngine.GameObject("AudioManager").AddComponent<AudioManager>();
            LoadLastEncounters();
            LoadLastItems();
            LoadLastConfig();
        }
    }
}

namespace Last.Management
{
    /// <summary>Plays the game's sound effects; the ids played are kept in order.</summary>
    public partial class AudioManager : Il2CppSystem.SingletonMonoBehaviour<AudioManager>
    {
        public readonly List<int> played = new();

        public void PlaySe(int id, float volume = 0f, float pitch = 0f, float delay = 0f) => played.Add(id);
    }
}

namespace Last.Interpreter.Instructions.External
{
    /// <summary>The event script's character commands.</summary>
    public static partial class Character
    {
        public static void RemoveCondition(int id, int conditionType, object owner)
        {
            var list = Last.Management.UserDataManager.Instance().Members.First(m => m.Id == id).parameter.CurrentConditionList;
            for (int i = list.Count - 1; i >= 0; i--)
                if (list[i].ConditionType == conditionType) list.RemoveAt(i);
        }
    }
}
