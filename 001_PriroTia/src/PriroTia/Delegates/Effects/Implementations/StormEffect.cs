using static BepinControl.RPCCommands;
using BepinControl;
using UnityEngine;
using Photon.Pun;
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ConnectorLib.JSON;
using Newtonsoft.Json.Linq;
using System.Diagnostics;

namespace PriroTia.Delegates.Effects.Implementations
{
    [Effect(new string[] {
        "storm_rain", "storm_snow", "storm_wind"
    }, StormEffect.STORM_DURATION, true)]
    public class StormEffect : Effect
    {
        public enum StormType
        {
            Unknown,
            Rain,
            Snow,
            Wind
        }

        // Only one storm at a time. The flag is set on every client that shows a storm, and
        // cleared when that client's storm ends or its cleanup fails.
        private static bool isStormActive = false;
        private static readonly object stormLock = new object();
        // Tells whether this client is already showing storm visuals. It stops duplicate
        // storm_visual messages, for example the host's own broadcast reaching itself, from
        // stacking visuals.
        private static bool isLocalVisualActive = false;
        private static readonly object visualLock = new object();
        // Declared but never read or written anywhere in this class.
        private static readonly HashSet<uint> PendingStormRequests = new HashSet<uint>();
        private static readonly object pendingStormLock = new object();
        // Maps a zone's instance ID to the single visual object this mod added under it. An older
        // entry is destroyed before a new one is stored.
        private static readonly Dictionary<int, GameObject> ExistingZoneVisuals = new Dictionary<int, GameObject>();
        // Maps a zone's instance ID to its StormVisual children and their original activeSelf
        // values, so they can be restored when the storm ends.
        private static readonly Dictionary<int, List<VisualState>> ZoneVisualStates = new Dictionary<int, List<VisualState>>();
        private static readonly Dictionary<StormType, GameObject> HostLocalOverlays = new Dictionary<StormType, GameObject>();
        // Instance IDs of the StormAudio objects that existed before the storm began. Only objects
        // outside this set are destroyed at cleanup.
        private static readonly HashSet<int> StormAudioBaselineIds = new HashSet<int>();
        private static bool stormAudioBaselineCaptured = false;
        private struct VisualState
        {
            public GameObject VisualObject;
            public bool WasActive;
        }
        // The storm length in seconds. It also sets the zone's on and off time ranges, so the
        // zone's own cycle cannot switch the wind during a storm.
        private const float STORM_DURATION = 30f;
        private const float WIND_INTENSITY = 1f;
        // Used as the trigger sphere radius, and reused as the wind particle multiplier on
        // StormVisual.
        private const float WIND_ZONE_RADIUS = 50f;

        public StormEffect(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public static bool IsStormActive
        {
            get
            {
                lock (stormLock)
                {
                    return isStormActive;
                }
            }
        }

        public static void SetStormActive(bool active)
        {
            lock (stormLock)
            {
                isStormActive = active;
            }
        }

        private static bool IsLocalVisualActive
        {
            get
            {
                lock (visualLock)
                {
                    return isLocalVisualActive;
                }
            }
        }

        private static void SetLocalVisualActive(bool active)
        {
            lock (visualLock)
            {
                isLocalVisualActive = active;
            }
        }

        // Entry point for all three storm codes. Only one storm may be active at a time. A
        // non-host client can only ask the host, so the Success it returns means the request was
        // sent, not that a storm exists.
        public override EffectResponse Start(EffectRequest request)
        {
            Character character = Character.localCharacter;
            // The Unity bool conversion also rejects a destroyed local character. FailTempRetry
            // lets the request be tried again once the player has spawned.
            if (!character)
            {
                return EffectResponse.Failure(request.ID, StandardErrors.FailTempRetry);
            }

            // Check if storm is already active (prevent multiple storms per map)
            if (IsStormActive)
            {
                PriroTiaMod.Instance.Logger.LogInfo("A storm is already active, cannot create another one");
                return EffectResponse.Failure(request.ID, "A storm is already active");
            }

            StormType stormType = GetStormType(request.code);
            if (stormType == StormType.Unknown)
            {
                return EffectResponse.Failure(request.ID, "Unknown storm type");
            }

            // Only master client can create storms via the game's system
            // Non-master clients need to send event to master client
            if (!PhotonNetwork.IsMasterClient)
            {
                // Check again if another storm is active (might have been created while we were checking)
                if (IsStormActive)
                {
                    return EffectResponse.Failure(request.ID, "A storm is already active");
                }
                
                // The host reads the type from its string name, so this must match the StormType
                // member names.
                Dictionary<string, object> payload = new Dictionary<string, object>();
                payload["stormType"] = stormType.ToString();
                payload["targetPlayerId"] = PhotonNetwork.LocalPlayer.ActorNumber;
                
                bool sent = CustomEventSystem.Instance.TriggerEvent("create_storm", payload);
                if (!sent)
                {
                    return EffectResponse.Failure(request.ID, "Failed to send storm creation request to host");
                }
                
                return EffectResponse.Success(request.ID);
            }

            return CreateStormDirectly(character, stormType, request);
        }

        // Only the host broadcasts. Clients rebuild the visuals themselves from this message and
        // never create networked zones.
        internal static void BroadcastStormVisual(StormType stormType, float duration, int targetActor)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            Dictionary<string, object> payload = new Dictionary<string, object>();
            payload["stormType"] = stormType.ToString();
            payload["duration"] = duration;
            payload["targetActor"] = targetActor;
            MessageHandler.SendMessageToAll("storm_visual", payload);
        }

        // Accepts the payload either as a dictionary or as a JObject, since which one arrives
        // depends on how the message was deserialized. The StormEffect instance is found under the
        // "storm_rain" key, because one instance handles all three codes. The message is ignored
        // while a local visual is already showing.
        internal static void HandleStormVisualMessage(object payloadObj)
        {
            Dictionary<string, object> payload = payloadObj as Dictionary<string, object>;
            if (payload == null && payloadObj is JObject j)
            {
                payload = j.ToObject<Dictionary<string, object>>();
            }
            if (payload == null || !payload.TryGetValue("stormType", out object stormTypeObj))
            {
                return;
            }

            if (!PriroTiaMod.Instance.EffectLoader.Effects.TryGetValue("storm_rain", out Effect effect))
            {
                return;
            }

            StormEffect stormEffect = effect as StormEffect;
            if (stormEffect == null)
            {
                return;
            }

            if (IsLocalVisualActive)
            {
                return;
            }

            if (!Enum.TryParse(stormTypeObj.ToString(), out StormType stormType))
            {
                return;
            }

            // A missing or unconvertible duration falls back to 30 s, and an unconvertible actor
            // falls back to 0.
            float duration = STORM_DURATION;
            if (payload.TryGetValue("duration", out object durationObj))
            {
                try { duration = Convert.ToSingle(durationObj); } catch { duration = STORM_DURATION; }
            }

            int targetActor = 0;
            if (payload.TryGetValue("targetActor", out object targetObj))
            {
                try { targetActor = Convert.ToInt32(targetObj); } catch { targetActor = 0; }
            }

            Character targetCharacter = null;
            // Actor 0 means there is no target. Otherwise the target is the character whose
            // PhotonView belongs to that actor, found by scanning all characters.
            if (targetActor != 0)
            {
                targetCharacter = Character.AllCharacters.FirstOrDefault(c =>
                {
                    PhotonView view = c.GetComponent<PhotonView>();
                    return view != null && view.Owner?.ActorNumber == targetActor;
                });
            }

            stormEffect.CreateStormVisualOnly(stormType, duration, targetCharacter);
        }

        // The code is matched by substring, so "storm_rain" gives Rain. Any other code containing
        // one of these words would also match, checked in the order rain, snow, wind.
        private StormType GetStormType(string effectCode)
        {
            if (effectCode.Contains("rain")) return StormType.Rain;
            if (effectCode.Contains("snow")) return StormType.Snow;
            if (effectCode.Contains("wind")) return StormType.Wind;
            return StormType.Unknown;
        }

        // Host-only path. The visual is broadcast only after the storm was created, so clients
        // never show a storm the host failed to make.
        private EffectResponse CreateStormDirectly(Character character, StormType stormType, EffectRequest request)
        {
            try
            {
                if (!TryCreateStormAtCharacter(character, stormType, STORM_DURATION, out string errorMessage))
                {
                    return EffectResponse.Failure(request.ID, errorMessage);
                }

                // The host's own actor number is sent as the target, so clients place the visual
                // around the host's player.
                BroadcastStormVisual(stormType, STORM_DURATION, PhotonNetwork.LocalPlayer?.ActorNumber ?? 0);

                return EffectResponse.Success(request.ID);
            }
            catch (Exception e)
            {
                PriroTiaMod.Instance.Logger.LogError($"Error creating storm: {e.Message}");
                PriroTiaMod.Instance.Logger.LogError($"Stack trace: {e.StackTrace}");
                return EffectResponse.Failure(request.ID, $"Error creating storm: {e.Message}");
            }
        }

