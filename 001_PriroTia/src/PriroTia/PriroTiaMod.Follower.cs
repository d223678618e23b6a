using System.Collections;
using UnityEngine;

namespace PriroTia
{
	/// <summary>The state that GameEffects and its patches share with the plugin.</summary>
	public partial class PriroTiaMod
	{
		/// <summary>Set while ForcePoopAndPuke runs; the GetPoopType prefix then picks a special poop.</summary>
		public static bool ForceSpecialPoops;

		/// <summary>The two cards GameEffects.GiveTarot drew for GiveTarot to hand out; either may be null.</summary>
		public static TarotCards.TarotCard tarotCard;
		public static TarotCards.TarotCard tarotCard2;

		/// <summary>The enemy onboarding the world enabled last.</summary>
		public static EnemyOnboarding eo;

		private FrameDriver m_frameDriver;

		/// <summary>The plugin is no behaviour: its coroutines run on its frame driver.</summary>
		public Coroutine StartCoroutine(IEnumerator routine) => m_frameDriver.StartCoroutine(routine);

		/// <summary>Gives the player the drawn tarot cards, one a frame, skipping a null one.</summary>
		public IEnumerator GiveTarot()
		{
			foreach (TarotCards.TarotCard card in new[] { tarotCard, tarotCard2 })
			{
				yield return null;
				if (card != null) TrinketManager.AddTrinket(card, PlayerFarming.Instance);
			}
		}
	}
}
