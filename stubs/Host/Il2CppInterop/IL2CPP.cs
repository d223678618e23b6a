/* Stand-in for Il2CppInterop's native object allocation: each new object and each class gets its own address. */
using Il2CppInterop.Runtime.InteropTypes;

namespace Il2CppInterop.Runtime;

public static partial class IL2CPP
{
    public static IntPtr il2cpp_object_new(IntPtr klass) => Il2CppObjectBase.NewPointer();
}

public static partial class Il2CppClassPointerStore<T>
{
    public static readonly IntPtr NativeClassPtr = Il2CppObjectBase.NewPointer();
}
