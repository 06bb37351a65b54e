using System;
using System.Collections.Generic;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The jobs of one day in the job list (Trabajos groups them by date).</summary>
    public class GrupoFecha
    {
        public int ID { get; set; }
        public DateTime Fecha { get; set; }
        public List<object> ListTrabajos { get; set; }
    }
}
