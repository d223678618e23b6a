/* Stand-in for IL2CPP's managed view of System.Object, the base of every IL2CPP object (UnityEngine.Object among them), and of its untyped ArrayList. */
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace Il2CppSystem
{
    public partial class Object : Il2CppObjectBase
    {
    }
}

namespace Il2CppSystem.Collections
{
    public partial class ArrayList
    {
        private readonly System.Collections.Generic.List<Il2CppSystem.Object> m_items = new();

        internal int Add(Il2CppSystem.Object value)
        {
            m_items.Add(value);
            return m_items.Count - 1;
        }

        public Il2CppReferenceArray<Il2CppSystem.Object> ToArray() => m_items.ToArray();
    }
}
