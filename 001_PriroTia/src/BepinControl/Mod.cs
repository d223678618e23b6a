using System;
using System.Collections.Generic;
using BepInEx.Logging;
using ConnectorLib.JSON;

namespace BepinControl
{
    /// <summary>
    /// Answers one effect request; ControlClient.Delegate maps each code to one.
    /// </summary>
    public delegate EffectResponse EffectDelegate(ControlClient client, EffectRequest req);

    /// <summary>
    /// State shared by ControlClient, EffectDelegates and TimedThread whichever start (CCMod or
    /// Main) runs them: the starts drain this ActionQueue once per frame.
    /// </summary>
    public static class Mod
    {
        public static ManualLogSource mls = Logger.CreateLogSource("PriroTia");
        public static Queue<Action> ActionQueue = new Queue<Action>();
        public static System.Random rnd = new System.Random();
        public static EnvMan envMan => EnvMan.instance;
    }
}
