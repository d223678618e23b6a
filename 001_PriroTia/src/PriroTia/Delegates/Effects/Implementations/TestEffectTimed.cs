namespace PriroTia.Delegates.Effects.Implementations;

/// <summary>
/// Timed test effect registered for 30 seconds. Start answers Success, every Tick returns null and
/// Stop answers Finished, with no game state changed.
/// </summary>
[EffectAttribute("testeffecttimed",30f, true)]
public class TestEffectTimed : Effect
{
    public TestEffectTimed(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

    private Quaternion originalCameraRotation;
    private bool m_flipped = false;

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {


            return EffectResponse.Success(request.ID);
        }
        catch (Exception ex)
        {
            PriroTiaMod.LogDebug($"effect error: {ex}");
            return EffectResponse.Retry(request.ID);
        }
    }

    public override EffectResponse Tick(EffectRequest request)
    {
        try
        {

        }
        catch (Exception ex)
        {
            PriroTiaMod.LogDebug($"effect tick error: {ex}");
        }
        return null;
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        try
        {

        }
        catch (Exception ex)
        {
            PriroTiaMod.LogDebug($"effect stop error: {ex}");
        }

        return EffectResponse.Finished(request.ID);
    }
}
