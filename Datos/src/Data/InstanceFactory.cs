using System;
using System.Reflection;

namespace Data
{
    /// <summary>
    /// Creates the entities that ABMDataSet builds from rows: with the constructor that takes no
    /// arguments, or with one whose parameters are all optional (their default values).
    /// </summary>
    public static class InstanceFactory
    {
        public static object CreateInstance(Type pTipo)
        {
            return Activator.CreateInstance(pTipo, BindingFlags.Public | BindingFlags.Instance | BindingFlags.CreateInstance | BindingFlags.OptionalParamBinding, null, Array.Empty<object>(), null);
        }
    }
}
