using System;
using System.Collections.Generic;
using HarmonyLib;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace PriroTia.Harmony
{
    /// <summary>
    /// Harmony patches and the static state they share: draft overrides that effects set, and a
    /// queue of on-screen notices drawn from the PlayMaker GUI hook.
    /// </summary>
    [HarmonyPatch]
    public static class Patches
    {
        public static List<string> logged = new List<string>();
        public static RoomDraftHelper draft = null;
        public static string roomover = "";
        public static string roomcolor = "";
        public static bool drafting = false;
        public static int drafttimer = 0;
        /// <summary>
        /// -1 means no slot is locked. Otherwise it holds a 0-based slot index that is compared
        /// with currentSlot.
        /// </summary>
        public static int slotlock = -1;
        public static int currentSlot = 0;
        public static bool coloronce = false;
        /// <summary>
        /// Last room name seen per draft slot, indexed by currentSlot. It has four entries, so only
        /// slots 0 to 3 are valid.
        /// </summary>
        public static string[] rooms = {"","","","",};
        public static bool set = false;

        [HarmonyPatch(typeof(StatsLogger), "Awake")]
        [HarmonyPrefix]
        public static void Prefix(StatsLogger __instance)
        {
            PriroTiaMod.StatsLogger = __instance;
        }

        /// <summary>
        /// Keeps the active draft helper. checkColor and RoomDeck_PickTop_Postfix read its room pools
        /// and database, and they fail until a draft has started.
        /// </summary>
        [HarmonyPatch(typeof(RoomDraftHelper), "StartDraft")]
        [HarmonyPrefix]
        public static void RoomDraftHelper_StartDraft_Prefix(RoomDraftHelper __instance)
        {
            PriroTiaMod.mls.LogError($"Starting Room Draft");
            draft = __instance;
            drafting = true;
            currentSlot = 0;
        }

        /// <summary>
        /// With roomcolor set, this replaces the card with a random room from the matching pool. An
        /// unknown colour or an empty pool leaves the card unchanged.
        /// </summary>
        public static void checkColor(ref RoomCard card)
        {
            if (roomcolor != "")
            {
                switch (roomcolor)
                {
                    case "green":
                        Il2CppReferenceArray<Il2CppSystem.Object> rooms = draft.GreenRooms.arrayList.ToArray();
                        if (rooms != null && rooms.Length > 0)
                        {
                            // Random.Range with ints excludes the upper bound, so a pool of 5
                            // yields an index from 0 to 4.
                            GameObject wantedRoom = rooms[UnityEngine.Random.Range(0, rooms.Length)].Cast<GameObject>();
                            card.Template = draft.Database.GetRoom(wantedRoom);
                        }
                        break;
                    case "blue":
                        rooms = draft.BlueRooms.arrayList.ToArray();
                        if (rooms != null && rooms.Length > 0)
                        {
                            GameObject wantedRoom = rooms[UnityEngine.Random.Range(0, rooms.Length)].Cast<GameObject>();
                            card.Template = draft.Database.GetRoom(wantedRoom);
                        }
                        break;
                    case "red":
                        rooms = draft.RedRooms.arrayList.ToArray();
                        if (rooms != null && rooms.Length > 0)
                        {
                            GameObject wantedRoom = rooms[UnityEngine.Random.Range(0, rooms.Length)].Cast<GameObject>();
                            card.Template = draft.Database.GetRoom(wantedRoom);
                        }
                        break;
                    case "purple":
                        rooms = draft.BedroomRooms.arrayList.ToArray();
                        if (rooms != null && rooms.Length > 0)
                        {
                            GameObject wantedRoom = rooms[UnityEngine.Random.Range(0, rooms.Length)].Cast<GameObject>();
                            card.Template = draft.Database.GetRoom(wantedRoom);
                        }
                        break;
                    case "yellow":
                        rooms = draft.ShopRooms.arrayList.ToArray();
                        if (rooms != null && rooms.Length > 0)
                        {
                            GameObject wantedRoom = rooms[UnityEngine.Random.Range(0, rooms.Length)].Cast<GameObject>();
                            card.Template = draft.Database.GetRoom(wantedRoom);
                        }
                        break;
                    case "orange":
                        rooms = draft.HallwayRooms.arrayList.ToArray();
                        if (rooms != null && rooms.Length > 0)
                        {
                            GameObject wantedRoom = rooms[UnityEngine.Random.Range(0, rooms.Length)].Cast<GameObject>();
                            card.Template = draft.Database.GetRoom(wantedRoom);
                        }
                        break;
                    case "gear":
                        rooms = draft.GearRooms.arrayList.ToArray();
                        if (rooms != null && rooms.Length > 0)
                        {
                            GameObject wantedRoom = rooms[UnityEngine.Random.Range(0, rooms.Length)].Cast<GameObject>();
                            card.Template = draft.Database.GetRoom(wantedRoom);
                        }
                        break;
                    case "time":
                        rooms = draft.TimeRooms.arrayList.ToArray();
                        if (rooms != null && rooms.Length > 0)
                        {
                            GameObject wantedRoom = rooms[UnityEngine.Random.Range(0, rooms.Length)].Cast<GameObject>();
                            card.Template = draft.Database.GetRoom(wantedRoom);
                        }
                        break;
                    case "dead":
                        rooms = draft.DeadEnds.arrayList.ToArray();
                        if (rooms != null && rooms.Length > 0)
                        {
                            GameObject wantedRoom = rooms[UnityEngine.Random.Range(0, rooms.Length)].Cast<GameObject>();
                            card.Template = draft.Database.GetRoom(wantedRoom);
                        }
                        break;
                    case "four":
                        rooms = draft.FourWays.arrayList.ToArray();
                        if (rooms != null && rooms.Length > 0)
                        {
                            GameObject wantedRoom = rooms[UnityEngine.Random.Range(0, rooms.Length)].Cast<GameObject>();
                            card.Template = draft.Database.GetRoom(wantedRoom);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Runs after every PickTop. The name override is applied first, the colour override then
        /// replaces it, and the slot lock decides last.
        /// </summary>
        [HarmonyPatch(typeof(RoomDeck), "PickTop", new Type[]
        {
            typeof(bool)
        })]
        [HarmonyPostfix]
        public static void RoomDeck_PickTop_Postfix(RoomDeck __instance, ref RoomCard __result)
        {
            try
            {
                PlayMakerFSM script;
                script = PriroTiaMod.getScript("MASTER PICKER - OVERRIDE");
                FsmInt slotVar;
                slotVar = PriroTiaMod.getVariableInt(script, "SLOT");
                // SLOT is 1-based, so SLOT 1 gives index 0. A value outside 1..4 makes rooms[]
                // throw after any name or colour override has already been applied. The catch
                // swallows that exception.
                currentSlot = slotVar.Value - 1;

                if (roomover != "") __result.Template = draft.Database.GetRoomByName(roomover);

                checkColor(ref __result);

                // While a lock is active, every slot other than the locked one gets back the room
                // it last showed, if one was recorded. Otherwise the current pick is recorded for
                // that slot.
                if ((slotlock >= 0) && (slotlock != currentSlot) && rooms[currentSlot] != "")
                {
                    __result.Template = draft.Database.GetRoomByName(rooms[currentSlot]);
                }
                else
                {
                    string name = __result.Template.Prefab.name;
                    rooms[currentSlot] = name;
                }
            }
            catch { }
        }

        /// <summary>
        /// Clears every draft override once the "rooms in house" counter goes up, so an override
        /// lasts only until a room is added. The rooms array keeps its names. The "round" counter
        /// returns early.
        /// </summary>
        [HarmonyPatch(typeof(IntAdd), "OnEnter", null)]
        [HarmonyPrefix]
        public static void IntAdd_OnEnter_Prefix(IntAdd __instance)
        {
            if (__instance.intVariable.Name.ToLower() == "round") return;

            if ((__instance.intVariable.Name.ToLower() == "rooms in house") && (__instance.add.value > 0))
            {
                roomover = "";
                roomcolor = "";
                drafting = false;
                coloronce = false;
                slotlock = -1;
                currentSlot = 0;
            }
        }

        /// <summary>
        /// A null or empty viewer is shown as "PriroTia". Every {viewer} in msg is replaced.
        /// </summary>
        public static void ShowMsg(string viewer, string msg)
        {
            if ((viewer == null) || (viewer.Length == 0))
            {
                viewer = "PriroTia";
            }
            msg = msg.Replace("{viewer}", viewer);
            labels.Add(new LabelInfo(msg));
        }

        /// <summary>
        /// Gives the label the lowest of eight rows not held by another label. With all eight
        /// taken, the slot stays -1 and the label waits for a later call.
        /// </summary>
        public static void findSlot(LabelInfo info)
        {
            bool[] slots = new bool[] {true,true,true,true,true,true,true,true};
            for(int i = 0; i < labels.Count; i++)
            {
                if (labels[i].slot >= 0)
                {
                    slots[labels[i].slot] = false;
                }
            }
            for(int i = 0; i < slots.Length; i++)
            {
                if (slots[i])
                {
                    info.slot = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Runs after each PlayMakerGUI.OnGUI call, so fading advances per GUI event, which can be
        /// several per frame.
        /// </summary>
        [HarmonyPatch(typeof(PlayMakerGUI), "OnGUI", null)]
        [HarmonyPostfix]
        public static void PlayMakerGUI_OnGUI_Postfix()
        {
            if (!init)
            {
                init = true;
                style.alignment = TextAnchor.MiddleCenter;
                style.fontSize = 0x18;
                style.richText = true;
            }
            string textStr = "";
            int opacity = 0;
            for (int i = 0; i < labels.Count; i++)
            {
                if (labels[i].slot == -1)
                    findSlot(labels[i]);
                if (labels[i].slot != -1)
                {
                    opacity = labels[i].opacity;
                    // The counter starts at 1275 and drops by 8 per call. Above 1147 the label
                    // fades in: 1275 maps to -1, clamped to 0; 1211 maps to 127; 1147 maps to 255.
                    // It then holds at 255 until the counter falls below 255, and from there it
                    // fades to 0.
                    if (opacity > 1147)
                        opacity = 255 - (opacity - 1147) * 2;
                    if (opacity > 255)
                        opacity = 255;
                    if (opacity < 0)
                        opacity = 0;
                    labels[i].opacity -= 8;
                    // The alpha is appended as two hex digits, giving an RGBA colour, and fills
                    // each {op} of the text. For example, 127 gives #FFFFFF7F.
                    textStr = "<i><color=#FFFFFF" + opacity.ToString("X2") + ">" + labels[i].text.Replace("{op}", opacity.ToString("X2")) + "</color></i>";
                    // Rows are 50 px apart starting at y 40, so row 7 sits at 390.
                    GUI.Label(new Rect(0, 40 + 50 * labels[i].slot, Screen.width, 40), textStr, style);
                }
            }
            for (int i = 0; i < labels.Count; i++)
            {
                // Labels stay, invisible, until the counter reaches -120. At most one is removed
                // per call.
                if (labels[i].opacity <= -120)
                {
                    labels.RemoveAt(i);
                    return;
                }
            }
        }

        public class LabelInfo
        {
            public LabelInfo(string t)
            {
                text = t;
                // This is a lifetime counter, not an alpha value. Starting at 1275 and dropping by
                // 8 per call, it takes 175 calls to reach -120.
                opacity = 255 * 5;
                slot = -1;
            }

            public string text;
            public int opacity;
            public int slot;
        }

        public static GUIStyle style = new GUIStyle();

        public static bool init = false;

        public static List<LabelInfo> labels = new List<LabelInfo>();
    }
}
