namespace AngerFootPriroTia
{
    using BepInEx;
    using BepInEx.Configuration;
    using HarmonyLib;
    using System.Collections.Generic;
    using UnityEngine;
    using System;
    using BepInEx.Logging;
    using UnityEngine.SceneManagement;
    using BepinControl;
    using System.Threading;
    using System.Reflection;

    [BepInPlugin("EvveTix.PriroTia", "PriroTia", "1.0.2.0")]
    public class CCMod : BaseUnityPlugin
    {
        public static bool isHalfSpeed = false;

        private const string modGUID = "EvveTix.PriroTia";
        private const string modName = "PriroTia";
        private const string modVersion = "1.0.2.0";

        public static ManualLogSource mls;
        private readonly Harmony harmony = new Harmony(modGUID);
        internal static CCMod Instance = null;

        ControlClient client = null;

        public static Queue<Action> ActionQueue = Mod.ActionQueue;

        private void Awake()
        {
            Instance = this;
            mls = BepInEx.Logging.Logger.CreateLogSource(modName);
            mls.LogInfo("Loaded EvveTix.PriroTia. Patching.");

            //"Patch" this instance
            harmony.CreateClassProcessor(typeof(CCMod)).Patch();
            harmony.PatchAll();

            //end patches
            mls.LogInfo("Initializing PriroTia");
            try
            {
                client = new ControlClient();
                Thread controlThread = new Thread(client.NetworkLoop);
                controlThread.Start();
                Thread requestThread = new Thread(client.RequestLoop);
                requestThread.Start();
            }
            catch (Exception e)
            {
                mls.LogInfo("CC Init Error: " + e.ToString());
            }
            mls.LogInfo("PriroTia Initialized");
            // Rebinds the shared log source to the plugin's own Logger once startup logging is
            // done, so init messages and later messages go to different sources.
            mls = Logger;
        }

        private void FixedUpdate() => client?.FixedUpdate();

        [HarmonyPatch(typeof(Player))]
        [HarmonyPatch("Update")]
        [HarmonyPrefix]
        static void RunEffects()
        {
            // Runs at most one queued action per Player update, so a burst of requests is spread
            // over several frames instead of all at once.
            if (ActionQueue.Count > 0)
            {
                Action action = ActionQueue.Dequeue();
                action();
            }
            // The timed-effect list is locked while iterating, so other threads must take the same
            // lock before adding or removing entries or the foreach can fail.
            lock (TimedThread.threads)
            {
                foreach (TimedThread thread in TimedThread.threads)
                {
                    // Paused timed effects stay in the list but are not ticked until unpaused.
                    if (!thread.paused)
                        thread.effect.tick();
                }
            }
        }
        [HarmonyPatch(typeof(Terminal), "ExecuteCommand")]
        public static class TerminalExecuteCommandPatch
        {
            static bool Prefix(ref string command, ref string[] parameters)
            {
                if (command == "prirotia")
                {
                    Type type = typeof(Terminal);
                    // AddLine is found by reflection because it is non-public; if the lookup fails
                    // the command is still swallowed, just with no output.
                    MethodInfo method = type.GetMethod("AddLine", BindingFlags.NonPublic | BindingFlags.Static);
                    if (method != null)
                    {
                        method.Invoke(null, new object[] { "PriroTia " + modVersion, Color.green });
                        method.Invoke(null, new object[] { "Connected:" + ControlClient.connected, ControlClient.connected ? Color.green : Color.red });
                    }
                    // Returning false skips the game's own ExecuteCommand, so these commands never
                    // reach its normal handling.
                    return false;
                }
                else if (command == "prirotia-reset")
                {
                    Type type = typeof(Terminal);
                    MethodInfo method = type.GetMethod("AddLine", BindingFlags.NonPublic | BindingFlags.Static);
                    if (method != null)
                    {
                        method.Invoke(null, new object[] { "State Reset!", Color.red });
                    }
                    ControlClient.EnableAllEffects();
                    return false;
                }
                else
                    return true;
            }
        }

        [HarmonyPatch(typeof(PlayerMovement), "GetMoveSpeedMultiplier")]
        public static class PlayerMovement_GetMoveSpeedMultiplier_Patch
        {
            /// <summary>
            /// Scales whatever multiplier the game computed, so halving stacks with other
            /// modifiers, e.g. 1.2 becomes 0.6.
            /// </summary>
            static void Postfix(ref float __result)
            {
                if (isHalfSpeed)
                    __result *= 0.5f;
            }
        }
    }
}
