/* Stand-in for the input keys that the `Last.*` game's menus hand to their key handlers. */
using Il2CppInterop.Runtime.InteropTypes;

namespace Il2CppSystem.Input;

public partial class Key : Il2CppObjectBase
{
    private readonly string m_name;

    private Key(string name) => m_name = name;

    public static Key Left { get; } = new("Left");
    public static Key Right { get; } = new("Right");
    public static Key SwitchLeft { get; } = new("SwitchLeft");
    public static Key SwitchRight { get; } = new("SwitchRight");

    public override string ToString() => m_name;
}
