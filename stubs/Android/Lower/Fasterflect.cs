// Stands in for the Fasterflect library (fast reflection; not served by NuGet here): property
// getters and setters as delegates, on plain System.Reflection.
using System;
using System.Reflection;

namespace Fasterflect
{
    public delegate object MemberGetter(object obj);

    public delegate void MemberSetter(object obj, object value);

    [Flags]
    public enum FasterflectFlags
    {
        Instance = BindingFlags.Instance,
        Public = BindingFlags.Public,
    }

    public static partial class Reflect
    {
        public static MemberGetter PropertyGetter(Type type, string name, FasterflectFlags flags)
        {
            PropertyInfo property = type.GetProperty(name, (BindingFlags)flags);
            if (property == null || !property.CanRead) return null;
            return obj => property.GetValue(obj, null);
        }

        public static MemberSetter PropertySetter(Type type, string name, FasterflectFlags flags)
        {
            PropertyInfo property = type.GetProperty(name, (BindingFlags)flags);
            if (property == null || !property.CanWrite) return null;
            return (obj, value) => property.SetValue(obj, value, null);
        }
    }
}
