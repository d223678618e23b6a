/*
 * Stand-in for the NPCs and police of the game under Il2CppScheduleOne: NPCs with their statuses,
 * texts, aggression and movement, the NPC registry, police officers and their pursuits, and police
 * stations with their pools of officers.
 */
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;

namespace Il2CppScheduleOne.NPCs
{
    public partial class NPC : MonoBehaviour
    {
        /// <summary>The names of the statuses applied to the NPC.</summary>
        public List<string> Statuses { get; } = new();

        /// <summary>The text messages the NPC sent to the player.</summary>
        public List<string> Texts { get; } = new();

        public NPCAggression AggressionController { get; set; } = new();

        public NPCMovement Movement => GetComponent<NPCMovement>();

        public void SendTextMessage(string message) => Texts.Add(message);
    }

    public partial class NPCAggression
    {
        public float DefaultValue { get; private set; }
        public float Value { get; set; }

        public void SetDefaultValue(float value) => DefaultValue = value;
    }

    public partial class NPCMovement : MonoBehaviour
    {
        public Vector3 Destination { get; private set; }

        public void Warp(Vector3 position) => transform.position = position;

        public void SetDestination(Vector3 position) => Destination = position;
    }

    public partial class NPCManager : NetworkSingleton<NPCManager>
    {
        public static Il2CppSystem.Collections.Generic.List<NPC> NPCRegistry { get; } = new();
    }
}

namespace Il2CppScheduleOne.NPCs.Behaviour
{
    public partial class FootPatrolBehaviour : MonoBehaviour { }
}

namespace Il2CppScheduleOne.Police
{
    using Il2CppScheduleOne.NPCs;
    using Player = Il2CppScheduleOne.PlayerScripts.Player;

    public partial class PoliceOfficer : NPC
    {
        public bool IgnorePlayers { get; private set; }
        public bool IsConscious { get; set; } = true;
        public bool Activated { get; private set; }
        public Player PursuitTarget { get; private set; }

        public void SetIgnorePlayers(bool ignore) => IgnorePlayers = ignore;

        public void Activate() => Activated = true;

        public void BeginFootPursuit_Networked(string playerCode, bool includeColleagues) => BeginFootPursuit(playerCode);

        public void BeginFootPursuit(string playerCode) =>
            PursuitTarget = FindObjectsOfType<Player>().FirstOrDefault(p => p.PlayerCode == playerCode);

        /// <summary>The active officer nearest the point, leaving out those ignoring players when asked.</summary>
        public static PoliceOfficer GetNearestOfficer(Vector3 position, out float distance, bool excludeIgnoringPlayers)
        {
            PoliceOfficer nearest = FindObjectsOfType<PoliceOfficer>()
                .Where(o => o.gameObject.activeInHierarchy && !(excludeIgnoringPlayers && o.IgnorePlayers))
                .OrderBy(o => Vector3.Distance(o.transform.position, position))
                .FirstOrDefault();
            distance = nearest != null ? Vector3.Distance(nearest.transform.position, position) : float.MaxValue;
            return nearest;
        }
    }
}

namespace Il2CppScheduleOne.Map
{
    using Il2CppScheduleOne.Police;

    public partial class PoliceStation : MonoBehaviour
    {
        public static Il2CppSystem.Collections.Generic.List<PoliceStation> PoliceStations { get; } = new();

        public Il2CppSystem.Collections.Generic.List<PoliceOfficer> OfficerPool { get; } = new();

        public static PoliceStation GetClosestPoliceStation(Vector3 position) =>
            PoliceStations.OrderBy(s => Vector3.Distance(s.transform.position, position)).FirstOrDefault();

        /// <summary>Takes the first officer out of the pool; null when it is empty.</summary>
        public PoliceOfficer PullOfficer()
        {
            if (OfficerPool.Count == 0) return null;
            PoliceOfficer officer = OfficerPool[0];
            OfficerPool.RemoveAt(0);
            return officer;
        }
    }
}
