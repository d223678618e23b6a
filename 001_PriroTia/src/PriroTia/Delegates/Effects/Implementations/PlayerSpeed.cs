using ConnectorLib.JSON;
using System.Threading.Tasks;

namespace PriroTia.Delegates.Effects.Implementations;

/// <summary>
/// One class handles both codes. The static flag allows only one speed change at a time, of either
/// kind.
/// </summary>
[Effect("player_speed_fast", "player_speed_slow")]
public class PlayerSpeed : Effect
{
    public PlayerSpeed(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

    private static bool _active = false;
    private static float _movementModifier = 1f;
    private static float _sprintMultiplier = 1f;
    
    public override EffectResponse Start(EffectRequest request)
    {
        // While one change is running, other requests are sent back to be retried, so the saved
        // values are not overwritten by already-changed ones.
        if (_active)
            return EffectResponse.Retry(request.ID);
            
        var character = Character.localCharacter;
        if (character == null
            || character.data.dead || character.data.fullyPassedOut)
            return EffectResponse.Failure(request.ID, StandardErrors.TemporarilyUnavailable
            );
            
        var movement = character.GetComponent<CharacterMovement>();
            
        _active = true;
        // These values are saved before changing them so the reset puts back whatever was in place
        // before, not a fixed default.
        _movementModifier = movement.movementModifier;
        _sprintMultiplier = movement.sprintMultiplier;
            
        if (request.code == "player_speed_fast")
        {
            movement.movementModifier = 2f;
            movement.sprintMultiplier = 2f;
        }
        else if (request.code == "player_speed_slow")
        {
            movement.movementModifier = 0.8f;
            movement.sprintMultiplier = 0.8f;
        }
        
        // Not awaited: the effect reports success right away and the reset runs later, after
        // request.duration milliseconds.
        ResetSpeedAfterDelay(movement, request);
        return EffectResponse.Success(request.ID);
    }
    
    private async Task ResetSpeedAfterDelay(CharacterMovement movement, EffectRequest request)
    {
        // A duration beyond int range throws here, so the speed and the active flag stay as they
        // are.
        await Task.Delay(checked((int) (request.duration ?? 0)));
        movement.movementModifier = _movementModifier;
        movement.sprintMultiplier = _sprintMultiplier;
        
        _active = false;
    }
}
