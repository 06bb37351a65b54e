// Stands in for Java.Lang.Object (Android's Java bridge): the base of the entities and of the
// objects the app hands to the platform. Here it is a plain .NET object; a plain value handed to
// the platform is wrapped in one (an int as a java.lang.Integer) and unwrapped again.
using System;

namespace Java.Lang
{
    public partial class Object : IDisposable
    {
        public Object()
        {
        }

        public void Dispose()
        {
        }

        protected virtual void Dispose(bool disposing) { }

        /// <summary>A plain value handed to the platform (an item, a tag) as a Java object: an int
        /// becomes a java.lang.Integer, as the bridge boxes it on Android.</summary>
        public static Object Envolver(object valor) => valor == null ? null : valor as Object ?? (valor is int ? new Integer((int)valor) : new Caja(valor));
        /// <summary>The plain value behind a Java object.</summary>
        public static object Desenvolver(Object o) => o is Caja ? ((Caja)o).Contenido : o is Integer ? (object)((Integer)o).IntValue() : o;

        public static implicit operator Object(string v) => Envolver(v);
        public static implicit operator Object(int v) => Envolver(v);
        public static explicit operator string(Object o) => o?.ToString();
        public static explicit operator int(Object o) => Convert.ToInt32(Desenvolver(o));

        public virtual Class Class => new Class(GetType());
        public T JavaCast<T>() where T : class => this as T ?? Desenvolver(this) as T;
    }
}
