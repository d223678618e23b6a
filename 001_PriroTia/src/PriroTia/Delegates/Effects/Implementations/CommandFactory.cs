using Il2CppInterop.Runtime;
using Il2CppScheduleOne.Console;
using System;
using System.Collections.Generic;

namespace PriroTia.Delegates.Effects.Implementations
{
    public class CommandFactory
    {
        /// <summary>
        /// Lookup ignores case, so "SetTime" and "settime" give the same command.
        /// </summary>
        private static readonly Dictionary<string, Func<object>> CommandConstructors
            = new Dictionary<string, Func<object>>(StringComparer.OrdinalIgnoreCase)
            {
                ["addEmployee"] = () => new AddEmployeeCommand(IL2CPP.il2cpp_object_new(Il2CppClassPointerStore<AddEmployeeCommand>.NativeClassPtr)),
                ["clearWanted"] = () => new ClearWanted(IL2CPP.il2cpp_object_new(Il2CppClassPointerStore<ClearWanted>.NativeClassPtr)),
                ["lowerWanted"] = () => new LowerWanted(IL2CPP.il2cpp_object_new(Il2CppClassPointerStore<LowerWanted>.NativeClassPtr)),
                ["raiseWanted"] = () => new RaisedWanted(IL2CPP.il2cpp_object_new(Il2CppClassPointerStore<RaisedWanted>.NativeClassPtr)),
                ["spawnVehicle"] = () => new SpawnVehicleCommand(IL2CPP.il2cpp_object_new(Il2CppClassPointerStore<SpawnVehicleCommand>.NativeClassPtr)),
                ["setLawIntensity"] = () => new SetLawIntensity(IL2CPP.il2cpp_object_new(Il2CppClassPointerStore<SetLawIntensity>.NativeClassPtr)),
                ["setTime"] = () => new SetTimeCommand(IL2CPP.il2cpp_object_new(Il2CppClassPointerStore<SetTimeCommand>.NativeClassPtr)),
                ["teleport"] = () => new Teleport(IL2CPP.il2cpp_object_new(Il2CppClassPointerStore<Teleport>.NativeClassPtr)),
            };

        /// <summary>
        /// Returns a new command on each call, typed as object, so the caller must cast it.
        /// </summary>
        public static object CreateCommand(string className)
        {
            if (CommandConstructors.TryGetValue(className, out var constructor))
            {
                return constructor();
            }
            // Unknown names throw rather than return null. A null className throws from
            // TryGetValue first.
            throw new Exception("No known constructor for status class '" + className + "'");
        }
    }
}
