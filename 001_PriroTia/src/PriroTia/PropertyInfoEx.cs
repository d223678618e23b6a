using System;
using System.Reflection;

namespace PriroTia
{
    public static class PropertyInfoEx
    {
        /// <summary>
        /// Typed wrapper over PropertyInfo.GetCustomAttributes; inherit defaults to true.
        /// </summary>
        public static TAttribute[] GetCustomAttributes<TAttribute>(
            this PropertyInfo propertyInfo,
            bool inherit = true)
            where TAttribute : Attribute
        {
            // Reflection returns object[]; each element is cast so callers get a typed array,
            // empty when none match.
            object[] customAttributes = propertyInfo.GetCustomAttributes(typeof (TAttribute), inherit);
            TAttribute[] typedAttributes = new TAttribute[customAttributes.Length];
            for (int index = 0; index < customAttributes.Length; ++index)
                typedAttributes[index] = (TAttribute) customAttributes[index];
            return typedAttributes;
        }
    }
}
