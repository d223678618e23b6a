using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

namespace PriroTia.Common
{
    /// <summary>
    /// Checks TClass for public static members by exact name, parameter types and return or
    /// property type. A subtype or a convertible type does not count as a match.
    /// </summary>
    public static class StaticAbstractEx<TClass>
    {
        public static void RequireInterface<TInterface>()
        {
            RequireInterface(typeof(TInterface));
        }

        /// <summary>
        /// Throws on the first abstract interface member that TClass lacks. Members with a default
        /// body are not required. Only members declared on the interface itself are read, not those
        /// of interfaces it extends. Property accessors also appear among the methods, so they are
        /// checked as get_ and set_ methods too.
        /// </summary>
        public static void RequireInterface(Type interfaceType)
        {
            if (!interfaceType.IsInterface) throw new ArgumentException($"{interfaceType.Name} must be an interface.");

            foreach (var property in interfaceType.GetProperties())
                if ((property.GetMethod ?? property.SetMethod).IsAbstract && !HasProperty(property.Name, property.PropertyType))
                    throw new ObjectEx.PropertyNotFoundException(typeof(TClass), property.Name);

            foreach (var method in interfaceType.GetMethods())
                if (method.IsAbstract && !HasMethod(method.Name, (IEnumerable<ParameterInfo>)method.GetParameters(), method.ReturnType))
                    throw new ObjectEx.MethodNotFoundException(typeof(TClass), method.Name);
        }

        public static bool SatisfiesInterface<TInterface>()
        {
            return SatisfiesInterface(typeof(TInterface));
        }

        /// <summary>
        /// Applies the same checks as RequireInterface but returns false instead of throwing. A
        /// non-interface argument still throws.
        /// </summary>
        public static bool SatisfiesInterface(Type interfaceType)
        {
            if (!interfaceType.IsInterface) throw new ArgumentException($"{interfaceType.Name} must be an interface.");

            foreach (var property in interfaceType.GetProperties())
                if ((property.GetMethod ?? property.SetMethod).IsAbstract && !HasProperty(property.Name, property.PropertyType))
                    return false;

            foreach (var method in interfaceType.GetMethods())
                if (method.IsAbstract && !HasMethod(method.Name, (IEnumerable<ParameterInfo>)method.GetParameters(), method.ReturnType))
                    return false;

            return true;
        }

        public static void RequireMethod(string methodName, Type[] @params, Type returnType)
        {
            var type = typeof(TClass);
            if (!HasMethod(methodName, @params, returnType)) throw new ObjectEx.MethodNotFoundException(type, methodName);
        }

        public static bool HasMethod(string methodName, Type[] @params, Type returnType)
        {
            var type = typeof(TClass);
            // GetMethod with explicit parameter types needs an exact signature. A missing method
            // yields null, so the comparison returns false.
            return type.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public, null, @params, null)?.ReturnType == returnType;
        }

        public static bool HasMethod(string methodName, IEnumerable<Type> @params, Type returnType) => HasMethod(methodName, @params.ToArray(), returnType);
        /// <summary>
        /// Copies the span to an array because the reflection lookup takes Type[].
        /// </summary>
        public static bool HasMethod(string methodName, ReadOnlySpan<Type> @params, Type returnType) => HasMethod(methodName, @params.Select(p => p).ToArray(), returnType);

        public static bool HasMethod(string methodName, IEnumerable<ParameterInfo> @params, Type returnType) => HasMethod(methodName, @params.Select(p => p.ParameterType).ToArray(), returnType);
        public static bool HasMethod(string methodName, ReadOnlySpan<ParameterInfo> @params, Type returnType) => HasMethod(methodName, @params.Select(p => p.ParameterType).ToArray(), returnType);

        public static void RequireProperty(string propertyName, Type propertyType)
        {
            var type = typeof(TClass);
            if (!HasProperty(propertyName, propertyType)) throw new ObjectEx.PropertyNotFoundException(type, propertyName);
        }

        public static void RequireProperty<TProperty>(string propertyName)
        {
            var propertyType = typeof(TProperty);
            RequireProperty(propertyName, propertyType);
        }

        public static bool HasProperty(string propertyName, Type propertyType)
        {
            var classType = typeof(TClass);
            return classType.GetProperty(propertyName, BindingFlags.Static | BindingFlags.Public)?.PropertyType == propertyType;
        }

        public static bool HasProperty<TProperty>(string propertyName)
        {
            var propertyType = typeof(TProperty);
            return HasProperty(propertyName, propertyType);
        }

        /// <summary>
        /// Reads a public static property only when its declared type is exactly TProperty.
        /// Otherwise value is default and the method returns false.
        /// </summary>
        public static bool TryGetPropertyValue<TProperty>(string propertyName, [MaybeNullWhen(false)] out TProperty value)
        {
            var classType = typeof(TClass);
            var propertyType = typeof(TProperty);

            var property = classType
                .GetProperty(propertyName, BindingFlags.Static | BindingFlags.Public);

            if (property?.PropertyType == propertyType)
            {
                value = (TProperty)property.GetValue(null);
                return true;
            }

            value = default;
            return false;
        }
    }
}
