/*
 * Records a module-level ref safety rules version number. The value is taken in the constructor
 * and exposed as a readonly field, one per module.
 */
using System.ComponentModel;
using Microsoft.CodeAnalysis;


namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
[EditorBrowsable(EditorBrowsableState.Never)]
[Embedded]
[CompilerGenerated]
internal sealed class RefSafetyRulesAttribute : Attribute
{
    public readonly int Version;

    public RefSafetyRulesAttribute(int version)
    {
        Version = version;
    }
}
