/* Stand-in for IL2CPP's managed view of System.Collections.Generic.Dictionary. */
namespace Il2CppSystem.Collections.Generic;

public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue>
{
}
