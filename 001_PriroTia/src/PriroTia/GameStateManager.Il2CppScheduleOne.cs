using System.Linq;
using System.Reflection;
using ConnectorLib.JSON;
using PriroTia.Delegates.Effects;
using PriroTia.Delegates.Effects.Implementations;

namespace PriroTia;

/// <summary>The state last reported to the app, and the host-only codes it is told about.</summary>
public partial class GameStateManager
{
    /// <summary>The state last sent to the app; before the first report, the state now.</summary>
    public GameState CurrentState => _last_game_state ?? GetGameState();

    /// <summary>
    /// Tells the app that the codes only the host may run (setting the time, spawning a vehicle)
    /// can't be chosen.
    /// </summary>
    public static void UpdateEffects()
    {
        string[] codes = typeof(ConsoleCommands).GetCustomAttributes<EffectAttribute>(false)
            .SelectMany(a => a.IDs)
            .Where(c => c.StartsWith("setTime_") || c.StartsWith("spawnVehicle_"))
            .ToArray();
        PriroTiaMod.Instance?.Client?.Send(new EffectUpdate(codes[0], EffectStatus.NotSelectable) { ids = codes });
    }
}
