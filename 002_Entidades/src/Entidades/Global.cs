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
    }
}
