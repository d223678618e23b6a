using System.Collections.Generic;
using Il2CppFishNet;
using Il2CppInterop.Runtime;
using Il2CppScheduleOne.Map;
using Il2CppScheduleOne.NPCs;
using Il2CppScheduleOne.PlayerScripts;
using Il2CppScheduleOne.PlayerScripts.Health;
using Il2CppScheduleOne.Police;
using MelonLoader;
using UnityEngine;
using UnityEngine.AI;
using static PriroTia.Harmony.PlayerPatch;
using EffectRequest = ConnectorLib.JSON.EffectRequest;
using EffectResponse = ConnectorLib.JSON.EffectResponse;

namespace PriroTia.Delegates.Effects.Implementations
{
    using Player = Il2CppScheduleOne.PlayerScripts.Player;
    using PlayerHealth = Il2CppScheduleOne.PlayerScripts.Health.PlayerHealth;
    [EffectAttribute("spawnPolice")]
    public class SpawnPolice : Effect
    {
        private const int OFFICER_COUNT = 2;
        private const bool WARP_TO_PLAYER = true;
        private const float SPAWN_DISTANCE = 7f;
        private const int HOLD_TICKS = 6;
        private const float HOLD_INTERVAL = 1.5f;
        private const float STRAY_DISTANCE = 40f;
        private const float SAMPLE_RADIUS = 30f;

        public SpawnPolice(PriroTiaMod mod, NetworkClient client) : base(mod, client) { }

        public override EffectResponse Start(EffectRequest request)
        {
            // Spawning needs server authority, so a client gets Failure rather than Retry because
            // waiting will not change that.
            if (!InstanceFinder.IsServer)
                return EffectResponse.Failure(request.ID, "Only the host can spawn police.");

            Player player = PlayerReference.Instance;
            // A missing player or empty PlayerCode can clear up later, so those cases ask for
            // Retry.
            if (player == null)
                return EffectResponse.Retry(request.ID, "Unable to spawn police at this time.");

            // A dead player is refused outright.
            if (!player.GetComponentInChildren<PlayerHealth>().IsAlive)
                return EffectResponse.Failure(request.ID, "Unable to spawn police while the player is dead.");

            if (string.IsNullOrEmpty(player.PlayerCode))
                return EffectResponse.Retry(request.ID, "Unable to spawn police at this time.");

            Vector3 playerPosition = player.transform.position;

            // Prefer officers pulled from a police station.
            PoliceStation station = FindStationWithOfficers(playerPosition);
            // If the station yields no officers, for example because PullOfficer threw or returned
            // null at once, this falls through to the nearest-officer path.
            if (station != null)
            {
                List<PoliceOfficer> pulled = PullOfficers(station, OFFICER_COUNT);
                if (pulled.Count > 0)
                {
                    PriroTiaMod.Instance.Logger.Msg($"Pulled {pulled.Count} officer(s) from '{station.name}'.");
                    MelonCoroutines.Start(DeployOfficers(pulled, player));
                    return EffectResponse.Success(request.ID);
                }
            }

            // Otherwise send the nearest available officer after the player.
            PoliceOfficer nearest = FindNearestUsableOfficer(playerPosition);
            if (nearest == null)
                return EffectResponse.Retry(request.ID, "No police are available anywhere right now.");

            PriroTiaMod.Instance.Logger.Msg($"No station had officers to spare - sending '{nearest.name}' after the player instead.");
            MelonCoroutines.Start(DeployOfficers(new List<PoliceOfficer>(1) { nearest }, player));
            return EffectResponse.Success(request.ID);
        }

        /// <summary>
        /// Returns up to count officers, stopping early at the first null or exception, so the list
        /// can be shorter than count or empty.
        /// </summary>
        private static List<PoliceOfficer> PullOfficers(PoliceStation station, int count)
        {
            List<PoliceOfficer> officers = new List<PoliceOfficer>();
            for (int i = 0; i < count; i++)
            {
                PoliceOfficer officer;
                try { officer = station.PullOfficer(); }
                catch (System.Exception ex)
                {
                    PriroTiaMod.Instance.Logger.Warning($"PullOfficer failed on '{station.name}': {ex.Message}");
                    break;
                }
                if (officer == null) break;     // no more officers available
                officers.Add(officer);
            }
            return officers;
        }

