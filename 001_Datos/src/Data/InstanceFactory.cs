using System;

namespace Data
{
    /// <summary>
    /// Creates the entities that ABMDataSet builds from rows.
    /// </summary>
    public static class InstanceFactory
    {
        public static object CreateInstance(Type pTipo)
        {
            return Activator.CreateInstance(pTipo);
        }
    }
}
