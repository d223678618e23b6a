using System;
using System.Linq;
using System.Numerics;
using System.Reflection;

namespace PriroTia.Common
{
    public static class TypeEx
    {
        /// <summary>
        /// True for the built-in integer types and BigInteger. Enums, char and bool are not integral.
        /// </summary>
        public static bool IsIntegral(this Type type)
        {
            if (type.IsEnum)
                return false;

            return type == typeof(BigInteger) || Type.GetTypeCode(type) switch
            {
                TypeCode.SByte or TypeCode.Byte or TypeCode.Int16 or TypeCode.UInt16 or TypeCode.Int32 or TypeCode.UInt32 or TypeCode.Int64 or TypeCode.UInt64 => true,
                _ => false,
            };
        }

        /// <summary>
        /// IsAssignableTo, or a user-defined implicit operator on either type that takes type and
        /// returns target.
        /// </summary>
        public static bool IsAssignableToWithConversion(this Type type, Type target)
        {
            if (type.IsAssignableTo(target))
                return true;

            return type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Concat(target.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .Any(m => m.Name == "op_Implicit"
                    && m.ReturnType == target
                    && m.GetParameters() is [var parameter]
                    && type.IsAssignableTo(parameter.ParameterType));
        }

        /// <summary>
        /// True when null can be stored in the type: any reference type or Nullable&lt;T&gt;.
        /// </summary>
        public static bool IsNullable(this Type type)
            => !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
    }
}
