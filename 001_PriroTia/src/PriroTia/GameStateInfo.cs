/*
 * Immutable pair of a ConnectorLib game state and the reason text that goes with it.
 */
using ConnectorLib.JSON;

namespace PriroTia;

public readonly struct GameStateInfo
{
    public GameState State { get; }
    public string Reason { get; }

    public GameStateInfo(GameState state, string reason)
    {
        State = state;
        Reason = reason;
    }
}
