/*
 * Reaches members by name through reflection. A property is tried before a field of the same name.
 */
using System.Reflection;

namespace PriroTia;

/// <summary>Reads and writes members by name, public or not, on the object's runtime type.</summary>
public static class ReflectionEx
{
    /// <summary>
    /// FlattenHierarchy adds the public and protected static members of base types; private members
    /// of base types are not found.
    /// </summary>
    private const BindingFlags ALL = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;

    /// <summary>
    /// A missing field gives null, and the cast turns that into an exception when T is a value
    /// type.
    /// </summary>
    public static T GetField<T>(object obj, string name) => (T)obj.GetType().GetField(name, ALL)?.GetValue(obj);

    /// <summary>A property by that name, else a field.</summary>
    public static T GetProperty<T>(this object obj, string name)
    {
        PropertyInfo property = obj.GetType().GetProperty(name, ALL);
        return property != null ? (T)property.GetValue(obj) : GetField<T>(obj, name);
    }

    public static void SetProperty(this object obj, string name, object value)
    {
        PropertyInfo property = obj.GetType().GetProperty(name, ALL);
        if (property != null) property.SetValue(obj, value);
        else obj.GetType().GetField(name, ALL)?.SetValue(obj, value);
    }

    public static T CallMethod<T>(object obj, string name, params object[] args) => (T)CallMethod(obj, name, args);

    /// <summary>
    /// Returns null when no method has that name.
    /// </summary>
    public static object CallMethod(this object obj, string name, params object[] args) => obj.GetType().GetMethod(name, ALL)?.Invoke(obj, args);
}
