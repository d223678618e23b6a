/*
 * Starts a timed radio voice filter on the local player and clears voice filters on stop. Its
 * length is resolved the same way as the low-pitch effect: the request's positive duration, or
 * else GetAttribute(request.code).DefaultDuration.
 */
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[EffectAttribute("voice_radio", 20f, "voice_low", "voice_wobble", "voice_radio")]
public class VoiceFxRadio : Effect
{
    public VoiceFxRadio(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        // Fails as unavailable when there is no local voice component, whether the lookup fails or
        // returns null.
        if (!GwyfSceneHelpers.TryGetLocalPlayerVoiceFx(out var voice) || voice == null)
            return EffectResponse.Failure(request.ID, StandardErrors.Unavailable);

        var seconds = VoiceFxDurationHelper.ResolveSeconds(request, GetAttribute(request.code).DefaultDuration);
        // Only the filter type differs from the low-pitch effect; the seconds and the trailing
        // argument are the same.
        voice.CmdStartTimedVoiceFX(VoipManipulationManager.VoipFX.Radio, seconds, true);

        GameStateManager.LogPriroTia("Voice: Radio started (local).");
        return EffectResponse.Success(request.ID);
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        // This clears all voice filters, so ending radio also ends any other filter still active,
        // and Finished is reported either way.
        if (GwyfSceneHelpers.TryGetLocalPlayerVoiceFx(out var voice) && voice != null)
            voice.CmdResetVoiceFX();

        GameStateManager.LogPriroTia("Voice: Radio ended (local).");
        return EffectResponse.Finished(request.ID);
    }
}
