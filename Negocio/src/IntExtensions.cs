using System;

namespace Negocio
{
    public static class IntExtensions
    {
        /// <summary>The value as an int; null or DBNull give 0.</summary>
        public static int ToInt32(object pValor)
        {
            return pValor == null || pValor is DBNull ? 0 : Convert.ToInt32(pValor);
        }
    }
}
