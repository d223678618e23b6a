using ConnectorLib.JSON;
using PriroTia.Common;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Photon.Pun;

namespace PriroTia.Delegates.Effects.Implementations
{
    /// <summary>
    /// One class serves three codes, and request.code selects the prefab name through
    /// HazardPrefabs.
    /// </summary>
    [Effect(new[] { "spawn_vine_plane", "spawn_shaky_rock", "spawn_scorpion" }, 0, true)]
    public class SpawnHazardEffect : Effect
    {
        public SpawnHazardEffect(PriroTiaMod mod, NetworkClient client)
            : base(mod, client) { }

        // Maps each effect code to the name used for Resources.Load, the component lookup and
        // network instantiation. ConfigureHazard matches on these same names.
        private static readonly Dictionary<string, string> HazardPrefabs = new()
        {
            { "spawn_vine_plane", "VinePlane" },
            { "spawn_shaky_rock", "ShakyRock" },
            { "spawn_scorpion", "Scorpion" }
        };

        // Shared by all instances for the life of the process. Misses are not cached, so a
        // failed lookup is retried on the next request.
        private static readonly Dictionary<string, GameObject> CachedPrefabs = new();

        public override EffectResponse Start(EffectRequest request)
        {
            var localCharacter = Character.localCharacter;

            if (!localCharacter || localCharacter.data.dead || localCharacter.data.fullyPassedOut)
            {
                return EffectResponse.Failure(request.ID, StandardErrors.DoesNotExist);
            }

            // Any code missing from the map fails as unavailable.
            if (!HazardPrefabs.TryGetValue(request.code, out var prefabPath))
            {
                return EffectResponse.Failure(request.ID, StandardErrors.ActionUnavailable);
            }

            // If we're the host, spawn directly
            if (PhotonNetwork.IsMasterClient)
            {
                // Only the master client instantiates. Other clients forward the request so the
                // hazard is spawned once, by the host.
                return SpawnHazardDirectly(prefabPath, localCharacter, request);
            }
            else
            {
                // Send event to host to spawn the hazard
                return SpawnHazardViaHost(prefabPath, localCharacter, request);
            }
        }

        private EffectResponse SpawnHazardDirectly(string prefabPath, Character character, EffectRequest request)
        {
            // The position is computed outside the try, so an exception there is not turned into a
            // failure response.
            var spawnPosition = GetSpawnPosition(character, out var spawnRotation);

            try
            {
                if (!TryResolveHazardPrefab(prefabPath, out var prefab))
                {
                    PriroTiaMod.Instance.Logger.LogWarning($"[SpawnHazardEffect] Could not resolve prefab for {prefabPath}");
                    return EffectResponse.Failure(request.ID, StandardErrors.ActionUnavailable);
                }

                var spawned = TryInstantiateHazard(prefab, spawnPosition, spawnRotation);

                if (spawned == null)
                {
                    return EffectResponse.Failure(request.ID, StandardErrors.ActionUnavailable);
                }

                // Configuration runs only on the client that spawned the object.
                ConfigureHazard(spawned, prefabPath);

                GameNotifications.Show($"Spawned hazard: {prefabPath}");
                return EffectResponse.Success(request.ID);
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"[SpawnHazardEffect] Failed to spawn {prefabPath}: {ex.Message}");
                return EffectResponse.Failure(request.ID, StandardErrors.ActionUnavailable);
            }
        }

