using ConnectorLib.JSON;
using System.Reflection;
using System;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
	[Effect(new[] { "speed_low", "speed_high", "speed_hyper", "speed_zero" }, 15, new[] { "speed_low", "speed_high", "speed_hyper", "speed_zero" })]
	public class Speed : Effect
	{
		public Speed(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

		public static float oldspeed;
		public static float oldaccel;

		public override EffectResponse Start(EffectRequest request)
		{
			try
			{
				EggController controller = World.instance.GetEgg();
				if (controller == null) return EffectResponse.Retry(request.ID);

				// Captured once at Start. Tick scales these rather than the current values, so
				// repeated ticks do not compound, and Stop restores them.
				oldspeed = controller.GetProperty<float>("maxAngularVelocity");
				oldaccel = controller.GetProperty<float>("accelerationSpeed");

				PriroTiaMod.ShowMsg(request.viewer, "<color=#FF6B6B{op}>{viewer}</color> <color=#FFFFFF{op}> changed your speed!</color>!");
				return EffectResponse.Success(request.ID);
			}
			catch (System.Exception e)
			{
				PriroTiaMod.LogDebug($"Effect error: {e}");
				return EffectResponse.Retry(request.ID);
			}
		}

		public override EffectResponse Tick(EffectRequest request)
		{
			try
			{
				// While the game is not ready the effect is paused. Resume is reached only after
				// the values are applied.
				if (!GameStateManager.IsReady()) Pause(request);
				else
				{
					string variant = request.code;
					EggController controller = World.instance.GetEgg();
					if (controller == null) return null;

					// With a captured maximum of 10, low sets 5, high 20 and hyper 40. An unknown
					// code changes nothing but still resumes.
					switch(variant)
					{
						case "speed_low":
							controller.SetProperty("maxAngularVelocity", (oldspeed * 0.5f));
							controller.SetProperty("accelerationSpeed", (oldaccel * 0.5f));
							break;
						case "speed_high":
							controller.SetProperty("maxAngularVelocity", (oldspeed * 2f));
							controller.SetProperty("accelerationSpeed", (oldaccel * 2f));
							break;
						case "speed_hyper":
							controller.SetProperty("maxAngularVelocity", (oldspeed * 4f));
							controller.SetProperty("accelerationSpeed", (oldaccel * 4f));
							break;
						case "speed_zero":
							controller.SetProperty("maxAngularVelocity", (0));
							controller.SetProperty("accelerationSpeed", (0));
							// Stop clears this flag along with restoring the captured values.
							controller.coreData.freeze = true;
							break;
					}

					Resume(request);
				}
			}
			catch (System.Exception e)
			{
				PriroTiaMod.LogDebug($"Effect error: {e}");
			}
			return null;
		}

		public override EffectResponse Stop(EffectRequest request)
		{
			try
			{
				EggController controller = World.instance.GetEgg();
				if (controller == null) return null;

				controller.SetProperty("maxAngularVelocity", (oldspeed));
				controller.SetProperty("accelerationSpeed", (oldaccel));
				controller.coreData.freeze = false;
			}
			catch (System.Exception) { }
			return EffectResponse.Finished(request.ID);
		}
  }
}
