/*
 * Plain data holder that groups a header, zone, equipment type and detail list; deriving from
 * Java.Lang.Object lets instances be passed to Android Java APIs.
 */
using System;
using System.Collections.Generic;

namespace aaaaaaaaaaaaaa
{
    public class GrupoAnomaliaSeleccion : Java.Lang.Object
    {
        public int ID;
        public Entidades.RevisionPlanificadaTecnico Cabecera;
        public Entidades.Zona Zona;
        public Entidades.TipoEquipamiento TipoEquipamiento;
        /// <summary>
        /// Not initialized here, so it stays null until a caller assigns it.
        /// </summary>
        public List<Entidades.GrupoSeleccionAnomalia> ListDetalle;
        public string AtributoRevision = "";
    }
}
