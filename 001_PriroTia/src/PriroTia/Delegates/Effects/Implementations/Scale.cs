using ConnectorLib.JSON;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
	[Effect(new[] { "scale_25", "scale_50", "scale_200", "scale_400" }, 15, new[] { "scale_25", "scale_50", "scale_200", "scale_400" })]
	public class Scale : Effect
	{
		public Scale(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

		// Shared by all requests. Start writes it and Tick applies it, so a later Start changes
		// the size every tick uses.
		public static float scale = 1;

		public override EffectResponse Start(EffectRequest request)
		{
			try
			{
				EggController controller = World.instance.GetEgg();
				if (controller == null) return EffectResponse.Retry(request.ID);

				// The number after the underscore is a percentage: "scale_25" gives 0.25 and
				// "scale_400" gives 4. A code without a number throws and ends in Retry.
				string[] code = request.code.Split('_');
				float value = float.Parse(code[1]);

				scale = value / 100f;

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
				if (!GameStateManager.IsReady()) Pause(request);
				else
				{
					EggController controller = World.instance.GetEgg();
					if (controller == null) return null;

					// Written every tick rather than once, so egg, raw core and shell keep the
					// same uniform size while the effect runs. A missing raw core or shell is
					// skipped.
					Vector3 localScale = controller.transform.localScale;

					localScale.x = scale;
					localScale.y = scale;
					localScale.z = scale;

					controller.transform.localScale = localScale;
					RawEggController raw = World.instance.GetRawEgg();
					if (raw != null) raw.transform.localScale = localScale;
					EggShell shell = controller.GetShell();
					if (shell != null) shell.transform.localScale = localScale;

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

				Vector3 localScale = controller.transform.localScale;

				// Stop sets 1 rather than a saved value, so the egg always returns to unit scale.
				localScale.x = 1f;
				localScale.y = 1f;
				localScale.z = 1f;

				controller.transform.localScale = localScale;
				RawEggController raw = World.instance.GetRawEgg();
				if (raw != null) raw.transform.localScale = localScale;
				EggShell shell = controller.GetShell();
				if (shell != null) shell.transform.localScale = localScale;
			}
			catch (System.Exception) { }
			return EffectResponse.Finished(request.ID);
		}
	}
}