        // Creates the storm on the host. It prefers the level's existing WindChillZone, which
        // avoids a second zone fighting the first. It only builds a new zone when there is none or
        // using the old one throws. Both branches set the active flag, snapshot and enable the
        // storm audio, and start the follow and cleanup coroutines with the same duration.
        internal bool TryCreateStormAtCharacter(Character character, StormType stormType, float duration, out string errorMessage)
        {
            errorMessage = string.Empty;
            if (!PhotonNetwork.IsConnected || !PhotonNetwork.InRoom)
            {
                PriroTiaMod.Instance.Logger.LogWarning("Not connected to Photon room, cannot create storm.");
                errorMessage = "Not connected to Photon room";
                return false;
            }

            // Only the host may create storms, because zone activation is done through the zone's
            // RPC method and must come from the master client.
            if (!PhotonNetwork.IsMasterClient)
            {
                PriroTiaMod.Instance.Logger.LogWarning("Only the Master Client can create storms.");
                errorMessage = "Only the Master Client can create storms";
                return false;
            }

            // If the map already has a WindChillZone, use it for the correct storm type to avoid duplicates
            if (TryUseExistingWindChillZone(character, stormType, duration, out WindChillZone existingZone))
            {
                SetStormActive(true);
                // The baseline must be captured before SetStormAudioObjectsActive(true), so that
                // audio objects already in the scene are not destroyed later.
                CaptureStormAudioBaseline();
                SetStormAudioObjectsActive(true);
                PriroTiaMod.Instance.Logger.LogInfo($"Activated existing {stormType} storm at {character.Center}");
                GameNotifications.Show($"{stormType} storm started!");

                PriroTiaMod.Instance.StartCoroutine(
                    UpdateStormBounds(existingZone.gameObject, existingZone, character, duration)
                );
                PriroTiaMod.Instance.StartCoroutine(
                    CleanupExistingZoneAfterDelay(existingZone, duration, stormType)
                );

                return true;
            }

            // Create storm object
            GameObject stormObj = new GameObject($"Storm_{stormType}_{Guid.NewGuid()}");
            stormObj.transform.position = character.Center;
            stormObj.tag = "Untagged";

            // Find and add WindChillZone component
            Type windZoneType = Type.GetType("WindChillZone");
            if (windZoneType == null)
            {
                windZoneType = Type.GetType("WindChillZone, Assembly-CSharp");
            }

            if (windZoneType == null)
            {
                UnityEngine.Object.Destroy(stormObj);
                PriroTiaMod.Instance.Logger.LogError("WindChillZone type not found");
                errorMessage = "WindChillZone type not found";
                return false;
            }

            // Adding the component runs its Awake and OnEnable right away, so its fields are set
            // only after those methods have run with default values.
            Component windZone = stormObj.AddComponent(windZoneType);

            // Configure wind zone based on storm type
            SetupWindZone(windZone, character, stormType);

            // Add StormVisual component for visual effects
            Component stormVisual = SetupStormVisual(stormObj, windZone, stormType);

            // Activate the wind zone
            ActivateWindZone(windZone, stormType);
            
            // Manually call Start() on StormVisual since component was added at runtime
            if (stormVisual != null && stormVisual.gameObject == stormObj)
            {
                var startMethod = stormVisual.GetType().GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                startMethod?.Invoke(stormVisual, null);
            }

            // Track storm state - single storm per map
            SetStormActive(true);
            SetLocalVisualActive(true);

            CaptureStormAudioBaseline();
            SetStormAudioObjectsActive(true);
            PriroTiaMod.Instance.Logger.LogInfo($"Created {stormType} storm at {character.Center}");
            GameNotifications.Show($"{stormType} storm started!");

            // Update storm position continuously
            PriroTiaMod.Instance.StartCoroutine(
                UpdateStormBounds(stormObj, windZone, character, duration)
            );

            // Cleanup after duration
            PriroTiaMod.Instance.StartCoroutine(
                CleanupStormAfterDelay(stormObj, windZone, duration, stormType)
            );

            return true;
        }

