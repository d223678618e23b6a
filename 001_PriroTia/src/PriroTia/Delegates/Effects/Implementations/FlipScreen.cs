using ConnectorLib.JSON;
using Il2CppScheduleOne.UI;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect("flipScreen", 60)]
    public class FlipScreen : Effect
    {
        const float UPSIDE_DOWN = 180;

        public FlipScreen(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            // The 180-degree roll stays set until cleared. Pause and Stop clear it instead of
            // setting 0, and Resume sets it again.
            PriroTia.Harmony.CameraRoll.Degrees = UPSIDE_DOWN;
            BepinControl.StatusEffectSystem.CustomUIMessage($"Screen flipped!");

            return EffectResponse.Success(request.ID);
        }

        // Flip to original orientation
        public override EffectResponse Pause(EffectRequest request)
        {
            PriroTia.Harmony.CameraRoll.Clear();
            return EffectResponse.Paused(request.ID);
        }

        // Flip to 180
        public override EffectResponse Resume(EffectRequest request)
        {
            PriroTia.Harmony.CameraRoll.Degrees = UPSIDE_DOWN;
            return EffectResponse.Resumed(request.ID);
        }

        // Flip back 180
        public override EffectResponse Stop(EffectRequest request)
        {
            PriroTia.Harmony.CameraRoll.Clear();
            // An empty message clears "Screen flipped!". Pause leaves the message showing.
            BepinControl.StatusEffectSystem.CustomUIMessage($"");

            return EffectResponse.Finished(request.ID);
        }
    }
}
