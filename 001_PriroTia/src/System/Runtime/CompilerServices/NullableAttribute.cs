/*
 * Holds nullability flags as a byte array, one entry per annotated position. The single-byte
 * constructor wraps its value in a one-element array.
 */
using System.ComponentModel;
using Microsoft.CodeAnalysis;


namespace System.Runtime.CompilerServices;

[EmbeddedAttribute]
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
[EditorBrowsable(EditorBrowsableState.Never)]
[CompilerGenerated]
internal sealed class NullableAttribute : Attribute
{

    public readonly byte[] NullableFlags;

    public NullableAttribute(byte flag)
    {
        NullableFlags = new byte[1] { flag };
    }


    /// <summary>
    /// Stores the passed array itself without copying it, so later changes to that array show
    /// through NullableFlags.
    /// </summary>
    public NullableAttribute(byte[] flags)
    {
        NullableFlags = flags;
    }
}