        // Position and rotation come from the requesting client's character, so the hazard appears
        // near that player even though the host spawns it. Rotation travels as Euler angles x, y,
        // z.
        private EffectResponse SpawnHazardViaHost(string prefabPath, Character character, EffectRequest request)
        {
            var spawnPosition = GetSpawnPosition(character, out var spawnRotation);

            // Create event data
            var eventData = new Dictionary<string, object>
            {
                { "prefabPath", prefabPath },
                { "spawnPosition", new Dictionary<string, object>
                    {
                        { "x", spawnPosition.x },
                        { "y", spawnPosition.y },
                        { "z", spawnPosition.z }
                    }
                },
                { "rotation", new Dictionary<string, object>
                    {
                        { "x", spawnRotation.eulerAngles.x },
                        { "y", spawnRotation.eulerAngles.y },
                        { "z", spawnRotation.eulerAngles.z }
                    }
                }
            };

            // Send event to host
            var success = CustomEventSystem.Instance.TriggerEvent("spawn_hazard", eventData, (response) =>
            {
                // The host's answer is only logged. The effect has already reported its result by
                // then.
                if (!response.Success)
                {
                    PriroTiaMod.Instance.Logger.LogWarning($"[SpawnHazardEffect] Host failed to spawn {prefabPath}: {response.Message}");
                }
            });

            // Success here means only that the event was sent, not that the host managed to spawn
            // the hazard.
            if (!success)
            {
                return EffectResponse.Failure(request.ID, StandardErrors.ActionUnavailable);
            }

            return EffectResponse.Success(request.ID);
        }

