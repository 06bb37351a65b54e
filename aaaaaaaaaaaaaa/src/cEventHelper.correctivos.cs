using System;
using System.Reflection;

namespace aaaaaaaaaaaaaa
{
    public static partial class cEventHelper
    {
        /// <summary>Drops every handler of one event of the object (the delegate field behind it), anonymous ones too.</summary>
        public static void RemoveEventHandler(object pObjeto, string pEvento)
        {
            for (Type t = pObjeto?.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(pEvento, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null && typeof(Delegate).IsAssignableFrom(f.FieldType))
                {
                    f.SetValue(pObjeto, null);
                    return;
                }
            }
        }
    }
}
