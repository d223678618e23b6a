using BepInEx;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using PriroTia.Delegates.Effects;
using PriroTia.Delegates.Effects.Implementations;
using PriroTia.Delegates.Metadata;
using PriroTia.Harmony;
using PriroTia.Utilities;
using HarmonyLib;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;


namespace PriroTia
{
	[BepInPlugin(modGUID, modName, modVersion)]
	public partial class PriroTiaMod : BasePlugin
	{

		#region CC Required Overrides

		// Mod Info
		const string modGUID = "EvveTix.PriroTia";
		const string modName = "PriroTia";
		const string modVersion = "1.3.0.0";
		internal static PriroTiaMod Instance { get; private set; } = null;
		public static ManualLogSource mls = BepInEx.Logging.Logger.CreateLogSource(modName);
		public ManualLogSource Logger => mls;
		private readonly HarmonyLib.Harmony harmony = new HarmonyLib.Harmony(modGUID);

		// CC Accessors
		float m_gameStatusUpdateTimer;
		int m_lastUpdateFrame = -1;
		const float GAME_STATUS_UPDATE_INTERVAL = 1f;


		public static float DeltaTime => Time.deltaTime;

		public bool ClientConnected => Client.Connected;
		public NetworkClient Client { get; private set; }
		public Scheduler Scheduler { get; private set; }
		public GameStateManager GameStateManager { get; private set; } = null;
		public EffectLoader EffectLoader { get; private set; } = null;



		#endregion     

		/// <summary>
		/// Custom Variables
		/// </summary>
		public static int Preload = 0;
		public static System.Random rnd = new System.Random();

		#region Util Functions

		public static SystemMessageQueue _msgs = new SystemMessageQueue();

		public Dictionary<string, int> inventoryDict = new();

		/// <summary>
		/// Adds value (negative for damage) to the HP of party slot charid. Returns true only when
		/// HP was changed. In battle it returns false when nothing would change or no player unit
		/// has that corpsIndex. Without zeroAllowed, damage stops at 1 HP.
		/// </summary>
		public static bool changeHP(int charid, int value, bool zeroAllowed = false)
		{
			var battleManager = Last.Battle.BattlePlugManager.instance;
			// Check if we're in a battle
			if (battleManager.IsBattle())
			{
				var battleUnits = Last.Battle.BattlePlugManager.instance.GetPlayerUnits();
				foreach (var player in battleUnits)
				{
					var member = player.GetOwnedCharacterData();
					if (player.corpsIndex == charid)
					{
						// Heals are capped so HP never passes max: current 90, max 100, value 30
						// becomes 10. At full HP this yields 0, and the call returns false.
						var newHp = player.BattleUnitDataInfo.Parameter.currentHP + value;

						// Cap at max HP
						if (newHp > player.BattleUnitDataInfo.Parameter.ConfirmedMaxHp()) value = player.BattleUnitDataInfo.Parameter.ConfirmedMaxHp() - player.BattleUnitDataInfo.Parameter.currentHP;

						// Check for death
						if (newHp < 1 && player.BattleUnitDataInfo.Parameter.currentHP == 1)
						{
							if (!zeroAllowed)
								return false;
						}

						if (value == 0)
						{
							return false;
						}

						if (value > 0)
						{
							if (player.BattleUnitDataInfo.Parameter.currentHP >= player.BattleUnitDataInfo.Parameter.ConfirmedMaxHp()) return false;

							player.BattleUnitDataInfo.Parameter.currentHP += value;

							Last.Battle.BattleUtility.CreateDamageView(player, value, true);
							// Any positive heal clears KO, so this path also revives a unit.
							battleManager.BattleConditionController.InterruptRemoveCondition(player, Last.Defaine.ConditionType.KO);
							return true;
						}

						if (player.BattleUnitDataInfo.Parameter.currentHP == 1 && zeroAllowed == false) return false;
						// Clamps damage to leave exactly 1 HP: current 50 with value -80 becomes
						// -49.
						if (player.BattleUnitDataInfo.Parameter.currentHP > 1 && newHp < 1 && zeroAllowed == false) value = 0 - (player.BattleUnitDataInfo.Parameter.currentHP - 1);

						player.BattleUnitDataInfo.Parameter.currentHP += value;

						Last.Battle.BattleUtility.CreateDamageView(player, value, false);

						// This threshold is an integer fifth of max HP. With max 503 it is 100,
						// and damage that leaves HP at or below it adds the KO condition.
						var hpScale = player.BattleUnitDataInfo.Parameter.ConfirmedMaxHp() / 5;

						if (player.BattleUnitDataInfo.Parameter.currentHP <= hpScale)
						{
							battleManager.BattleConditionController.InterruptAddCondition(player, Last.Defaine.ConditionType.KO);
						}
						return true;
					}
				}
			}
			else
			{
				var member = Last.Management.UserDataManager.Instance().GetMemberData(charid);
				var fieldMap = GameObject.FindObjectOfType<FieldMap>();
				var fieldController = fieldMap?.fieldController;
				if (fieldController == null) return false;

				if (value > 0)
				{
					if (member.parameter.currentHP >= member.parameter.ConfirmedMaxHp()) return false;
					if (member.parameter.currentHP + value > member.parameter.ConfirmedMaxHp()) value = member.parameter.ConfirmedMaxHp() - member.parameter.currentHP;

					fieldController.Last_Map_IEntityAccessor_AddHpToPartyCharacter(member.Id, value);
					return true;
				}
				else
				{
					// The subtraction accessor takes a positive amount, so the sign is dropped
					// here.
					value = Math.Abs(value);

					if (member.parameter.currentHP == 1 && zeroAllowed == false) return false;
					// This is the same 1 HP floor as in battle: current 30 with damage 50 becomes
					// 29.
					if (member.parameter.currentHP > 1 && zeroAllowed == false && member.parameter.currentHP - value < 1) value = member.parameter.currentHP - 1;

					fieldController.Last_Map_IEntityAccessor_SubtractionHpToPartyCharacter(member.Id, value, zeroAllowed);
					return true;
				}

			}
			return false;
		}

