using System;
using System.Reflection;

namespace Entidades
{
	public static class ObjectTypeHelper
	{
		public static T Cast<T>(this global::Java.Lang.Object obj) where T : class
		{
			// This looks up a public property or field named "Instance" by reflection. It gives null when
			// there is no such member or when the value is not a T.
			var propInfo = obj.GetType().GetProperty("Instance");
			if (propInfo != null)
				return propInfo.GetValue(obj, null) as T;
			var fieldInfo = obj.GetType().GetField("Instance");
			return fieldInfo == null ? null : fieldInfo.GetValue(obj) as T;
		}
	}

	/// <summary>
	/// Generic wrapper that stores a .NET value in a Java.Lang.Object so the platform can carry it.
	/// </summary>
	public class JavaObjectWrapper<T> : Java.Lang.Object
	{
		public T Obj
		{
			get;
			set;
		}
	}
	/// <summary>
	/// Holder produced by ToJavaObject. ToNetObject accepts only this type.
	/// </summary>
	public class JavaHolder : Java.Lang.Object
	{
		public readonly object Instance;

		public JavaHolder(object instance)
		{
			Instance = instance;
		}
	}

    public static class ObjectExtensions
    {
        /// <summary>
        /// Extracts a Microsoft.NET object from a class extended from Java.Lang.Object.
        /// </summary>
        /// <typeparam name="TObject">Generic type of the receiving .NET object.</typeparam>
        /// <param name="value">A non-null value created using .ToJavaObject() extension.</param>
        /// <returns>The .NET object stored inside the value.</returns>
        /// <exception cref="InvalidOperationException">The value does not contain an encapsulated .NET object.</exception>
        public static TObject ToNetObject<TObject>(this Java.Lang.Object value)
        {
            if (value == null)
            {
                return default(TObject);
            }

            // Any other Java.Lang.Object is rejected, even one that holds a value by some other
            // means.
            if (!(value is JavaHolder))
            {
                throw new InvalidOperationException("Unable to convert to .NET object. Only Java.Lang.Object created with .ToJavaObject() can be converted.");
            }

            try
            {
                // A wrong TObject throws InvalidCastException. The finally block still disposes
                // the holder, so the Java object cannot be used again after this call whether it
                // succeeds or fails.
                return (TObject)((JavaHolder)value).Instance;
            }
            finally
            {
                value.Dispose();
            }
        }

        /// <summary>
        /// Converts a Microsoft.NET object to a value that extends Java.Lang.Object.
        /// </summary>
        /// <typeparam name="TObject">Generic type of the value parameter.</typeparam>
        /// <param name="value">A value that has to be encapsulated into a Java-compatible Java.Lang.Object.</param>
        /// <returns>A Java-compatible object that holds the given .NET object.</returns>
        public static Java.Lang.Object ToJavaObject<TObject>(this TObject value)
        {
            // A null reference gives null rather than a holder. A value-type default such as 0 is
            // still wrapped, because the IsValueType check excludes it.
            if (object.Equals(value, default(TObject)) && !typeof(TObject).IsValueType)
            {
                return null;
            }

            var holder = new JavaHolder(value);
            return holder;
        }
    }
}
