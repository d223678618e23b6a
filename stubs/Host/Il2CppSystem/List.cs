/* Stand-in for IL2CPP's managed view of System.Collections.Generic.List. */
namespace Il2CppSystem.Collections.Generic;

public class List<T> : System.Collections.Generic.List<T>
{
}
