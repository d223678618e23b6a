using System;
using System.Collections.Generic;
using BepinControl;

namespace PriroTia;

/// <summary>
/// The state BepinControl's message bus shares with this start: the game-thread work queue (the
/// same queue the ControlClient starts drain), whether this client may run effects, and the mod
/// version each player reported.
/// </summary>
public partial class PriroTiaMod
{
	public static Queue<Action> ActionQueue = Mod.ActionQueue;
	public static bool modActivated;
	public static Dictionary<string, string> PlayerVersions = new();

	/// <summary>Runs at most one queued action a frame, as the ControlClient starts do.</summary>
	private static void RunQueuedAction()
	{
		if (ActionQueue.Count > 0)
			ActionQueue.Dequeue()();
	}
}
