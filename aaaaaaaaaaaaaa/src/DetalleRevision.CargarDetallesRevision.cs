/*
 * Loads the detail list of the selected revision and hands it to the list adapter. It first
 * decides which zones have work: a centre pseudo-zone (Tag 0), zones with zone-level details (Tag
 * 1) and, in normal mode, zones with EsZona=2 details (Tag 2). In installation or corrective mode
 * it also registers the equipment types found in each zone. For each zone, sorted by description,
 * it then loads the detail rows, opens the local revision file when one exists, and fills count
 * and status text. It removes repeated rows and stores each zone as a GrupoZona in dictGroup.
 * Totals may be saved to the revision, and the adapter is always rebuilt and set on the UI thread,
 * which moves on by itself when nothing was found.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

using BaseNegocio;
using Entidades;
using Negocio;
using Android.Webkit;
using Datos;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// Actividad donde se cargan los detalles de una revision
    /// </summary>
    public partial class DetalleRevision : Activity
    {
        /// <summary>With nothing to inspect, moves the list on to the next zone of the revision (after the one shown).</summary>
        void PasarAutomaticamenteASiguienteZonaSinRevisiones()
        {
            // FindIndex gives -1 when the shown zone is not in the list, so i becomes 0 and the
            // list jumps to the first zone. When the shown zone is the last one, i equals Count
            // and nothing changes.
            int i = oListZonasFinal.FindIndex(z => z.IdObjeto == intZona) + 1;
            if (i >= oListZonasFinal.Count)
                return;
            intZona = oListZonasFinal[i].IdObjeto;
            // The group filter is reset to 0 in both the field and the adapter, so the next zone
            // is shown with all of its groups rather than the group chosen for the previous zone.
            intConjunto = 0;
            oAdapter.Conjuntofiltro = 0;
            oAdapter.ZonaFiltro = intZona;
            oAdapter.ActualizarLista(oRevision, intZona, intConjunto, true);
        }

        /// <summary>With nothing to inspect, goes on to the signature and closing of the revision.</summary>
        void PasarAutomaticamenteAFirmaYCerrado()
        {
            // Nothing is checked here: whether the revision can really be closed is left entirely
            // to PreCerrarRevision.
            PreCerrarRevision();
        }

        /// <summary>
        /// Duplica las comillas simples de un valor para poder incluirlo en un filtro
        /// </summary>
        private static string EscaparComillas(string valor)
        {
            // Doubling each quote keeps a code such as O'B from ending the quoted literal early:
            // it becomes O''B inside '...'. A null value stays null.
            return valor == null ? null : valor.Replace("'", "''");
        }

        /// <summary>
        /// Lee la cantidad de revisados del texto de estado, o 0 si no aparece
        /// </summary>
        private static int LeerRevisados(string estadoItem)
        {
            // The number sits between "Revisados:" and "Anomalias". For "Total: 12 Revisados:5
            // Anomalias:0" the slice is "5 ", which is trimmed to 5. With no "Anomalias" the rest
            // of the text is read, and text that does not parse gives 0.
            int ini = estadoItem.IndexOf("Revisados:");
            if (ini < 0)
                return 0;
            ini += "Revisados:".Length;
            int fin = estadoItem.IndexOf("Anomalias", ini);
            string valor = fin < 0 ? estadoItem.Substring(ini) : estadoItem.Substring(ini, fin - ini);
            int revisados;
            return int.TryParse(valor.Trim(), out revisados) ? revisados : 0;
        }

        /// <summary>
        /// Consulta a base de datos para mostrar los detalles de los tipos de equipamientos a revisar en todas las zonas por las que tenga que pasar 
        /// en la revision que se ha seleccionado
        /// </summary>
        void CargarDetallesRevision(string recargada)
        {
            try
            {
                int total = 0;
                int revisada = 0;
                //Diccionario auxiliar donde se guardaran los datarows de GrupoEquipamientos
                Dictionary<int, DataRow> dtGE = new Dictionary<int, DataRow>();

                // The group dictionary is rebuilt on every call. Key 0 holds the header group,
                // which carries only the revision. Zone groups use the keys from 1 upward that
                // groupCount assigns below.
                dictGroup.Clear();
                foreach (DataRow drGE in oGrupoEquipamientoNE.GetDataTable().Rows)
                {
                    dtGE.Add((int)drGE["IdObjeto"], drGE);
                }
                GrupoZona gz = new GrupoZona();
                gz.ID = 1;
                gz.Cabecera = oRevision;
                gz.ListDetalle = null;
                gz.Zona = null;
                dictGroup.Add(0, gz);
                //Algoritmo que comprueba si en ese centro hay equipos con la revision en la zona centro
                int iCant = oZonaDetalleRevisionNE.GetCount("CodigoRevision='" + EscaparComillas(oRevision.Codigo) + "' AND EsZona=0 AND FechaPrevista='" + oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2() + "' AND IdObjCentro=" + oRevision.Centro.IdObjeto);
                if (iCant > 0)
                {
                    Entidades.Zona oZonaAux2 = new Entidades.Zona();
                    oZonaAux2.IdObjeto = 0;
                    oZonaAux2.Descripcion = oRevision.Centro.Descripcion;
                    oZonaAux2.IdObjCentro = oRevision.Centro.IdObjeto;
                    oZonaAux2.Tag = 0;//Comprobamos que la zona tiene detalles al centro

                    oListZonasFinal.Add(oZonaAux2);
                }

                // Normal mode takes every zone of the centre. Corrective mode with a chosen zone
                // takes only that zone, and corrective mode without one falls back to every zone
                // of the centre.
                if (!_bModoEquiposCorrectivo)
                    oListZonas = oZonaNE.GetAll("IdObjCentro=" + oRevision.Centro.IdObjeto, "descripcion ASC");
                else if (IdObjZonaCorrectivo != 0)
                    oListZonas = oZonaNE.GetAll("IdObjeto=" + IdObjZonaCorrectivo, "descripcion ASC");
                else
                    oListZonas = oZonaNE.GetAll("IdObjCentro=" + oRevision.Centro.IdObjeto, "descripcion ASC");
               
                foreach (Entidades.Zona oZona in oListZonas)
                {
                    //Algoritmo que comprueba si en ese centro hay equipos con la revision en la zona
                    int iCoincidencia = oZonaDetalleRevisionNE.GetCount("CodigoRevision='" + EscaparComillas(oRevision.Codigo) + "' AND IdObjGrupoEquipamiento=" + intConjunto +
                        " AND EsZona=1 AND FechaPrevista='" + oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2() +
                        "' AND IdObjCentro=" + oRevision.Centro.IdObjeto +
                        " AND IdObjZona=" + oZona.IdObjeto);
                    if (intConjunto == 0 && iCoincidencia == 0)
                        iCoincidencia = oZonaDetalleRevisionNE.GetCount("CodigoRevision='" + EscaparComillas(oRevision.Codigo) + "' AND EsZona=1 AND FechaPrevista='" + oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2() +
                                   "' AND IdObjCentro=" + oRevision.Centro.IdObjeto +
                            " AND IdObjZona=" + oZona.IdObjeto);
                    if (iCoincidencia > 0 || _bModoEquiposInstalacion || _bModoEquiposCorrectivo)
                    {
                        oZona.Tag = 1;
                        oListZonasFinal.Add(oZona);
                    }
                }

                if (_bModoEquiposInstalacion || _bModoEquiposCorrectivo)
                {
                    // For each kept zone, collects the distinct equipment type ids of the
                    // revision's equipment rows whose IdObjZona_Centro equals the zone id (0 for
                    // the centre pseudo-zone).
                    List<DataRow> lDrs = oAccionCorrectivaNE.GetEquipamientos(oRevision.IdObjeto);
                    DataTable dtTipoE = oTipoEquipamientoNE.GetDataTable();

                    foreach (Entidades.Zona oZonaAux in oListZonasFinal)
                    {
                        int[] IdObjTipoEquipamientos = lDrs.AsEnumerable().Where(e => { return e.Field<int>("IdObjZona_Centro").Equals(oZonaAux.IdObjeto); }).Select(e => { return e.Field<int>("IdObjTipoEquipamiento"); }).Distinct().ToArray();
                        string strIdObjTipoEquipamientosZonaCentro = string.Join(",", IdObjTipoEquipamientos);
                        Dictionary<int, TipoEquipamiento> dTipoEquipamiento = new Dictionary<int, TipoEquipamiento>();
                        if (strIdObjTipoEquipamientosZonaCentro != "")
                        {
                            // Only non-general types that are visible in the Android app are read.
                            // When a type's parent system has SistemaHeredable==1, the parent is
                            // registered instead of the child. For example, two children of one
                            // such parent give a single entry for the parent, because the
                            // dictionary is keyed by IdObjeto.
                            IList<TipoEquipamiento> lTipoEquipamiento = oTipoEquipamientoNE.GetAll("esGeneral=0 AND esVisibleAppAndroid=1 AND IdObjeto in (" + strIdObjTipoEquipamientosZonaCentro + ")", "");
                            foreach (TipoEquipamiento tipoEquipamiento in lTipoEquipamiento)
                            {
                                int idObjTipoEquipamientoPadre = tipoEquipamiento.IdObjTipoEquipamiento_Padre;
                                TipoEquipamiento tipoEquipamientoSistema = oTipoEquipamientoNE.GetByID(idObjTipoEquipamientoPadre.ToString(), true);
                                if (tipoEquipamientoSistema.SistemaHeredable == 1)
                                {
                                    if (!dTipoEquipamiento.ContainsKey(tipoEquipamientoSistema.IdObjeto))
                                        dTipoEquipamiento.Add(tipoEquipamientoSistema.IdObjeto, tipoEquipamientoSistema);
                                }
                                else
                                {
                                    if (!dTipoEquipamiento.ContainsKey(tipoEquipamiento.IdObjeto))
                                        dTipoEquipamiento.Add(tipoEquipamiento.IdObjeto, tipoEquipamiento);
                                }
                            }
                        }
                        foreach (TipoEquipamiento tipoEquipamiento in dTipoEquipamiento.Values)
                        {
                            // In corrective mode with an action row, a heritable system takes the
                            // description of the action's equipment type when that type has
                            // Sistema==0, before the type is registered for the zone.
                            if (tipoEquipamiento.SistemaHeredable == 1 && _bModoEquiposCorrectivo && drAccionCorrectiva != null)
                            {
                                int idObjTipoEquipamiento = drAccionCorrectiva.Field<int>("IdObjTipoEquipamiento");
                                TipoEquipamiento tipoEquipamientoCorrectivo = oTipoEquipamientoNE.GetByID(idObjTipoEquipamiento.ToString(), true);
                                if (tipoEquipamientoCorrectivo.Sistema == 0) // Si es de sistema otro es que se llama otro
                                    tipoEquipamiento.Descripcion = tipoEquipamientoCorrectivo.Descripcion;
                            }
                            oRevisionNE.AgregarTipoEquipamientoRevision(tipoEquipamiento, oRevision.FechaPrevista.ToUniversalTime(), oRevision.IdObjPeriodicidad, oRevision.IdObjCentro, oZonaAux.IdObjeto, oRevision.Codigo, oRevision, _bModoEquiposInstalacion, _bModoEquiposCorrectivo);
                        }
                        
                    }
                }
                // The centre pseudo-zone is added here only when the centre has no zones at all.
                // If zones exist but none qualified, the final list stays empty and the
                // auto-advance at the end may run.
                if (oListZonasFinal.Count == 0)
                {
                    Entidades.Zona oZonaAux = new Entidades.Zona();
                    if (oListZonas.Count == 0)
                    {
                        oZonaAux.IdObjeto = 0;
                        oZonaAux.Descripcion = oRevision.Centro.Descripcion;
                        oZonaAux.IdObjCentro = oRevision.Centro.IdObjeto;
                        oZonaAux.Tag = 0;//Comprobamos que la zona tiene detalles al centro

                        oListZonasFinal.Add(oZonaAux);
                    }

                }

                // Normal mode only. A zone the server has scheduled for this revision code but
                // that is absent from the final list (matched by IdObjeto) is recorded through
                // AgregarZonaVacia. Errors are swallowed per zone, so one failure does not stop
                // the others.
                if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo && oListZonas.Count >= 1)
                {//Comprobamos que las zonas estan sincronizadas en el servidor

                    foreach (Entidades.Zona oZonaAux in oListZonas) 
                    {
                        if (oRevisionNE.EstaProgramadoServerZonaEnRevision(oZonaAux.IdObjeto, oRevision.Codigo))
                        {
                            try
                            {
                                long idObjeto = 0;
                                if (!(from zf in oListZonasFinal.Cast<Entidades.Zona>().AsEnumerable()
                                      where zf.IdObjeto.Equals(oZonaAux.IdObjeto)
                                      select zf).Any())
                                {
                                    oZonaDetalleRevisionNE.AgregarZonaVacia(oRevision, oZonaAux.IdObjeto, ref idObjeto, oRevision.Codigo, false, true);
                                }

                            }
                            catch (Exception ex) { }
                        }
                    }

                    Entidades.Zona oZonaAux2 = new Entidades.Zona();

                    int iZonaIndex2 = 0;
                    foreach (Entidades.Zona oZona in oListZonas)
                    {
                        bool bAgregar = true;

                        //Algoritmo que comprueba si en ese centro hay equipos con la revision en la zona centro
                        int iCant2 = oZonaDetalleRevisionNE.GetCount("CodigoRevision='" + EscaparComillas(oRevision.Codigo) + "' AND EsZona=2 AND FechaPrevista='" + oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2() +
                            "' AND IdObjCentro=" + oRevision.Centro.IdObjeto + " AND IdObjZona=" + oZona.IdObjeto);

                        if (iCant2 == 0)
                        {
                            bAgregar = false;
                        }
                        if (bAgregar)
                        {
                            oZonaAux2 = oZona;
                            if (!oListZonasFinal.Contains(oZonaAux2))
                            {
                                oZonaAux2.Tag = 2;//Comprobamos que la zona tiene detalles al centro

                                oListZonasFinal.Add(oZonaAux2);
                            }
                        }

                        iZonaIndex2++;
                    }
                }
                int groupCount = 1;

                int totalcentro = 0;
                int revisadascentro = 0;
                int anomaliascentro = 0;
                int idObjTipoEquipSistema = 0;
                bool bContinuar = false;
                int idObjTipoEquipHijo = 0;
                int idObjZona = 0;
                int intConjuntoCantidades = 0;

                // strFichero holds the path of the revision file currently loaded, across all
                // zones, so the same file is not loaded again when the next zone resolves to the
                // same path.
                string strFichero = "";

                DataTable dtTipoEquipamiento = oTipoEquipamientoNE.GetDataTable();

                Dictionary<string, int> dTipoEquipamientoAux = new Dictionary<string, int>();

                string strconttipoequipotal = "";
                // The previous zone file is closed before the per-zone loop loads files through
                // the cache or DataProvider.Open.
                GestorArchivos.CloseZonaRevision(true);
                dtTipoEquipamiento = oTipoEquipamientoNE.GetDataTable();

                // Sorting by description fixes the group numbering: groups 1, 2, 3… follow
                // alphabetical zone order.
                oListZonasFinal = (from z in oListZonasFinal.AsEnumerable() orderby z.Descripcion select z).ToList();

                Dictionary<int, bool> dBuscarEnZonaDescargada = new Dictionary<int, bool>();

                foreach (Entidades.Zona oZonaAux in oListZonasFinal)
                {
                    bContinuar = false;
                    int idObjZonaUsar = 0;

                    List<ZonaDetalleRevision> lzdUnicos = new List<ZonaDetalleRevision>();
                    List<ZonaDetalleRevision> lzdrs = new List<ZonaDetalleRevision>();//Array donde se guardaran los datos a visualizar

                    // For Tag 0 and Tag 1 zones, EsZona in the query equals the zone's Tag and
                    // IdObjZona is 0 for the centre. A group filter is added only when intConjunto
                    // is not 0. Rows come ordered by system id and then child id.
                    if ((int)oZonaAux.Tag != 2)//Si no llego al centro
                    {
                        if (intConjunto == 0)
                        {
                            lzdrs = oZonaDetalleRevisionNE.GetAll("CodigoRevision='" + EscaparComillas(oRevision.Codigo) + "' AND IdObjCentro="
                            + oRevision.Centro.IdObjeto + " AND EsZona=" + oZonaAux.Tag + " AND FechaPrevista='" + oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2()
                            + "' AND IdObjZona=" + oZonaAux.IdObjeto, "IdObjTipoEquipamientoSistema ASC, IdObjTipoEquipamientoHijo ASC");
                        }
                        else
                        {
                            lzdrs = oZonaDetalleRevisionNE.GetAll("CodigoRevision='" + EscaparComillas(oRevision.Codigo) + "' AND IdObjCentro="
                            + oRevision.Centro.IdObjeto + " AND IdObjGrupoEquipamiento=" + intConjunto + " AND EsZona=" + oZonaAux.Tag + " AND FechaPrevista='" + oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2()
                            + "'AND IdObjZona=" + oZonaAux.IdObjeto, "IdObjTipoEquipamientoSistema ASC, IdObjTipoEquipamientoHijo ASC");
                        }
                    }

                    try
                    {
                        // The inner join on the system id drops detail rows whose system type is
                        // missing from the type table. The rest are reordered by "Nombre
                        // Descripcion". If this throws, lzdrs keeps the query's order.
                        lzdrs = lzdrs.AsEnumerable().Join(dtTipoEquipamiento.AsEnumerable(),
                            d => d.IdObjTipoEquipamientoSistema, te => te.Field<int>("IdObjeto"),
                            (d, te) => new { d, te })
                                 .OrderBy(a => a.te.Field<string>("Nombre") + " " + a.te.Field<string>("Descripcion"))
                                 .Select(a => a.d).ToList();
                    }
                    catch (Exception e)
                    {
                    }

                    Dictionary<int,int> dIdRevisiones = new Dictionary<int,int>();
                    // Normal mode uses the zone's first row to choose the zone id (0 for centre
                    // rows) and to ask whether the revision exists locally. Only then are the
                    // counts read from the local file. Otherwise closing is blocked and the rows
                    // keep the status text they already carry.
                    if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo && lzdrs.Count > 0)
                    {
                        ZonaDetalleRevision zdrAux = lzdrs[0];
                        if (zdrAux.EsZona == 0)
                            idObjZonaUsar = 0;
                        else
                            idObjZonaUsar = zdrAux.IdObjZona;
                        bContinuar = oRevisionNE.ExisteRevision(zdrAux.IdObjCentro, oRevision.FechaPrevista, zdrAux.IdObjPeriodicidad, idObjZonaUsar, oRevision.Codigo);
                        
                        if (bContinuar)
                        {
                            string rutaArchivoRev = GestorArchivos.GenerateIDArchivoRevision(zdrAux.IdObjCentro, oRevision.Periodicidad.IdObjeto, oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2(), zdrAux.IdObjZona, oRevision.Codigo, false);

                            // A different path is first looked up in dicArchivosRevision, and its
                            // change file is applied to it. If the path is not cached, the
                            // revision is opened through DataProvider. Either way the zone is
                            // marked in dBuscarEnZonaDescargada and bExisteZonaDescargada is set.
                            if (rutaArchivoRev != strFichero)
                            {
                                GestorArchivos.ArchivoDatRevision.Ds = null;
                                if (GestorArchivos.dicArchivosRevision.ContainsKey(rutaArchivoRev))
                                {
                                    GestorArchivos.ArchivoDatRevision.Ds = GestorArchivos.dicArchivosRevision[rutaArchivoRev];
                                    GestorArchivos.CargarArchivoCambiosRevision(rutaArchivoRev, false, "");
                                    strFichero = rutaArchivoRev;
                                }
                                else
                                {
                                    DataProvider.Open(zdrAux.IdObjCentro, zdrAux.IdObjPeriodicidad, oRevision.FechaPrevista, idObjZonaUsar, oRevision.Codigo, false);
                                    strFichero = rutaArchivoRev;
                                }

                                if (dBuscarEnZonaDescargada.ContainsKey(oZonaAux.IdObjeto))
                                    dBuscarEnZonaDescargada.Remove(oZonaAux.IdObjeto);
                                dBuscarEnZonaDescargada.Add(oZonaAux.IdObjeto, true);
                                bExisteZonaDescargada = true;

                            }
                            // dIdRevisiones is new for each zone, so the ids are fetched at most
                            // once per zone. Later rows look their child type up in it before
                            // falling back to a query of their own.
                            if (!dIdRevisiones.Any())
                            {
                                //Obtengo todos los ids de revision de los tipos equipamientos de la revision para no tener que seleccionarlo de la bbdd periodicamente
                                dIdRevisiones = oRevisionNE.GetIdRevisionesPorCodigoRevision(oRevision.Codigo, idObjZonaUsar);
                            }
                        }
                        else
                        {
                            bBloquearCierre = true;
                            bContinuar = false;
                        }
                    }

                    // idObjTipoEquipSistema, idObjTipoEquipHijo and idObjZona carry the previous
                    // row's ids across rows and zones. A row repeating the previous system
                    // (heritable) or child type (non-heritable) in the same zone is not counted or
                    // listed again.
                    foreach (ZonaDetalleRevision oZonaDetalle2 in lzdrs)
                    {
                        if (_bModoEquiposCorrectivo && drAccionCorrectiva != null)
                        {
                            int idObjTipoEquipamiento = drAccionCorrectiva.Field<int>("IdObjTipoEquipamiento");
                            TipoEquipamiento tipoEquipamientoCorrectivo = oTipoEquipamientoNE.GetByID(idObjTipoEquipamiento.ToString(), true);
                            if (tipoEquipamientoCorrectivo.Sistema == 0) // Si es de sistema otro es que se llama otro
                                oZonaDetalle2.Sistema = tipoEquipamientoCorrectivo.Descripcion;
                        }
                        //Rellenamos el texto que indica el total de equipos activos y el total de equipos activos revisados
                        oZonaDetalle2.FechaPrevista = oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2();
                        oZonaDetalle2.IdRevisionPlanificada = oRevision.IdObjeto;
                        var iEsHeredable = oTipoEquipamientoNE.EsHeredable(oZonaDetalle2.IdObjTipoEquipamientoSistema);
                        // Heritable systems are counted once for the whole system with
                        // GetCantidadesEquiposSistema. Other types are counted per child type
                        // through their revision id.
                        if (iEsHeredable > 0)
                        {
                            if (oZonaDetalle2.IdObjTipoEquipamientoSistema != idObjTipoEquipSistema || idObjZona != oZonaDetalle2.IdObjZona)
                            {
                                if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
                                {
                                    if (dBuscarEnZonaDescargada.ContainsKey(oZonaDetalle2.IdObjZona))
                                    {
                                        if (GestorArchivos.ArchivoDatRevision.Ds != null)
                                        {
                                            oResultadoRevisionNE.GetCantidadesEquiposSistema(oRevision.FechaPrevista, oZonaDetalle2.IdObjCentro,
                                                oZonaDetalle2.IdObjPeriodicidad, oZonaDetalle2.IdObjTipoEquipamientoSistema,
                                                ref totalcentro, ref revisadascentro, ref anomaliascentro, idObjZonaUsar, intConjuntoCantidades, oRevision.Codigo);
                                            // Yields text such as "Total: 12 Revisados:5
                                            // Anomalias:0". The same counts are added to the
                                            // running total and revised sums that may later be
                                            // saved to the revision.
                                            oZonaDetalle2.EstadoItem = "Total: " + totalcentro + " Revisados:" + revisadascentro + " Anomalias:" +
                                                                       anomaliascentro;
                                            total += totalcentro;
                                            revisada += revisadascentro;
                                        }
                                        else
                                        {
                                            // A zone marked as loaded whose dataset is null sets
                                            // origen_no_cargado, which stops the totals from being
                                            // saved at the end.
                                            origen_no_cargado = true;
                                        }
                                    }
                                    else
                                    {//En el caso de que no este la revision descargada 
                                        try
                                        {
                                            string separador = @"l:";
                                            int ini = oZonaDetalle2.EstadoItem.IndexOf(separador);
                                            int fin = oZonaDetalle2.EstadoItem.IndexOf("Rev");
                                            //Guardo en una variable el valor
                                            string valor = oZonaDetalle2.EstadoItem.Substring(ini + 2, oZonaDetalle2.EstadoItem.ToString().Length - (oZonaDetalle2.EstadoItem.ToString().Length - fin + 6));
                                            //Sumo el total de equipos del sistema
                                            if (valor != "")
                                            {
                                                // The revised count is read from the same status
                                                // text as the total.
                                                int revisadosItem = LeerRevisados(oZonaDetalle2.EstadoItem);
                                                total += Convert.ToInt32(valor.Trim());
                                                //Sumo el total revisados de equipos del sistema
                                                revisada += revisadosItem;
                                            }

                                        }
                                        catch (Exception e)
                                        {
                                            Consola.WriteLine("No se pudo sumar el total de equipos del sistema:" + oZonaDetalle2.Sistema);
                                        }
                                    }

                                }
                                else
                                {

                                    // Installation and corrective modes count the corrective
                                    // action's equipment of this system in this zone, or use 0
                                    // without an action row. The status text becomes the bare
                                    // number.
                                    totalcentro = drAccionCorrectiva != null ? oAccionCorrectivaNE.GetCantEquipamientosTipoEquipamiento(drAccionCorrectiva.Field<int>("IdObjeto"), oZonaDetalle2.IdObjTipoEquipamientoSistema, oZonaDetalle2.IdObjZona, (iEsHeredable > 0)) : 0;
                                    oZonaDetalle2.EstadoItem = totalcentro.ToString();
                                    total += totalcentro;
                                }
                                // The key joins zone id, system id and display name, so a row is
                                // listed once per zone and system text. The dictionary spans all
                                // zones of the call.
                                String cont = oZonaAux.IdObjeto.ToString() + oZonaDetalle2.IdObjTipoEquipamientoSistema.ToString() + oZonaDetalle2.Sistema;
                                if (!dTipoEquipamientoAux.ContainsKey(cont))
                                {
                                    lzdUnicos.Add(oZonaDetalle2);
                                    dTipoEquipamientoAux.Add(cont, 1);
                                }
                            }
                        }
                        else if (oZonaDetalle2.IdObjTipoEquipamientoHijo != idObjTipoEquipHijo || idObjZona != oZonaDetalle2.IdObjZona)
                        {
                            if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
                            {
                                if (bContinuar)
                                {
                                    if (GestorArchivos.ArchivoDatRevision.Ds != null)
                                    {
                                        int idRevisionAux = 0;
                                        if (dIdRevisiones.ContainsKey(oZonaDetalle2.IdObjTipoEquipamientoHijo))
                                        {
                                            idRevisionAux = dIdRevisiones[oZonaDetalle2.IdObjTipoEquipamientoHijo];
                                        }
                                        else
                                        {
                                            // When the child type is not in the cached map, its
                                            // revision id is queried on its own. An id of 0 leaves
                                            // the row's text unchanged and adds nothing to the
                                            // sums.
                                            idRevisionAux = oRevisionNE.GetIdRevisionCentroPorIds(oZonaDetalle2.IdObjCentro, oZonaDetalle2.IdObjTipoEquipamientoHijo, oRevision.FechaPrevista.ToUniversalTime(), oZonaDetalle2.IdObjPeriodicidad, idObjZonaUsar, 0, oRevision.Codigo);
                                        }

                                        if (idRevisionAux != 0)
                                        {
                                            oResultadoRevisionNE.GetCantidadesEquipos(idRevisionAux,
                                                oZonaDetalle2.IdObjTipoEquipamientoHijo, ref totalcentro,
                                                ref revisadascentro, ref anomaliascentro, idObjZonaUsar, intConjuntoCantidades);
                                            oZonaDetalle2.EstadoItem = "Total: " + totalcentro + " Revisados:" +
                                                                       revisadascentro + " Anomalias:" +
                                                                       anomaliascentro;
                                            total += totalcentro;
                                            revisada += revisadascentro;
                                        }
                                    }
                                    else
                                    {
                                        origen_no_cargado = true;
                                    }
                                }
                                else
                                {
                                    // A non-heritable row in a zone without a local revision
                                    // blocks closing, then falls back to parsing the total and
                                    // revised counts from its existing status text, as in the
                                    // heritable case.
                                    bBloquearCierre = true;
                                    bContinuar = false;

                                    try
                                    {//En el caso de que no este la revision descargada 

                                        string separador = @"l:";
                                        int ini = oZonaDetalle2.EstadoItem.IndexOf(separador);
                                        int fin = oZonaDetalle2.EstadoItem.IndexOf("Rev");
                                        //Guardo en una variable el valor
                                        string valor = oZonaDetalle2.EstadoItem.Substring(ini + 2, oZonaDetalle2.EstadoItem.ToString().Length - (oZonaDetalle2.EstadoItem.ToString().Length - fin + 6));
                                        //Sumo el total de equipos del sistema
                                        if (valor != "")
                                        {
                                            int revisadosItem = LeerRevisados(oZonaDetalle2.EstadoItem);
                                            total += Convert.ToInt32(valor.Trim());
                                            //Sumo el total revisados de equipos del sistema
                                            revisada += revisadosItem;
                                        }

                                    }
                                    catch (Exception e)
                                    {
                                        Consola.WriteLine("No se pudo sumar el total de equipos del sistema:" + oZonaDetalle2.Sistema);
                                    }
                                }

                            }
                            else
                            {
                                totalcentro = drAccionCorrectiva != null ? oAccionCorrectivaNE.GetCantEquipamientosTipoEquipamiento(drAccionCorrectiva.Field<int>("IdObjeto"), oZonaDetalle2.IdObjTipoEquipamientoHijo, oZonaDetalle2.IdObjZona, (iEsHeredable > 0)) : 0;
                                oZonaDetalle2.EstadoItem = totalcentro.ToString();
                                total += totalcentro;
                                revisada += revisadascentro;
                            }
                            // The child name is appended before the key is built, so different
                            // children under one system become separate entries: system "S" with
                            // child "H" shows as "S - H".
                            oZonaDetalle2.Sistema += " - " + oZonaDetalle2.TipoEquipamientoHijo;
                            String cont = oZonaAux.IdObjeto.ToString() + oZonaDetalle2.IdObjTipoEquipamientoSistema.ToString() + oZonaDetalle2.Sistema;
                            if (!dTipoEquipamientoAux.ContainsKey(cont))
                            {
                                lzdUnicos.Add(oZonaDetalle2);
                                dTipoEquipamientoAux.Add(cont, 1);
                            }
                        }

                        // The state uses the counts from the latest count call. For example, 0
                        // revised with 0 anomalies gives "Sin Comenzar", 0 revised with 2
                        // anomalies gives "En Proceso", 12 of 12 gives "Completada" and 5 of 12
                        // gives "En Proceso".
                        if (bContinuar)
                        {
                            //Rellenar el estadoitem segun el estadoitemtipo que creamos nosotros internamente en el dalquery
                            if (revisadascentro == 0)
                            {
                                if (anomaliascentro == 0)
                                    oZonaDetalle2.TipoEstadoItem = "Sin Comenzar";
                                else
                                    oZonaDetalle2.TipoEstadoItem = "En Proceso";
                            }
                            else if (totalcentro == revisadascentro)
                            {
                                oZonaDetalle2.TipoEstadoItem = "Completada";
                            }
                            else
                            {
                                oZonaDetalle2.TipoEstadoItem = "En Proceso";
                            }
                        }
                        else// No habia datos que leer y es de conjunto
                        {
                            // With no local data and a group filter set, the row shows the
                            // group-specific status fields instead.
                            if (intConjunto != 0)
                            {
                                oZonaDetalle2.EstadoItem = oZonaDetalle2.EstadoItemConjunto;
                                oZonaDetalle2.TipoEstadoItem = oZonaDetalle2.TipoEstadoItemConjunto;
                            }
                        }


                        //Estos valores al finalizar son el ultimo tipo de equipamiento
                        idObjTipoEquipHijo = oZonaDetalle2.IdObjTipoEquipamientoHijo;//Este y el de abajo los cambio aqui para que me solo 
                                                                                     //me almacene el del sistema padre y no el del hijo
                        idObjTipoEquipSistema = oZonaDetalle2.IdObjTipoEquipamientoSistema;
                        // The trackers are updated after every row, skipped ones included, so the
                        // repeat check always compares a row with the one just before it.
                        idObjZona = oZonaDetalle2.IdObjZona;

                    }
                    //GrupoZona lo utilizo para almacenar los grupos el diccionario sire como copia de seguridad por si cambian de 
                    //zona mientras revisan la actividad sera mas rapido si mantenemos los datos almacenados en el diccionario
                    //En vez de pedir todo el rato a la base de datos
                    GrupoZona group = new GrupoZona();
                    // Each zone gets a group numbered in sorted order, holding only the rows kept
                    // after the repeat checks. Those rows are also appended to
                    // oListTodosItemsDetalle, whose size decides the auto-advance below.
                    group.ID = groupCount;
                    group.Cabecera = oRevision;
                    group.ListDetalle = lzdUnicos;
                    group.Zona = oZonaAux;
                    dictGroup.Add(groupCount, group);
                    oListTodosItemsDetalle.AddRange(lzdUnicos);
                    
                    groupCount++;//Incremento las zonas
                }
                // A recargada value of "0" skips saving. Otherwise, in normal mode, the totals are
                // stored on the revision and saved only when the total is not 0 and no source
                // dataset was missing.
                if (recargada != "0" && !_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
                {
                    if (total != 0 && !origen_no_cargado)
                    {
                        oRevision.TotalEquipos = total;
                        oRevision.TotalEquiposRevisados = revisada;

                        oRevisionPlanificadaNE.Guardar(ref oRevision,true);
                    }
                }
                // The total is kept in every mode, including when it was not saved.
                total_equipos_aux = total;

            }
            catch (Exception e)
            {
                // Errors are only reported. Execution continues past the catch, so the adapter is
                // still built from whatever lists and groups were filled before the failure.
                Consola.MostrarError(e.Message, e.TargetSite.Name + " en " + e.Source,"");
            }
            // The adapter gets the zone list, the groups and the final zones in the state this
            // call left them. The UI steps run on the UI thread because the list view can only be
            // changed there.
            oAdapter = new DetalleRevisionListViewAdapter(this, oListZonas, dictGroup, oRevision, oListZonasFinal, _bModoEquiposInstalacion, _bModoEquiposCorrectivo);

            RunOnUiThread(()  =>
             {
                 lstDetalleRevision.SetAdapter(oAdapter);

                 // In normal mode, when no zone produced a listed row, the activity moves on by
                 // itself: to the next zone, or to signature and closing when _bPasarAutomFirma is
                 // set.
                 if(oListTodosItemsDetalle.Count==0 && ! _bModoEquiposInstalacion && !_bModoEquiposCorrectivo){
                     if (!_bPasarAutomFirma)
                         PasarAutomaticamenteASiguienteZonaSinRevisiones();
                     else
                         PasarAutomaticamenteAFirmaYCerrado();
                 }
             });
            
        }
    }
}
