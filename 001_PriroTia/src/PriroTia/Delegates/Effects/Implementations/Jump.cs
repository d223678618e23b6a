using ConnectorLib.JSON;
using System;
using UnityEngine;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect(new string[] { "jump_low", "jump_high", "jump_moon", "jump_zero" }, 15f, new string[] { "jump_low", "jump_high", "jump_moon", "jump_zero" })]
    public class Jump : Effect
    {
        // Jump force from before the effect, kept static so every code scales from it and Stop can
        // put it back.
        public static float oldjump = 0;
        public Jump(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            try
            {
                var egg = World.instance.GetEgg();
                if (egg == null) return EffectResponse.Retry(request.ID);
                // eggJumpForce is read and written through reflection by name; a missing egg makes
                // Start retry before anything is captured.
                oldjump = ReflectionEx.GetProperty<float>(egg, "eggJumpForce");
                PriroTiaMod.ShowMsg(request.viewer, "<color=#FF6B6B{op}>{viewer}</color> <color=#FFFFFF{op}> changed your jump height!</color>!");
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.LogDebug($"Effect error: {ex}");
                return EffectResponse.Retry(request.ID);
            }
        }

        public override EffectResponse Tick(EffectRequest request)
        {
            try
            {
                if (!GameStateManager.IsReady())
                {
                    Pause(request);
                    return null;
                }
                var egg = World.instance.GetEgg();
                // With no egg, the tick changes nothing and neither pauses nor resumes the effect.
                if (egg == null) return null;
                switch (request.code)
                {
                    // Each value is a multiple of the saved force: a base of 10 gives 5 low, 20
                    // high, 40 moon and 0 for zero.
                    case "jump_low": ReflectionEx.SetProperty(egg, "eggJumpForce", oldjump * 0.5f); break;
                    case "jump_high": ReflectionEx.SetProperty(egg, "eggJumpForce", oldjump * 2f); break;
                    case "jump_moon": ReflectionEx.SetProperty(egg, "eggJumpForce", oldjump * 4f); break;
                    case "jump_zero": ReflectionEx.SetProperty(egg, "eggJumpForce", 0); break;
                }
                Resume(request);
            }
            catch (Exception ex)
            {
                PriroTiaMod.LogDebug($"Effect error: {ex}");
            }
            return null;
        }

        public override EffectResponse Stop(EffectRequest request)
        {
            try
            { 
                var egg = World.instance.GetEgg();
                // With no egg there is nothing to restore the force on.
                if (egg == null) return null;
                ReflectionEx.SetProperty(egg, "eggJumpForce", oldjump);
            }
            catch (Exception) { }
            return EffectResponse.Finished(request.ID);
        }
    }
}
