/*
 * Shared scene queries: the player, the player's health cap, enemy lists filtered by state, and a
 * refresh of every money display. Each call searches the scene again, so nothing is cached.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PriroTia;

public static class GameHelper
{

	public static NewMovement? Player => MonoSingleton<NewMovement>.Instance ?? Object.FindObjectOfType<NewMovement>();

	public static float MaxHealth(NewMovement player)
	{
		var maxHealth = 100f;

		var difficulty = ReflectionEx.GetProperty<int>(player, "difficulty");
		// Difficulty 0, or difficulty 1 after more than two restarts from the same checkpoint,
		// raises the cap to 200; antiHp is then subtracted, e.g. 200 - 30 = 170.
		if (difficulty == 0 || (difficulty == 1 && player.sameCheckpointRestarts > 2))
		{
			maxHealth = 200f;
		}

		return maxHealth - player.antiHp;
	}

	/// <summary>Living enemies in scene (excludes bosses by default).</summary>
	public static List<EnemyIdentifier> GetLivingEnemies(bool excludeBoss = true)
	{
		var list = Object.FindObjectsOfType<EnemyIdentifier>().ToList();
		list.RemoveAll(x => x.dead || (excludeBoss && x.isBoss));
		return list;
	}

	/// <summary>Enemies that can still receive a health buff.</summary>
	public static List<EnemyIdentifier> GetBuffableEnemies()
	{
		var list = Object.FindObjectsOfType<EnemyIdentifier>().ToList();
		list.RemoveAll(x => x.dead || x.healthBuff);
		return list;
	}

	public static void UpdateMoneyUI()
	{
		var moneyTexts = Object.FindObjectsOfType<MoneyText>();
		foreach (var moneyText in moneyTexts)
		{
			moneyText.UpdateMoney();
		}
	}

}
