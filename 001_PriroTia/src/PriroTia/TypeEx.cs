using System;
using System.Reflection;

namespace PriroTia
{
    public static class TypeEx
    {
        /// <summary>
        /// Typed wrapper over Type.GetCustomAttributes; the result is empty, never null, when
        /// nothing matches.
        /// </summary>
        public static TAttribute[] GetCustomAttributes<TAttribute>(this Type type, bool inherit = true)
            where TAttribute : Attribute
        {
            object[] customAttributes = type.GetCustomAttributes(typeof (TAttribute), inherit);
            TAttribute[] typedAttributes = new TAttribute[customAttributes.Length];
            for (int index = 0; index < customAttributes.Length; ++index)
                typedAttributes[index] = (TAttribute) customAttributes[index];
            return typedAttributes;
        }
    }
}
