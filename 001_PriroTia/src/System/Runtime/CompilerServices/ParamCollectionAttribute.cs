using Microsoft.CodeAnalysis;
using System.ComponentModel;

namespace System.Runtime.CompilerServices;

/// <summary>
/// Indicates code uses C#13 Param Collections extensions, for targething preview versions of Unity.
/// <br/>
/// This attribute is compiled in to the owning binary, and not exposed externally.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Delegate)]
[Embedded]
internal sealed class ParamCollectionAttribute : Attribute;
