using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using BaseNegocio;
using Datos;
using Entidades;
using Negocio;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace aaaaaaaaaaaaaa
{
    partial class DetalleRevisionListViewAdapter : BaseExpandableListAdapter
    {
        /// <summary>
        /// intZona is 0 for no zone filter, -1 to reload every zone of the centre, or a single zone
        /// id. intConjunto 0 means no equipment group. idZonaActualizar limits the rebuild to one
        /// zone. pEstadoRevision keeps only rows whose TipoEstadoItem matches it, ignoring case; an
        /// empty string keeps all. Returns true when some zone's revision was not found on the
        /// device.
        /// </summary>
        public bool ActualizarLista(RevisionPlanificadaTecnico oRevision, int intZona = 0, int intConjunto = 0, bool pRefrescarDisenio = true, int idZonaActualizar = 0, int idSistemaActualizar = 0, string pEstadoRevision = "")
        {
            // Only set to true when a revision lookup fails. The catch also returns it, so an
            // exception before any failed lookup returns false, just as a normal run does.
            bool pError = false;

            try
            {
                // Paired with the StopClock call in finally, which runs even when the method
                // leaves through the catch.
                Negocio.Global.StopClock("Inicia ActualizarLista()");

                // Running sums of totals and revised counts across every system counted in this
                // call.
                int intResTotal = 0;
                int intResRev = 0;

                //#BIENES
                DataTable dtBienes = oZonaDetalleRevisionNE.GetDataTable();

                // Stored so the detail queries below, and other adapter members, filter by this
                // revision's Codigo.
                _revisionplanificada = oRevision;

                // The group entity is only fetched again when the group changes; passing 0 clears
                // it.
                if (intConjunto != idConjunto)
                {
                    if (intConjunto != 0)
                        _conjunto = oGrupoEquipamientoNE.GetByID(intConjunto.ToString());
                    else
                        _conjunto = null;
                }
                // Updated before the row loop because intIdGrupoEquipamiento is derived from
                // idConjunto further down.
                idConjunto = intConjunto;

                // Keyed by IdObjeto; a duplicate id makes Add throw, and the outer catch then ends
                // the method early.
                Dictionary<int, DataRow> dictEquipos = new Dictionary<int, DataRow>();
                foreach (DataRow row in oGrupoEquipamientoNE.GetDataTable().Rows)
                {
                    dictEquipos.Add((int)row["IdObjeto"], row);
                }

                // The header group carries the revision as Cabecera and has no zone or details. It
                // is stored under key 0 even though its ID is 1.
                GrupoZona oGroupFila1 = new GrupoZona();
                oGroupFila1.ID = 1;
                oGroupFila1.Cabecera = oRevision;
                oGroupFila1.ListDetalle = null;
                oGroupFila1.Zona = null;


                // _dictGroup is only cleared when filtering by zone or group. Otherwise earlier
                // groups remain and are overwritten key by key below.
                if (intZona != 0 || intConjunto != 0)
                {
                    _dictGroup.Clear();
                    _dictGroup.Add(0, oGroupFila1);
                }

                //Añadimos la zona a mostrar en el spinner
                List<Entidades.Zona> lstZonasCargarSpinner = new List<Entidades.Zona>();

                //Ahora comprobamos si existen equipos sin zona, y si es así, añadimos a la lista un objeto no zona;
                int intExisteEquiposZona = 0;

                // Checks whether equipment without a zone (EsZona=0) exists. Like the other
                // queries this one filters by the revision's Codigo.
                intExisteEquiposZona = oZonaDetalleRevisionNE.GetCount("CodigoRevision='" + oRevision.Codigo + "' AND IdObjGrupoEquipamiento = " + intConjunto + " AND EsZona=0 AND FechaPrevista='" + oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2() + "' AND IdObjCentro=" + oRevision.Centro.IdObjeto);

                if (intExisteEquiposZona > 0)
                {
                    //Existen revisiones sin zona, creamos la zona ficticia y la añadimos a la lista de zonas.
                    Entidades.Zona oZonaSinZona = new Entidades.Zona();
                    oZonaSinZona.IdObjeto = 0;
                    oZonaSinZona.Descripcion = oRevision.Centro.Descripcion;
                    oZonaSinZona.IdObjCentro = oRevision.Centro.IdObjeto;
                    oZonaSinZona.Tag = 0;
                    lstZonasCargarSpinner.Add(oZonaSinZona);
                }

                //Si va filtrado por zona, nos quedamos solo con la zona indicada
                if (intZona != 0)
                {
                    // A specific zone replaces the zone list with just that zone.
                    if (intZona != -1)
                    {
                        oListZonas = new List<Entidades.Zona>();

                        Entidades.Zona oZonaFiltrado = oZonaNE.GetByID(intZona.ToString());

                        oListZonas.Add(oZonaFiltrado);
                    }
                    else //Caso especial para mostrar todas las zonas en revisiones de Instalación
                    {
                        // With -1, every zone of the centre is reloaded, ordered by description.
                        oListZonas = oZonaNE.GetAll("IdObjCentro=" + oRevision.Centro.IdObjeto, "descripcion ASC");
                    }

                    filtrado_por_zona = true;
                }
                else
                {
                    // Unfiltered calls reuse oListZonas from an earlier call. It is only reloaded
                    // when the previous call was filtered, so it must already hold the centre's
                    // zones on the first unfiltered call.
                    if(filtrado_por_zona) //En caso de pasar de filtrado a no filtrado, tenemos que volver a buscar todas las zonas
                    {
                        oListZonas = oZonaNE.GetAll("IdObjCentro=" + oRevision.Centro.IdObjeto, "descripcion ASC");
                    }
                    filtrado_por_zona = false;
                }

                // Each candidate zone is kept only if it has EsZona=1 rows for this revision, date
                // and centre. Equipment modes keep every zone.
                foreach (Entidades.Zona oZona in oListZonas)
                {
                    //comprobamos si hay equipos  en la zona.
                    int intExisteZona = 0;

                    // With intConjunto 0 this counts rows whose IdObjGrupoEquipamiento is 0.
                    intExisteZona = oZonaDetalleRevisionNE.GetCount("CodigoRevision='" + oRevision.Codigo + "' AND IdObjGrupoEquipamiento=" + intConjunto + " AND EsZona=1 AND FechaPrevista='" + oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2() + "' AND IdObjCentro=" + oRevision.Centro.IdObjeto + " AND IdObjZona=" + oZona.IdObjeto);

                    //Si estamos en el detalle de una revisión de grupo de equipamientos y no existe a Zona para ese grupo, buscamos la zona sin grupo equipamiento.
                    if (intConjunto == 0 && intExisteZona == 0)
                    {
                        // Fallback that drops the group condition, so zone rows belonging to any
                        // equipment group also count when no group is selected.
                        intExisteZona = oZonaDetalleRevisionNE.GetCount("CodigoRevision='" + oRevision.Codigo + "' AND EsZona=1 AND FechaPrevista='" + oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2() + "' AND IdObjCentro=" + oRevision.Centro.IdObjeto + " AND IdObjZona=" + oZona.IdObjeto);

                    }
                    
                    // Tag 1 is later used as the EsZona value when the zone's detail rows are
                    // queried.
                    if (intExisteZona > 0 || _bModoEquiposInstalacion || _bModoEquiposCorrectivo) //INSERTADO _bModoEquiposInstalacion para que nos salgan los sistemas no revisados en una revisión de instalación
                    {
                        oZona.Tag = 1;
                        lstZonasCargarSpinner.Add(oZona);
                    }
                        
                }
                // Zone search finished; the Tag 2 pass and the row loop follow.
                Global.StopClock("Fin Buscar Zonas");

                //Añadimos a la lista de zonas la opción "Todas las zonas", siempre y cuando no sea en modo Equipos Instalación o Equipos correctivos
                if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
                {
                    Entidades.Zona oZonaTodas = new Zona();
                    int intConteoZonas = 0;

                    // Zones that have EsZona=2 rows get Tag 2 and are added unless already in the
                    // list. A zone added above with Tag 1 is the same instance, so Contains finds
                    // it and it keeps Tag 1.
                    if (oListZonas.Count >= 1)
                    {
                        foreach (Entidades.Zona oZona in oListZonas)
                        {
                            // With a group selected the EsZona=2 count is limited to that group;
                            // without one, any group counts.
                            bool blnConteo = true;
                            if (intConjunto != 0)
                            {
                                if (oZonaDetalleRevisionNE.GetCount("CodigoRevision='" + oRevision.Codigo + "' AND IdObjGrupoEquipamiento="+ intConjunto + " AND EsZona=2 AND FechaPrevista='" + oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2() + "' AND IdObjCentro=" + oRevision.Centro.IdObjeto + " AND IdObjZona=" + oZona.IdObjeto) == 0)
                                    blnConteo = false;
                            }
                            else
                            {
                                if (oZonaDetalleRevisionNE.GetCount("CodigoRevision='" + oRevision.Codigo + "' AND EsZona=2 AND FechaPrevista='" + oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2() + "' AND IdObjCentro=" + oRevision.Centro.IdObjeto + " AND IdObjZona=" + oZona.IdObjeto) == 0)
                                    blnConteo = false;
                            }

                            if (blnConteo)
                            {
                                // oZonaTodas points at the element of oListZonas itself, so
                                // setting Tag changes that shared object and the value persists
                                // into later calls that reuse oListZonas.
                                oZonaTodas = oZona;

                                if (!lstZonasCargarSpinner.Contains(oZonaTodas))
                                {
                                    oZonaTodas.Tag = 2;
                                    lstZonasCargarSpinner.Add(oZonaTodas);
                                }
                            }

                            intConteoZonas++;
                        }
                    }
                }

                //----------Datos de cada Nodo
                //Este bucle cargará todos los GrupoZona

                int intContador = 1;
                // The previous row's system, child type and zone. Only the first row of each run
                // with the same key is counted and listed.
                int intIdTipoGrupoEquipamientoAnterior = 0;
                int intIdTipoEquipamientoAnterior = 0;
                int intZonaAnterior = 0;
                // Filled by reference from the count queries and kept across rows and zones. When
                // a row skips the query, the state logic further down sees the values left by the
                // last query.
                int intTotales = 0;
                int intRevisados = 0;
                int intAnomalias = 0;
                // Set per zone from the revision lookup. It also stays false for the whole call in
                // the equipment modes, where that lookup is skipped.
                bool blnExisteRevision = false;
                int intIdGrupoEquipamiento = 0;
                // Starts empty on every call, so the first zone that has a revision always loads
                // its file.
                string intIdArchivoActual = "";
                // Becomes true as soon as any item has at least one revised piece of equipment. It
                // gates saving the revision header at the end.
                bool _haycompletados = false;
                bool _hemosactualizado = false;

                // Dedup set built from zone id, system id and system name, shared by every zone in
                // this call.
                Dictionary<string, int> _auxiliar = new Dictionary<string, int>();
                string _id = "";

                //Ordenamos las zonas para que aparezcan en orden alfabético en el spinner de zonas.
                lstZonasCargarSpinner = lstZonasCargarSpinner.AsEnumerable().OrderBy((Zona z) => { return z.Descripcion; }).ToList();
                
                // One pass per zone builds that zone's filtered row list, lstZonaDetalleRevision2.
                foreach (Entidades.Zona oZona in lstZonasCargarSpinner)
                {
                    // With idZonaActualizar 0 every zone is processed; otherwise only the matching
                    // zone is, and the counter advances for it alone.
                    if (idZonaActualizar == 0 || oZona.IdObjeto == idZonaActualizar)
                    {
                        List<ZonaDetalleRevision> lstZonaDetalleRevision = new List<ZonaDetalleRevision>();
                        List<ZonaDetalleRevision> lstZonaDetalleRevision2 = new List<ZonaDetalleRevision>();

                        // Tag 2 zones load no rows. They still get a group, with an empty detail
                        // list.
                        if ((int)oZona.Tag != 2) //Si no es todas las zonas
                        {

                            if (intConjunto == 0)
                            {
                                // EsZona is matched against the zone's Tag (0, 1), and rows are
                                // ordered by system and then child type so that equal keys sit
                                // next to each other.
                                lstZonaDetalleRevision = oZonaDetalleRevisionNE.GetAll("CodigoRevision='" + _revisionplanificada.Codigo + "' AND IdObjCentro=" + oRevision.Centro.IdObjeto + " AND EsZona=" + oZona.Tag + " AND FechaPrevista='" + oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2() + "' AND IdObjZona=" + oZona.IdObjeto, "IdObjTipoEquipamientoSistema ASC, IdObjTipoEquipamientoHijo ASC");
                            }
                            else
                            {
                                lstZonaDetalleRevision = oZonaDetalleRevisionNE.GetAll("CodigoRevision='" + _revisionplanificada.Codigo + "' AND IdObjCentro=" + oRevision.Centro.IdObjeto + " AND IdObjGrupoEquipamiento=" + intConjunto + " AND EsZona=" + oZona.Tag + " AND FechaPrevista='" + oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2() + "' AND IdObjZona=" + oZona.IdObjeto, "IdObjTipoEquipamientoSistema ASC, IdObjTipoEquipamientoHijo ASC");
                            }
                        }

                        // Rows are reordered by the system type's "Nombre Descripcion". The join
                        // is inner, so rows whose system type is missing from dtTiposEquip are
                        // dropped. If the query throws, the assignment never happens and the
                        // earlier order stays.
                        try
                        {
                            DataTable dtTiposEquip = oTipoEquipamientoNE.GetDataTable();
                            lstZonaDetalleRevision = (from d in lstZonaDetalleRevision
                                                      join te in dtTiposEquip.AsEnumerable()
                                                      on d.IdObjTipoEquipamientoSistema equals te.Field<int>("IdObjeto")
                                                      select new { d, te } into a
                                                      orderby (a.te.Field<string>("Nombre") + " " + a.te.Field<string>("Descripcion"))
                                                      select a.d
                                                     ).ToList<ZonaDetalleRevision>();
                        }
                        catch (Exception)
                        {
                            //Excepción al intentar ordenar por el nombre de los sistemas
                        }

                        // Maps child equipment type ids to revision ids, so most child rows avoid
                        // a per-row lookup query.
                        Dictionary<int, int> dictAsoc = new Dictionary<int, int>();


                        // Only the zone's first row is used to find the revision and its file, so
                        // every row of the zone is treated as sharing its centre and periodicity.
                        if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo && lstZonaDetalleRevision.Count > 0) //Hemos metido lo de _bModoEquiposInstalacion dentro de la condición if ya que no cargaba bien los archivos al abrir los equipos del modo instalación
                        {
                            //Guardamos el archivo del item.
                            ZonaDetalleRevision oZona1 = lstZonaDetalleRevision[0];
                            int idZona = 0;
                            // Rows with EsZona 0 look up the revision under zone 0.
                            if (oZona1.EsZona == 0)
                            {
                                idZona = 0;
                            }
                            else
                            {
                                idZona = oZona1.IdObjZona;
                            }
                            // Checks that this revision exists for the centre, date, periodicity,
                            // zone and code before any counts are read from it.
                            if (oRevisionNE.ExisteRevision(oZona1.IdObjCentro, oRevision.FechaPrevista.ToUniversalTime(), oZona1.IdObjPeriodicidad, idZona, oRevision.Codigo))
                            {
                                //Mostraremos normalmente las revisiones.
                                blnExisteRevision = true;

                                //En caso de que exista la revisión, cargaremos o creamos el archivo de cambios correspondiente a esa revisión.
                                string strIdArchivo = GestorArchivos.GetIDArchivoRevision(oZona1.IdObjCentro, oRevision.Periodicidad.IdObjeto, oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2(), oZona1.IdObjZona, oRevision.Codigo);
                                // The file is only switched when it differs from the one loaded
                                // for the previous zone.
                                if (strIdArchivo != intIdArchivoActual)
                                {
                                    // Cleared first so no dataset from another zone stays attached
                                    // if the load below does not set one.
                                    GestorArchivos.ArchivoDatRevision.Ds = null;

                                    //Si está dentro de la carpeta de actualizacion, cogemos el archivo dat y sobreescribimos.
                                    if (GestorArchivos.dicArchivosRevision.ContainsKey(strIdArchivo))
                                    {
                                        // A dataset already held in dicArchivosRevision is used,
                                        // and then that file's pending changes are applied on top.
                                        GestorArchivos.ArchivoDatRevision.Ds = GestorArchivos.dicArchivosRevision[strIdArchivo];

                                        GestorArchivos.CargarArchivoCambiosRevision(strIdArchivo, false, "", false);

                                        intIdArchivoActual = strIdArchivo;
                                    }
                                    else
                                    {
                                        // Otherwise the revision data is opened directly for the
                                        // centre, periodicity, date, zone and code.
                                        DataProvider.Open(oZona1.IdObjCentro, oZona1.IdObjPeriodicidad, oRevision.FechaPrevista.ToUniversalTime(), idZona, oRevision.Codigo);
                                        intIdArchivoActual = strIdArchivo;
                                    }
                                }

                                //Creamos el diccionario que almacene las ids de las revisiones a las que pone el operario Y SUS SISTEMAS para llamar a la operación que hace el propio proceso de cierre comunicado.
                                if (!dictAsoc.Any())
                                {
                                    // Filled once per zone, right after the revision is confirmed.
                                    dictAsoc = oRevisionNE.GetIdRevisionesPorCodigoRevision(_revisionplanificada.Codigo, idZona);

                                }
                            }
                            else
                            {
                                // With no revision on the device, counts are skipped for this
                                // zone, and pError tells the caller so it can load files later.
                                blnExisteRevision = false;
                                pError = true;
                            }
                        }

                        // Each row is stamped, then counted and filtered, and finally given a
                        // state.
                        foreach (ZonaDetalleRevision oZonaDetalleRevision in lstZonaDetalleRevision)
                        {
                            //Fecha con formato dd/mm/yy
                            oZonaDetalleRevision.FechaPrevista = oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2();
                            // Links each row to the planned revision shown by this adapter.
                            oZonaDetalleRevision.IdRevisionPlanificada = oRevision.IdObjeto;

                            //Reemplazamos el nombre genérico del Sistema por el concepto al que va dirigido
                            if (_bModoEquiposCorrectivo && oAccionCorrectiva != null)
                            {
                                // In corrective mode with an action set, a work type whose Sistema
                                // is 0 replaces the row's system name with that work type's
                                // description.
                                if (oTipoEquipamientoTrabajo.Sistema == 0)
                                {
                                    oZonaDetalleRevision.Sistema = oTipoEquipamientoTrabajo.Descripcion;
                                }
                            }

                            // Zone id used by the count queries; rows with EsZona 0 count under
                            // zone 0.
                            int intidzona = 0;
                            if (oZonaDetalleRevision.EsZona == 0)
                            {
                                intidzona = 0;
                            }
                            else
                            {
                                intidzona = oZonaDetalleRevision.IdObjZona;
                            }

                            // When no group is selected, the counts are not restricted by
                            // equipment group.
                            if (idConjunto == 0)
                                intIdGrupoEquipamiento = 0;
                            else
                                intIdGrupoEquipamiento = oZonaDetalleRevision.IdObjGrupoEquipamiento;
                            //--------RESULTADO DE REVISION DEL EQUIPO DEL NODO.------

                            double _aux = oTipoEquipamientoNE.EsHeredable(oZonaDetalleRevision.IdObjTipoEquipamientoSistema);
                            // A positive EsHeredable value lists one row per system; otherwise one
                            // row per child equipment type.
                            if (_aux > 0)
                            {
                                // Only the first row of a run with the same system and zone is
                                // counted, which relies on the sort keeping those rows adjacent.
                                if (oZonaDetalleRevision.IdObjTipoEquipamientoSistema != intIdTipoGrupoEquipamientoAnterior || oZonaDetalleRevision.IdObjZona != intZonaAnterior)
                                {
                                    //Obtengo los resultados de todos los equipos del sistema del zonadetalle en base al idRevPlan, centro,periodicidad.
                                    //Todos ellos respecto a la fecha del servidor del objeto actual

                                    if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
                                    {
                                        //Si el item actual tenía revisiones, entonces la tenemos en cuenta
                                        if (blnExisteRevision)
                                        {
                                            //Comprobamos que no se busque información innecesaria
                                            if ((idZonaActualizar == 0 && idSistemaActualizar == 0) || oZonaDetalleRevision.IdObjZona == idZonaActualizar)
                                            {
                                                // Fills intTotales, intRevisados and intAnomalias
                                                // for the whole system in this zone and group.
                                                oResultadoRevisionNE.GetCantidadesEquiposSistema(oRevision.FechaPrevista.ToUniversalTime(), oZonaDetalleRevision.IdObjCentro, oZonaDetalleRevision.IdObjPeriodicidad, oZonaDetalleRevision.IdObjTipoEquipamientoSistema, ref intTotales, ref intRevisados, ref intAnomalias, intidzona, intConjunto, oRevision.Codigo);

                                                // For example 10 total, 4 revised and 1 anomaly
                                                // gives "Total: 10 Revisados:4 Anomalias:1".
                                                oZonaDetalleRevision.EstadoItem = "Total: " + intTotales + " Revisados:" + intRevisados + " Anomalias:" + intAnomalias;

                                                // Adds this system's counts to the call's running
                                                // sums.
                                                intResTotal += intTotales;
                                                intResRev += intRevisados;

                                                //Cargamos los EstadoItem y TipoEstadoItem al dataTable Bienes
                                                try
                                                {
                                                    // Rows.Find needs dtBienes to have a primary key. A
                                                    // missing row gives null, and the
                                                    // NullReferenceException is swallowed by the
                                                    // surrounding catch. The TipoEstadoItem written here
                                                    // is the row's state before this pass; the fresh
                                                    // state is stored in dtBienes further down.
                                                    DataRow oRowByPK = dtBienes.Rows.Find(oZonaDetalleRevision.IdObjeto);
                                                    oRowByPK.SetField<string>("EstadoItem", oZonaDetalleRevision.EstadoItem);
                                                    oRowByPK.SetField<string>("TipoEstadoItem", oZonaDetalleRevision.TipoEstadoItem);

                                                    //Cargo los EstadoItem y TipoEstadoItem a los hijos
                                                    List<ZonaDetalleRevision> lstZonaDetalleRevisionBienes = oZonaDetalleRevisionNE.GetAll("CodigoRevision='" + _revisionplanificada.Codigo + "'  AND IdObjTipoEquipamientoSistema =" + oZonaDetalleRevision.IdObjTipoEquipamientoSistema + "  AND IdObjCentro=" + oRevision.Centro.IdObjeto + " AND EsZona=" + oZona.Tag + " AND FechaPrevista='" + oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2() + "' AND IdObjZona=" + oZona.IdObjeto, "IdObjTipoEquipamientoSistema ASC, IdObjTipoEquipamientoHijo ASC");
                                                    // The child rows of the same system in this zone get
                                                    // the parent's strings in dtBienes.
                                                    foreach (ZonaDetalleRevision oZonaDetalleRevisionItem in lstZonaDetalleRevisionBienes)
                                                    {
                                                        DataRow oRowByPKHijos = dtBienes.Rows.Find(oZonaDetalleRevisionItem.IdObjeto);
                                                        oRowByPKHijos.SetField<string>("EstadoItem", oZonaDetalleRevision.EstadoItem);
                                                        oRowByPKHijos.SetField<string>("TipoEstadoItem", oZonaDetalleRevision.TipoEstadoItem);
                                                    }
                                                }
                                                catch (Exception e)
                                                {

                                                }

                                                // Remove followed by Add replaces the cached text,
                                                // and Remove does nothing when the key is absent.
                                                dictEstadoItemZona.Remove(oZonaDetalleRevision.IdObjeto);
                                                dictEstadoItemZona.Add(oZonaDetalleRevision.IdObjeto, oZonaDetalleRevision.EstadoItem);
                                            }
                                            else
                                            {
                                                // When another zone is being updated, this row takes
                                                // its cached text and state. dictTipoEstadoItemZona
                                                // must then hold the same key, or the lookup throws
                                                // into the outer catch.
                                                if (dictEstadoItemZona.ContainsKey(oZonaDetalleRevision.IdObjeto))
                                                {
                                                    oZonaDetalleRevision.EstadoItem = dictEstadoItemZona[oZonaDetalleRevision.IdObjeto];
                                                    oZonaDetalleRevision.TipoEstadoItem = dictTipoEstadoItemZona[oZonaDetalleRevision.IdObjeto];
                                                }
                                            }
                                        }
                                    }
                                    else //Si la revisión es de tipo modo equipos
                                    {
                                        // In the equipment modes EstadoItem is only a count from
                                        // the corrective-action data. The last argument is always
                                        // true in this branch.
                                        int intResultadosRevision = oAccionCorrectivaNE.GetCantEquipamientosTipoEquipamiento(_revisionplanificada.IdObjeto, oZonaDetalleRevision.IdObjTipoEquipamientoSistema, oZonaDetalleRevision.IdObjZona, _aux > 0);

                                        //Carga del tipoEstadoItem de una revisión de equipos.
                                        oZonaDetalleRevision.EstadoItem = intResultadosRevision.ToString();

                                        // The state is restored from the cache only when the text
                                        // cache has this row's key.
                                        if (dictEstadoItemZona.ContainsKey(oZonaDetalleRevision.IdObjeto))
                                        {
                                            oZonaDetalleRevision.TipoEstadoItem = dictTipoEstadoItemZona[oZonaDetalleRevision.IdObjeto];
                                        }
                                    }

                                    // The filter compares the state the row came with, or the one
                                    // restored from the cache. The state worked out later in this
                                    // iteration is not used here.
                                    if (pEstadoRevision == "" || pEstadoRevision.ToLower() == oZonaDetalleRevision.TipoEstadoItem.ToLower())
                                    {
                                        // For example zone 12, system 3 and name "Extintores" give
                                        // the key "123Extintores"; a row with an existing key is
                                        // left out.
                                        if (!_auxiliar.ContainsKey(oZona.IdObjeto.ToString() + oZonaDetalleRevision.IdObjTipoEquipamientoSistema.ToString() + oZonaDetalleRevision.Sistema))
                                        {
                                            lstZonaDetalleRevision2.Add(oZonaDetalleRevision);
                                            _auxiliar.Add(oZona.IdObjeto.ToString() + oZonaDetalleRevision.IdObjTipoEquipamientoSistema.ToString() + oZonaDetalleRevision.Sistema,1);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //Si el item actual tenía revisiones, entonces las tenemos en cuenta
                                if (oZonaDetalleRevision.IdObjTipoEquipamientoHijo != intIdTipoEquipamientoAnterior || oZonaDetalleRevision.IdObjZona != intZonaAnterior)
                                {
                                    // Outside the equipment modes, child rows are counted against
                                    // the revision of their own child type.
                                    if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
                                    {
                                        if (blnExisteRevision)
                                        {
                                            if ((idZonaActualizar == 0 && idSistemaActualizar == 0) || oZonaDetalleRevision.IdObjZona == idZonaActualizar)
                                            {
                                                //Cargar el IdRevisionCentro si el sistema pertenece a la zona seleccionada
                                                int intRevisionCentroPdaIdRevision = 0;
                                                // The map from the revision covers most child types;
                                                // others fall back to a lookup query.
                                                if (dictAsoc.ContainsKey(oZonaDetalleRevision.IdObjTipoEquipamientoHijo))
                                                    intRevisionCentroPdaIdRevision = dictAsoc[oZonaDetalleRevision.IdObjTipoEquipamientoHijo];
                                                else
                                                    intRevisionCentroPdaIdRevision = oRevisionNE.GetIdRevisionCentroPorIds(oZonaDetalleRevision.IdObjCentro, oZonaDetalleRevision.IdObjTipoEquipamientoHijo, oRevision.FechaPrevista.ToUniversalTime(), oZonaDetalleRevision.IdObjPeriodicidad, intidzona, 0, oRevision.Codigo);

                                                // A result of 0 means no revision was found, and the
                                                // row keeps whatever EstadoItem it already had.
                                                if (intRevisionCentroPdaIdRevision != 0)
                                                {
                                                    // Counts only the equipment of this child type
                                                    // within the zone and, when a group is selected,
                                                    // that group.
                                                    oResultadoRevisionNE.GetCantidadesEquipos(intRevisionCentroPdaIdRevision, oZonaDetalleRevision.IdObjTipoEquipamientoHijo, ref intTotales, ref intRevisados, ref intAnomalias, intidzona, intIdGrupoEquipamiento);

                                                    // Same text format as the system-level count.
                                                    oZonaDetalleRevision.EstadoItem = "Total: " + intTotales + " Revisados:" + intRevisados + " Anomalias:" + intAnomalias;

                                                    // Adds this child type's counts to the running sums.
                                                    intResTotal += intTotales;
                                                    intResRev += intRevisados;

                                                    //Cargamos los EstadoItem y TipoEstadoItem al dataTable Bienes
                                                    try
                                                    {
                                                        // Same lookup as above, but child rows have no
                                                        // further dependent rows to update.
                                                        DataRow oRowByPK = dtBienes.Rows.Find(oZonaDetalleRevision.IdObjeto);
                                                        oRowByPK.SetField<string>("EstadoItem", oZonaDetalleRevision.EstadoItem);
                                                        oRowByPK.SetField<string>("TipoEstadoItem", oZonaDetalleRevision.TipoEstadoItem);
                                                    }
                                                    catch (Exception e)
                                                    {

                                                    }

                                                    // Replaces the cached text for this row.
                                                    dictEstadoItemZona.Remove(oZonaDetalleRevision.IdObjeto);
                                                    dictEstadoItemZona.Add(oZonaDetalleRevision.IdObjeto, oZonaDetalleRevision.EstadoItem);
                                                }
                                            }
                                            else
                                            {
                                                // Rows of other zones take their cached text and
                                                // state during a single-zone update.
                                                if (dictEstadoItemZona.ContainsKey(oZonaDetalleRevision.IdObjeto))
                                                {
                                                    oZonaDetalleRevision.EstadoItem = dictEstadoItemZona[oZonaDetalleRevision.IdObjeto];
                                                    oZonaDetalleRevision.TipoEstadoItem = dictTipoEstadoItemZona[oZonaDetalleRevision.IdObjeto];
                                                }
                                            }

                                        }
                                        else
                                        {
                                            //Activamos este flag para que en la pantalla padre, realice el bind de archivos posteriormente. Esto es necesario por si después de
                                            //hacer varios cambios, hace luego databind y no tiene cargado ningún archivo al ser el proceso de lectura asíncrona.
                                            blnExisteRevision = false;
                                            //luego empezara el proceso de lectura asincrona
                                            pError = true;
                                        }
                                    }
                                    else
                                    {
                                        // Equipment modes count by child type; the last argument
                                        // is false in this branch.
                                        int intResultadosRevision = oAccionCorrectivaNE.GetCantEquipamientosTipoEquipamiento(_revisionplanificada.IdObjeto, oZonaDetalleRevision.IdObjTipoEquipamientoHijo, oZonaDetalleRevision.IdObjZona, _aux > 0);
                                        //Carga del tipoEstadoItem de una revisión de equipos.
                                        oZonaDetalleRevision.EstadoItem = intResultadosRevision.ToString();

                                        // The state comes from the cache only when the text cache
                                        // already has this row.
                                        if (dictEstadoItemZona.ContainsKey(oZonaDetalleRevision.IdObjeto))
                                        {
                                            oZonaDetalleRevision.TipoEstadoItem = dictTipoEstadoItemZona[oZonaDetalleRevision.IdObjeto];
                                        }
                                    }


                                    // Same state filter as for systems, again using the state from
                                    // before this pass.
                                    if (pEstadoRevision == "" || pEstadoRevision.ToLower() == oZonaDetalleRevision.TipoEstadoItem.ToLower())
                                    {
                                        // The name is changed on the row itself, for example
                                        // "Extintores - CO2", so the dedup key below sets each
                                        // child type apart.
                                        oZonaDetalleRevision.Sistema = oZonaDetalleRevision.Sistema + " - " + oZonaDetalleRevision.TipoEquipamientoHijo;

                                        if (!_auxiliar.ContainsKey(oZona.IdObjeto.ToString() + oZonaDetalleRevision.IdObjTipoEquipamientoSistema.ToString() + oZonaDetalleRevision.Sistema))
                                        {
                                            lstZonaDetalleRevision2.Add(oZonaDetalleRevision);
                                            _auxiliar.Add(oZona.IdObjeto.ToString() + oZonaDetalleRevision.IdObjTipoEquipamientoSistema.ToString() + oZonaDetalleRevision.Sistema,1);
                                        }
                                    }
                                }
                            }

                            // The state is only worked out when the revision was found and this
                            // row belongs to the refresh scope.
                            if (blnExisteRevision)
                            {
                                if ((idZonaActualizar == 0 && idSistemaActualizar == 0) || oZonaDetalleRevision.IdObjZona == idZonaActualizar)
                                {
                                    //Establecemos el estado
                                    if (intRevisados == 0)
                                    {
                                        if (intAnomalias == 0)
                                        {
                                            oZonaDetalleRevision.TipoEstadoItem = "Sin Comenzar";
                                        }
                                        else
                                        {
                                            oZonaDetalleRevision.TipoEstadoItem = "En Proceso";
                                        }
                                    }
                                    else if (intTotales == intRevisados)
                                    {
                                        oZonaDetalleRevision.TipoEstadoItem = "Completada";
                                        // Any revised equipment counts here, so the header is
                                        // saved even when nothing is fully complete.
                                        _haycompletados = true;
                                    }
                                    else
                                    {
                                        oZonaDetalleRevision.TipoEstadoItem = "En Proceso";
                                        _haycompletados = true;
                                    }

                                    //Esto lo utilizamos para cuando se pinte en la zonaDetalle.
                                    dictTipoEstadoItemZona.Remove(oZonaDetalleRevision.IdObjeto);
                                    dictTipoEstadoItemZona.Add(oZonaDetalleRevision.IdObjeto, oZonaDetalleRevision.TipoEstadoItem);
                                    //dtBienes
                                    DataRow oRowByPK = dtBienes.Rows.Find(oZonaDetalleRevision.IdObjeto);
                                    // This write is outside any inner try, so a row missing from
                                    // dtBienes throws into the outer catch and ends the method.
                                    oRowByPK.SetField<string>("TipoEstadoItem", oZonaDetalleRevision.TipoEstadoItem);
                                }
                            }
                            else
                            {
                                // With no revision on the device, rows of a selected group show
                                // the values stored with the group.
                                if (intConjunto != 0)
                                {
                                    oZonaDetalleRevision.EstadoItem = oZonaDetalleRevision.EstadoItemConjunto;

                                    //Cargamos los EstadoItem y TipoEstadoItem al dataTable Bienes
                                    try
                                    {
                                        // This runs before TipoEstadoItemConjunto is copied below,
                                        // so dtBienes receives the row's previous TipoEstadoItem.
                                        DataRow oRowByPK = dtBienes.Rows.Find(oZonaDetalleRevision.IdObjeto);
                                        oRowByPK.SetField<string>("EstadoItem", oZonaDetalleRevision.EstadoItem);
                                        oRowByPK.SetField<string>("TipoEstadoItem", oZonaDetalleRevision.TipoEstadoItem);
                                    }
                                    catch (Exception e)
                                    {

                                    }

                                    oZonaDetalleRevision.TipoEstadoItem = oZonaDetalleRevision.TipoEstadoItemConjunto;
                                }
                            }
                            // Recorded after every row, including skipped ones, so the run check
                            // compares each row with the one just before it.
                            intIdTipoEquipamientoAnterior = oZonaDetalleRevision.IdObjTipoEquipamientoHijo;
                            intIdTipoGrupoEquipamientoAnterior = oZonaDetalleRevision.IdObjTipoEquipamientoSistema;
                            intZonaAnterior = oZonaDetalleRevision.IdObjZona;

                        }

                        //Solo cargamos aquellas zonas que tengan registros
                        //Añadimos las zonas que cuyos datos coinciden con el filtro de sistema y estado
                        if (lstZonaDetalleRevision2.Count > 0 || (int)oZona.Tag == 2)
                        {
                            // A single-zone update without a zone filter or group changes the
                            // existing group in place instead of rebuilding it.
                            if (!filtrado_por_zona && intConjunto == 0 && idZonaActualizar != 0)
                            {
                                foreach (KeyValuePair<int, GrupoZona> keyValuePair in _dictGroup)
                                {
                                    GrupoZona aux = keyValuePair.Value;
                                    Entidades.Zona z = aux.Zona;

                                    // Matches the group whose zone is both the target zone and the
                                    // zone being processed.
                                    if (z != null && z.IdObjeto == idZonaActualizar && z.IdObjeto == oZona.IdObjeto)
                                    {
                                        // Only the detail list is replaced; the group keeps its ID
                                        // and key, and GrupoExpandir is set to that group's ID.
                                        aux.ListDetalle = lstZonaDetalleRevision2;
                                        GrupoExpandir = aux.ID;
                                        _hemosactualizado = true;

                                        //Solo mostramos el cuadro del nuevo grupoZona que queremos actualizar, el resto no.
                                        ActualizarGrupoZona(idZonaActualizar, aux.ListDetalle.Count);
                                    }
                                }
                            }
                            else
                            {
                                // Groups are keyed by intContador starting at 1, so key 0 stays
                                // the header.
                                GrupoZona oGroupZona = new GrupoZona();

                                oGroupZona.ID = intContador;
                                oGroupZona.Cabecera = oRevision;
                                oGroupZona.ListDetalle = lstZonaDetalleRevision2;
                                oGroupZona.Zona = oZona;

                                // The equipment group is only attached to groups that have rows,
                                // not to empty Tag 2 zones.
                                if (lstZonaDetalleRevision2.Count > 0)
                                {
                                    oGroupZona.GrupoEquipamiento = _conjunto;
                                }

                                try
                                {
                                    // Remove then Add overwrites any group left at this key by an
                                    // earlier call. Higher keys from earlier calls stay unless the
                                    // dictionary was cleared.
                                    _dictGroup.Remove(intContador);
                                    _dictGroup.Add(intContador, oGroupZona);
                                }
                                catch (Exception e)
                                {

                                }
                            }
                            // Advances for every zone that got or updated a group, including
                            // in-place updates.
                            intContador++;
                        }
                    }
                }

                // The target zone had no group to update, so an empty group is added after the
                // highest existing key, unless one for that zone already exists.
                if (idZonaActualizar != 0 && !_hemosactualizado)
                {
                    int maxGrupoZona = GetMaxIndiceGrupoZona() + 1;
                    if (!_dictGroup.ContainsKey(maxGrupoZona))
                    {
                        Entidades.Zona oZona = oZonaNE.GetByID(idZonaActualizar.ToString());
                        GrupoZona oGroupZona = new GrupoZona();

                        // ID takes the running counter, while the dictionary key is maxGrupoZona.
                        oGroupZona.ID = intContador;
                        oGroupZona.Cabecera = oRevision;
                        oGroupZona.ListDetalle = new List<ZonaDetalleRevision>();
                        oGroupZona.Zona = oZona;

                        bool bEncontrado = false;

                        // Looks for any group already showing this zone, compared by zone id.
                        foreach (GrupoZona oGrupo in _dictGroup.Values)
                        {
                            if (oGrupo.Zona != null && oGrupo.Zona.IdObjeto == oZona.IdObjeto)
                            {
                                bEncontrado = true;
                                break;
                            }
                        }
                        if (!bEncontrado)
                        {
                            _dictGroup.Remove(maxGrupoZona);
                            _dictGroup.Add(maxGrupoZona, oGroupZona);
                        }
                    }
                }


                //Comprobar totales
                if (_haycompletados && !_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
                {
                    // Progress is marked as started whenever any item had revised equipment.
                    oRevision.EstadoAvance = 1;
                    //buscamos los totales de revisados del subequipo i modificamos la cabecera para guardar los cambios y cuando se secronize entre todos los dispositivos o app,
                    //se modifique en el proceso de cierre.sincronizacion.

                    int resRevCambioTotal = 0;
                    int resTotalCambioTotal = 0;
                    foreach (Entidades.Zona oZonaSpinner in lstZonasCargarSpinner)
                    {
                        int totalResZona = 0;
                        int revisadosResZona = 0;

                        // The argument order places totals into resRevCambioTotal and checked
                        // counts into resTotalCambioTotal. The saved value is therefore the
                        // checked count. Each zone is counted on its own file, opened first; a
                        // zone the device has no file of has nothing revised on it.
                        if (!oRevisionNE.ExisteRevision(oRevision.IdObjCentro, oRevision.FechaPrevista.ToUniversalTime(), oRevision.IdObjPeriodicidad, oZonaSpinner.IdObjeto, oRevision.Codigo))
                            continue;
                        // Loads this zone's revision dataset so that GetCantEquipos reads the
                        // right file. After the loop, the last zone's dataset is the one still
                        // loaded.
                        Global.CargarDataSetRevision(oRevision, oZonaSpinner);
                        // The 0 argument is passed along with the zone id.
                        GetCantEquipos(oZonaSpinner.IdObjeto, 0, ref totalResZona, ref revisadosResZona);
                        // Both sums are added per zone, with totals and revised counts kept apart.
                        resRevCambioTotal += totalResZona;
                        resTotalCambioTotal += revisadosResZona;
                    }

                    // The header is saved without audit; the local changes are then written
                    // straight away.
                    oRevision.TotalEquiposRevisados = resTotalCambioTotal;
                    oRevisionPlanificadaNE.Guardar(ref oRevision, guardarAuditoria: false, global: false);

                    // Saves the local changes right after the header is saved.
                    Global.GuardarCambiosLocalesGeneralDirecto(false);
                }
                // Set again so the field matches the group used in this call even if an earlier
                // step changed it.
                idConjunto = intConjunto;

                // The list of group keys is taken after every add, so positions in it follow the
                // dictionary's key order.
                _lstGroupID = _dictGroup.Keys.ToList();

                //limpiamos
                if (filtrado_por_zona || intConjunto != 0)
                {
                    // The cached row views and holders are dropped when filtering by zone or
                    // group; otherwise they are reused.
                    _dictHolder = new Dictionary<string, ViewHolder>();
                    _dictView = new Dictionary<string, View>();
                }
                // The group header views are always rebuilt, since group contents may have
                // changed.
                _dictViewGrupos = new Dictionary<int, View>();

                // Callers pass false to rebuild the data without redrawing yet.
                if (pRefrescarDisenio)
                {
                    // The list view may still be null when no view has been set.
                    NotifyDataSetChanged(); //Notifica al adaptador que los datos han cambiado, para que vuelva a pintar la lista
                    if (oListView != null)
                        oListView.Invalidate();
                }

                // True tells the caller that at least one zone had no revision data to count.
                return pError;
            }
            catch (Exception ex)
            {
                // The error is logged and the method returns normally, so the caller never sees
                // the exception.
                Consola.WriteLine("Error al actualizar lista: " + ex.Message);
                return pError;
            }
            finally
            {
                // Runs on every exit, normal or through the catch.
                Negocio.Global.StopClock("Fin ActualizarLista()");
            }
        }
    }
}
