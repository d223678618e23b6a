using System.Reflection;

namespace PriroTia.Common;

public static class PropertyInfoEx
{
    /// <summary>
    /// Reports whether the property is declared nullable under the compiler's nullable annotations.
    /// </summary>
    public static bool IsNullable(this PropertyInfo property)
    {
        return ReflectionExtensions.IsNullableHelper(property.PropertyType, property.DeclaringType, property.CustomAttributes);
    }
}
