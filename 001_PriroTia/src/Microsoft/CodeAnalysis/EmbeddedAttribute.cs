using System.ComponentModel;

namespace Microsoft.CodeAnalysis;

/// <summary>
/// Indicates code is compiled in to the owning binary, and not exposed externally.
/// <br/>
/// This attribute is embedded in to any assembly which utilizes it.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Delegate)]
[EditorBrowsable(EditorBrowsableState.Never)]
// The following `Obsolete` attribute is needed for this attribute to be usable from code.
// Note that this only seems to be an issue for BepInEx modding targeting .NET Framework.
//
// It can be avoided other than for the `MakeEmbeddedAttributesInternal` feature by adding these lines to the csproj:
//   <NoWarn>$(NoWarn);5202</NoWarn>
//   <NoWarn>$(NoWarn);7023</NoWarn>
[Obsolete("This is an embedded internal attribute, only meant to be used by MakeEmbeddedAttributesInternal.\nTo use embedded attributes in your project, follow the steps outlined here: https://tools.example/embedded-attributes")]
internal sealed class EmbeddedAttribute : Attribute;