        /// <summary>
        /// Runs as a coroutine, so Start reports Success before any officer has moved. Officers
        /// that end up null are skipped everywhere.
        /// </summary>
        private static System.Collections.IEnumerator DeployOfficers(List<PoliceOfficer> officers, Player player)
        {
            for (int i = 0; i < officers.Count; i++)
            {
                PoliceOfficer officer = officers[i];
                if (officer == null) continue;

                if (!officer.gameObject.activeSelf)
                    officer.gameObject.SetActive(true);

                try { officer.Activate(); }
                catch (System.Exception ex)
                { PriroTiaMod.Instance.Logger.Warning($"Activate failed on '{officer.name}': {ex.Message}"); }

                try
                {
                    if (officer.IgnorePlayers)
                    {
                        officer.SetIgnorePlayers(false);
                        PriroTiaMod.Instance.Logger.Msg($"'{officer.name}' was ignoring players - cleared for this chase.");
                    }
                }
                catch (System.Exception ex)
                { PriroTiaMod.Instance.Logger.Warning($"SetIgnorePlayers failed on '{officer.name}': {ex.Message}"); }

                // Lets one frame pass after activation before the officer is warped.
                yield return null;

                WarpOfficerNearPlayer(officer, player.transform.position, i);
                // Lets another frame pass between the warp and setting the pursuit.
                yield return null;
                NpcBehaviourCompat.SicOfficerOnPlayer(officer, player, true);
            }

            // Keep sending officers that are not pursuing yet back after the player.
            for (int tick = 0; tick < HOLD_TICKS; tick++)
            {
                yield return new WaitForSeconds(HOLD_INTERVAL);

                foreach (PoliceOfficer officer in officers)
                {
                    if (officer == null || officer.PursuitTarget != null) continue;

                    // Only officers beyond STRAY_DISTANCE (40m) are warped back. Nearer ones are
                    // just sent at the player again.
                    if (Vector3.Distance(officer.transform.position, player.transform.position) > STRAY_DISTANCE)
                        WarpOfficerNearPlayer(officer, player.transform.position, officers.IndexOf(officer));

                    NpcBehaviourCompat.SicOfficerOnPlayer(officer, player, true);
                }
            }

            // Only counts and logs the outcome after the retry window. Nothing here changes the
            // officers.
            int pursuing = 0;
            foreach (PoliceOfficer officer in officers)
            {
                if (officer == null) continue;
                bool pursuit = officer.PursuitTarget != null;
                if (pursuit) pursuing++;
                PriroTiaMod.Instance.Logger.Msg(
                    $"  '{officer.name}' {Vector3.Distance(officer.transform.position, player.transform.position):F1}m away, " +
                    $"pursuing={pursuit}, conscious={officer.IsConscious}, active={officer.gameObject.activeInHierarchy}");
            }

            PriroTiaMod.Instance.Logger.Msg($"{officers.Count} officer(s) sent at the player, {pursuing} in pursuit.");
        }

        /// <summary>
        /// The closest station that has officers in its pool: the station nearest the
        /// player if it has any, else the nearest other station with officers, else null.
        /// </summary>
        private static PoliceStation FindStationWithOfficers(Vector3 playerPosition)
        {
            PoliceStation nearest = PoliceStation.GetClosestPoliceStation(playerPosition);
            // The closest station is used even if a farther station has more officers. The full
            // scan below runs only when the closest one has none.
            if (HasOfficers(nearest)) return nearest;

            Il2CppSystem.Collections.Generic.List<PoliceStation> all = PoliceStation.PoliceStations;
            if (all == null) return null;

            PoliceStation best = null;
            float bestDistance = float.MaxValue;
            foreach (PoliceStation station in all)
            {
                if (!HasOfficers(station)) continue;
                float distance = Vector3.Distance(station.transform.position, playerPosition);
                // Ties keep the station found first.
                if (distance >= bestDistance) continue;
                best = station;
                bestDistance = distance;
            }
            return best;
        }

        private static bool HasOfficers(PoliceStation station)
        {
            if (station == null) return false;
            Il2CppSystem.Collections.Generic.List<PoliceOfficer> pool = station.OfficerPool;
            return pool != null && pool.Count > 0;
        }

        /// <summary>
        /// Warps an officer to a point on the navmesh near the player and sets the
        /// player's position as its destination.
        /// </summary>
        private static bool WarpOfficerNearPlayer(PoliceOfficer officer, Vector3 playerPosition, int index)
        {
            NPCMovement movement = officer.Movement;
            if (movement == null)
            {
                PriroTiaMod.Instance.Logger.Warning($"'{officer.name}' has no NPCMovement - cannot place it near the player.");
                return false;
            }

            // Offset each officer to its own point on a ring around the player, so
            // multiple officers don't stack on top of each other.
            float angle = index * 70f * Mathf.Deg2Rad;
            Vector3 raw = playerPosition + new Vector3(Mathf.Sin(angle) * SPAWN_DISTANCE, 0f, Mathf.Cos(angle) * SPAWN_DISTANCE);

            Vector3 target;
            // If the ring point has no navmesh within 30m, the player's own position is sampled
            // instead.
            if (NavMesh.SamplePosition(raw, out NavMeshHit hit, SAMPLE_RADIUS, NavMesh.AllAreas))
                target = hit.position;
            else if (NavMesh.SamplePosition(playerPosition, out hit, SAMPLE_RADIUS, NavMesh.AllAreas))
                target = hit.position;
            else
            {
                PriroTiaMod.Instance.Logger.Warning($"No navmesh within {SAMPLE_RADIUS}m of the player - '{officer.name}' left where it was.");
                return false;
            }

            try
            {
                movement.Warp(target);
                // The destination is the raw player position, not the sampled navmesh point.
                movement.SetDestination(playerPosition);
            }
            catch (System.Exception ex)
            {
                PriroTiaMod.Instance.Logger.Warning($"Could not move '{officer.name}' to the player: {ex.Message}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The officer nearest the player, excluding those ignoring players, if it is
        /// active in the hierarchy; otherwise null.
        /// </summary>
        private static PoliceOfficer FindNearestUsableOfficer(Vector3 playerPosition)
        {
            try
            {
                PoliceOfficer nearest = PoliceOfficer.GetNearestOfficer(playerPosition, out _, true);
                if (nearest != null && nearest.gameObject.activeInHierarchy) return nearest;
            }
            catch (System.Exception ex)
            {
                PriroTiaMod.Instance.Logger.Warning($"GetNearestOfficer failed: {ex.Message}");
            }
            return null;
        }
    }
}
