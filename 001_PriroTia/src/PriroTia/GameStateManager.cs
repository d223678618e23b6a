using ConnectorLib.JSON;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PriroTia.Delegates.Metadata;


namespace PriroTia
{

	public partial class GameStateManager
	{
		#region Accessors

		public bool IsActiveInConversation { get; set; }

		#endregion

		public GameStateManager(PriroTiaMod mod)
		{
			m_mod = mod;
		}

		#region Methods

		public bool IsReady(string code = "") => GetGameState() == GameState.Ready;

		/// <summary>
		/// Checks run in order and the first match wins. Battle is reported Ready, or SafeArea when
		/// its pause view is open, before the field-input test, which would otherwise report Menu
		/// during battle. Any exception, such as a tracker singleton not yet present, is logged and
		/// reported as Error.
		/// </summary>
		public GameState GetGameState()
		{
			try
			{
				if (Il2CppSystem.SingletonMonoBehaviour<Last.Management.GameStateTracker>.instance.CurrentState == Last.Management.GameStates.Battle)
				{
					if (Il2CppSystem.SingletonMonoBehaviour<Last.UI.BattleUIManager>.instance)
					{
						if (Il2CppSystem.SingletonMonoBehaviour<Last.UI.BattleUIManager>.instance.pauseController.view.pauseRoot.activeInHierarchy)
						{
							return GameState.SafeArea;
						}
					}
					return GameState.Ready;
				}
				if (Il2CppSystem.SingletonMonoBehaviour<Last.Management.GameStateTracker>.instance.CurrentState == Last.Management.GameStates.BootStartup)
				{
					return GameState.PipelineBusy;
				}
				if (Il2CppSystem.SingletonMonoBehaviour<Last.Management.GameStateTracker>.instance.CurrentState == Last.Management.GameStates.GameCleared)
				{
					return GameState.Menu;
				}
				if (Il2CppSystem.SingletonMonoBehaviour<Last.Management.GameStateTracker>.instance.CurrentState == Last.Management.GameStates.GameOver)
				{
					return GameState.Menu;
				}
				if (Il2CppSystem.SingletonMonoBehaviour<Last.Management.GameStateTracker>.instance.CurrentState == Last.Management.GameStates.Tutorial)
				{
					return GameState.Menu;
				}
				// Outside battle, a field where no controller accepts input counts as Menu.
				if (!PriroTiaMod.IsFieldInputEnabled())
				{
					return GameState.Menu;
				}
				// An open pause view in battle or in field help counts as SafeArea.
				if (Il2CppSystem.SingletonMonoBehaviour<Last.UI.BattleUIManager>.instance)
				{
					if (Il2CppSystem.SingletonMonoBehaviour<Last.UI.BattleUIManager>.instance.pauseController.view.pauseRoot.activeInHierarchy)
					{
						return GameState.SafeArea;
					}
				}
				if (Il2CppSystem.SingletonMonoBehaviour<Last.Management.FieldHelpManager>.instance)
				{
					if (Il2CppSystem.SingletonMonoBehaviour<Last.Management.FieldHelpManager>.instance.controller.view.pauseRoot.activeInHierarchy)
					{
						return GameState.SafeArea;
					}
				}
				return GameState.Ready;
			}
			catch (Exception ex)
			{
				PriroTiaMod.mls.LogError($"GameStateManager Error: {ex}");
				return GameState.Error;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool UpdateGameState(bool force = false)
		{
			UpdateAbilityTracking();

			GameState newState = GetGameState();
			// Party names are refreshed only while Ready.
			if (newState == GameState.Ready) UpdatePartyTracking();
			return UpdateGameState(newState, force);
		}

		private void UpdatePartyTracking()
		{
			try
			{
				// Slots 1 to 4 map to member indices 0 to 3. Metadata for a slot is sent only when
				// its name differs from the last one seen. A name lookup that throws counts as
				// null, and a null name matching the stored null sends nothing.
				for (int i = 1; i <= 4; i++)
				{
					string name;
					try { name = Last.Management.UserDataManager.Instance()?.GetMemberData(i - 1)?.Name; }
					catch { name = null; }
					if (name == _lastPartyNames[i - 1]) continue;
					_lastPartyNames[i - 1] = name;
					m_mod.Client.Send(MetadataDelegates.CharacterName(i));
				}
			}
			catch (Exception ex)
			{
				PriroTiaMod.mls.LogError($"GameStateManager Error: {ex}");
			}
		}

		#endregion

		#region Ability Metadata Tracking

		private readonly Dictionary<string, bool> _currentAbilities = new Dictionary<string, bool>();
		private readonly Dictionary<string, bool> _lastKnownAbilities = new Dictionary<string, bool>();
		private bool _abilitiesInitialized = false;
		private readonly Dictionary<string, (string ability, EffectType type)> _effectToAbilityMap =
	new Dictionary<string, (string, EffectType)>();
		private readonly HashSet<string> _activeEffects = new HashSet<string>();

		private readonly string[] _lastPartyNames = new string[4];

		private enum EffectType
		{
			Enable,
			Disable
		}

		private void UpdateAbilityTracking()
		{
		}

		private void UpdateEffectVisibility()
		{
		}

		// Helper method to check if an effect has a conflicting reversed effect active
		private bool HasConflictingEffect(string currentEffectId, string ability)
		{
			// Find the conflicting effect ID (e.g., if this is 'disable_moving', find 'give_moving')
			string conflictingEffectId = GetConflictingEffectId(currentEffectId, ability);

			// If there is a conflicting effect and it's active, we should hide this effect
			if (conflictingEffectId != null)
			{
				return _activeEffects.Contains(conflictingEffectId);
			}

			return false;
		}

		// Helper method to get the conflicting effect ID
		private string GetConflictingEffectId(string effectId, string ability)
		{
			// Convert between give_X and disable_X
			if (effectId.StartsWith("disable_"))
			{
				return effectId.Replace("disable_", "give_");
			}
			else if (effectId.StartsWith("give_"))
			{
				return effectId.Replace("give_", "disable_");
			}

			return null;
		}

		// Method to track when an effect is actually started
		public void OnEffectStarted(string effectId)
		{
			// Only ids present in _effectToAbilityMap are tracked as active.
			if (_effectToAbilityMap.ContainsKey(effectId))
			{
				_activeEffects.Add(effectId);
				PriroTiaMod.LogDebug($"Effect started: {effectId} (Active effects: {_activeEffects.Count})");

				// Update visibility when an effect starts
				UpdateEffectVisibility();
			}
		}

		// Method to track when an effect is stopped
		public void OnEffectStopped(string effectId)
		{
			if (_effectToAbilityMap.ContainsKey(effectId))
			{
				_activeEffects.Remove(effectId);
				PriroTiaMod.LogDebug($"Effect stopped: {effectId} (Active effects: {_activeEffects.Count})");

				// Update visibility when an effect stops
				UpdateEffectVisibility();
			}
		}

		#endregion

		#region Simple override

		/// <summary>
		/// Will update the game state and notify the server only if there was a change
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool UpdateGameState(GameState newState, bool force) => UpdateGameState(newState, null, force);
		private readonly PriroTiaMod m_mod;


		#endregion

		#region State Tracking

		/// <summary>
		/// This is null until the first update, so the first call always sends.
		/// </summary>
		private GameState? _last_game_state;

		/// <summary>
		/// Will update the game state and notify the server only if there was a change
		/// </summary>
		/// <param name="newState">New <see cref="GameState"/></param>
		/// <param name="message">Optional message</param>
		/// <param name="force">Forces the state update even if same as the previous state</param>
		/// <returns>True if success</returns>
		public bool UpdateGameState(GameState newState, string message = null, bool force = false)
		{
			if (force || _last_game_state != newState)
			{
				// The state is recorded before sending, so a failed send is not repeated until the
				// state changes or force is set.
				_last_game_state = newState;
				return m_mod.Client.Send(new GameUpdate(newState, message));
			}
			// Returns true when nothing needed sending.
			return true;
		}

		#endregion
	}
}