		/// <summary>
		/// Sets slot charid's HP to value. Returns false when HP already equals value or, in
		/// battle, when no unit matches.
		/// </summary>
		public static bool setHP(int charid, int value)
		{
			var battleManager = Last.Battle.BattlePlugManager.instance;
			// Check if we're in a battle
			if (battleManager.IsBattle())
			{
				var battleUnits = Last.Battle.BattlePlugManager.instance.GetPlayerUnits();
				foreach (var player in battleUnits)
				{
					var member = player.GetOwnedCharacterData();
					if (player.corpsIndex == charid)
					{
						if (player.BattleUnitDataInfo.Parameter.currentHP == value) return false;
						// Values above 1 show a heal popup of the target value itself and clear
						// KO. Values of 1 or less show damage of current HP minus 1 and add KO.
						if (value > 1)
						{
							Last.Battle.BattleUtility.CreateDamageView(player, value, true);
							if (player.BattleUnitDataInfo.GetConditionType().Contains(Last.Defaine.ConditionType.KO))
							{
								battleManager.BattleConditionController.InterruptRemoveCondition(player, Last.Defaine.ConditionType.KO);
							}
						}
						else
						{
							Last.Battle.BattleUtility.CreateDamageView(player, (player.BattleUnitDataInfo.Parameter.currentHP - 1), false);

							battleManager.BattleConditionController.InterruptAddCondition(player, Last.Defaine.ConditionType.KO);
						}

						// HP is written after the popup, which still reads the old HP.
						player.BattleUnitDataInfo.Parameter.currentHP = value;

						return true;
					}
				}
			}
			else
			{
				var member = Last.Management.UserDataManager.Instance().GetMemberData(charid);

				if (member.parameter.currentHP == value) return false;

				var fieldMap = GameObject.FindObjectOfType<FieldMap>();
				var fieldController = fieldMap.fieldController;
				// Out of battle the accessors can only add or subtract, so HP is first driven to 0
				// (zero allowed) and then raised by value. Reversing the order would land on the
				// wrong total.
				fieldController.Last_Map_IEntityAccessor_SubtractionHpToPartyCharacter(member.Id, 999999, true);
				fieldController.Last_Map_IEntityAccessor_AddHpToPartyCharacter(member.Id, value);

				return true;
			}
			return false;
		}

