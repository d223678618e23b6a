using System;
using System.Reflection;

namespace PriroTia
{
    public static class MethodInfoEx
    {
        /// <summary>
        /// Typed wrapper over MethodInfo.GetCustomAttributes; inherit defaults to true.
        /// </summary>
        public static TAttribute[] GetCustomAttributes<TAttribute>(
            this MethodInfo methodInfo,
            bool inherit = true)
            where TAttribute : Attribute
        {
            // Reflection returns object[]; each element is cast so callers get a typed array,
            // empty when none match.
            object[] customAttributes = methodInfo.GetCustomAttributes(typeof (TAttribute), inherit);
            TAttribute[] typedAttributes = new TAttribute[customAttributes.Length];
            for (int index = 0; index < customAttributes.Length; ++index)
                typedAttributes[index] = (TAttribute) customAttributes[index];
            return typedAttributes;
        }
    }
}
