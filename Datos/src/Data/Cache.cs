using System.Collections.Generic;

namespace Data
{
    /// <summary>
    /// Static cache shared process-wide, keyed by table name; the dictionary is created lazily only
    /// through Diccionario, so every read path must tolerate it being null.
    /// </summary>
    public class Cache
    {
        /// <summary>
        /// Devuelve los registros guardados en la caché para la tabla indicada.
        /// </summary>
        /// <param name="pTable">Tabla para obtener la cache</param>
        /// <returns>Cache que hay en la tabla pTable, o null si no existe</returns>
        public static List<Datos.IBase> Get(string pTable)
        {
            // Before anything has touched Diccionario the field is still null, so a lookup then
            // returns null rather than throwing.
            if (oDicCache != null)
            {
                if (oDicCache.ContainsKey(pTable))
                {
                    // Returns the stored list itself, so changes made by the caller are seen by
                    // every later Get for the same table.
                    return oDicCache[pTable];
                }
            }
            return null;
        }

        public static bool Exists(string pTable)
        {
            if (oDicCache != null)
            {
                return oDicCache.ContainsKey(pTable);
            }
            else
                return false;
        }

        /// <summary>
        /// Diccionario con la caché de cada tabla. Se crea la primera vez que se accede a él.
        /// </summary>
        public static Dictionary<string, List<Datos.IBase>> Diccionario
        {
            get
            {
                // Creation happens only here, so Get, Exists and ClearCache never allocate the
                // dictionary themselves.
                if (oDicCache == null)
                    oDicCache = new Dictionary<string, List<Datos.IBase>>();
                return Cache.oDicCache;
            }
            // Assigning null puts the cache back to its uncreated state; the next read of
            // Diccionario makes a fresh empty one.
            set { Cache.oDicCache = value; }
        }

        /// <summary>
        /// Elimina todos los elementos de la cache
        /// </summary>
        public static void ClearCache()
        {
            if (oDicCache != null)
                oDicCache.Clear();
        }

        /// <summary>
        /// Elimina los elementos de la caché correspondientes a la tabla
        /// </summary>
        public static void ClearCache(string pTable)
        {
            if (oDicCache != null)
            {
                // Removing a table that is not cached does nothing.
                if (oDicCache.ContainsKey(pTable))
                {
                    oDicCache.Remove(pTable);
                }
            }
        }

        private static Dictionary<string, List<Datos.IBase>> oDicCache = null;

        /// <summary>
        /// Estos son los tipos de los que se debe guardar cache por defecto
        /// </summary>
        private static string[] arrTiposCacheables = new string[]{
            "Cliente",
            "Centro",
            "Zona",
            "Almacen",
            "TipoBloqueo",
            "Tecnico",
            "TipoHorario",
            "EstadoCorrectivo",
            "Config",
            "TipoEquipamiento",
            "Severidad",
            "ProcesoPeriodico",
            "ConfTipoEq",
            "Periodicidad",
            "MotivoFallo",
            "Area",
            "ValorPredefinidoAtrib"};

        /// <summary>
        /// Estos son los tipos de los que se debe guardar cache por defecto
        /// </summary>
        public static string[] Tipos
        {
            get
            {
                return Cache.arrTiposCacheables;
            }
            set
            {
                // The stored reference is replaced, not copied, so later edits to the assigned
                // array show through Tipos.
                Cache.arrTiposCacheables = value;
            }
        }
    }
}
