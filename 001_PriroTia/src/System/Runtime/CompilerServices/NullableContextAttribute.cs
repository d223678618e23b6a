/*
 * Carries one byte flag that is set once in the constructor and read through a readonly field. It
 * gives the default nullability for members of the annotated type or method.
 */
using System.ComponentModel;
using Microsoft.CodeAnalysis;

namespace System.Runtime.CompilerServices;

[EmbeddedAttribute]
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
[EditorBrowsable(EditorBrowsableState.Never)]
[CompilerGenerated]
internal sealed class NullableContextAttribute : Attribute
{
#pragma warning disable IDE1006 // Naming Styles
    public readonly byte Flag;
#pragma warning restore IDE1006 // Naming Styles

    public NullableContextAttribute(byte flag)
    {
        Flag = flag;
    }
}
