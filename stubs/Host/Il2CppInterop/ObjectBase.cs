/* Stand-in for Il2CppInterop's base of every managed view of an IL2CPP object: its native pointer and Cast. */
namespace Il2CppInterop.Runtime.InteropTypes;

public partial class Il2CppObjectBase
{
    private static long s_lastPointer;

    /// <summary>A distinct non-zero address for each object, as the native object's would be.</summary>
    public IntPtr Pointer { get; internal set; } = NewPointer();

    internal static IntPtr NewPointer() => new(Interlocked.Increment(ref s_lastPointer));

    public T Cast<T>() where T : Il2CppObjectBase => (T)this;
}
