using ConnectorLib.JSON;

namespace PriroTia.Utilities;

/// <summary>Readiness as GameStateManager computes it, for effects that pause themselves.</summary>
public static class GameStateChecker
{
    private static GameState State => PriroTiaMod.Instance?.GameStateManager?.GetGameState() ?? GameState.Unknown;

    /// <summary>Anything but Ready pauses a running effect.</summary>
    public static bool ShouldPauseEffects() => State != GameState.Ready;

    /// <summary>Menus, errors and the wrong mode switch effects off; a pause does not.</summary>
    public static bool ShouldDisableEffects() => State is GameState.Menu or GameState.Error or GameState.WrongMode or GameState.Unknown;

    public static string GetGameStateDebugInfo() => State.ToString();
}
