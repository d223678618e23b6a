using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace PriroTia.Common
{
    public static class ObjectEx
    {
        private const BindingFlags BINDING_FLAGS = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

        /// <summary>
        /// Copies the raw in-memory bytes of a boxed value; null yields an empty array. Only
        /// blittable values can be pinned, so other types throw from GCHandle.Alloc.
        /// </summary>
        public static byte[] GetBytes(this object value)
        {
            if (value == null)
                return Array.Empty<byte>();

            // The size comes from the marshalled layout, so for arrays it is element size times
            // length, e.g. an int[3] gives 12 bytes.
            var size = value.GetUnmanagedSize();
            var bytes = new byte[size];

            unsafe
            {
                fixed (byte* ptr = bytes)
                {
                    var h = GCHandle.Alloc(value, GCHandleType.Pinned);
                    try { Unsafe.CopyBlockUnaligned(ptr, h.AddrOfPinnedObject().ToPointer(), checked((uint)size)); }
                    finally { h.Free(); }
                }
            }

            return bytes;
        }

        /// <summary>
        /// Returns the marshalled byte size of the value's runtime type, with bool and char measured
        /// by their in-memory size and enums measured by their underlying integer type.
        /// </summary>
        public static int GetUnmanagedSize(this object value)
        {
            if (value == null) return 0;

            var type = value.GetType();

            // A boxed Nullable<T> already has the runtime type T, so this step only matters for
            // types obtained some other way.
            var underlyingType = Nullable.GetUnderlyingType(type);
            if (underlyingType != null)
                type = underlyingType;

            if (type.IsEnum)
                type = Enum.GetUnderlyingType(type);

            if (type.IsArray)
            {
                type = type.GetElementType();
                // Checked, so a huge array throws OverflowException rather than wrapping to a
                // small size.
                return checked(SizeOfType(type) * ((Array)value).Length);
            }

            return SizeOfType(type);
        }

        private static int SizeOfType(Type type)
            => type == typeof(bool) ? sizeof(bool)
             : type == typeof(char) ? sizeof(char)
             : Marshal.SizeOf(type);

        /// <summary>
        /// Reinterprets the first bytes of the value as an Int64; values shorter than 8 bytes are
        /// zero-padded in the high bytes.
        /// </summary>
        public static long ToLong(this object value)
        {
            if (value == null) return 0;

            var size = value.GetUnmanagedSize();
            // Zeroed stack buffer, so a 4-byte int 5 reads back as 5, with the unused upper bytes
            // left at zero.
            Span<byte> bytes = stackalloc byte[8];
            unsafe
            {
                var h = GCHandle.Alloc(value, GCHandleType.Pinned);
                // Copies at most 8 bytes, so larger values are truncated to their first 8 bytes.
                try { Unsafe.CopyBlockUnaligned(Unsafe.AsPointer(ref bytes[0]), h.AddrOfPinnedObject().ToPointer(), checked((uint)Math.Min(size, 8))); }
                finally { h.Free(); }
            }


            // Reads in native byte order, because the copy above preserved the machine layout.
            if (BitConverter.IsLittleEndian)
                return BinaryPrimitives.ReadInt64LittleEndian(bytes);
            else
                return BinaryPrimitives.ReadInt64BigEndian(bytes);
        }

        [return: NotNullIfNotNull(nameof(value))]
        public static object CastTo(this object value, Type toType)
        {
            var fromType = value?.GetType();
            if (fromType == null)
                return null;

            if (fromType.IsAssignableTo(toType))
                return value;

            var convertMethod = fromType.GetMethods(BindingFlags.Public | BindingFlags.Static)
                            .Concat(toType.GetMethods(BindingFlags.Public | BindingFlags.Static))
                            .Where(m => m.Name is "op_Implicit" or "op_Explicit" && m.ReturnType == toType)
                            .Where(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == fromType)
                            .FirstOrDefault();

            // Built-in numeric conversions have no op_ methods, so a cast such as int to long
            // throws here.
            if (convertMethod == null)
                throw new InvalidCastException();

            return convertMethod.Invoke(null, [value]);
        }

        [return: NotNullIfNotNull(nameof(value))]
        public static TTo CastTo<TTo>(this object value)
        {
            if (value == null)
                return default;

            if (value is TTo typed)
                return typed;

            var fromType = value?.GetType();
            if (fromType == null)
                return default;

            var toType = typeof(TTo);
            var convertMethod = fromType.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .Concat(toType.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    .Where(m => m.Name is "op_Implicit" or "op_Explicit" && m.ReturnType == toType)
                    .Where(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == fromType)
                    .FirstOrDefault();

            if (convertMethod == null)
                throw new InvalidCastException();

            return (TTo)convertMethod.Invoke(null, [value]);
        }

        /// <summary>
        /// Returns a fresh struct with matching public properties copied from parent; fields
        /// without properties stay zeroed.
        /// </summary>
        public static T FieldCopy<T>(this ref T parent) where T : struct
        {
            var child = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
            FieldCopy(ref parent, ref child);
            return child;
        }

#pragma warning disable CA1062 // Validate arguments of public methods
        /// <summary>
        /// Creates the copy without running any constructor, so only public properties are filled
        /// and every other field keeps its default value.
        /// </summary>
        public static T FieldCopy<T>(this T parent) where T : class
        {
            var child = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
            FieldCopy(parent, child);
            return child;
        }
#pragma warning restore CA1062 // Validate arguments of public methods

        /// <summary>
        /// Builds a derived instance through its parameterless constructor, then copies the
        /// parent's public properties into it.
        /// </summary>
        public static TChild FieldCopy<TParent, TChild>(this TParent parent)
            where TParent : class
            where TChild : TParent, new()
        {
            var child = new TChild();
            FieldCopy(parent, child);
            return child;
        }

        /// <summary>
        /// The child is boxed so that SetValue mutates one shared copy, which is then unboxed back
        /// into the ref.
        /// </summary>
        public static void FieldCopy<TParent, TChild>(this ref TParent parent, ref TChild child)
            where TParent : struct
            where TChild : struct
        {
            var parentFields = parent.GetType().GetProperties();
            var childFields = child.GetType().GetProperties();
            object boxedChild = child;

            foreach (var parentField in parentFields)
            {
                foreach (var childField in childFields)
                {
                    // Properties are paired by name and exact type only; a read-only child
                    // property throws from SetValue.
                    if (parentField.Name == childField.Name && parentField.PropertyType == childField.PropertyType)
                    {
                        childField.SetValue(boxedChild, parentField.GetValue(parent));
                        break;
                    }
                }
            }

            child = (TChild)boxedChild;
        }

        public static void FieldCopy<TParent, TChild>(this TParent parent, TChild child)
            where TParent : class
            where TChild : TParent
        {
            var parentFields = parent.GetType().GetProperties();
            var childFields = child.GetType().GetProperties();

            foreach (var parentField in parentFields)
            {
                foreach (var childField in childFields)
                {
                    if (parentField.Name == childField.Name && parentField.PropertyType == childField.PropertyType)
                    {
                        childField.SetValue(child, parentField.GetValue(parent));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// True when the named enum member carries ObsoleteAttribute; an unknown name gives false.
        /// </summary>
        public static bool IsObsolete<T>(string name) where T : Enum
        {
#pragma warning disable CA1062 // Validate arguments of public methods
            var attribs = typeof(T).GetField(name)?.GetCustomAttributes(typeof(ObsoleteAttribute), false);
#pragma warning restore CA1062 // Validate arguments of public methods
            return attribs != null && attribs.Length > 0;
        }

        /// <summary>
        /// Per-type cache of field lookups. Misses are cached as null too, so a failed lookup is
        /// not repeated.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, ConcurrentDictionary<string, FieldInfo>> _classFields = new();

        public class FieldNotFoundException(Type type, string fieldName) : Exception
        {
            public Type Type { get; } = type;
            public string FieldName { get; } = fieldName;
        }

        public static FieldInfo GetField(this object obj, string fieldName)
        {
            if (obj == null)
                throw new NullReferenceException();

            var objType = obj.GetType();
            
            var fields = _classFields.GetOrAdd(objType, static _ => new ConcurrentDictionary<string, FieldInfo>());
            // Walks base types because private fields of a base class are not returned for the
            // derived type, even with FlattenHierarchy.
            return fields.GetOrAdd(fieldName, _ =>
            {
                FieldInfo fieldInfo = null;
                while (objType != null && fieldInfo == null)
                {
                    fieldInfo = objType.GetField(fieldName, BINDING_FLAGS);
                    objType = objType.BaseType;
                }
                return fieldInfo;
            });
        }
        public static object GetFieldValue(this object obj, string fieldName)
        {
            var field = obj.GetField(fieldName);
            if (field == null)
                throw new FieldNotFoundException(obj.GetType(), fieldName);

            return field.GetValue(obj);
        }
        public static void SetFieldValue(this object obj, string fieldName, object value)
        {
            var field = obj.GetField(fieldName);
            if (field == null)
                throw new FieldNotFoundException(obj.GetType(), fieldName);

            field.SetValue(obj, value);
        }



        public class PropertyNotFoundException(Type type, string propertyName) : Exception
        {
            public Type Type { get; } = type;
            public string PropertyName { get; } = propertyName;
        }

        private static readonly ConcurrentDictionary<Type, ConcurrentDictionary<string, PropertyInfo>> _classProperties = new();

        /// <summary>
        /// Looks up the property on the runtime type only and caches the result per type, including
        /// null misses.
        /// </summary>
        public static PropertyInfo GetProperty(this object obj, string propertyName)
        {
            if (obj == null)
                throw new NullReferenceException();

            var objType = obj.GetType();

            var properties = _classProperties.GetOrAdd(objType, static _ => new ConcurrentDictionary<string, PropertyInfo>());
            return properties.GetOrAdd(propertyName, _ =>
            {
                return objType.GetProperty(propertyName, BINDING_FLAGS);
            });
        }
        public static object GetPropertyValue(this object obj, string propertyName)
        {
            var field = obj.GetProperty(propertyName);
            if (field == null)
                throw new PropertyNotFoundException(obj.GetType(), propertyName);

            return field.GetValue(obj);
        }
        public static void SetPropertyValue(this object obj, string propertyName, object value)
        {
            var property = obj.GetProperty(propertyName);
            if (property == null)
                throw new PropertyNotFoundException(obj.GetType(), propertyName);

            try { property.SetValue(obj, value); }
            catch (ArgumentException) { SetFieldValue(obj, $"<{propertyName}>k__BackingField", value); } //HACK: fixes fields that apear static
        }

        public class MethodNotFoundException(Type type, string methodName) : Exception
        {
            public Type Type { get; } = type;
            public string MethodName { get; } = methodName;
        }



        /// <summary>
        /// Applies selector only when value is not null; otherwise it returns null.
        /// </summary>
        public static T2 IfNotNull<T1, T2>(this T1 value, Func<T1, T2> selector) where T2 : class
            => (value == null) ? null : selector(value);
        public static T2? IfNotNull<T1, T2>(this T1 value, Func<T1, T2?> selector) where T2 : struct
            => (value == null) ? null : selector(value);
        public static SingletonEnumerable<T> AsSingletonEnumerable<T>(this T value)
            => new(value);

        public static IEnumerable<Type> GetTypes(this IEnumerable<object> objects)
            => objects.Select(obj => obj?.GetType());

        public static Type[] GetTypes(this IList<object> objects)
        {
            var types = new Type[objects.Count];
            for (var i = 0; i < objects.Count; i++)
                types[i] = objects[i]?.GetType();
            return types;
        }

        /// <summary>
        /// Invokes the interface method that has the same name as the calling method, using the
        /// calling method's name looked up on TInterface. The method is matched by name alone, so
        /// overloads can make GetMethod ambiguous.
        /// </summary>
        public static void CallInterfaceDefaultMethod<TInterface>(this TInterface obj, params Span<object> @params)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            Type interfaceType = typeof(TInterface);
            if (!typeof(TInterface).IsInterface)
                throw new ArgumentException($"Type {typeof(TInterface)} must be an interface.");

            // Get the caller's method
            if (!MethodInfoEx.TryGetCallerMethod(out var callerMethodBase))
                throw new InvalidOperationException("Interface default method not found.");

            var callerMethodInfo = interfaceType?.GetMethod(callerMethodBase.Name);
            if (callerMethodInfo == null)
                throw new InvalidOperationException("Interface default method not found.");

            var functionPointer = callerMethodInfo.MethodHandle.GetFunctionPointer();

            var methodDelegate = MethodInfoEx.GetDelegateType(callerMethodInfo);
            var method = (Delegate)Marshal.GetDelegateForFunctionPointer(functionPointer, methodDelegate);

            if (!callerMethodInfo.IsStatic)
                method.SetTarget(obj);

            // Dynamically invoke the method with the provided arguments
            method.DynamicInvoke([.. @params]);
        }

        public static TReturn CallInterfaceDefaultMethod<TInterface, TReturn>(this TInterface obj, params Span<object> @params)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            Type interfaceType = typeof(TInterface);
            if (!typeof(TInterface).IsInterface)
                throw new ArgumentException($"Type {typeof(TInterface)} must be an interface.");

            // Get the caller's method
            if (!MethodInfoEx.TryGetCallerMethod(out var callerMethodBase))
                throw new InvalidOperationException("Interface default method not found.");

            var callerMethodInfo = interfaceType?.GetMethod(callerMethodBase.Name);
            if (callerMethodInfo == null)
                throw new InvalidOperationException("Interface default method not found.");

            // The interface method's return type must be assignable to TReturn, or the call throws
            // before invoking.
            var returnType = typeof(TReturn);
            var methodReturnType = callerMethodInfo.ReturnType;
            if (!methodReturnType.IsAssignableTo(returnType))
                throw new ArgumentException($"Return type {returnType} must be assignable to {methodReturnType}.");

            var functionPointer = callerMethodInfo.MethodHandle.GetFunctionPointer();

            var methodDelegate = MethodInfoEx.GetDelegateType(callerMethodInfo);
            var method = (Delegate)Marshal.GetDelegateForFunctionPointer(functionPointer, methodDelegate);

            if (!callerMethodInfo.IsStatic)
                method.SetTarget(obj);

            // Dynamically invoke the method with the provided arguments
            var result = method.DynamicInvoke([.. @params]);

            // A null result is allowed only when TReturn can be null.
            if (result == null && !returnType.IsNullable())
                throw new InvalidOperationException("Return type is null and cannot be assigned to a value type.");

            return (TReturn)result;
        }
    }
}
