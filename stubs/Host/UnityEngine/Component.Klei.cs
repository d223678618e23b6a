/* Stand-in for the engine members the colony game's effects call: FindObjectsByType (TryGetComponent is in Engine.Follower.cs). */
namespace UnityEngine;

public enum FindObjectsSortMode { None }

public partial class Object
{
    public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>();
}
