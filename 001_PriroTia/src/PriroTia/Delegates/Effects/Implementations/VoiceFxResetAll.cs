/*
 * Clears every voice filter on the local player in one call, failing as unavailable only when no
 * voice component can be found.
 */
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[EffectAttribute("voice_reset")]
public class VoiceFxResetAll : Effect
{
    public VoiceFxResetAll(PriroTiaMod mod, NetworkClient client) : base(mod, client)
    {
    }

    public override EffectResponse Start(EffectRequest request)
    {
        if (!GwyfSceneHelpers.TryGetLocalPlayerVoiceFx(out var voice) || voice == null)
            return EffectResponse.Failure(request.ID, StandardErrors.Unavailable);

        // The reset is sent whether or not a filter is active, so a reset with nothing to clear
        // still succeeds.
        voice.CmdResetVoiceFX();
        GameStateManager.LogPriroTia("Voice: reset FX for local player.");
        return EffectResponse.Success(request.ID);
    }
}
