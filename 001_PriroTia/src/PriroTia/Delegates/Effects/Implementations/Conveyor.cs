/*
 * Pushes the hero sideways like a conveyor belt for a timed effect. Start picks a random speed and
 * marks the hero as on a conveyor. Tick writes the same speed and flags again on every unpaused
 * tick. On the first paused tick the conveyor is reset once, and writing resumes when the pause
 * ends. Stop resets the conveyor only if Start applied it.
 */
using System;
using PriroTia.Utilities;
using ConnectorLib.JSON;

namespace PriroTia.Delegates.Effects.Implementations;

[Effect("conveyor", duration: 15, customDuration: true)]
public class Conveyor : Effect
{
    private HeroController? heroController;
    private float originalConveyorSpeed;
    private bool wasApplied;
    /// <summary>
    /// Chosen once in Start and reused on every tick, so one activation keeps a single direction
    /// and speed.
    /// </summary>
    private float conveyorSpeed;
    /// <summary>
    /// Makes the pause reset and the resume log happen once per transition, not on every paused
    /// tick.
    /// </summary>
    private bool wasPaused = false;

    public Conveyor(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

    /// <summary>The scheduler ticks no paused effect: the pause branch of Tick runs here.</summary>
    public override EffectResponse Pause(EffectRequest request)
    {
        Tick(request);
        return base.Pause(request);
    }

    public override EffectResponse Start(EffectRequest request)
    {
        try
        {
            heroController = HeroController.instance;

            if (heroController == null)
            {
                return EffectResponse.Retry(request.ID);
            }

            originalConveyorSpeed = heroController.conveyorSpeed;

            // Random speed between -6 and 6
            conveyorSpeed = UnityEngine.Random.Range(-6f, 6f);
            
            // The speed and both state flags are set together, and Tick repeats the same three
            // writes to keep them in step.
            heroController.SetConveyorSpeed(conveyorSpeed);
            heroController.cState.onConveyor = true;
            heroController.cState.inConveyorZone = true;

            wasApplied = true;
            
            // Any speed above zero reads as right and anything else as left; for example 2.5 is
            // right and -3 is left.
            string direction = conveyorSpeed > 0 ? "right" : "left";
            PriroTiaMod.ShowMsg(request.viewer, 
                $"<color=#FF6B6B>{{viewer}}</color> <color=#FFFFFF>put you on a</color> <color=#FFD93D>conveyor belt</color> <color=#FFFFFF>moving</color> <color=#87CEEB>{direction}</color>!");
            
            PriroTiaMod.LogDebug($"Conveyor effect enabled! Speed: {conveyorSpeed}");

            return EffectResponse.Success(request.ID);
        }
        catch (Exception ex)
        {
            PriroTiaMod.Instance.Logger.LogError($"Conveyor Error: {ex}");
            return EffectResponse.Retry(request.ID);
        }
    }

    public override EffectResponse Tick(EffectRequest request)
    {
        try
        {
            // If Start never succeeded or the hero reference is gone, the effect ends instead of
            // writing to a missing hero.
            if (!wasApplied || heroController == null)
            {
                return EffectResponse.Finished(request.ID);
            }

            if (GameStateChecker.ShouldPauseEffects())
            {
                if (!wasPaused)
                {
                    PriroTiaMod.LogDebug($"Conveyor effect paused. State: {GameStateChecker.GetGameStateDebugInfo()}");
                    // Later paused ticks return Success without touching the hero, so the reset is
                    // not repeated.
                    heroController.ConveyorReset();
                    wasPaused = true;
                }
                return EffectResponse.Success(request.ID);
            }
            else
            {
                if (wasPaused)
                {
                    PriroTiaMod.LogDebug($"Conveyor effect resumed. Previous state: {GameStateChecker.GetGameStateDebugInfo()}");
                    wasPaused = false;
                }
            }

            // Keep conveyor active
            heroController.SetConveyorSpeed(conveyorSpeed);
            heroController.cState.onConveyor = true;
            heroController.cState.inConveyorZone = true;

            return EffectResponse.Success(request.ID);
        }
        catch (Exception ex)
        {
            PriroTiaMod.Instance.Logger.LogError($"Conveyor Tick Error: {ex}");
            return EffectResponse.Finished(request.ID);
        }
    }

    public override EffectResponse Stop(EffectRequest request)
    {
        try
        {
            // The reset runs only after a successful Start, and wasApplied is cleared so a second
            // Stop does not reset again. The removal message is shown either way.
            if (wasApplied)
            {
                wasApplied = false;

                // Reset to normal movement (no conveyor)
                if (heroController != null)
                {
                    heroController.ConveyorReset();
                }
            }

            PriroTiaMod.ShowMsg(request.viewer, 
                "<color=#FFD93D>Conveyor belt</color> <color=#FFFFFF>was</color> <color=#FF4500>removed</color>!");
            return EffectResponse.Finished(request.ID);
        }
        catch (Exception ex)
        {
            PriroTiaMod.Instance.Logger.LogError($"Conveyor Stop Error: {ex}");
            return EffectResponse.Finished(request.ID);
        }
    }
}
