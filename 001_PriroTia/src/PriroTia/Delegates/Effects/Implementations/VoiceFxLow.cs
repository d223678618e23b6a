/*
 * Starts a timed low-pitch voice filter on the local player and clears voice filters when the
 * effect stops. The filter's length comes from the request when it gives a positive duration,
 * otherwise from GetAttribute(request.code).DefaultDuration.
 */
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[EffectAttribute("voice_low", 15, "voice_low", "voice_wobble", "voice_radio")]
public class VoiceFxLow : Effect
{
    public VoiceFxLow(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        // The extra null check covers a lookup that reports success with a null component; either
        // case fails as unavailable.
        if (!GwyfSceneHelpers.TryGetLocalPlayerVoiceFx(out var voice) || voice == null)
            return EffectResponse.Failure(request.ID, StandardErrors.Unavailable);

        var seconds = VoiceFxDurationHelper.ResolveSeconds(request, GetAttribute(request.code).DefaultDuration);
        // The resolved seconds go to the filter itself, so its length follows the request's
        // duration when one is sent.
        voice.CmdStartTimedVoiceFX(VoipManipulationManager.VoipFX.LowPitch, seconds, true);

        GameStateManager.LogPriroTia("Voice: Low pitch started (local).");
        return EffectResponse.Success(request.ID);
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        // Stop resets every voice filter on the local player, not just low pitch, and reports
        // Finished even when no voice component is found.
        if (GwyfSceneHelpers.TryGetLocalPlayerVoiceFx(out var voice) && voice != null)
            voice.CmdResetVoiceFX();

        GameStateManager.LogPriroTia("Voice: Low pitch ended (local).");
        return EffectResponse.Finished(request.ID);
    }
}