		/// <summary>
		/// True when the member is down. Outside battle that needs a KO, Dead or Stone condition
		/// together with HP at or below 0. In battle only the Dead condition counts.
		/// </summary>
		public static bool KOcheck(int charid)
		{
			var isDown = false;
			var battleManager = Last.Battle.BattlePlugManager.instance;
			if (!battleManager.IsBattle())
			{
				var member = Last.Management.UserDataManager.Instance().GetMemberData(charid);
				var conditions = member.parameter.CurrentConditionList;
				if (conditions.Count > 0)
				{
					var conditionEnumerator = conditions.GetEnumerator();

					while (conditionEnumerator.MoveNext())
					{

						var condition = conditionEnumerator.Current;

						if (condition.ConditionType == (int)Last.Defaine.ConditionType.KO || condition.ConditionType == (int)Last.Defaine.ConditionType.Dead || condition.ConditionType == (int)Last.Defaine.ConditionType.Stone)
						{
							if (member.parameter.currentHP <= 0) isDown = true;
						}
					}
				}
			}
			else
			{
				var battleUnits = Last.Battle.BattlePlugManager.instance.GetPlayerUnits();
				foreach (var player in battleUnits)
				{
					var member = player.GetOwnedCharacterData();
					if (player.corpsIndex == charid)
					{
						var info = player.BattleUnitDataInfo;
						var ailmentsList = info.GetConditionType();
						if (ailmentsList.Contains(Last.Defaine.ConditionType.Dead)) isDown = true;
					}
				}
			}
			return isDown;
		}

		/// <summary>
		/// Reads the member's confirmed condition list both in and out of battle. condition is
		/// compared against the game's integer condition type.
		/// </summary>
		public static bool Statuscheck(int charid, int condition)
		{
			var member = Last.Management.UserDataManager.Instance().GetMemberData(charid);
			var conditions = member.parameter.ConfirmedConditionList();
			var hasCondition = false;
			if (conditions.Count > 0)
			{
				var conditionEnumerator = conditions.GetEnumerator();

				while (conditionEnumerator.MoveNext())
				{

					var currentCondition = conditionEnumerator.Current;
					if (currentCondition.ConditionType == condition)
					{
						hasCondition = true;
					}
				}
			}
			return hasCondition;
		}

