using System.Linq;

namespace Entidades
{
    public static class Global
    {
        /// <summary>
        /// Indicates whether the current object is compatible with the interface T
        /// and can be typecasted to it.
        /// </summary>
        public static bool TryCast<T>(this object obj, out T result)
        {
            // "obj is T" is false for null, so a null input returns false with result set to
            // default(T).
            if (obj is T)
            {
                result = (T)obj;
                return true;
            }
            result = default(T);
            return false;
        }
            /// <summary>
        /// The digits of a number written with a dot or a comma, without the separator: "a1.2b"
        /// gives "12". On error the input is returned unchanged.
        /// </summary>
        public static string GetSoloNumeros(string cadena)
        {
            try
            {
                return string.Concat(cadena.Replace(".", ",").Where(char.IsDigit));
            }
            catch (System.Exception)
            {
                return cadena;
            }
        }

        /// <summary>Same as GetSoloNumeros, keeping the comma: "a1.2b" gives "1,2".</summary>
        public static string GetSoloNumerosYComas(string cadena)
        {
            try
            {
                return string.Concat(cadena.Replace(".", ",").Where(c => char.IsDigit(c) || c == ','));
            }
            catch (System.Exception)
            {
                return cadena;
            }
        }
    }
}
