using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Linq;

namespace PriroTia.Common;

internal static class ReflectionExtensions
{
    /// <summary>
    /// Reads the compiler's nullable metadata. A flag of 2 means annotated (nullable); a
    /// member-level NullableAttribute takes precedence over an enclosing NullableContextAttribute.
    /// </summary>
    public static bool IsNullableHelper(Type memberType, MemberInfo declaringType, IEnumerable<CustomAttributeData> customAttributes)
    {
        // Value type: Check if it is Nullable<T>
        if (memberType.IsValueType)
            return System.Nullable.GetUnderlyingType(memberType) != null;

        // Attributes are matched by name because the compiler emits its own copies of these types
        // into each assembly.
        var nullable = customAttributes.FirstOrDefault(x => x.AttributeType.FullName == "System.Runtime.CompilerServices.NullableAttribute");
        if (nullable != null && nullable.ConstructorArguments.Count == 1)
        {
            var attributeArgument = nullable.ConstructorArguments[0];
            if (attributeArgument.ArgumentType == typeof(byte[]))
            {
                // Multi value :(
                var args = ((System.Collections.ObjectModel.ReadOnlyCollection<CustomAttributeTypedArgument>)attributeArgument.Value);
                if (args.Count > 0 && args[0].ArgumentType == typeof(byte))
                    return (byte)args[0].Value == 2;
            }
            else if (attributeArgument.ArgumentType == typeof(byte))
            {
                // Single value
                return (byte)attributeArgument.Value == 2;
            }
        }

        // Climb hierarchy to find NullableContextAttribute
        for (var type = declaringType; type != null; type = type.DeclaringType)
        {
            var context = type.CustomAttributes.FirstOrDefault(x => x.AttributeType.FullName == "System.Runtime.CompilerServices.NullableContextAttribute");
            if (context != null && context.ConstructorArguments.Count == 1 && context.ConstructorArguments[0].ArgumentType == typeof(byte))
                return (byte)context.ConstructorArguments[0].Value == 2;
        }

        // No attributes - Oblivious
        return false;
    }
}