		/// <summary>
		/// False only in battle while the state machine is anywhere but command input. Outside
		/// battle it is always true.
		/// </summary>
		public static bool BattleSubstateCheck()
		{
			var battleManager = Last.Battle.BattlePlugManager.instance;
			if (battleManager.IsBattle())
			{
				var battleController = GameObject.FindObjectOfType<Last.Battle.BattleController>();
				if (battleController.stateMachine.Current != Last.Battle.BattleController.BattleState.BattleCommand)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// True when any field player controller accepts input. No field map or no controller list
		/// gives false.
		/// </summary>
		public static bool IsFieldInputEnabled()
		{
			var map = GameObject.FindObjectOfType<FieldMap>();
			var list = map?.fieldController?.FieldPlayerControllerList;
			if (list == null) return false;
			for (int i = 0; i < list.Length; i++)
			{
				var c = list[i];
				if (c != null && c.InputEnable) return true;
			}
			return false;
		}

		// My log
		public static void LogDebug(string message)
		{
			mls.LogInfo(message);
		}

		#endregion
		/// <summary>
		/// A FIFO of system window messages shown one at a time. Each message stays open for
		/// ShowSeconds, then the window closes for GapSeconds, so with the defaults a new message
		/// starts about every 2.7 seconds. Tick must be called every frame.
		/// </summary>
		public sealed class SystemMessageQueue
		{
			private float _timer;
			private string _current;

			public void Enqueue(string message)
			{
				// Null or empty text is dropped so the window never opens blank.
				if (string.IsNullOrEmpty(message))
					return;

				_queue.Add(message);
			}

			public void Clear()
			{
				// Clear all queued messages
				_queue.Clear();

				// Reset timing/phase state
				_current = null;
				_timer = 0f;
				_phase = Phase.Idle;

				// Close the window if it's currently open
				TryCloseWindow();
			}

			public void Tick()
			{
				var mgr = Il2CppSystem.SingletonMonoBehaviour<global::Last.Management.SystemMessageWindowManager>.Instance;
				// Without the window manager no phase advances, so the timers pause until it
				// exists.
				if (mgr == null)
					return;

				switch (_phase)
				{
					case Phase.Idle:
						if (_queue.Count == 0)
							return;

						_current = _queue[0];
						_queue.RemoveAt(0);

						// Update the window text then show it
						mgr.systemWindowController?.view?.SetMessage(_current);
						mgr.Open();

						_timer = ShowSeconds;
						_phase = Phase.Showing;
						break;

					case Phase.Showing:
						_timer -= Time.deltaTime;
						if (_timer > 0f)
							return;

						// Close and wait a sec
						TryCloseWindow();

						_timer = GapSeconds;
						_phase = Phase.Between;
						break;

					case Phase.Between:
						_timer -= Time.deltaTime;
						if (_timer > 0f)
							return;

						_current = null;
						_phase = Phase.Idle;
						break;
				}
			}

			/// <summary>
			/// Does nothing when the manager is absent, which lets Clear run at any time.
			/// </summary>
			private static void TryCloseWindow()
			{
				var mgr = Il2CppSystem.SingletonMonoBehaviour<global::Last.Management.SystemMessageWindowManager>.Instance;
				mgr?.Close();
			}

			private readonly List<string> _queue = new List<string>();
			public float ShowSeconds = 2f;   // time to show each message
			public float GapSeconds = 0.7f; // gap between messages
			public int counter = 0;
			public int waiter = 0;

			private enum Phase { Idle, Showing, Between }

			private Phase _phase = Phase.Idle;
		}
		public enum SE
		{
			beep = 4,
			buy = 7,
			switchfx = 12,
			dead = 15,

			damage = 37,

			poison = 168,
			cure = 203,
			cura = 204,
			protect = 209,
			dispel = 217,

			hipotion = 275,
			xpotion = 276,
			elixir = 279,

			focara = 364,
			saber = 367,
			stonegas = 371,
			hitblow = 412,
			phoenix = 414,

			equip = 903,
			remove = 904,
			getitem = 910,

			poisonhit = 912,
			resurrection = 930,
			recovery = 931,
			healing = 932
		}

		/// <summary>
		/// Instance is assigned before any patch is applied. Patches go in before the PriroTia
		/// objects are built. A failure during construction is logged and Load still completes,
		/// leaving the later objects null.
		/// </summary>
		public override void Load()
		{
			Instance = this;
			mls = BepInEx.Logging.Logger.CreateLogSource(modName);
			mls.LogInfo($"Loaded {modGUID}. Patching.");

			PatchEverything();

			mls.LogInfo($"Initializing PriroTia");

			try
			{
				//Initialize CC Classes

				GameStateManager = new GameStateManager(this);
				// Client must exist before EffectLoader and Scheduler, which both take it.
				Client = new NetworkClient(this);
				EffectLoader = new EffectLoader(this, Client);
				Scheduler = new Scheduler(this, Client);
				_ = CustomEventSystem.Instance; // made with the start, so that it sees the room joined

				// Initialize Twitch chat (best-effort)
				PriroTia.Utilities.TwitchChat.Initialize(this.Config);
			}
			catch (Exception ex)
			{
				mls.LogInfo($"PriroTia Init Error: {ex}");
			}

			mls.LogInfo($"PriroTia Initialized");
			m_frameDriver = AddComponent<FrameDriver>();
			AddComponent<PriroTiaEffectHud>().Init(this);
		}

		/// <summary>
		/// Calls Update on every game frame.
		/// </summary>
		private sealed class FrameDriver : MonoBehaviour
		{
			private void Update() => Instance?.Update();
		}

		private void PatchEverything()
		{
			// Each patch class is processed on its own, so one failing target is logged and
			// skipped without stopping the rest.
			var types = AccessTools.GetTypesFromAssembly(typeof(PriroTiaMod).Assembly);
			// A loader may have applied the patch classes already (the KMod start): those stay as they are.
			var applied = HarmonyLib.Harmony.GetAllPatchedMethods().Select(HarmonyLib.Harmony.GetPatchInfo).SelectMany(p => p.Prefixes.Concat(p.Postfixes).Concat(p.Transpilers).Concat(p.Finalizers)).Select(p => p.PatchMethod.DeclaringType).ToHashSet();

			foreach (var type in types)
			{
				if (type.GetCustomAttributes(typeof(HarmonyPatch), true).Length == 0 || applied.Contains(type))
				{
					continue;
				}

				try
				{
					var processor = harmony.CreateClassProcessor(type);
					processor.Patch();
				}
				catch (Exception ex)
				{
					mls.LogWarning($"Harmony patch {type.FullName} failed and was skipped: {ex.Message}");
				}
			}
			ReverseControlsPatch.ApplyPatches(harmony);
		}

		/// <summary>
		/// Chat disconnect errors are swallowed so base unloading always runs.
		/// </summary>
		public override bool Unload()
		{
			try
			{
				PriroTia.Utilities.TwitchChat.Disconnect();
			}
			catch { }
			return base.Unload();
		}

		/// <summary>Called by the frame driver and by game hooks; works once per engine frame.</summary>
		public void Update()
		{
			if (m_lastUpdateFrame == Time.frameCount) return;
			m_lastUpdateFrame = Time.frameCount;
			m_gameStatusUpdateTimer += Time.deltaTime;

			// Game state is evaluated about once per second. The timer resets to 0, dropping any
			// overshoot.
			if (m_gameStatusUpdateTimer >= GAME_STATUS_UPDATE_INTERVAL)
			{
				GameStateManager.UpdateGameState(false);
				m_gameStatusUpdateTimer = 0;
			}

			RunQueuedAction();
			Scheduler?.Tick();
			TickDraftTimer();
			PriroTiaHostTimedRelaySessions.Tick(DeltaTime);
			_msgs.Tick();
			ViewerBattle.Tick();
			// Poll Twitch chat and feed viewer battle
			PriroTia.Utilities.TwitchChat.Tick(line => PriroTia.Delegates.Effects.Implementations.ViewerBattle.TrySpeak(line));

			// Keep config menu in sync and instantiated when ready
			PriroTia.Harmony.ConfigMenuIntegration.Tick();
			PriroTia.UI.PhoneApp.Tick();
		}


		/// <summary>
		/// These reflection helpers look up non-public instance fields by name on the runtime type.
		/// A name that is not found leaves a null FieldInfo, and the call throws.
		/// </summary>
		public static void setProperty(object target, string fieldName, object val)
		{
			FieldInfo fieldInfo = target.GetType().GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
			// Use the SetValue method to set the private field value
			fieldInfo.SetValue(target, val);

		}

		public static object getProperty(object target, string fieldName)
		{
			FieldInfo fieldInfo = target.GetType().GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
			return fieldInfo.GetValue(target);
		}

		public static void setSubProperty(object target, string fieldName, string nestedFieldName, object val)
		{
			FieldInfo fieldInfo = target.GetType().GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
			object sub = fieldInfo.GetValue(target);

			FieldInfo subInfo = sub.GetType().GetField(nestedFieldName, BindingFlags.NonPublic | BindingFlags.Instance);

			subInfo.SetValue(sub, val);
		}

		public static void callSubFunc(object target, string fieldName, string methodName, object val)
		{
			// A single argument is wrapped in a one-element array for the overload below.
			callSubFunc(target, fieldName, methodName, [val]);
		}

		public static void callSubFunc(object target, string fieldName, string methodName, object[] args)

		{
			FieldInfo fieldInfo = target.GetType().GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Instance);
			object sub = fieldInfo.GetValue(target);

			// Unlike callFunc, this method lookup also matches public methods.
			MethodInfo subinfo = sub.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);

			subinfo.Invoke(sub, args);
		}

		public static void callFunc(object target, string methodName, object val)
		{
			callFunc(target, methodName, [val]);
		}

		public static void callFunc(object target, string methodName, object[] args)

		{
			MethodInfo subinfo = target.GetType().GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Instance);

			subinfo.Invoke(target, args);
		}

		public static object callAndReturnFunc(object target, string methodName, object val)
		{
			return callAndReturnFunc(target, methodName, [val]);
		}

		public static object callAndReturnFunc(object target, string methodName, object[] args)

		{
			MethodInfo subinfo = target.GetType().GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Instance);

			return subinfo.Invoke(target, args);
		}

	}
}
