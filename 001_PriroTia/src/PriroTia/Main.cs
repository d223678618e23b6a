using BepinControl;
using HarmonyLib;
using RedLoader;
using SonsSdk;
using System;
using System.Collections.Generic;
using System.Threading;
using TheForest;
using TheForest.Items.Core;
using TheForest.Items.Inventory;
using TheForest.Utils;
using UnityEngine;
using Sons.FieldOfView;

namespace PriroTia
{
    using PlayerInventory = TheForest.Items.Inventory.PlayerInventory;

    /// <summary>
    /// Mod entry point. Game objects are captured by Harmony prefixes below, and queued work runs
    /// once per frame on the game's update loop.
    /// </summary>
    public class Main : SonsMod
    {
        /// <summary>
        /// Work to run on the game thread. One action is dequeued per frame, so a backlog of N
        /// actions takes N frames to clear.
        /// </summary>
        public static Queue<Action> ActionQueue = Mod.ActionQueue;
        public static System.Random rnd = new System.Random();
        private ControlClient client;

        public static DebugConsole debugConsole = null;
        public static camFollowHead camFollowHead = null;
        public static FirstPersonCharacter firstPersonCharacter = null;
        public static PlayerInventory playerInventory = null;
        public static HudGui hudGui = null;
        public static PlayerStats playerStats = null;
        public static FovManager fovManager = null;
        public static Camera camera = null;

        public static float oldFullness = 0f;
        public static float oldHealth = 0f;
        public static float oldStamina = 0f;
        public static float oldFov = 0f;

        public static string[] weakCannibals = { "cannibal", "male", "female", "muddymale", "muddyfemale"};
        public static string[] strongCannibals = { "fat", "fatfemale", "heavy" };
        /// <summary>
        /// Number of frames in which the field of view is still to be forced back to 75. It only
        /// counts down on frames where the reset is allowed.
        /// </summary>
        public static int fovUpdateCount = 0;

        /// <summary>
        /// Frames left before the cooldown ends. It drops by one each update and stops at zero.
        /// </summary>
        public static int TPcooldown = 0;
        public Main()
        {
            client = null;
            OnUpdateCallback = MyUpdateMethod;
            HarmonyPatchAll = true;
        }
        /// <summary>
        /// Runs every frame. Order: count down the cooldown, reset the field of view, run at most
        /// one queued action, then tick the unpaused timed effects.
        /// </summary>
        private void MyUpdateMethod()
        {
            client?.FixedUpdate();
            if(TPcooldown > 0)
            {
                TPcooldown -= 1;
            }
            if (fovUpdateCount > 0)
            {
                // The reset is skipped while any tracked object is missing, the player is
                // swimming, the inventory is not in the hands view, or the pause menu is open. The
                // count is then kept for a later frame.
                bool canUpdate = true;
                if (playerStats == null)
                    canUpdate = false;
                if (firstPersonCharacter == null)
                    canUpdate = false;
                else
                {
                    if (firstPersonCharacter._isAnimControllerSwimming)
                        canUpdate = false;
                }
                if(playerInventory == null)
                    canUpdate = false;
                else
                {
                    if (playerInventory.CurrentView != PlayerInventory.PlayerViews.HandsPlayback)
                        canUpdate = false;
                }
                if(Sons.Gui.PauseMenu.IsActive)
                    canUpdate = false;

                if (canUpdate) {
                        camera.fieldOfView = 75f;
                        fovUpdateCount -= 1;
                }

            }
            if (ActionQueue.Count > 0)
            {
                Action action = ActionQueue.Dequeue();
                action();
            }

            // The lock is held during the whole loop, so no code locking the same list can change
            // it while it is being walked.
            lock (TimedThread.threads)
            {
                foreach (TimedThread thread in TimedThread.threads)
                {
                    if (!thread.paused)
                        thread.effect.tick();
                }
            }
        }

        /// <summary>
        /// Config is initialised before the client so its settings exist when the threads start. An
        /// init failure is logged and the mod keeps loading.
        /// </summary>
        protected override void OnInitializeMod()
        {
            Config.Init();
            RLog.Msg("Initializing PriroTia");

            try
            {
                client = new ControlClient();

                // Network and request loops run on their own threads so they never block the
                // game's frame.
                var clientThread = new Thread(client.NetworkLoop);
                clientThread.Start();

                var requester = new Thread(client.RequestLoop);
                requester.Start();
            } 
            catch(Exception e)
            {
                RLog.Msg("CC Init Error: " + e.ToString());
            }

            RLog.Msg("PriroTia Initialized");
        }

        protected override void OnSdkInitialized()
        {
            TemplateSonsModUi.Create();
        }

        protected override void OnGameStart()
        {

        }

        [HarmonyPatch(typeof(DebugConsole), "Awake")]
        private class DebugAwakePatch
        {

            /// <summary>
            /// Prefixes run before the game method. Each call stores the current instance, so after
            /// a scene reload the static reference points to the new object.
            /// </summary>
            public static void Prefix(DebugConsole __instance)
            {
                Main.debugConsole = __instance;
            }
        }

        [HarmonyPatch(typeof(DebugConsole), "OnSceneLoaded")]
        private class OnSceneLoadedPatch
        {

            public static void Prefix(DebugConsole __instance)
            {
                Main.debugConsole = __instance;
            }
        }

        /// <summary>
        /// Update prefixes run every frame and refresh the reference. It stays null until the first
        /// Update has run.
        /// </summary>
        [HarmonyPatch(typeof(camFollowHead), "Update")]
        private class camFollowHeadPatch
        {

            public static void Prefix(camFollowHead __instance)
            {
                Main.camFollowHead = __instance;
            }
        }

        [HarmonyPatch(typeof(FirstPersonCharacter), "Update")]
        private class FirstPersonCharacterPatch
        {
            public static void Prefix(FirstPersonCharacter __instance)
            {
                Main.firstPersonCharacter = __instance;
            }
        }

        [HarmonyPatch(typeof(PlayerInventory), "Update")]
        private class PlayerInventoryPatch
        {
            public static void Prefix(PlayerInventory __instance)
            {
                Main.playerInventory = __instance;
            }
        }

        [HarmonyPatch(typeof(PlayerStats), "Update")]
        private class PlayerStatsPatch
        {
            public static void Prefix(PlayerStats __instance)
            {
                Main.playerStats = __instance;
            }
        }

        [HarmonyPatch(typeof(HudGui), "Update")]
        private class HudGuiPatch
        {
            public static void Prefix(HudGui __instance)
            {
                Main.hudGui = __instance;
            }
        }

        [HarmonyPatch(typeof(FovManager), "Update")]
        private class FovManagerPatch
        {
            public static void Prefix(FovManager __instance)
            {
                Main.fovManager = __instance;
            }
        }

    }
}