        // Lookup order is cache, then Resources.Load by name, then a scan of every loaded
        // GameObject for a component with that type name. When all three fail it drops any cached
        // entry and returns false.
        internal static bool TryResolveHazardPrefab(string prefabPath, out GameObject prefab)
        {
            if (CachedPrefabs.TryGetValue(prefabPath, out prefab) && prefab != null)
            {
                return true;
            }

            prefab = Resources.Load<GameObject>(prefabPath);
            if (prefab != null)
            {
                CachedPrefabs[prefabPath] = prefab;
                return true;
            }

            try
            {
                // FindObjectsOfTypeAll also returns inactive objects and loaded assets, so objects
                // not under a Resources folder can still match.
                var all = Resources.FindObjectsOfTypeAll<GameObject>();
                foreach (var go in all)
                {
                    if (go == null)
                        continue;

                    // GetComponent(string) matches by type name, and the first object found wins.
                    if (go.GetComponent(prefabPath) != null)
                    {
                        prefab = go;
                        CachedPrefabs[prefabPath] = prefab;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                PriroTiaMod.Instance.Logger.LogWarning($"[SpawnHazardEffect] Prefab search failed for {prefabPath}: {ex.Message}");
            }

            prefab = null;
            CachedPrefabs.Remove(prefabPath);
            return false;
        }

        // Tries each spawn route in order and keeps the first non-null result. Every exception is
        // swallowed, so callers only ever see null when all routes fail.
        internal static GameObject TryInstantiateHazard(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            GameObject spawned = null;

            bool isItemPrefab = false;
            try
            {
                // Objects with an Item component try the game's item spawn first.
                isItemPrefab = prefab.GetComponent("Item") != null;
            }
            catch
            {
                isItemPrefab = false;
            }

            // Inside a room the plain Unity copy is never tried, so the result is always a
            // networked object or null.
            if (PhotonNetwork.InRoom)
            {
                if (isItemPrefab)
                {
                    try
                    {
                        spawned = PhotonNetwork.InstantiateItemRoom(prefab.name, position, rotation);
                    }
                    catch
                    {
                    }
                }

                if (spawned == null)
                {
                    try
                    {
                        spawned = PhotonNetwork.InstantiateRoomObject(prefab.name, position, rotation);
                    }
                    catch
                    {
                    }
                }

                if (spawned == null)
                {
                    try
                    {
                        spawned = PhotonNetwork.Instantiate(prefab.name, position, rotation);
                    }
                    catch
                    {
                        return null;
                    }
                }

                return spawned;
            }

            // Outside a room the Photon calls are still tried first. The plain Unity copy comes
            // last and exists only on this client.
            try
            {
                spawned = PhotonNetwork.InstantiateRoomObject(prefab.name, position, rotation);
            }
            catch
            {
            }

            if (spawned == null)
            {
                try
                {
                    spawned = PhotonNetwork.Instantiate(prefab.name, position, rotation);
                }
                catch
                {
                }
            }

            if (spawned == null)
            {
                try
                {
                    spawned = UnityEngine.Object.Instantiate(prefab, position, rotation);
                }
                catch
                {
                    return null;
                }
            }

            return spawned;
        }

        private static Vector3 GetSpawnPosition(Character character, out Quaternion rotation)
        {
            // Two units ahead along the character's facing and one unit up from its center.
            var position = character.Center + character.transform.forward * 2f + Vector3.up * 1.0f;
            rotation = Quaternion.identity;

            // Casts from 2 above that point down 10 units, ignoring triggers. For example, center
            // y=10 starts at y=11, so the ray runs from 13 down to 3. A hit at y=8 gives y=8.1
            // with the object's up aligned to the surface normal. With no hit the point stays
            // unaligned in the air.
            if (Physics.Raycast(position + Vector3.up * 2f, Vector3.down, out var hit, 10f, ~0, QueryTriggerInteraction.Ignore))
            {
                rotation = Quaternion.FromToRotation(Vector3.up, hit.normal);
                position = hit.point + Vector3.up * 0.1f;
            }

            return position;
        }

        private static void ConfigureHazard(GameObject obj, string prefabPath)
        {
            // Sets the vine type to Normal where that enum value exists, turns off liveEdit, then
            // calls Blast. Any member that is missing is skipped.
            if (prefabPath == "VinePlane")
            {
                var component = obj.GetComponent("VinePlane");
                if (component == null) return;
                
                var vineTypeField = component.GetType().GetField("vineType");
                if (vineTypeField != null)
                {
                    try
                    {
                        var normalType = Enum.Parse(vineTypeField.FieldType, "Normal");
                        vineTypeField.SetValue(component, normalType);
                    }
                    catch { }
                }
                component.GetType().GetField("liveEdit")?.SetValue(component, false);
                component.GetType().GetMethod("Blast")?.Invoke(component, null);
            }
            else if (prefabPath == "ShakyRock")
            {
                // With a view, the shake goes to every client as an RPC. Without one, the private
                // method runs only here.
                var photonView = obj.GetComponent<PhotonView>();
                if (photonView != null)
                {
                    photonView.RPC("ShakeRock", RpcTarget.All);
                    return;
                }

                var component = obj.GetComponent("ShakyRock");
                var shakeMethod = component?.GetType().GetMethod("ShakeRock", BindingFlags.Instance | BindingFlags.NonPublic);
                if (shakeMethod == null) return;
                shakeMethod.Invoke(component, null);
            }
            else if (prefabPath == "Scorpion")
            {
                var component = obj.GetComponent("Scorpion");
                if (component == null) return;

                // Character.localCharacter is the character of the client running this code.
                var setTargetMethod = component.GetType().GetMethod("SetForcedTarget");
                if (setTargetMethod != null && Character.localCharacter != null)
                {
                    setTargetMethod.Invoke(component, new object[] { Character.localCharacter });
                }

                var sleepingField = component.GetType().GetField("sleeping");
                sleepingField?.SetValue(component, false);

                var forceNoMovementField = component.GetType().GetField("forceNoMovement");
                forceNoMovementField?.SetValue(component, false);

                var aggroDistField = component.GetType().GetField("aggroDistance");
                // Aggro range is set to 25 units.
                aggroDistField?.SetValue(component, 25f);

                // Called after the fields above are set, so it sees sleeping already false.
                component.GetType().GetMethod("UpdateSleeping")?.Invoke(component, null);

                // Forces the private nested MobState to Walking. A parse failure is ignored.
                var mobStateField = component.GetType().GetField("_mobState", BindingFlags.Instance | BindingFlags.NonPublic);
                var mobStateType = component.GetType().GetNestedType("MobState", BindingFlags.NonPublic);
                if (mobStateField != null && mobStateType != null)
                {
                    try
                    {
                        var walk = Enum.Parse(mobStateType, "Walking");
                        mobStateField.SetValue(component, walk);
                    }
                    catch { }
                }
            }
        }
    }
}
