using System.Reflection;

namespace PriroTia.Common;

public static class ParameterInfoEx
{
    /// <summary>
    /// Reports whether the parameter is declared nullable under the compiler's nullable
    /// annotations.
    /// </summary>
    public static bool IsNullable(this ParameterInfo parameter)
    {
        return ReflectionExtensions.IsNullableHelper(parameter.ParameterType, parameter.Member, parameter.CustomAttributes);
    }
}
