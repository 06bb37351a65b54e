/*
 * Bundles a zone, its revision header and anomaly details into one Java-visible object.
 */
using Entidades;
using Java.Lang;
using System.Collections.Generic;

namespace aaaaaaaaaaaaaa
{
    public class GrupoZonaAnomalia : Object
    {
        public int ID;
        public RevisionPlanificadaTecnico Cabecera;
        public Zona Zona;
        public List<ZonaGrupoDetalleAnomalia> ListDetalle;
    }
}
