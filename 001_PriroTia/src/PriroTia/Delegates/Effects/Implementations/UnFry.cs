using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
	[Effect("unfry")]
	public class UnFry : Effect
	{
		public UnFry(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

		public override EffectResponse Start(EffectRequest request)
		{
			try
			{
				EggController controller = World.instance.GetEgg();
				if (controller == null) return EffectResponse.Retry(request.ID);
				// Retries until yolkState is true and some frying has happened, so ResetFry only
				// runs when there is frying to undo.
				if (!controller.coreData.yolkState)
					return EffectResponse.Retry(request.ID);

				RawEggController raw = World.instance.GetRawEgg();
				if (raw == null) return EffectResponse.Retry(request.ID);
				if (raw.fryProgress == 0f) return EffectResponse.Retry(request.ID);

				raw.ResetFry();
				PriroTiaMod.ShowMsg(request.viewer, "<color=#FF6B6B{op}>{viewer}</color> <color=#FFFFFF{op}> unfried the egg!</color>!");
				return EffectResponse.Success(request.ID);
			}
			catch (System.Exception e)
			{
				PriroTiaMod.LogDebug($"Effect error: {e}");
				return EffectResponse.Retry(request.ID);
			}
		}
	}
}
