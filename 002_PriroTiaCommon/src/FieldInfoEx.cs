using System.Reflection;

namespace PriroTia.Common
{
    public static class FieldInfoEx
    {
        /// <summary>
        /// Delegates to a shared helper with the field's type, declaring type and attributes.
        /// </summary>
        public static bool IsNullable(this FieldInfo field)
            => ReflectionExtensions.IsNullableHelper(field.FieldType, field.DeclaringType, field.CustomAttributes);
    }
}
