/*
 * Stand-in for the world of the game under Il2CppScheduleOne: the clock, the law, vehicles, the
 * audio and the console commands that change them.
 */
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.Vehicles;
using UnityEngine;
using List = Il2CppSystem.Collections.Generic.List<string>;

namespace Il2CppScheduleOne
{
    /// <summary>The time of day, as hours and minutes (700 is 07:00).</summary>
    public partial class TimeManager : NetworkSingleton<TimeManager>
    {
        public int CurrentTime { get; set; }
    }

    public partial class LawManager : NetworkSingleton<LawManager>
    {
        public float Intensity { get; set; }
    }
}

namespace Il2CppScheduleOne.Audio
{
    public partial class AudioManager : Singleton<AudioManager>
    {
        public bool Distorted { get; private set; }

        public void SetDistorted(bool distorted, float transitionTime) => Distorted = distorted;
    }
}

namespace Il2CppScheduleOne.Vehicles
{
    public partial class LandVehicle : MonoBehaviour
    {
        public string VehicleCode { get; set; }
    }
}

namespace Il2CppScheduleOne.Console
{
    using Il2CppScheduleOne.PlayerScripts;

    /// <summary>A console command over its IL2CPP object.</summary>
    public abstract partial class ConsoleCommand : Il2CppObjectBase
    {
        protected ConsoleCommand(IntPtr pointer) => Pointer = pointer;
    }

    public partial class AddEmployeeCommand(IntPtr pointer) : ConsoleCommand(pointer) { }

    public partial class ChangeCashCommand(IntPtr pointer) : ConsoleCommand(pointer)
    {
        public void Execute(List args) => PlayerSingleton<PlayerInventory>.Instance.cashSlot.ItemInstance.Quantity += float.Parse(args[0]);
    }

    public partial class ClearWanted(IntPtr pointer) : ConsoleCommand(pointer)
    {
        public void Execute(List args) => Player.Local.CrimeData.CurrentPursuitLevel = EPursuitLevel.None;
    }

    public partial class LowerWanted(IntPtr pointer) : ConsoleCommand(pointer)
    {
        public void Execute(List args) => Player.Local.CrimeData.CurrentPursuitLevel = (EPursuitLevel)Math.Max((int)Player.Local.CrimeData.CurrentPursuitLevel - 1, (int)EPursuitLevel.None);
    }

    public partial class RaisedWanted(IntPtr pointer) : ConsoleCommand(pointer)
    {
        public void Execute(List args) => Player.Local.CrimeData.CurrentPursuitLevel = (EPursuitLevel)Math.Min((int)Player.Local.CrimeData.CurrentPursuitLevel + 1, (int)EPursuitLevel.Lethal);
    }

    public partial class SetLawIntensity(IntPtr pointer) : ConsoleCommand(pointer)
    {
        public void Execute(List args) => NetworkSingleton<LawManager>.Instance.Intensity = float.Parse(args[0]);
    }

    public partial class SetTimeCommand(IntPtr pointer) : ConsoleCommand(pointer)
    {
        public void Execute(List args) => NetworkSingleton<TimeManager>.Instance.CurrentTime = int.Parse(args[0]);
    }

    /// <summary>Spawns the named vehicle model at the local player.</summary>
    public partial class SpawnVehicleCommand(IntPtr pointer) : ConsoleCommand(pointer)
    {
        public void Execute(List args)
        {
            LandVehicle vehicle = new GameObject(args[0]).AddComponent<LandVehicle>();
            vehicle.VehicleCode = args[0];
            vehicle.transform.position = Player.Local.transform.position;
        }
    }

    /// <summary>Moves the local player to a named place.</summary>
    public partial class Teleport(IntPtr pointer) : ConsoleCommand(pointer)
    {
        public static Dictionary<string, Vector3> Places { get; } = new();

        public void Execute(List args)
        {
            if (Places.TryGetValue(args[0], out Vector3 place)) Player.Local.transform.position = place;
        }
    }
}