        // Takes over the level's zone for the storm. It centres 200 m bounds on the character,
        // picks a random wind direction, and pins the on and off times to the storm duration so
        // the zone's own cycle does not interrupt. Any exception returns false, and the caller
        // then builds a new zone instead.
        private bool TryUseExistingWindChillZone(Character character, StormType stormType, float duration, out WindChillZone zone)
        {
            zone = FindExistingWindChillZoneForType(stormType);
            if (zone == null)
            {
                return false;
            }

            try
            {
                var requestedStormType = stormType;
                PriroTiaMod.Instance.Logger.LogInfo(
                    $"Using existing WindChillZone: name={zone.name}, requestedStormType={requestedStormType}");

                if (!zone.gameObject.activeInHierarchy)
                {
                    zone.gameObject.SetActive(true);
                }

                // Size 200 gives ±100 m around the character. The zone object moves there as well,
                // so the level zone follows the player rather than staying at its original place.
                Bounds bounds = new Bounds(character.Center, new Vector3(200f, 200f, 200f));
                zone.windZoneBounds = bounds;
                zone.transform.position = character.Center;

                zone.observedCharacterInsideBounds = true;

                Vector3 windDir = new Vector3(
                    UnityEngine.Random.Range(-1f, 1f),
                    0f,
                    UnityEngine.Random.Range(-1f, 1f)
                ).normalized;

                var directionField = zone.GetType().GetField("currentWindDirection", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                directionField?.SetValue(zone, windDir);

                zone.windIntensity = WIND_INTENSITY;
                zone.windTimeRangeOn = new Vector2(duration, duration);
                zone.windTimeRangeOff = new Vector2(duration, duration);
                zone.windForce = stormType == StormType.Wind ? 15f : 0f;
                zone.windMovesItems = true;
                zone.windIntensityCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                zone.useIntensityCurve = false;
                zone.lightVolumeSampleThreshold_lower = 0f;
                zone.lightVolumeSampleThreshold_margin = 1f;

                if (stormType == StormType.Snow)
                {
                    zone.statusType = CharacterAfflictions.STATUSTYPE.Cold;
                    zone.statusApplicationPerSecond = 0.01f;
                }
                else
                {
                    zone.statusApplicationPerSecond = 0f;
                }

                // Ensure it is actually activated
                PhotonView photonView = zone.GetComponent<PhotonView>();
                var toggleMethod = zone.GetType().GetMethod("RPCA_ToggleWind",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                // The RPC method is invoked locally, not sent over the network. windActive is then
                // set true on both paths in case the toggle method did not set it.
                if (photonView != null && toggleMethod != null && PhotonNetwork.IsMasterClient)
                {
                    Vector3 currentDir = directionField != null ? (Vector3)directionField.GetValue(zone) : windDir;
                    toggleMethod.Invoke(zone, new object[] { true, currentDir, duration });
                }
                else
                {
                    zone.windActive = true;
                }

                zone.windActive = true;
                SetDayNightManagerStormFactor(stormType, true, 1.5f);

                // The level's own visuals are used first. When they were not found, the overlays
                // below are skipped and the zone runs without extra visuals on the host.
                bool usedExistingVisual = EnsureStormVisualForExistingZone(zone, stormType);
                if (usedExistingVisual)
                {
                    SetLocalVisualActive(true);
                }
                if (PhotonNetwork.IsMasterClient && usedExistingVisual)
                {
                    // Rain and snow get two extra visuals on the host, one on the zone and one
                    // following the host's character, so the host sees the storm where clients see
                    // theirs. Wind uses only the zone's own visual.
                    if (stormType == StormType.Rain || stormType == StormType.Snow)
                    {
                        CreateHostVisualOverlay(zone, stormType);
                        CreateHostLocalStormOverlay(character, stormType, duration);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Failed to use existing WindChillZone: {ex.Message}");
                return false;
            }
        }

        // Prefers the zone named after the storm type, including inactive ones. Otherwise it falls
        // back to the singleton or any zone, which may be for another weather type. Returns null
        // when the level has no zone.
        private WindChillZone FindExistingWindChillZoneForType(StormType stormType)
        {
            string preferredName = stormType switch
            {
                StormType.Snow => "SnowStorm",
                StormType.Rain => "RainStorm",
                StormType.Wind => "WindStorm",
                _ => null
            };

            if (!string.IsNullOrEmpty(preferredName))
            {
                var allZones = UnityEngine.Object.FindObjectsOfType<WindChillZone>(true);
                if (allZones != null)
                {
                    foreach (var candidate in allZones)
                    {
                        if (candidate != null && candidate.name == preferredName)
                        {
                            return candidate;
                        }
                    }
                }
            }

            return WindChillZone.instance ?? UnityEngine.Object.FindObjectOfType<WindChillZone>();
        }

        // The end of a storm that used the level's zone. It turns the wind off through the RPC
        // method on the host, resets the zone's timers, puts its visuals back to their saved
        // active state, and removes the overlay. ForceCleanupAllStorms then also disables the
        // level's visuals, so the level's original weather is not resumed here.
        private IEnumerator CleanupExistingZoneAfterDelay(WindChillZone zone, float delay, StormType stormType)
        {
            yield return new WaitForSeconds(delay);

            try
            {
                SetDayNightManagerStormFactor(stormType, false, 0f);

                PhotonView photonView = zone.GetComponent<PhotonView>();
                var toggleMethod = zone.GetType().GetMethod("RPCA_ToggleWind",
                    BindingFlags.Instance | BindingFlags.NonPublic);

                if (photonView != null && toggleMethod != null && PhotonNetwork.IsMasterClient)
                {
                    Vector3 currentDir = Vector3.right;
                    var directionField = zone.GetType().GetField("currentWindDirection",
                        BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                    if (directionField != null)
                    {
                        currentDir = (Vector3)directionField.GetValue(zone);
                    }
                    toggleMethod.Invoke(zone, new object[] { false, currentDir, delay });
                }
                else
                {
                    zone.windActive = false;
                }

                var untilSwitchField = zone.GetType().GetField("untilSwitch", BindingFlags.NonPublic | BindingFlags.Instance);
                if (untilSwitchField != null)
                {
                    untilSwitchField.SetValue(zone, delay);
                }

                var timeUntilNextWindField = zone.GetType().GetField("timeUntilNextWind", BindingFlags.NonPublic | BindingFlags.Instance);
                if (timeUntilNextWindField != null)
                {
                    timeUntilNextWindField.SetValue(zone, delay);
                }

                // Saved states must be restored before CleanupExistingZoneVisual and
                // ForceCleanupAllStorms. Otherwise the saved states would re-enable objects after
                // the global disable.
                RestoreZoneStormVisuals(zone);
                CleanupExistingZoneVisual(zone);

                ForceCleanupAllStorms();

                SetStormActive(false);
                SetLocalVisualActive(false);

                GameNotifications.Show($"{stormType} storm ended.");
            }
            catch (Exception ex)
            {
                SetStormActive(false);
                SetLocalVisualActive(false);
                PriroTiaMod.Instance.Logger.LogWarning($"Error cleaning up existing storm: {ex.Message}");
            }
        }

        // Reuses the zone's own StormVisual children when there are any. Otherwise it builds a new
        // child visual under the zone. Any earlier overlay for this zone is destroyed first,
        // because ExistingZoneVisuals holds only one object per zone ID.
        private bool EnsureStormVisualForExistingZone(WindChillZone zone, StormType stormType)
        {
            if (zone == null)
            {
                return false;
            }

            int zoneId = zone.GetInstanceID();
            if (ExistingZoneVisuals.TryGetValue(zoneId, out GameObject existing) && existing != null)
            {
                UnityEngine.Object.Destroy(existing);
                ExistingZoneVisuals.Remove(zoneId);
            }

            if (TryUseZoneStormVisual(zone, stormType))
            {
                return true;
            }

            GameObject visualObj = new GameObject($"StormVisual_{stormType}_{Guid.NewGuid()}");
            visualObj.transform.position = zone.transform.position;
            visualObj.transform.SetParent(zone.transform, true);
            visualObj.tag = "Untagged";

            Component stormVisual = SetupStormVisual(visualObj, zone, stormType);
            if (stormVisual == null)
            {
                UnityEngine.Object.Destroy(visualObj);
                return false;
            }

            // A result that is not on visualObj is a clone under it. The new object is destroyed
            // in that case too, and with it the clone.
            if (stormVisual.gameObject != visualObj)
            {
                UnityEngine.Object.Destroy(visualObj);
                return false;
            }

            var startMethod = stormVisual.GetType().GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            startMethod?.Invoke(stormVisual, null);

            ExistingZoneVisuals[zoneId] = visualObj;
            return true;
        }

        // Builds a separate visual on the zone for the host. It replaces whatever
        // ExistingZoneVisuals held for the zone, including the object
        // EnsureStormVisualForExistingZone may have made a moment before.
        private void CreateHostVisualOverlay(WindChillZone zone, StormType stormType)
        {
            try
            {
                if (zone == null)
                {
                    return;
                }

                int zoneId = zone.GetInstanceID();
                if (ExistingZoneVisuals.TryGetValue(zoneId, out GameObject existing) && existing != null)
                {
                    UnityEngine.Object.Destroy(existing);
                    ExistingZoneVisuals.Remove(zoneId);
                }

                GameObject visualObj = new GameObject($"StormVisualOverlay_{stormType}_{Guid.NewGuid()}");
                visualObj.transform.position = zone.transform.position;
                visualObj.transform.SetParent(zone.transform, true);
                visualObj.tag = "Untagged";

                Component stormVisual = SetupStormVisual(visualObj, zone, stormType);
                if (stormVisual == null)
                {
                    UnityEngine.Object.Destroy(visualObj);
                    return;
                }

                if (stormVisual.gameObject != visualObj)
                {
                    UnityEngine.Object.Destroy(visualObj);
                    return;
                }

                var startMethod = stormVisual.GetType().GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                startMethod?.Invoke(stormVisual, null);

                ExistingZoneVisuals[zoneId] = visualObj;
                SetLocalVisualActive(true);

                PriroTiaMod.Instance.Logger.LogInfo(
                    $"Created host visual overlay: stormType={stormType}, zone={zone.name}");
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Failed to create host visual overlay: {ex.Message}");
            }
        }

        // A second, local-only zone and visual that follows the host's character. There is one per
        // storm type, and an older one of the same type is destroyed first. Its own coroutine
        // removes it after the storm's duration.
        private void CreateHostLocalStormOverlay(Character character, StormType stormType, float duration)
        {
            try
            {
                if (character == null)
                {
                    return;
                }

                if (HostLocalOverlays.TryGetValue(stormType, out GameObject existing) && existing != null)
                {
                    UnityEngine.Object.Destroy(existing);
                    HostLocalOverlays.Remove(stormType);
                }

                GameObject stormObj = new GameObject($"StormLocal_{stormType}_{Guid.NewGuid()}");
                stormObj.transform.position = character.Center;
                stormObj.tag = "Untagged";

                // The game assembly is tried first here, the reverse of TryCreateStormAtCharacter.
                // Both orders end up with the same type when it exists.
                Type windZoneType = Type.GetType("WindChillZone, Assembly-CSharp") ?? Type.GetType("WindChillZone");
                if (windZoneType == null)
                {
                    UnityEngine.Object.Destroy(stormObj);
                    return;
                }

                Component windZone = stormObj.AddComponent(windZoneType);
                SetupWindZoneLocal(windZone, character, stormType, duration);

                Component stormVisual = SetupStormVisual(stormObj, windZone, stormType);
                ActivateWindZoneLocalOverlay(windZone);

                if (stormVisual != null && stormVisual.gameObject == stormObj)
                {
                    var startMethod = stormVisual.GetType().GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                    startMethod?.Invoke(stormVisual, null);
                }

                HostLocalOverlays[stormType] = stormObj;
                SetLocalVisualActive(true);
                PriroTiaMod.Instance.Logger.LogInfo(
                    $"Created host local overlay: stormType={stormType}");

                PriroTiaMod.Instance.StartCoroutine(
                    UpdateStormBounds(stormObj, windZone, character, duration)
                );
                PriroTiaMod.Instance.StartCoroutine(
                    CleanupHostLocalOverlayAfterDelay(stormObj, windZone, duration, stormType)
                );
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Failed to create host local overlay: {ex.Message}");
            }
        }

        private void ActivateWindZoneLocalOverlay(Component windZone)
        {
            try
            {
                var windActiveField = windZone.GetType().GetField("windActive", BindingFlags.Instance | BindingFlags.Public);
                if (windActiveField != null)
                {
                    windActiveField.SetValue(windZone, true);
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Error activating host local overlay: {ex.Message}");
            }
        }

        // The finally block removes the dictionary entry only if it still points to this object,
        // so a newer overlay of the same type keeps its entry. It always clears
        // IsLocalVisualActive, even though other visuals may still be showing.
        private IEnumerator CleanupHostLocalOverlayAfterDelay(GameObject stormObj, Component windZone, float delay, StormType stormType)
        {
            yield return new WaitForSeconds(delay);

            try
            {
                if (windZone != null)
                {
                    var windActiveField = windZone.GetType().GetField("windActive", BindingFlags.Instance | BindingFlags.Public);
                    if (windActiveField != null)
                    {
                        windActiveField.SetValue(windZone, false);
                    }
                }

                if (stormObj != null)
                {
                    UnityEngine.Object.Destroy(stormObj);
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Error cleaning up host local overlay: {ex.Message}");
            }
            finally
            {
                if (HostLocalOverlays.TryGetValue(stormType, out GameObject existing) && existing == stormObj)
                {
                    HostLocalOverlays.Remove(stormType);
                }

                SetLocalVisualActive(false);
            }
        }

        // Turns on the zone's existing StormVisual children, preferring the type's tag and falling
        // back to any child with renderers. Each child's activeSelf is saved first, so
        // RestoreZoneStormVisuals can return it exactly to its previous state.
        private bool TryUseZoneStormVisual(WindChillZone zone, StormType stormType)
        {
            try
            {
                StormVisual[] visuals = zone.GetComponentsInChildren<StormVisual>(true);
                if (visuals == null || visuals.Length == 0)
                {
                    return false;
                }

                string tag = stormType switch
                {
                    StormType.Rain => "Rain",
                    StormType.Wind => "Wind",
                    _ => "Storm"
                };

                var candidates = new List<StormVisual>();
                foreach (var visual in visuals)
                {
                    if (visual == null || visual.gameObject == null)
                    {
                        continue;
                    }

                    if (visual.gameObject.CompareTag(tag) && HasStormVisualRenderers(visual))
                    {
                        candidates.Add(visual);
                    }
                }

                // Fallback: pick any zone visual that has renderers, regardless of tag/type
                if (candidates.Count == 0)
                {
                    foreach (var visual in visuals)
                    {
                        if (visual == null || visual.gameObject == null)
                        {
                            continue;
                        }

                        if (HasStormVisualRenderers(visual))
                        {
                            candidates.Add(visual);
                        }
                    }
                }

                if (candidates.Count == 0)
                {
                    return false;
                }

                int zoneId = zone.GetInstanceID();
                var states = new List<VisualState>();
                foreach (var visual in candidates)
                {
                    GameObject visualObj = visual.gameObject;
                    if (visualObj == null)
                    {
                        continue;
                    }

                    // activeSelf is saved rather than activeInHierarchy, because restoring with
                    // SetActive changes only the object's own flag.
                    states.Add(new VisualState
                    {
                        VisualObject = visualObj,
                        WasActive = visualObj.activeSelf
                    });

                    if (!visualObj.activeInHierarchy)
                    {
                        visualObj.SetActive(true);
                    }

                    if (!visual.enabled)
                    {
                        visual.enabled = true;
                    }

                    ConfigureStormVisual(visual, zone, stormType);
                }

                if (states.Count > 0)
                {
                    ZoneVisualStates[zoneId] = states;
                    PriroTiaMod.Instance.Logger.LogInfo(
                        $"Using zone StormVisual(s): count={states.Count}, stormType={stormType}, zone={zone.name}");
                    return true;
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Failed to use zone StormVisuals: {ex.Message}");
            }

            return false;
        }

        // Stops the particles and restores activeSelf for each visual recorded by
        // TryUseZoneStormVisual. Entries for objects destroyed in the meantime are skipped. The
        // zone's record is then dropped, so a second call does nothing.
        private void RestoreZoneStormVisuals(WindChillZone zone)
        {
            if (zone == null)
            {
                return;
            }

            int zoneId = zone.GetInstanceID();
            if (!ZoneVisualStates.TryGetValue(zoneId, out List<VisualState> states) || states == null)
            {
                return;
            }

            foreach (var state in states)
            {
                if (state.VisualObject == null)
                {
                    continue;
                }

                var stormVisual = state.VisualObject.GetComponent<StormVisual>();
                if (stormVisual != null)
                {
                    StopStormVisualParticles(stormVisual);
                }

                if (state.VisualObject.activeSelf != state.WasActive)
                {
                    state.VisualObject.SetActive(state.WasActive);
                }
            }

            ZoneVisualStates.Remove(zoneId);
        }

        // The dictionary entry is removed even when the object is already gone, so a stale ID
        // cannot make EnsureStormVisualForExistingZone destroy something else later.
        private void CleanupExistingZoneVisual(WindChillZone zone)
        {
            if (zone == null)
            {
                return;
            }

            int zoneId = zone.GetInstanceID();
            if (ExistingZoneVisuals.TryGetValue(zoneId, out GameObject visual) && visual != null)
            {
                UnityEngine.Object.Destroy(visual);
            }
            ExistingZoneVisuals.Remove(zoneId);
        }

        // Client side of a storm_visual message. It builds a local zone and visual around the
        // target character, or the local one if the target is not found, and stops after the
        // storm's duration. It never touches networked state. IsStormActive is also set here, so
        // this client refuses to start a new storm until its local copy ends.
        private void CreateStormVisualOnly(StormType stormType, float duration, Character targetCharacter)
        {
            if (IsLocalVisualActive)
            {
                return;
            }

            // The explicit null check works around Unity's overloaded null. A destroyed target
            // character falls back to the local character instead of being used.
            Character character = targetCharacter != null ? targetCharacter : Character.localCharacter;
            if (!character)
            {
                return;
            }

            GameObject stormObj = new GameObject($"StormVisual_{stormType}_{Guid.NewGuid()}");
            stormObj.transform.position = character.Center;
            stormObj.tag = "Untagged";

            // The audio baseline must be captured before any storm object is created, so that the
            // objects created here count as new and are removed at cleanup.
            CaptureStormAudioBaseline();
            SetStormAudioObjectsActive(true);

            Type windZoneType = Type.GetType("WindChillZone, Assembly-CSharp") ?? Type.GetType("WindChillZone");
            if (windZoneType == null)
            {
                UnityEngine.Object.Destroy(stormObj);
                return;
            }

            Component windZone = stormObj.AddComponent(windZoneType);
            SetupWindZoneLocal(windZone, character, stormType, duration);

            Component stormVisual = SetupStormVisual(stormObj, windZone, stormType);
            ActivateWindZoneLocal(windZone, stormType);

            if (stormVisual != null && stormVisual.gameObject == stormObj)
            {
                var startMethod = stormVisual.GetType().GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                startMethod?.Invoke(stormVisual, null);
            }

            SetStormActive(true);
            SetLocalVisualActive(true);

            GameNotifications.Show($"{stormType} storm started!");

            PriroTiaMod.Instance.StartCoroutine(
                UpdateStormBounds(stormObj, windZone, character, duration)
            );
            PriroTiaMod.Instance.StartCoroutine(
                CleanupStormVisualAfterDelay(stormObj, windZone, duration, stormType)
            );
        }

        // The client-side copy of SetupWindZone. It adds no PhotonView and takes the duration from
        // the message, and it does not set the light-volume thresholds or the switch timers.
        private void SetupWindZoneLocal(Component windZone, Character character, StormType stormType, float duration)
        {
            try
            {
                Type windZoneComponentType = windZone.GetType();
                if (windZone.gameObject.GetComponent<Collider>() == null)
                {
                    var sphereCollider = windZone.gameObject.AddComponent<SphereCollider>();
                    sphereCollider.radius = WIND_ZONE_RADIUS;
                    sphereCollider.isTrigger = true;
                }

                var observedField = windZoneComponentType.GetField("observedCharacterInsideBounds",
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (observedField != null)
                {
                    observedField.SetValue(windZone, true);
                }

                var hasBeenActiveField = windZoneComponentType.GetField("hasBeenActiveFor",
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (hasBeenActiveField != null)
                {
                    hasBeenActiveField.SetValue(windZone, 0f);
                }

                var windZoneBoundsField = windZoneComponentType.GetField("windZoneBounds", BindingFlags.Public | BindingFlags.Instance);
                if (windZoneBoundsField != null)
                {
                    Bounds bounds = new Bounds(character.Center, new Vector3(200f, 200f, 200f));
                    windZoneBoundsField.SetValue(windZone, bounds);
                    windZone.gameObject.transform.position = character.Center;
                }

                Vector3 windDir = new Vector3(
                    UnityEngine.Random.Range(-1f, 1f),
                    0f,
                    UnityEngine.Random.Range(-1f, 1f)
                ).normalized;

                var windDirectionField = windZoneComponentType.GetField("currentWindDirection",
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                windDirectionField?.SetValue(windZone, windDir);

                var intensityField = windZoneComponentType.GetField("windIntensity",
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                intensityField?.SetValue(windZone, WIND_INTENSITY);

                var windFactorField = windZoneComponentType.GetField("windFactor",
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                windFactorField?.SetValue(windZone, 1f);

                var windTimeRangeOnField = windZoneComponentType.GetField("windTimeRangeOn", BindingFlags.Public | BindingFlags.Instance);
                windTimeRangeOnField?.SetValue(windZone, new Vector2(duration, duration));

                var windTimeRangeOffField = windZoneComponentType.GetField("windTimeRangeOff", BindingFlags.Public | BindingFlags.Instance);
                windTimeRangeOffField?.SetValue(windZone, new Vector2(duration, duration));

                var windForceField = windZoneComponentType.GetField("windForce", BindingFlags.Public | BindingFlags.Instance);
                windForceField?.SetValue(windZone, stormType == StormType.Wind ? 15f : 0f);

                var windMovesItemsField = windZoneComponentType.GetField("windMovesItems", BindingFlags.Public | BindingFlags.Instance);
                windMovesItemsField?.SetValue(windZone, true);

                var statusTypeField = windZoneComponentType.GetField("statusType", BindingFlags.Public | BindingFlags.Instance);
                var statusApplicationPerSecondField = windZoneComponentType.GetField("statusApplicationPerSecond", BindingFlags.Public | BindingFlags.Instance);
                if (stormType == StormType.Snow)
                {
                    if (statusTypeField != null)
                    {
                        var statusTypeEnum = Type.GetType("CharacterAfflictions+STATUSTYPE");
                        if (statusTypeEnum != null)
                        {
                            try
                            {
                                var coldValue = Enum.Parse(statusTypeEnum, "Cold");
                                statusTypeField.SetValue(windZone, coldValue);
                            }
                            catch
                            {
                                // Leave default; statusApplicationPerSecond controls freezing
                            }
                        }
                    }

                    statusApplicationPerSecondField?.SetValue(windZone, 0.01f);
                }
                else
                {
                    statusApplicationPerSecondField?.SetValue(windZone, 0f);
                }

                var windIntensityCurveField = windZoneComponentType.GetField("windIntensityCurve", BindingFlags.Public | BindingFlags.Instance);
                if (windIntensityCurveField != null)
                {
                    AnimationCurve linearCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                    windIntensityCurveField.SetValue(windZone, linearCurve);
                }

                var useIntensityCurveField = windZoneComponentType.GetField("useIntensityCurve", BindingFlags.Public | BindingFlags.Instance);
                useIntensityCurveField?.SetValue(windZone, false);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Error setting up local wind zone: {ex.Message}");
            }
        }

        // Sets only the local windActive flag and the day-night factor. No RPC is sent, so nothing
        // is synced from a non-host client.
        private void ActivateWindZoneLocal(Component windZone, StormType stormType)
        {
            try
            {
                var windActiveField = windZone.GetType().GetField("windActive", BindingFlags.Instance | BindingFlags.Public);
                windActiveField?.SetValue(windZone, true);
                SetDayNightManagerStormFactor(stormType, true, 1.5f);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Error activating local wind zone: {ex.Message}");
            }
        }

        // The end of a client-only visual storm. It applies the same reset order as the host
        // cleanup, but without the RPC toggle.
        private IEnumerator CleanupStormVisualAfterDelay(GameObject stormObj, Component windZone, float delay, StormType stormType)
        {
            yield return new WaitForSeconds(delay);

            try
            {
                SetDayNightManagerStormFactor(stormType, false, 0f);

                Type windZoneComponentType = windZone.GetType();
                var windActiveField = windZoneComponentType.GetField("windActive", BindingFlags.Instance | BindingFlags.Public);
                windActiveField?.SetValue(windZone, false);

                var untilSwitchField = windZoneComponentType.GetField("untilSwitch", BindingFlags.NonPublic | BindingFlags.Instance);
                if (untilSwitchField != null)
                {
                    untilSwitchField.SetValue(windZone, delay);
                }

                var timeUntilNextWindField = windZoneComponentType.GetField("timeUntilNextWind", BindingFlags.NonPublic | BindingFlags.Instance);
                if (timeUntilNextWindField != null)
                {
                    timeUntilNextWindField.SetValue(windZone, delay);
                }

                // Only the object created for this visual is destroyed here. The following
                // ForceCleanupAllStorms also disables the level's own StormVisuals on this client.
                UnityEngine.Object.Destroy(stormObj);
                SetStormActive(false);
                SetLocalVisualActive(false);
                ForceCleanupAllStorms();

                GameNotifications.Show($"{stormType} storm ended.");
            }
            catch (Exception ex)
            {
                SetStormActive(false);
                SetLocalVisualActive(false);
                PriroTiaMod.Instance.Logger.LogWarning($"Error cleaning up local storm: {ex.Message}");
            }
        }

        // Sets up a zone this mod created on the host. It adds a PhotonView with a ViewID
        // allocated through PhotonNetwork only when none exists. The trigger sphere has a 50 m
        // radius while the bounds are a
        // 200 m cube (±100 m), so the two describe different areas.
        private void SetupWindZone(Component windZone, Character character, StormType stormType)
        {
            try
            {
                Type windZoneComponentType = windZone.GetType();
                if (windZone.gameObject.GetComponent<PhotonView>() == null)
                {
                    var photonView = windZone.gameObject.AddComponent<PhotonView>();
                    PhotonNetwork.AllocateViewID(photonView);
                    photonView.Synchronization = ViewSynchronization.UnreliableOnChange;
                }

                // Ensure a trigger collider exists
                if (windZone.gameObject.GetComponent<Collider>() == null)
                {
                    var sphereCollider = windZone.gameObject.AddComponent<SphereCollider>();
                    sphereCollider.radius = WIND_ZONE_RADIUS;
                    sphereCollider.isTrigger = true;
                }

                var observedField = windZoneComponentType.GetField("observedCharacterInsideBounds", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (observedField != null)
                {
                    observedField.SetValue(windZone, true);
                }

                var hasBeenActiveField = windZoneComponentType.GetField("hasBeenActiveFor", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (hasBeenActiveField != null)
                {
                    hasBeenActiveField.SetValue(windZone, 0f);
                }

                var windZoneBoundsField = windZoneComponentType.GetField("windZoneBounds", BindingFlags.Public | BindingFlags.Instance);
                if (windZoneBoundsField != null)
                {
                    // Bounds size 200 gives extents of 100 on each axis around the character. The
                    // storm object is moved there too, so the transform and the bounds agree.
                    Bounds bounds = new Bounds(character.Center, new Vector3(200f, 200f, 200f));
                    windZoneBoundsField.SetValue(windZone, bounds);
                    PriroTiaMod.Instance.Logger.LogInfo($"Set wind zone bounds: center={bounds.center}, size={bounds.size}");
                    windZone.gameObject.transform.position = character.Center;
                }
                else
                {
                    PriroTiaMod.Instance.Logger.LogWarning("windZoneBounds field not found!");
                }

                // This is a random horizontal direction. If both random values are 0, normalized
                // returns a zero vector, which means no wind direction.
                Vector3 windDir = new Vector3(
                    UnityEngine.Random.Range(-1f, 1f),
                    0f,
                    UnityEngine.Random.Range(-1f, 1f)
                ).normalized;

                var windDirectionField = windZoneComponentType.GetField("currentWindDirection",
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (windDirectionField != null)
                {
                    windDirectionField.SetValue(windZone, windDir);
                    PriroTiaMod.Instance.Logger.LogInfo($"Set wind direction to {windDir}");
                }

                var intensityField = windZoneComponentType.GetField("windIntensity",
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (intensityField != null)
                {
                    intensityField.SetValue(windZone, WIND_INTENSITY);
                    PriroTiaMod.Instance.Logger.LogInfo($"Set wind intensity to {WIND_INTENSITY}");
                }

                var windFactorField = windZoneComponentType.GetField("windFactor",
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (windFactorField != null)
                {
                    windFactorField.SetValue(windZone, 1f);
                }

                // Setting the on and off ranges both to 30..30 s keeps the zone's own cycle from
                // switching the wind off during the storm.
                var windTimeRangeOnField = windZoneComponentType.GetField("windTimeRangeOn", BindingFlags.Public | BindingFlags.Instance);
                if (windTimeRangeOnField != null)
                {
                    windTimeRangeOnField.SetValue(windZone, new Vector2(STORM_DURATION, STORM_DURATION));
                }

                var windTimeRangeOffField = windZoneComponentType.GetField("windTimeRangeOff", BindingFlags.Public | BindingFlags.Instance);
                if (windTimeRangeOffField != null)
                {
                    windTimeRangeOffField.SetValue(windZone, new Vector2(STORM_DURATION, STORM_DURATION));
                }

                var windForceField = windZoneComponentType.GetField("windForce", BindingFlags.Public | BindingFlags.Instance);
                if (windForceField != null)
                {
                    // Only wind storms push with force 15. Rain and snow are visual and status
                    // effects only.
                    windForceField.SetValue(windZone, stormType == StormType.Wind ? 15f : 0f);
                }

                var windMovesItemsField = windZoneComponentType.GetField("windMovesItems", BindingFlags.Public | BindingFlags.Instance);
                if (windMovesItemsField != null)
                {
                    windMovesItemsField.SetValue(windZone, true);
                }

                var statusTypeField = windZoneComponentType.GetField("statusType", BindingFlags.Public | BindingFlags.Instance);
                var statusApplicationPerSecondField = windZoneComponentType.GetField("statusApplicationPerSecond", BindingFlags.Public | BindingFlags.Instance);
                if (stormType == StormType.Snow)
                {
                    if (statusTypeField != null)
                    {
                        // The nested enum is looked up without an assembly name, so it may not
                        // resolve. In that case statusType keeps its default and only the
                        // application rate is set.
                        Type statusTypeEnum = Type.GetType("CharacterAfflictions+STATUSTYPE");
                        if (statusTypeEnum != null)
                        {
                            try
                            {
                                var coldValue = Enum.Parse(statusTypeEnum, "Cold");
                                if (coldValue != null)
                                {
                                    statusTypeField.SetValue(windZone, coldValue);
                                }
                            }
                            catch
                            {
                                // Leave default; statusApplicationPerSecond controls freezing
                            }
                        }
                    }

                    if (statusApplicationPerSecondField != null)
                    {
                        // Snow applies cold at 0.01 per second while inside the zone. Over the 30
                        // s storm that adds up to at most 0.3. Other types set the rate to 0 so
                        // they apply no status.
                        statusApplicationPerSecondField.SetValue(windZone, 0.01f);
                    }
                }
                else if (statusApplicationPerSecondField != null)
                {
                    statusApplicationPerSecondField.SetValue(windZone, 0f);
                }

                var lightVolumeSampleThresholdLowerField = windZoneComponentType.GetField("lightVolumeSampleThreshold_lower", BindingFlags.Public | BindingFlags.Instance);
                if (lightVolumeSampleThresholdLowerField != null)
                {
                    lightVolumeSampleThresholdLowerField.SetValue(windZone, 0f);
                }

                var lightVolumeSampleThresholdMarginField = windZoneComponentType.GetField("lightVolumeSampleThreshold_margin", BindingFlags.Public | BindingFlags.Instance);
                if (lightVolumeSampleThresholdMarginField != null)
                {
                    lightVolumeSampleThresholdMarginField.SetValue(windZone, 1f);
                }

                var windIntensityCurveField = windZoneComponentType.GetField("windIntensityCurve", BindingFlags.Public | BindingFlags.Instance);
                if (windIntensityCurveField != null)
                {
                    AnimationCurve linearCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                    windIntensityCurveField.SetValue(windZone, linearCurve);
                    PriroTiaMod.Instance.Logger.LogInfo($"Set windIntensityCurve to linear curve");
                }

                var useIntensityCurveField = windZoneComponentType.GetField("useIntensityCurve", BindingFlags.Public | BindingFlags.Instance);
                if (useIntensityCurveField != null)
                {
                    useIntensityCurveField.SetValue(windZone, false);
                    PriroTiaMod.Instance.Logger.LogInfo($"Disabled useIntensityCurve");
                }

                // This uses STORM_DURATION rather than a passed duration, because the host path
                // always runs the fixed 30 s storm.
                var untilSwitchField = windZoneComponentType.GetField("untilSwitch", BindingFlags.NonPublic | BindingFlags.Instance);
                if (untilSwitchField != null)
                {
                    untilSwitchField.SetValue(windZone, STORM_DURATION);
                }

                var timeUntilNextWindField = windZoneComponentType.GetField("timeUntilNextWind", BindingFlags.NonPublic | BindingFlags.Instance);
                if (timeUntilNextWindField != null)
                {
                    timeUntilNextWindField.SetValue(windZone, STORM_DURATION);
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Error setting up wind zone: {ex.Message}");
            }
        }

        // Returns a StormVisual for stormObj, trying three sources in order. First it clones a
        // scene or asset visual with the matching tag and renderers. Next it clones the StormAudio
        // template or any loaded candidate. Last it adds a bare component with an empty particle
        // array. Callers only call Start when the result sits on stormObj itself; a clone is a
        // child object, and Unity starts it on its own.
        private Component SetupStormVisual(GameObject stormObj, Component windZone, StormType stormType)
        {
            try
            {
                // Snow has no tag of its own, so it uses "Storm". The same mapping appears in
                // every tag lookup in this file and must stay the same in all of them.
                string tag = stormType switch
                {
                    StormType.Rain => "Rain",
                    StormType.Wind => "Wind",
                    _ => "Storm"
                };

                Component existingStormVisual = FindExistingStormVisual(stormType);
                if (existingStormVisual != null)
                {
                    Component cloned = TryInstantiateStormVisualFromSource(existingStormVisual, stormObj.transform, tag);
                    if (cloned != null)
                    {
                        ConfigureStormVisual(cloned, windZone, stormType);
                        return cloned;
                    }
                }

                Component instantiated = TryInstantiateStormVisualPrefab(stormType, stormObj.transform);
                if (instantiated != null)
                {
                    ConfigureStormVisual(instantiated, windZone, stormType);
                    return instantiated;
                }

                Type stormVisualType = Type.GetType("StormVisual, Assembly-CSharp")
                    ?? Type.GetType("StormVisual");

                if (stormVisualType == null)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("StormVisual type not found");
                    return null;
                }

                // The tag changes only on this fallback path, because this is the only path where
                // the component goes on stormObj itself instead of on a cloned child.
                stormObj.tag = tag;

                Component stormVisualComponent = stormObj.AddComponent(stormVisualType);
                ConfigureStormVisual(stormVisualComponent, windZone, stormType);

                var particleField = stormVisualType.GetField("part", BindingFlags.Instance | BindingFlags.Public);
                if (particleField != null)
                {
                    Type particleSystemType = Type.GetType("UnityEngine.ParticleSystem, UnityEngine.ParticleSystemModule");
                    if (particleSystemType != null)
                    {
                        // An empty array lets the component's own code loop over part without
                        // hitting null. This visual has no particles, so only the zone and
                        // day-night settings have a visible effect.
                        Array emptyArray = Array.CreateInstance(particleSystemType, 0);
                        particleField.SetValue(stormVisualComponent, emptyArray);
                        PriroTiaMod.Instance.Logger.LogInfo("Set StormVisual.part array to empty (no particle systems)");
                    }
                    else
                    {
                        particleField.SetValue(stormVisualComponent, null);
                        PriroTiaMod.Instance.Logger.LogWarning("Could not create particle system array type, setting to null");
                    }
                }

                PriroTiaMod.Instance.Logger.LogInfo("StormVisual component added and configured (note: particle systems needed for full visual effects)");
                return stormVisualComponent;
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Error setting up StormVisual: {ex.Message}");
                PriroTiaMod.Instance.Logger.LogWarning($"Stack trace: {ex.StackTrace}");
                return null;
            }
        }

        // Looks for a source to clone, from the most specific to the least. The order is: the
        // StormAudio template for the type (or, when there is no usable template, the first object
        // with the tag); then any loaded visual matching tag, type and renderers; then, for snow
        // only, tag and renderers; then type and renderers with any tag. The last pass still needs
        // the tag, because TryInstantiateStormVisualFromSource rejects sources whose tag does not
        // match.
        private Component TryInstantiateStormVisualPrefab(StormType stormType, Transform parent)
        {
            string tag = stormType switch
            {
                StormType.Rain => "Rain",
                StormType.Wind => "Wind",
                _ => "Storm"
            };

            try
            {
                Component template = TryGetStormAudioVisualTemplate(stormType);
                var templateComponent = template as StormVisual;
                if (templateComponent != null && MatchesStormType(templateComponent, stormType) && HasStormVisualRenderers(templateComponent))
                {
                    Component clonedFromTemplate = TryInstantiateStormVisualFromSource(template, parent, tag);
                    if (clonedFromTemplate != null)
                    {
                        return clonedFromTemplate;
                    }
                }
                else
                {
                    // This tagged lookup only runs when the template is unusable. A usable
                    // template whose clone fails skips straight to the full scan.
                    GameObject taggedObj = GameObject.FindGameObjectWithTag(tag);
                    if (taggedObj != null)
                    {
                        StormVisual taggedSource = taggedObj.GetComponent<StormVisual>();
                        if (taggedSource != null && MatchesStormType(taggedSource, stormType) && HasStormVisualRenderers(taggedSource))
                        {
                            Component clonedFromTag = TryInstantiateStormVisualFromSource(taggedSource, parent, tag);
                            if (clonedFromTag != null)
                            {
                                return clonedFromTag;
                            }
                        }
                    }
                }

                var allVisuals = Resources.FindObjectsOfTypeAll(typeof(StormVisual));
                foreach (var visual in allVisuals)
                {
                    StormVisual sourceVisual = visual as StormVisual;
                    if (sourceVisual == null)
                    {
                        continue;
                    }

                    if (!sourceVisual.gameObject.CompareTag(tag) || !MatchesStormType(sourceVisual, stormType) || !HasStormVisualRenderers(sourceVisual))
                    {
                        continue;
                    }

                    Component cloned = TryInstantiateStormVisualFromSource(sourceVisual, parent, tag);
                    if (cloned != null)
                    {
                        return cloned;
                    }
                }

                // For snow, try any StormVisual with the correct tag even if flags don't align
                if (stormType == StormType.Snow)
                {
                    foreach (var visual in allVisuals)
                    {
                        StormVisual sourceVisual = visual as StormVisual;
                        if (sourceVisual == null)
                        {
                            continue;
                        }

                        if (!sourceVisual.gameObject.CompareTag(tag) || !HasStormVisualRenderers(sourceVisual))
                        {
                            continue;
                        }

                        Component cloned = TryInstantiateStormVisualFromSource(sourceVisual, parent, tag);
                        if (cloned != null)
                        {
                            PriroTiaMod.Instance.Logger.LogInfo(
                                $"Using snow visual fallback (ignoring stormType): name={sourceVisual.gameObject.name}, tag={tag}");
                            return cloned;
                        }
                    }
                }

                foreach (var visual in allVisuals)
                {
                    StormVisual sourceVisual = visual as StormVisual;
                    if (sourceVisual == null || !MatchesStormType(sourceVisual, stormType) || !HasStormVisualRenderers(sourceVisual))
                    {
                        continue;
                    }
                    if (sourceVisual.gameObject == null)
                    {
                        continue;
                    }

                    Component cloned = TryInstantiateStormVisualFromSource(sourceVisual, parent, tag);
                    if (cloned != null)
                    {
                        return cloned;
                    }
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Failed to clone storm visual prefab: {ex.Message}");
            }

            LogStormVisualCandidates(tag, stormType);
            return null;
        }

        // Clones the source GameObject under parent and activates it if needed. It returns null if
        // the source's tag is not the requested one, so every caller is held to the tag rule even
        // on its fallback passes. The clone keeps the source's own serialized settings until
        // ConfigureStormVisual overwrites them.
        private Component TryInstantiateStormVisualFromSource(Component stormVisual, Transform parent, string tag)
        {
            if (stormVisual == null)
            {
                return null;
            }

            GameObject source = stormVisual.gameObject;
            if (source == null)
            {
                return null;
            }

            if (!source.CompareTag(tag))
            {
                return null;
            }

            GameObject clone = UnityEngine.Object.Instantiate(source, parent);
            clone.tag = tag;
            if (!clone.activeInHierarchy)
            {
                clone.SetActive(true);
            }

            Component cloneVisual = clone.GetComponent("StormVisual");
            return cloneVisual;
        }

        // A visual counts as usable only if it has at least one particle system in part, or an
        // assigned quadRend. Any reflection error counts as having no renderers.
        private bool HasStormVisualRenderers(StormVisual visual)
        {
            if (visual == null)
            {
                return false;
            }

            try
            {
                var visualType = visual.GetType();
                var partField = visualType.GetField("part");
                if (partField != null)
                {
                    var partValue = partField.GetValue(visual) as Array;
                    if (partValue != null && partValue.Length > 0)
                    {
                        return true;
                    }
                }

                var quadField = visualType.GetField("quadRend");
                if (quadField != null)
                {
                    var quadValue = quadField.GetValue(visual);
                    if (quadValue != null)
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        // Defaults to a match when the field is missing, null or unreadable, so visuals without
        // type information are still accepted. The names are compared as strings, ignoring case,
        // so the local enum and the game's enum only need to share member names.
        private bool MatchesStormType(StormVisual visual, StormType stormType)
        {
            if (visual == null)
            {
                return false;
            }

            try
            {
                var typeField = visual.GetType().GetField("stormType");
                if (typeField == null)
                {
                    return true;
                }

                object value = typeField.GetValue(visual);
                if (value == null)
                {
                    return true;
                }

                return string.Equals(value.ToString(), stormType.ToString(), StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return true;
            }
        }

        // Only for diagnosis. It logs each StormVisual the lookups could have chosen, so a failed
        // selection can be read from the log.
        private void LogStormVisualCandidates(string tag, StormType stormType)
        {
            try
            {
                StormAudio stormAudio = null;
                if (Character.observedCharacter != null)
                {
                    stormAudio = Character.observedCharacter.refs?.animations?.stormAudio;
                }
                if (stormAudio == null)
                {
                    stormAudio = UnityEngine.Object.FindObjectOfType<StormAudio>();
                }

                PriroTiaMod.Instance.Logger.LogInfo($"StormVisual lookup: stormType={stormType}, tag={tag}");

                if (stormAudio != null)
                {
                    LogStormVisual("stormAudio.stormVisual", stormAudio.stormVisual);
                    LogStormVisual("stormAudio.rainVisual", stormAudio.rainVisual);
                    LogStormVisual("stormAudio.windVisual", stormAudio.windVisual);
                }
                else
                {
                    PriroTiaMod.Instance.Logger.LogInfo("StormVisual lookup: StormAudio not found");
                }

                var allVisuals = Resources.FindObjectsOfTypeAll(typeof(StormVisual));
                foreach (var visual in allVisuals)
                {
                    StormVisual sourceVisual = visual as StormVisual;
                    if (sourceVisual == null)
                    {
                        continue;
                    }

                    LogStormVisual("StormVisual candidate", sourceVisual);
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"StormVisual lookup logging failed: {ex.Message}");
            }
        }

        private void LogStormVisual(string label, StormVisual visual)
        {
            if (visual == null)
            {
                PriroTiaMod.Instance.Logger.LogInfo($"{label}: null");
                return;
            }

            GameObject go = visual.gameObject;
            string name = go != null ? go.name : "(no gameObject)";
            string tag = go != null ? go.tag : "(no tag)";
            bool sceneVal = go != null && go.scene.IsValid();
            bool activeVal = go != null && go.activeInHierarchy;
            bool renderers = HasStormVisualRenderers(visual);

            string stormType = "(unknown)";
            try
            {
                var field = visual.GetType().GetField("stormType");
                if (field != null)
                {
                    object value = field.GetValue(visual);
                    stormType = value != null ? value.ToString() : "(null)";
                }
            }
            catch
            {
                stormType = "(error)";
            }

            PriroTiaMod.Instance.Logger.LogInfo(
                $"{label}: name={name}, tag={tag}, scene={sceneVal}, active={activeVal}, stormType={stormType}, hasRenderers={renderers}");
        }

        // Reads the per-type visual from the observed character's StormAudio, or from any
        // StormAudio in the scene. Snow and all other types map to stormVisual.
        private Component TryGetStormAudioVisualTemplate(StormType stormType)
        {
            StormAudio stormAudio = null;
            if (Character.observedCharacter != null)
            {
                stormAudio = Character.observedCharacter.refs?.animations?.stormAudio;
            }
            if (stormAudio == null)
            {
                stormAudio = UnityEngine.Object.FindObjectOfType<StormAudio>();
            }

            if (stormAudio == null)
            {
                return null;
            }

            StormVisual template = stormType switch
            {
                StormType.Rain => stormAudio.rainVisual,
                StormType.Wind => stormAudio.windVisual,
                _ => stormAudio.stormVisual
            };

            return template;
        }

        // Finds a ready-made visual to clone. It tries tag, type and renderers first; then, for
        // snow, tag and renderers; and last the first object with the tag, with no further checks.
        // Resources.FindObjectsOfTypeAll also returns inactive and prefab-held objects, so the
        // result may not be in the scene.
        private Component FindExistingStormVisual(StormType stormType)
        {
            string tag = stormType switch
            {
                StormType.Rain => "Rain",
                StormType.Wind => "Wind",
                _ => "Storm"
            };

            try
            {
                var all = Resources.FindObjectsOfTypeAll(typeof(StormVisual));
                foreach (var visual in all)
                {
                    if (visual == null)
                    {
                        continue;
                    }

                    StormVisual stormVisual = visual as StormVisual;
                    if (stormVisual == null)
                    {
                        continue;
                    }

                    GameObject go = stormVisual.gameObject;
                    if (go != null && go.CompareTag(tag) && MatchesStormType(stormVisual, stormType) && HasStormVisualRenderers(stormVisual))
                    {
                        return stormVisual;
                    }
                }

                // For snow, allow any StormVisual with the correct tag if flags don't align
                if (stormType == StormType.Snow)
                {
                    foreach (var visual in all)
                    {
                        if (visual == null)
                        {
                            continue;
                        }

                        StormVisual stormVisual = visual as StormVisual;
                        if (stormVisual == null)
                        {
                            continue;
                        }

                        GameObject go = stormVisual.gameObject;
                        if (go != null && go.CompareTag(tag) && HasStormVisualRenderers(stormVisual))
                        {
                            PriroTiaMod.Instance.Logger.LogInfo(
                                $"Using snow visual fallback (ignoring stormType): name={go.name}, tag={tag}");
                            return stormVisual;
                        }
                    }
                }

                GameObject taggedObj = GameObject.FindGameObjectWithTag(tag);
                if (taggedObj == null)
                {
                    return null;
                }

                // This last fallback does not check type or renderers, so the caller's clone may
                // have no particles.
                Component taggedVisual = taggedObj.GetComponent("StormVisual");
                return taggedVisual != null ? taggedVisual : null;
            }
            catch
            {
                return null;
            }
        }

        // Points a StormVisual at the given wind zone and forces it on. Every field is looked up
        // by name, so a field that is missing is skipped silently. The enum is set by the same
        // name as the local StormType, so a name the game enum does not have makes Enum.Parse
        // throw, and that exception reaches the caller.
        private void ConfigureStormVisual(Component stormVisual, Component windZone, StormType stormType)
        {
            Type stormVisualType = stormVisual.GetType();

            PropertyInfo enabledProxy = stormVisualType.GetProperty("enabled");
            if (enabledProxy != null)
            {
                enabledProxy.SetValue(stormVisual, true);
            }

            FieldInfo zoneField = stormVisualType.GetField("zone", BindingFlags.NonPublic | BindingFlags.Instance);
            if (zoneField != null)
            {
                zoneField.SetValue(stormVisual, windZone);
                PriroTiaMod.Instance.Logger.LogInfo($"Set StormVisual.zone field");
            }

            FieldInfo stormTypeField = stormVisualType.GetField("stormType", BindingFlags.Instance | BindingFlags.Public);
            if (stormTypeField != null)
            {
                Type stormTypeEnum = Type.GetType("StormVisual+StormType, Assembly-CSharp");
                if (stormTypeEnum == null)
                {
                    stormTypeEnum = Type.GetType("StormVisual+StormType");
                }

                if (stormTypeEnum != null)
                {
                    // Enum.Parse throws if the game enum has no member with this name. The
                    // exception is not caught here; the callers' try blocks catch it.
                    object enumValue = Enum.Parse(stormTypeEnum, stormType.ToString());
                    stormTypeField.SetValue(stormVisual, enumValue);
                    PriroTiaMod.Instance.Logger.LogInfo($"Set StormVisual.stormType to {stormType}");
                }
            }

            FieldInfo useWindChillZoneIntensityField = stormVisualType.GetField("useWindChillZoneIntensity", BindingFlags.Instance | BindingFlags.Public);
            if (useWindChillZoneIntensityField != null)
            {
                useWindChillZoneIntensityField.SetValue(stormVisual, true);
                PriroTiaMod.Instance.Logger.LogInfo($"Set StormVisual.useWindChillZoneIntensity to true");
            }

            FieldInfo windchillZoneMultField = stormVisualType.GetField("windchillZoneMult", BindingFlags.Instance | BindingFlags.Public);
            if (windchillZoneMultField != null)
            {
                windchillZoneMultField.SetValue(stormVisual, 1f);
                PriroTiaMod.Instance.Logger.LogInfo($"Set StormVisual.windchillZoneMult to 1f");
            }

            FieldInfo windFactorField = stormVisualType.GetField("windFactor", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (windFactorField != null)
            {
                windFactorField.SetValue(stormVisual, 1f);
                PriroTiaMod.Instance.Logger.LogInfo($"Set StormVisual.windFactor to 1.0f");
            }

            // Wind storms need a ParticleSystemForceField component so particles actually move.
            if (stormType == StormType.Wind)
            {
                FieldInfo particleMultField = stormVisualType.GetField("windParticleMult", BindingFlags.Instance | BindingFlags.Public);
                if (particleMultField != null)
                {
                    // The value reused here is WIND_ZONE_RADIUS, so windParticleMult becomes 50
                    // and changes whenever the radius does.
                    particleMultField.SetValue(stormVisual, WIND_ZONE_RADIUS);
                    PriroTiaMod.Instance.Logger.LogInfo("Set StormVisual.windParticleMult to 50f");
                }

                FieldInfo forceFieldProp = stormVisualType.GetField("particleForceField", BindingFlags.Instance | BindingFlags.Public);
                // A force field is added only when none is assigned, so configuring the same
                // visual twice does not stack components.
                if (forceFieldProp != null && forceFieldProp.GetValue(stormVisual) == null)
                {
                    Type forceFieldType = Type.GetType("UnityEngine.ParticleSystemForceField, UnityEngine.ParticleSystemModule");
                    if (forceFieldType != null)
                    {
                        Component forceField = stormVisual.gameObject.AddComponent(forceFieldType);
                        forceFieldProp.SetValue(stormVisual, forceField);
                        PriroTiaMod.Instance.Logger.LogInfo("Added particle force field for wind storm");
                    }
                    else
                    {
                        PriroTiaMod.Instance.Logger.LogWarning("Could not find particle force field type, leaving null");
                    }
                }
            }

            LogStormVisualSelection(stormVisual, stormType, "configure");
            ForceStormVisualParticles(stormVisual, stormType);
        }

        // Makes sure every ParticleSystem in the visual's part array is active, emitting, cleared
        // and playing. Clear(true) comes before Play(true) so particles left over from a previous
        // run do not show up in the new storm. Entries whose runtime type is not exactly
        // UnityEngine.ParticleSystem are skipped.
        private void ForceStormVisualParticles(Component stormVisual, StormType stormType)
        {
            try
            {
                if (stormVisual == null)
                {
                    return;
                }

                var partField = stormVisual.GetType().GetField("part");
                Array particleSystems = partField?.GetValue(stormVisual) as Array;
                if (particleSystems == null || particleSystems.Length == 0)
                {
                    return;
                }

                int started = 0;
                foreach (var systemObj in particleSystems)
                {
                    if (systemObj == null)
                    {
                        continue;
                    }

                    Type systemType = systemObj.GetType();
                    if (!string.Equals(systemType.FullName, "UnityEngine.ParticleSystem", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    var goProp = systemType.GetProperty("gameObject");
                    GameObject go = goProp?.GetValue(systemObj) as GameObject;
                    if (go != null && !go.activeInHierarchy)
                    {
                        go.SetActive(true);
                    }

                    var emissionProp = systemType.GetProperty("emission");
                    object emission = emissionProp?.GetValue(systemObj);
                    if (emission != null)
                    {
                        var enabledProp = emission.GetType().GetProperty("enabled");
                        enabledProp?.SetValue(emission, true);
                    }

                    var clearMethod = systemType.GetMethod("Clear", new[] { typeof(bool) });
                    clearMethod?.Invoke(systemObj, new object[] { true });

                    var playMethod = systemType.GetMethod("Play", new[] { typeof(bool) });
                    playMethod?.Invoke(systemObj, new object[] { true });
                    started++;
                }

                if (started > 0)
                {
                    PriroTiaMod.Instance.Logger.LogInfo(
                        $"Forced StormVisual particles to play: stormType={stormType}, count={started}");
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Failed to force StormVisual particles: {ex.Message}");
            }
        }

        // The reverse of ForceStormVisualParticles. It stops and clears each ParticleSystem along
        // with its children and hides quadRend. It falls back to the parameterless Stop if the
        // bool overload cannot be found.
        private void StopStormVisualParticles(Component stormVisual)
        {
            try
            {
                if (stormVisual == null)
                {
                    return;
                }

                var partField = stormVisual.GetType().GetField("part");
                Array particleSystems = partField?.GetValue(stormVisual) as Array;
                if (particleSystems == null || particleSystems.Length == 0)
                {
                    return;
                }

                foreach (var systemObj in particleSystems)
                {
                    if (systemObj == null)
                    {
                        continue;
                    }

                    Type systemType = systemObj.GetType();
                    if (!string.Equals(systemType.FullName, "UnityEngine.ParticleSystem", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    var stopMethod = systemType.GetMethod("Stop", new[] { typeof(bool) });
                    if (stopMethod != null)
                    {
                        stopMethod.Invoke(systemObj, new object[] { true });
                    }
                    else
                    {
                        var stopAll = systemType.GetMethod("Stop", Type.EmptyTypes);
                        stopAll?.Invoke(systemObj, null);
                    }

                    var clearMethod = systemType.GetMethod("Clear", new[] { typeof(bool) });
                    clearMethod?.Invoke(systemObj, new object[] { true });
                }

                // Hide StormVisual renderer if assigned
                var quadField = stormVisual.GetType().GetField("quadRend");
                if (quadField != null)
                {
                    MeshRenderer quadRenderer = quadField.GetValue(stormVisual) as MeshRenderer;
                    if (quadRenderer != null)
                    {
                        quadRenderer.enabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Failed to stop StormVisual particles: {ex.Message}");
            }
        }

        private void LogStormVisualSelection(Component stormVisual, StormType stormType, string source)
        {
            try
            {
                GameObject go = stormVisual != null ? stormVisual.gameObject : null;
                string name = go != null ? go.name : "(null)";
                string tag = go != null ? go.tag : "(null)";

                int partLen = 0;
                bool hasQuad = false;
                bool hasRenderers = false;

                if (stormVisual != null)
                {
                    var partField = stormVisual.GetType().GetField("part");
                    if (partField != null)
                    {
                        var part = partField.GetValue(stormVisual) as Array;
                        partLen = part != null ? part.Length : 0;
                    }

                    var quadField = stormVisual.GetType().GetField("quadRend");
                    if (quadField != null)
                    {
                        hasQuad = quadField.GetValue(stormVisual) != null;
                    }

                    hasRenderers = partLen > 0 || hasQuad;
                }

                PriroTiaMod.Instance.Logger.LogInfo(
                    $"StormVisual selected ({source}): stormType={stormType}, name={name}, tag={tag}, partLen={partLen}, hasQuad={hasQuad}, hasRenderers={hasRenderers}");
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"StormVisual selection log failed: {ex.Message}");
            }
        }

        // Turns on a zone this mod created. It needs a PhotonView, because RPCA_ToggleWind is
        // invoked directly on this client rather than sent over the network. It falls back to
        // windActive only when the method is missing; if there is no PhotonView it returns without
        // setting the day-night factor.
        private void ActivateWindZone(Component windZone, StormType stormType)
        {
            try
            {
                Type windZoneType = windZone.GetType();

                PhotonView photonView = windZone.gameObject.GetComponent<PhotonView>();
                if (photonView == null)
                {
                    PriroTiaMod.Instance.Logger.LogWarning("Wind zone has no PhotonView, cannot activate via RPC");
                    return;
                }

                var directionField = windZoneType.GetField("currentWindDirection",
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                Vector3 currentDir = Vector3.right;
                if (directionField != null)
                {
                    currentDir = (Vector3)directionField.GetValue(windZone);
                }

                var toggleMethod = windZoneType.GetMethod("RPCA_ToggleWind",
                    BindingFlags.Instance | BindingFlags.NonPublic);

                if (toggleMethod != null)
                {
                    // The arguments are active, direction and duration, in the order
                    // RPCA_ToggleWind is invoked with everywhere in this file.
                    toggleMethod.Invoke(windZone, new object[] { true, currentDir, STORM_DURATION });
                    PriroTiaMod.Instance.Logger.LogInfo($"Activated wind zone via RPC");
                }
                else
                {
                    var fallbackWindActiveField = windZoneType.GetField("windActive", BindingFlags.Instance | BindingFlags.Public);
                    if (fallbackWindActiveField != null)
                    {
                        fallbackWindActiveField.SetValue(windZone, true);
                    }
                }

                // The value 1.5 is the storm strength passed to DayNightManager when a storm
                // starts. Every start path uses the same number.
                SetDayNightManagerStormFactor(stormType, true, 1.5f);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Error activating wind zone: {ex.Message}");
            }
        }

        // Sets the DayNightManager weather factor for one storm type to intensity when activating
        // and to 0 when not. The type and its instance are found by reflection, trying the
        // instance as a static property first and then as a static field. Wind has no field of its
        // own, so it writes rainstormWindFactor; ending a wind storm therefore also clears a rain
        // factor that is active at the same time.
        private void SetDayNightManagerStormFactor(StormType stormType, bool activate, float intensity = 1f)
        {
            try
            {
                Type dayNightManagerType = Type.GetType("DayNightManager");
                if (dayNightManagerType == null)
                {
                    dayNightManagerType = Type.GetType("DayNightManager, Assembly-CSharp");
                }

                if (dayNightManagerType == null)
                {
                    PriroTiaMod.Instance.Logger.LogWarning($"DayNightManager type not found");
                    return;
                }

                PropertyInfo instanceProp = dayNightManagerType.GetProperty("instance", BindingFlags.Public | BindingFlags.Static);
                object instance = null;

                if (instanceProp != null)
                {
                    instance = instanceProp.GetValue(null);
                }
                else
                {
                    FieldInfo instanceField = dayNightManagerType.GetField("instance", BindingFlags.Public | BindingFlags.Static);
                    if (instanceField != null)
                    {
                        instance = instanceField.GetValue(null);
                    }
                }

                if (instance == null)
                {
                    PriroTiaMod.Instance.Logger.LogWarning($"DayNightManager.instance is null");
                    return;
                }

                float weatherValue = activate ? intensity : 0f;

                if (stormType == StormType.Rain)
                {
                    FieldInfo rainstormWindFactorField = dayNightManagerType.GetField("rainstormWindFactor", BindingFlags.Instance | BindingFlags.Public);
                    if (rainstormWindFactorField != null)
                    {
                        rainstormWindFactorField.SetValue(instance, weatherValue);
                        PriroTiaMod.Instance.Logger.LogInfo($"Set DayNightManager.rainstormWindFactor to {weatherValue}");
                    }
                }
                else if (stormType == StormType.Snow)
                {
                    FieldInfo snowstormWindFactorField = dayNightManagerType.GetField("snowstormWindFactor", BindingFlags.Instance | BindingFlags.Public);
                    if (snowstormWindFactorField != null)
                    {
                        snowstormWindFactorField.SetValue(instance, weatherValue);
                        PriroTiaMod.Instance.Logger.LogInfo($"Set DayNightManager.snowstormWindFactor to {weatherValue}");
                    }
                }
                else if (stormType == StormType.Wind)
                {
                    FieldInfo rainstormWindFactorField = dayNightManagerType.GetField("rainstormWindFactor", BindingFlags.Instance | BindingFlags.Public);
                    if (rainstormWindFactorField != null)
                    {
                        rainstormWindFactorField.SetValue(instance, weatherValue);
                        PriroTiaMod.Instance.Logger.LogInfo($"Set DayNightManager.rainstormWindFactor (for wind) to {weatherValue}");
                    }
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Error setting DayNightManager storm factor: {ex.Message}");
            }
        }

        // Moves the zone bounds and the storm object to the character every 0.5 s, keeping the
        // bounds size. With the 30 s duration that is at most 60 updates. The loop ends early once
        // the storm object or zone is destroyed. Time is counted in steps rather than read from a
        // clock, so time scale and frame stalls change the real length.
        private IEnumerator UpdateStormBounds(GameObject stormObj, Component windZone, Character character, float duration)
        {
            Type windZoneType = windZone.GetType();
            FieldInfo boundsField = windZoneType.GetField("windZoneBounds", BindingFlags.Public | BindingFlags.Instance);

            float elapsed = 0f;
            while (elapsed < duration && stormObj != null && windZone != null)
            {
                // If the character is gone, the loop keeps waiting out the duration without moving
                // anything, instead of ending.
                if (character != null && character.gameObject != null)
                {
                    if (boundsField != null)
                    {
                        Bounds currentBounds = (Bounds)boundsField.GetValue(windZone);
                        Bounds newBounds = new Bounds(character.Center, currentBounds.size);
                        boundsField.SetValue(windZone, newBounds);
                        stormObj.transform.position = character.Center;
                    }
                }

                yield return new WaitForSeconds(0.5f);
                elapsed += 0.5f;
            }
        }

        // Cleanup for a storm object this mod created itself. The day-night factor is reset first
        // so that the rest of the reset still runs if a later reflection step throws.
        private IEnumerator CleanupStormAfterDelay(GameObject stormObj, Component windZone, float delay, StormType stormType)
        {
            yield return new WaitForSeconds(delay);

            try
            {
                SetDayNightManagerStormFactor(stormType, false, 0f);

                Type windZoneType = windZone.GetType();

                PhotonView photonView = windZone.gameObject.GetComponent<PhotonView>();
                // The RPC toggle only runs when the object has a PhotonView. windActive is then
                // also set false directly, so the wind stops even when the toggle method is
                // missing.
                if (photonView != null)
                {
                    var toggleMethod = windZoneType.GetMethod("RPCA_ToggleWind",
                        BindingFlags.Instance | BindingFlags.NonPublic);
                    if (toggleMethod != null)
                    {
                        Vector3 currentDir = Vector3.right;
                        var directionField = windZoneType.GetField("currentWindDirection",
                            BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                        if (directionField != null)
                        {
                            currentDir = (Vector3)directionField.GetValue(windZone);
                        }
                        toggleMethod.Invoke(windZone, new object[] { false, currentDir, delay });
                    }
                }

                var windActiveField = windZoneType.GetField("windActive", BindingFlags.Instance | BindingFlags.Public);
                if (windActiveField != null)
                {
                    windActiveField.SetValue(windZone, false);
                }

                // Sets the zone's internal switch timers to the full delay, so the zone does not
                // immediately cycle its wind back on before it is destroyed.
                var untilSwitchField = windZoneType.GetField("untilSwitch", BindingFlags.NonPublic | BindingFlags.Instance);
                if (untilSwitchField != null)
                {
                    untilSwitchField.SetValue(windZone, delay);
                }

                var timeUntilNextWindField = windZoneType.GetField("timeUntilNextWind", BindingFlags.NonPublic | BindingFlags.Instance);
                if (timeUntilNextWindField != null)
                {
                    timeUntilNextWindField.SetValue(windZone, delay);
                }

                // The active flags are cleared before ForceCleanupAllStorms, so a new storm
                // request can be accepted as soon as this point is reached.
                UnityEngine.Object.Destroy(stormObj);
                SetStormActive(false);
                SetLocalVisualActive(false);
                ForceCleanupAllStorms();

                GameNotifications.Show($"{stormType} storm ended.");
                PriroTiaMod.Instance.Logger.LogInfo($"Storm cleaned up");
            }
            catch (Exception ex)
            {
                // The catch path still clears both flags and forces a reset; otherwise one failure
                // would block every later storm, because Start refuses while IsStormActive is
                // true.
                SetStormActive(false);
                SetLocalVisualActive(false);
                ForceCleanupAllStorms();
                PriroTiaMod.Instance.Logger.LogWarning($"Error cleaning up storm: {ex.Message}");
            }
        }

        private void DisableAllStormVisuals()
        {
            try
            {
                var all = Resources.FindObjectsOfTypeAll(typeof(StormVisual));
                foreach (var visual in all)
                {
                    StormVisual stormVisual = visual as StormVisual;
                    if (stormVisual == null)
                    {
                        continue;
                    }

                    GameObject go = stormVisual.gameObject;
                    if (go == null)
                    {
                        continue;
                    }

                    StopStormVisualParticles(stormVisual);

                    if (go.activeSelf)
                    {
                        go.SetActive(false);
                    }
                }

                Shader.SetGlobalFloat("GlobalWind", 0f);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Failed to disable storm visuals: {ex.Message}");
            }
        }

        // Resets every storm trace the game uses, not only the ones this effect made: all
        // StormVisual objects in memory, StormAudio objects created since the baseline, wind
        // shader globals, DayNightManager storm factors for all three types, every WindChillZone,
        // and the static FogConfig.currentFog. It runs at the end of every storm cleanup, so a
        // storm that was already part of the level is also turned off afterwards.
        private void ForceCleanupAllStorms()
        {
            try
            {
                // Visuals are disabled before the audio objects so that nothing still being shown
                // points at a StormAudio that is about to be destroyed.
                DisableAllStormVisuals();
                // This must run before SetStormAudioObjectsActive(false).
                // CleanupNewStormAudioObjects clears the baseline set in its finally block, and
                // that lets the next storm take a fresh snapshot.
                CleanupNewStormAudioObjects();
                SetStormAudioObjectsActive(false);

                // DisableAllStormVisuals already zeroes GlobalWind, but it does so inside its own
                // try block. Setting it again here keeps the value reset even if that method
                // stopped part way.
                Shader.SetGlobalFloat("GlobalWind", 0f);
                Shader.SetGlobalFloat("_WeatherBlend", 0f);
                Shader.SetGlobalFloat("WindSkyBrightnessValue", 1f);
                Shader.SetGlobalFloat("WindFogDensity", 0f);
                Shader.SetGlobalFloat("WindFogTextureDensity", 0f);
                Shader.SetGlobalFloat("WindMixInfluence", 0f);
                Shader.SetGlobalColor("WindTint", Color.white);
                Shader.SetGlobalVector("WindSpeed", Vector4.zero);
                Shader.SetGlobalVector("WindRotationAxis", Vector4.zero);
                Shader.SetGlobalFloat("WindRotationAngle", 0f);
                Shader.SetGlobalFloat("WindSphereScale", 0f);

                SetDayNightManagerStormFactor(StormType.Rain, false, 0f);
                SetDayNightManagerStormFactor(StormType.Snow, false, 0f);
                SetDayNightManagerStormFactor(StormType.Wind, false, 0f);

                // The true argument includes inactive zones, so zones the level had switched off
                // are also left with wind off, zero intensity and zero force.
                var zones = UnityEngine.Object.FindObjectsOfType<WindChillZone>(true);
                foreach (var zone in zones)
                {
                    if (zone == null)
                    {
                        continue;
                    }

                    zone.windActive = false;
                    zone.windIntensity = 0f;
                    zone.windForce = 0f;
                }

                Type fogConfigType = Type.GetType("FogConfig, Assembly-CSharp")
                    ?? Type.GetType("FogConfig");

                if (fogConfigType != null)
                {
                    FieldInfo currentFogField = fogConfigType.GetField("currentFog", BindingFlags.Public | BindingFlags.Static);
                    if (currentFogField != null)
                    {
                        currentFogField.SetValue(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Failed to force cleanup storms: {ex.Message}");
            }
        }

        // Records the instance IDs of every StormAudio that exists before the first storm,
        // including inactive and asset-held ones, because Resources.FindObjectsOfTypeAll returns
        // all of them. Only objects outside this set are destroyed at cleanup. The flag keeps a
        // later storm from capturing objects created by an earlier storm as part of the baseline,
        // until cleanup clears the flag again.
        private void CaptureStormAudioBaseline()
        {
            try
            {
                if (stormAudioBaselineCaptured)
                {
                    return;
                }

                StormAudioBaselineIds.Clear();
                var all = Resources.FindObjectsOfTypeAll(typeof(StormAudio));
                foreach (var item in all)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    StormAudioBaselineIds.Add(item.GetInstanceID());
                }
                stormAudioBaselineCaptured = true;
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Failed to capture StormAudio baseline: {ex.Message}");
            }
        }

        // Destroys only the GameObjects of StormAudio instances whose IDs were not in the
        // baseline. If no baseline was captured, the set is empty and every StormAudio found,
        // including the level's own, is destroyed.
        private void CleanupNewStormAudioObjects()
        {
            try
            {
                var all = Resources.FindObjectsOfTypeAll(typeof(StormAudio));
                foreach (var item in all)
                {
                    if (item == null)
                    {
                        continue;
                    }

                    if (StormAudioBaselineIds.Contains(item.GetInstanceID()))
                    {
                        continue;
                    }

                    StormAudio stormAudio = item as StormAudio;
                    GameObject go = stormAudio != null ? stormAudio.gameObject : null;
                    if (go != null)
                    {
                        UnityEngine.Object.Destroy(go);
                    }
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Failed to clean new StormAudio objects: {ex.Message}");
            }
            finally
            {
                // Runs even when the scan throws, so the next CaptureStormAudioBaseline always
                // takes a new snapshot instead of reusing stale IDs.
                StormAudioBaselineIds.Clear();
                stormAudioBaselineCaptured = false;
            }
        }

        // Switches the GameObject of every StormAudio found, so activating one storm type also
        // turns on the audio objects of the other types.
        private void SetStormAudioObjectsActive(bool active)
        {
            try
            {
                var all = Resources.FindObjectsOfTypeAll(typeof(StormAudio));
                foreach (var item in all)
                {
                    StormAudio stormAudio = item as StormAudio;
                    if (stormAudio == null)
                    {
                        continue;
                    }
                    GameObject go = stormAudio.gameObject;
                    if (go != null)
                    {
                        go.SetActive(active);
                    }
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"Failed to set StormAudio objects active: {ex.Message}");
            }
        }
    }
}
