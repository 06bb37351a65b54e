using System;
using System.Reflection;

namespace aaaaaaaaaaaaaa
{
    /// <summary>Drops every event handler an object holds (the delegate fields behind its events),
    /// so a view let go of keeps no screen alive.</summary>
    public static partial class cEventHelper
    {
        public static void RemoveAllEventHandlers(object pObjeto)
        {
            if (pObjeto == null)
                return;
            for (Type t = pObjeto.GetType(); t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType))
                        f.SetValue(pObjeto, null);
        }
    }
}
