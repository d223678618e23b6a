using System;
using System.Collections.Generic;
using System.Linq;
using Last.Battle;
using Last.Data.Master;
using Last.Entity.Field;
using Last.Management;
using Last.Map;
using UnityEngine;

namespace PriroTia.Utilities;

public static class EncounterUtility
{
	/// <summary>
	/// Each failed check is logged so the reason an encounter did not start can be found.
	/// </summary>
	public static bool CanStartEncounter()
	{
		if (!GameStateTracker.isAvailable)
		{
			PriroTiaMod.LogDebug("encounter blocked: GameStateTracker unavailable");
			return false;
		}

		var tracker = GameStateTracker.Instance;

		if (tracker == null)
		{
			PriroTiaMod.LogDebug("encounter blocked: GameStateTracker instance is null");
			return false;
		}

		// Battles start only on the field, not in menus or other sub-states.
		if (tracker.CurrentState != GameStates.InGame ||
		    tracker.CurrentSubState != GameSubStates.InGame_Field)
		{
			PriroTiaMod.LogDebug($"encounter blocked: state={tracker.CurrentState} substate={tracker.CurrentSubState} (need InGame/InGame_Field)");
			return false;
		}

		var battleManager = BattlePlugManager.instance;

		if (battleManager == null)
		{
			PriroTiaMod.LogDebug("encounter blocked: no BattlePlugManager");
			return false;
		}

		if (battleManager.IsBattle())
		{
			PriroTiaMod.LogDebug("encounter blocked: already in battle");
			return false;
		}

		return true;
	}

	public static bool TryStartRandomEncounter(int preferredEnemyCount = 0)
	{
		var map = UnityEngine.Object.FindObjectOfType<FieldMap>();
		var fieldController = map?.fieldController;

		if (fieldController == null)
		{
			PriroTiaMod.LogDebug("encounter failed: no FieldMap/FieldController in the scene");
			return false;
		}

		var player = fieldController.GetPlayerEntity();

		if (player == null)
		{
			PriroTiaMod.LogDebug("encounter failed: no player entity");
			return false;
		}

		var encounter = fieldController.Last_Map_IMapEncounter_GetEncountInfo(player, false);
		var table = encounter?.Table;

		if (table == null || !table.IsEncountData())
		{
			PriroTiaMod.LogDebug($"encounter failed: this map has no encounter table (table={(table == null ? "null" : "empty")})");
			return false;
		}

		var encountDic = table.encountDic;

		if (encountDic == null || encountDic.Count == 0)
		{
			PriroTiaMod.LogDebug("encounter failed: encounter table is empty");
			return false;
		}

		// Table rows are 1-based; rows without a monster party are skipped.
		var candidates = new List<(int row, MonsterParty party, int enemyCount)>();

		// Walks rows 1 through Count, so a table with gaps in its row numbers can miss rows past
		// Count.
		for (int i = 1; i <= encountDic.Count; i++)
		{
			var party = table.GetEncountData(i, false);
			if (party != null) candidates.Add((i, party, CountMonsters(party)));
		}

		if (candidates.Count == 0)
		{
			PriroTiaMod.LogDebug($"encounter failed: none of the {encountDic.Count} table entries held a monster party");
			return false;
		}

		// Starting point is random either way. With a count requested,
		//     first group whose size is closest to it wins.
		var shuffled = candidates.OrderBy(_ => PriroTiaMod.rnd.Next());

		// With no count requested, or a value of 0 or below, any group can be picked.
		var (row, chosen, actualCount) = preferredEnemyCount > 0
			? shuffled.OrderBy(candidate => Math.Abs(candidate.enemyCount - preferredEnemyCount)).First()
			: shuffled.First();

		if (preferredEnemyCount > 0 && actualCount != preferredEnemyCount)
		{
			PriroTiaMod.LogDebug($"encounter: wanted {preferredEnemyCount} enemies, closest group on this map has {actualCount}");
		}

		// Upper bound is exclusive, so the key is 1 to 31.
		int keyIndex = PriroTiaMod.rnd.Next(1, 32);
		// Order here matches the call sequence used to start the battle: set up the data, enable
		// and prepare the lot for the chosen row, run it for the player, then execute with the
		// same party and key.
		fieldController.SetupEncountData();

		fieldController.encountLot.SetEnable(true);
		fieldController.encountLot.PrepareEncount(row, keyIndex); 

		fieldController.encountLot.RunEncount(player);
		fieldController.Last_Map_IMapEncounter_ExcuteEncount(chosen, keyIndex);

		return true;
	}

	/// <summary>
	/// A slot with an ID of 0 or below is empty, so the count is 0 to 9.
	/// </summary>
	private static int CountMonsters(MonsterParty party)
	{
		int count = 0;
		if (party.Monster1 > 0) count++;
		if (party.Monster2 > 0) count++;
		if (party.Monster3 > 0) count++;
		if (party.Monster4 > 0) count++;
		if (party.Monster5 > 0) count++;
		if (party.Monster6 > 0) count++;
		if (party.Monster7 > 0) count++;
		if (party.Monster8 > 0) count++;
		if (party.Monster9 > 0) count++;
		return count;
	}
}
