/*
 * Loads the schedules (programaciones) or zone details due on a given date for one centre and
 * zone. It also works out which revision applies to each device. Simple lookups pass their
 * parameter names and values to CallMethodByList or CallMethodExecute, or call the _datos data
 * layer directly. The Cargar* methods fetch a DataTable, filter it in memory with LINQ by centre,
 * zone, date, revision code and IdObjSeguimientoInternoEquipo, and write the result to the
 * caller's ref table. Several of them then resolve each device's first parent equipment type and
 * its sub-types, and pass them to a CargarListaRevision overload, which asks
 * oProgramacionNE.GetByIDCalcular2 for the schedule. Most Cargar* methods catch any exception and
 * show it in a message box, so the caller's table holds whatever was last assigned before the
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Datos;
using Entidades;
using BaseNegocio;

namespace Negocio
{
    public partial class RevisionNE : BaseNE<Revision>
    {
        public List<Revision> RevisionPorElementoGetListxIdobj(int idObjeto)
        {
            string[] param = {
                "@piIdObjeto",
                "@piResultado"
            };
            object[] val = { idObjeto, 0 };

            // The index list is empty, which marks none of the two parameters as an output slot.
            int[] index = { };

            string metodo = "RevisionPorElementoGetListxIdobj";

            return ((List<Revision>)CallMethodByList(metodo, param, val, index, false));
        }

        public int EquipamientoSitemaGetIdObjPadre(int idObjeto)
        {
            string[] param = {
                "@piIdObjeto",
                "@pioIdObjetoPadre"
            };

            object[] val = { idObjeto, 0 };

            int[] index = { 1 };

            string metodo = "EquipamientoSitemaGetIdObjPadre";

            return ((int)CallMethodExecute(metodo, param, val, index, false));
        }

        /// <summary>
        /// Fills the six ref values from the data layer and turns the flags into a one-letter code.
        /// The checks run in the order P, C, M, V, and each match overwrites the one before. For
        /// example, chkPreventivo = 1 and chkVerificacion = 1 gives "V". When no flag equals 1, the
        /// result falls back to "P".
        /// </summary>
        public string ObtenerCodigoRevision(int IdObjEquipamientoPadre, ref int chkPreventivo, ref int chkCalibracion, ref int chkMantenimiento, ref int chkVerificacion, ref int idObjRevision, ref int cantReemplazoInstancias)
        {
            string codigoRevision = "";

            // The ref arguments are passed on as out, so whatever the caller put in them is
            // ignored and replaced by the data layer's values.
            _datos.ObtenerTiposRevisiones(IdObjEquipamientoPadre, out chkPreventivo, out chkCalibracion, out chkMantenimiento,
                                                  out chkVerificacion, out idObjRevision, out cantReemplazoInstancias);

            if (chkPreventivo == 1)
                codigoRevision = "P";

            if (chkCalibracion == 1)
                codigoRevision = "C";

            if (chkMantenimiento == 1)
                codigoRevision = "M";

            if (chkVerificacion == 1)
                codigoRevision = "V";

            // Covers the case where every flag is something other than 1, for example all 0. That
            // case counts as preventive.
            if (codigoRevision == "")
                codigoRevision = "P";

            return codigoRevision;
        }

        /// <summary>
        /// Finds the revision whose CodigoRevision matches pCodigoRevision among the revision types
        /// of the parent equipment, then loads it from the database through a fresh RevisionNE. If
        /// no row matches, or the first row's values can't be converted, idObjRevision stays 0 and
        /// the lookup is made with id "0".
        /// </summary>
        public Revision ObtenerRevision(int idObjEquipamientoPadre, string pCodigoRevision)
        {
            int idObjRevision = 0;
            int cantidad = 0;
            RevisionNE revNE = new RevisionNE();

            var dt = _datos.GetTiposRevisiones(idObjEquipamientoPadre);
            var revisiones = new List<Revision>();

            // DataTable.Select takes a filter expression, so single quotes are doubled to keep the
            // literal intact. For example, a code O'X becomes 'O''X'. A null code is searched as
            // the empty string.
            var foundRows = dt.Select("CodigoRevision = '" + (pCodigoRevision ?? "").Replace("'", "''") + "'");

            if (foundRows.Length > 0)
            {
                // Only the first matching row is read. Its column 0 is taken as the revision id
                // and column 1 as the quantity. A failed conversion is swallowed and leaves both
                // values at 0.
                try
                {
                    idObjRevision = Convert.ToInt32(foundRows[0].ItemArray[0]);
                    cantidad = Convert.ToInt32(foundRows[0].ItemArray[1]);
                }
                catch (Exception er) { }
            }

            return revNE.GetByIDFromBD(idObjRevision.ToString());
        }

        /// <summary>
        /// Loads the schedules for the calendar day of pFechaPrevista. The time part is dropped and
        /// the date is sent as yyyy/MM/dd text. With pIdCentro = 0 the centre argument is left out
        /// of the call. Any other value is sent as text, in the same way as
        /// CargarZonasxProgramacion does.
        /// </summary>
        public void CargarCentrosxProgramacion(DateTime pFechaPrevista, ref DataTable dtProgramaciones,int pIdCentro = 0)
        {
            try
            {
                if (pIdCentro == 0)
                {
                    dtProgramaciones = _datos.ProgramacionEquipoxFechaPrevistaGetList(pFechaPrevista.Date.ToString("yyyy/MM/dd"), 1, 0);
                }
                else
                {
                    dtProgramaciones = _datos.ProgramacionEquipoxFechaPrevistaGetList(pFechaPrevista.Date.ToString("yyyy/MM/dd"), 1, 0, pIdCentro.ToString());
                }
                
            }
            catch (Exception ex)
            {
                // On failure the message is shown and dtProgramaciones keeps the value it had
                // before the call.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same query as the centre branch of CargarCentrosxProgramacion: every schedule of the
        /// centre on that day, with no zone filter.
        /// </summary>
        public void CargarZonasxProgramacion(int pIdCentro, DateTime pFechaPrevista, ref DataTable dtProgramaciones)
        {
            try
            {
                dtProgramaciones = _datos.ProgramacionEquipoxFechaPrevistaGetList(pFechaPrevista.Date.ToString("yyyy/MM/dd"), 1, 0, pIdCentro.ToString());
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fetches the centre's schedules for the day, then keeps the rows of one zone. A kept row
        /// must belong to pIdCentro and pIdZona, fall on the same calendar day, and have
        /// IdObjSeguimientoInternoEquipo equal to 0. Field&lt;int&gt; throws on a DBNull value. The
        /// catch then leaves the unfiltered table from the fetch in dtProgramaciones.
        /// </summary>
        public void CargarProgramacionxCentroZona(int pIdCentro, int pIdZona, DateTime pFechaPrevista, ref DataTable dtProgramaciones)
        {
            try
            {
                dtProgramaciones = _datos.ProgramacionEquipoxFechaPrevistaGetList(pFechaPrevista.Date.ToString("yyyy/MM/dd"), 1, 0, pIdCentro.ToString());

                // An empty fetch is returned as it is, without running the filter.
                if (dtProgramaciones.Rows.Count > 0)
                {
                    var query = from pr in dtProgramaciones.AsEnumerable()
                                where pr.Field<int>("IdObjCentro").Equals(pIdCentro)
                                && pr.Field<int>("IdObjZona").Equals(pIdZona)
                                && StringExtensions.ToDateTime(DateTimeExtensions.ToShortDateString2(pr.Field<DateTime>("fechaPrevista"))).Equals(StringExtensions.ToDateTime(DateTimeExtensions.ToShortDateString2(pFechaPrevista)))
                                && pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)
                                select pr;

                    // CopyToDataTable throws when no row matches, so an empty result keeps only
                    // the table's columns.
                    dtProgramaciones = query.Any() ? query.CopyToDataTable() : dtProgramaciones.Clone();
                }

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fetches the centre's schedules for the day and decides, for each schedule row, whether
        /// it counts as valid for pCodigoRevision. A row can only be valid when its equipment type
        /// has a parent. The zone detail revision rows for that zone and date are then checked
        /// against the type's grandparent. dtProgramaciones is assigned the fetched table and is
        /// not filtered here.
        /// </summary>
        public void CargarEquipoxCentroZonaRevision(int pIdCentro, int pIdZona, DateTime pFechaPrevista, ref DataTable dtProgramaciones,  string pCodigoRevision = "")
        {
            bool prog_valida = false;
            // This load runs before the try block, so an exception thrown here reaches the caller
            // instead of the message box.
            var dtZonaDetalleRevision = ZonaDetalleRevisionNE.cargarZonaDetalleRevision(pIdZona);

            try
            {
                dtProgramaciones = _datos.ProgramacionEquipoxFechaPrevistaGetList(pFechaPrevista.Date.ToString("yyyy/MM/dd"), 1, 0, pIdCentro.ToString());

                if (dtProgramaciones.Rows.Count > 0)
                {
                    int cant_programacion_valida = 0;
                    foreach (DataRow oProg in dtProgramaciones.Rows)
                    {
                        // prog_valida is reset for each schedule row, so a match on one row
                        // doesn't carry over to the next.
                        prog_valida = false;
                        var id_TipoEquipoEquipo = oProg.Field<int>("IdObjTipoEquipamiento");
                        var oTipoEquipo = oTipoEquipoNE.GetByID(id_TipoEquipoEquipo.ToString(),false);

                        // A type whose IdObjTipoEquipamiento_Padre is 0 skips every check and
                        // stays invalid.
                        if(oTipoEquipo.IdObjTipoEquipamiento_Padre != 0)
                        {
                            var id_TipoEquipoPadre = oTipoEquipo.IdObjTipoEquipamiento_Padre;
                            if (id_TipoEquipoPadre != 0)
                            {
                                var oTipoEquipoPadre = oTipoEquipoNE.GetByID(id_TipoEquipoPadre.ToString(),false);
                                // The grandparent type id is the value that the parent of a system
                                // type has to match further down.
                                var id_TipoEquipoPadrePadre = oTipoEquipoPadre.IdObjTipoEquipamiento_Padre;
                               
                                // Deleted rows are filtered out because their current field values
                                // can't be read through Field<T>.
                                var qry_zonaDetalleRevision = (from dz in dtZonaDetalleRevision.AsEnumerable()
                                                               where dz.RowState != DataRowState.Detached
                                                                && dz.RowState != DataRowState.Deleted
                                                               select dz);

                                // FechaPrevista is a string column here. A row only matches when
                                // its text equals ToShortDateString2 of the requested date, so
                                // both sides must use the same format.
                                var zonaDetalleRevisionGenerica = (from dz in qry_zonaDetalleRevision
                                                                  where dz.Field<int>("IdObjZona").Equals(pIdZona)
                                                                  && dz.Field<string>("FechaPrevista").Equals(DateTimeExtensions.ToShortDateString2(pFechaPrevista))
                                                                   select dz).ToList();

                                if (zonaDetalleRevisionGenerica.Count > 0)
                                {                                   
                                    bool exite_cod_revision_generica = false;
                                    int cantidad_con_sistema = 0;
                                    int cantidad_sin_sistema = 0;
                                    // Rows with another code only add to cantidad_sin_sistema. A
                                    // row with the requested code is skipped when its system type
                                    // id is 0, or when that system type has no parent. A row that
                                    // is skipped this way adds to neither counter. The first
                                    // system whose parent equals the grandparent marks the row
                                    // valid and ends the loop, so later rows are not counted.
                                    foreach (DataRow dr in zonaDetalleRevisionGenerica)
                                    {
                                        var codRevision = dr.Field<string>("CodigoRevision");
                                        // The == operator compares strings ordinally and is
                                        // case-sensitive. The default pCodigoRevision of "" only
                                        // matches rows whose code is the empty string.
                                        if(codRevision == pCodigoRevision)
                                        {
                                            int id_tipoEquipamiento_sistema = dr.Field<int>("IdObjTipoEquipamientoSistema");//Obtenemos el tipo de equipo del sistema
                                            if (id_tipoEquipamiento_sistema == 0)
                                                continue;
                                            TipoEquipamiento te_sistema = oTipoEquipoNE.GetByID(id_tipoEquipamiento_sistema.ToString(),false);
                                            int id_tipoEquipamiento_sistema_padre = te_sistema.IdObjTipoEquipamiento_Padre;
                                            if (id_tipoEquipamiento_sistema_padre == 0)
                                                continue;

                                            // Worked case: equipment type 30 has parent 20 and
                                            // grandparent 10. A detail row whose system type 40
                                            // has parent 10 matches, so the schedule is valid.
                                            if (id_tipoEquipamiento_sistema_padre == id_TipoEquipoPadrePadre)
                                            {
                                                //El tipo de equipo del sistema proviene del equipo equipamiento
                                                //Por tanto se saca la revision de la zona asociada a este sistema
                                                prog_valida = true;
                                                cantidad_con_sistema++;
                                                break;//si encuentra el reegistro sale
                                            }
                                        }
                                        else
                                        {
                                            cantidad_sin_sistema++;
                                        }
                                    }

                                    var zonaDetalleRevisionNoVacia = from dz in zonaDetalleRevisionGenerica.AsEnumerable()
                                                                     where dz.RowState != DataRowState.Deleted && dz.RowState != DataRowState.Detached
                                                                     select dz;

                                    // This is true when any remaining row for the zone and date
                                    // carries the requested code, whether or not its system
                                    // matched.
                                    exite_cod_revision_generica = zonaDetalleRevisionNoVacia.Where(z => z.Field<string>("CodigoRevision").Equals(pCodigoRevision)).Any();

                                    // When no system matched and other codes exist, the row is
                                    // valid only if the requested code appears nowhere. For
                                    // example, codes P and C with V requested gives a valid row.
                                    // Codes P and V, where the V row's system doesn't match, gives
                                    // an invalid row.
                                    if(cantidad_con_sistema==0 && cantidad_sin_sistema>0)
                                    {
                                        prog_valida = false;//No se proviene de un equipo sistema
                                        if (!exite_cod_revision_generica)
                                        {
                                            //en este caso prog_valida = true debido a que no existe una revision para
                                            //el equipo_equipamiento en algun tipo de equipo sistema
                                            //por tanto calculamos la revision para el equipo_equipamiento desde su propia zona
                                            prog_valida = true;
                                        }
                                    }
                                }
                                else
                                {
                                    /*
                                     Aqui detectamos que la revision generica no se creo 
                                     */
                                    try
                                    {
                                        // With no zone detail revision for the date, the
                                        // schedule's own code decides. A DBNull code is read as
                                        // "". An exception while reading the code also counts the
                                        // row.
                                        var CodigoRevision = "";
                                        if (oProg["CodigoRevision"] != DBNull.Value)
                                            CodigoRevision = oProg.Field<string>("CodigoRevision");
                                        if (CodigoRevision == pCodigoRevision)
                                        {
                                            cant_programacion_valida++;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        cant_programacion_valida++;
                                    }
                                }
                            }
                        }
                        // The else branch above counts its row directly and leaves prog_valida
                        // false, so no row is counted twice.
                        if (prog_valida)
                            cant_programacion_valida++;
                    }
                }

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Keeps the centre's schedules for one zone with the requested code and
        /// IdObjSeguimientoInternoEquipo 0. The day is already fixed by the fetch. A null
        /// CodigoRevision makes Equals throw inside the filter, and the catch then leaves the
        /// unfiltered fetch in dtProgramaciones.
        /// </summary>
        public void CargarEquipoxCentroZonaRevisionNoPadre(int pIdCentro, int pIdZona, DateTime pFechaPrevista, ref DataTable dtProgramaciones, string pCodigoRevision = "")
        {
            try
            {
                dtProgramaciones = _datos.ProgramacionEquipoxFechaPrevistaGetList(pFechaPrevista.Date.ToString("yyyy/MM/dd"), 1, 0, pIdCentro.ToString());

                if (dtProgramaciones.Rows.Count > 0)
                {
                    //Aqui estaban los filtros quitados ya que se cargaba el equipo padre en vez
                    //de sus equipamientos hijos

                    var query = from pr in dtProgramaciones.AsEnumerable()
                                where pr.Field<int>("IdObjCentro").Equals(pIdCentro)
                                && pr.Field<int>("IdObjZona").Equals(pIdZona)
                                && pr.Field<string>("CodigoRevision").Equals(pCodigoRevision)
                                && pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)
                                select pr;
                    // When nothing matches, only the table's columns are kept.
                    dtProgramaciones = query.Any() ? query.CopyToDataTable() : dtProgramaciones.Clone();
                }

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs the same fetch and the same four-condition filter as
        /// CargarEquipoxCentroZonaRevisionNoPadre.
        /// </summary>
        public void CargarEquipoxCentroZonaRevisionNoPadre2(int pIdCentro, int pIdZona, DateTime pFechaPrevista, ref DataTable dtProgramaciones, string pCodigoRevision = "")
        {
            try
            {
                dtProgramaciones = _datos.ProgramacionEquipoxFechaPrevistaGetList(pFechaPrevista.Date.ToString("yyyy/MM/dd"), 1, 0, pIdCentro.ToString());

                if (dtProgramaciones.Rows.Count > 0)
                {
                    //Aqui estaban los filtros quitados ya que se cargaba el equipo padre en vez
                    //de sus equipamientos hijos

                    var query = from pr in dtProgramaciones.AsEnumerable()
                                where pr.Field<int>("IdObjCentro").Equals(pIdCentro)
                                && pr.Field<int>("IdObjZona").Equals(pIdZona)
                                && pr.Field<string>("CodigoRevision").Equals(pCodigoRevision)
                                && pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)
                                select pr;
                    // CopyToDataTable throws when no row matches, so an empty result keeps only
                    // the table's columns.
                    dtProgramaciones = query.Any() ? query.CopyToDataTable() : dtProgramaciones.Clone();
                }

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Works from the zone detail list instead of the schedule list, keeping only rows with
        /// FormatoNombre 5. It adds a text date column, keeps the rows of the centre, date and
        /// code, and recalculates each device's revision. The returned table is the filtered rows.
        /// When nothing matches the filter, it is every FormatoNombre 5 row of the zone.
        /// </summary>
        public void CargarEquipoxCentroZonaRevisionNoPadre3(int pIdCentro, int pIdZona, DateTime pFechaPrevista, ref DataTable dtProgramaciones,  string pCodigoRevision = "")
        {
            int id_tipoEquipo = 0;
            try
            {
                // The data layer also sets id_tipoEquipo through the ref argument. This method
                // doesn't read it afterwards.
                DataTable dt = _datos.ZonaDetalleGetList(pIdZona.ToString(), ref id_tipoEquipo);

                var query = from pr in dt.AsEnumerable()
                            where pr.Field<int>("FormatoNombre").Equals(5)
                            select pr;

                // CopyToDataTable throws when the zone has no FormatoNombre 5 row. The message box
                // is then shown and dtProgramaciones keeps the value it had before the call.
                DataTable dtZonaDetalles = query.CopyToDataTable();
                DataColumn column = new DataColumn("FechaPrevista");
                column.DataType = typeof(string);
                dtZonaDetalles.Columns.Add(column);
                // Each row's fechaPrevista date is copied as text into the new column using
                // Format.ANSI_DATE. The filter below compares that text with ToShortDateString2 of
                // the requested date, so the two formats must produce the same text for a row to
                // match.
                foreach (DataRow fila in dtZonaDetalles.Rows)
                    fila["FechaPrevista"] = Format.ANSI_DATE(Convert.ToDateTime(fila.Field<DateTime>("fechaPrevista")));

                var queryVerificacionPreventivo = from pr in dtZonaDetalles.AsEnumerable()
                            where pr.Field<int>("IdObjCentro").Equals(pIdCentro)
                            && pr.Field<string>("FechaPrevista").Equals(DateTimeExtensions.ToShortDateString2(pFechaPrevista))
                            && pr.Field<string>("CodigoRevision").Equals(pCodigoRevision)
                            select pr;    

                if(queryVerificacionPreventivo.Any())
                {
                    dtZonaDetalles = queryVerificacionPreventivo.CopyToDataTable();

                    foreach(DataRow oZonaDetalle in dtZonaDetalles.Rows)
                    {
                        DateTime fechaPrevista = oZonaDetalle.Field<DateTime>("fechaPrevista");
                        int idEquipo = oZonaDetalle.Field<int>("IdObjEquipo");

                        Programacion Programacion;
                        // The type is loaded through the equipment. GetPrimeroPadre can come back
                        // wrapped in a RevisionableDB, in which case the parent type is taken from
                        // its ObjectDB.
                        var oTipoEquipo = oEquipoNE.GetByID(idEquipo, false).TipoEquipo;
                        var temp = oTipoEquipo.GetPrimeroPadre;
                        var oTipoEquipoPadre = (temp is RevisionableDB) ? (temp as RevisionableDB).ObjectDB as TipoEquipamiento : temp as TipoEquipamiento;
                        var sub1 = oTipoEquipamientoNE.GetSubTiposEquipamiento(oTipoEquipoPadre.IdObjeto, idTipoEquipamiento: oTipoEquipo.IdObjeto);
                        // The second sub-type query adds idClaseEquipamiento 3 to the same parent
                        // and child ids.
                        var sub2 = oTipoEquipamientoNE.GetSubTiposEquipamiento(oTipoEquipoPadre.IdObjeto, idClaseEquipamiento: 3, idTipoEquipamiento: oTipoEquipo.IdObjeto);

                        oTipoEquipoPadre.SubTipoList = new List<TipoEquipamiento>(sub1);
                        oTipoEquipoPadre.SubTipoList = new List<TipoEquipamiento>(sub2);
                       
                        // This call uses the string overload of CargarListaRevision, which passes
                        // a null idObjPuntoAux.
                        CargarListaRevision(oTipoEquipoPadre, oTipoEquipo, idEquipo, fechaPrevista, pCodigoRevision, out Programacion);
                    }
                }

                dtProgramaciones = dtZonaDetalles;
                
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same flow as CargarEquipoxCentroZonaRevisionNoPadre3, with three differences. The date
        /// text is written with ToShortDateString2 on both sides of the comparison. Rows must also
        /// have IdObjSeguimientoInternoEquipo 0. The returned table is rebuilt from the filter, or
        /// is an empty copy of the columns.
        /// </summary>
        public void CargarEquipoxCentroZonaRevisionUnsaved3(int pIdCentro, int pIdZona, DateTime FechaPrevistaXUnsaved, ref DataTable dtProgramaciones, string pCodigoRevision = "")
        {
            int id_tipoEquipo =0;
            try
            {
                DateTime pFechaPrevista = FechaPrevistaXUnsaved;
                DataTable dt = _datos.ZonaDetalleGetList(pIdZona.ToString(), ref id_tipoEquipo);

                var query = from pr in dt.AsEnumerable()
                            where pr.Field<int>("FormatoNombre").Equals(5)
                            select pr;

                DataTable dtZonaDetalles = query.CopyToDataTable();
                DataColumn column = new DataColumn("FechaPrevista");
                column.DataType = typeof(string);
                dtZonaDetalles.Columns.Add(column);
                foreach (DataRow fila in dtZonaDetalles.Rows)
                    fila["FechaPrevista"] = DateTimeExtensions.ToShortDateString2(Convert.ToDateTime(fila.Field<DateTime>("fechaPrevista")));

                pFechaPrevista = FechaPrevistaXUnsaved;

                // The query's source table is fixed when the query is built. Reassigning
                // dtZonaDetalles afterwards doesn't change what a later enumeration of this query
                // reads.
                var queryVerificacionPreventivo = from pr in dtZonaDetalles.AsEnumerable()
                                                  where pr.Field<int>("IdObjCentro").Equals(pIdCentro)
                                                  && pr.Field<string>("FechaPrevista").Equals(DateTimeExtensions.ToShortDateString2(pFechaPrevista))
                                                  && pr.Field<string>("CodigoRevision").Equals(pCodigoRevision)
                                                  && pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)
                                                  select pr;

                if (queryVerificacionPreventivo.Any())
                {
                    dtZonaDetalles = queryVerificacionPreventivo.CopyToDataTable();

                    foreach (DataRow oZonaDetalle in dtZonaDetalles.Rows)
                    {
                        DateTime fechaPrevista = oZonaDetalle.Field<DateTime>("fechaPrevista");
                        int idEquipo = oZonaDetalle.Field<int>("IdObjEquipo");
                        int idobjrevisioneq = oZonaDetalle.Field<int>("IdObjRevision");

                        Programacion Programacion;
                        // The parent type is unwrapped from a RevisionableDB when needed.
                        // Sub-types of the device's own type are loaded with both queries.
                        var oTipoEquipo = oEquipoNE.GetByID(idEquipo, false).TipoEquipo;
                        var temp = oTipoEquipo.GetPrimeroPadre;
                        var oTipoEquipoPadre = (temp is RevisionableDB) ? (temp as RevisionableDB).ObjectDB as TipoEquipamiento : temp as TipoEquipamiento;
                        var sub1 = oTipoEquipamientoNE.GetSubTiposEquipamiento(oTipoEquipoPadre.IdObjeto, idTipoEquipamiento: oTipoEquipo.IdObjeto);
                        var sub2 = oTipoEquipamientoNE.GetSubTiposEquipamiento(oTipoEquipoPadre.IdObjeto, idClaseEquipamiento: 3, idTipoEquipamiento: oTipoEquipo.IdObjeto);

                        oTipoEquipoPadre.SubTipoList = new List<TipoEquipamiento>(sub1);
                        oTipoEquipoPadre.SubTipoList = new List<TipoEquipamiento>(sub2);
                        // Each device is recalculated by passing true in the flag position instead
                        // of a revision code.
                        CargarListaRevision(oTipoEquipoPadre, oTipoEquipo, idEquipo, fechaPrevista, true, out Programacion);
                    }
                }

                // When the query is empty, only the columns of the detail table are returned.
                dtProgramaciones = queryVerificacionPreventivo.Any() ? queryVerificacionPreventivo.CopyToDataTable() : dtZonaDetalles.Clone();

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Works on a detail table supplied by the caller. That table must not already have a
        /// FechaPrevista column, or Columns.Add throws. Unchanged rows are filtered by centre,
        /// date, code and follow-up. Rows that are modified are filtered by centre and date only,
        /// then appended; deleted rows are left out. Each resulting device is recalculated.
        /// </summary>
        public void CargarEquipoxCentroZonaRevision2(int pIdCentro, int pIdZona, DateTime FechaPrevistaXUnsaved, ref DataTable dtProgramaciones, 
            DataTable dtZonaDetalles, string pCodigoRevision = "")
        {
            try
            {
                // The date only serves as the text key Format.General(pFechaPrevista), which must
                // equal the per-row text written below.
                DateTime pFechaPrevista = FechaPrevistaXUnsaved;
                
                DataColumn column = new DataColumn("FechaPrevista");
                column.DataType = typeof(string);
                dtZonaDetalles.Columns.Add(column);

                // The new column's value is no edit: an unchanged row stays unchanged.
                foreach (DataRow fila in dtZonaDetalles.Rows)
                    if (fila.RowState != DataRowState.Deleted)
                    {
                        bool bSinCambios = fila.RowState == DataRowState.Unchanged;
                        // Writing the new column marks an unchanged row as modified. The line
                        // after this restores the unchanged state so the row stays in the
                        // unchanged set.
                        fila["FechaPrevista"] = Format.General(Convert.ToDateTime(fila.Field<DateTime>("fechaPrevista")));
                        if (bSinCambios)
                            fila.AcceptChanges();
                    }

                pFechaPrevista = FechaPrevistaXUnsaved;

                // The unchanged and added rows form the source set. Modified rows are kept apart
                // because they hold pending edits.
                var qry_dt_zona_src = (from dt in dtZonaDetalles.AsEnumerable()
                                    where dt.RowState != DataRowState.Deleted
                                    && dt.RowState != DataRowState.Modified
                                    && dt.RowState != DataRowState.Detached
                                    select dt);
                // Modified rows are pending edits, and they are added to the work list. Deleted
                // rows are left out: their fields can't be read and they get no schedule.
                var qry_dt_zona_dst = (from dt in dtZonaDetalles.AsEnumerable()
                                       where dt.RowState == DataRowState.Modified
                                       select dt);

                List<DataRow> queryVerificacionPreventivo = null;
                List<DataRow> queryVerificacionPreventivoDst = null;

                // Source rows must match the centre, the date text, the code and
                // IdObjSeguimientoInternoEquipo 0. ToList fixes the result so that edited rows can
                // be appended to it.
                queryVerificacionPreventivo = (from pr in qry_dt_zona_src
                             where pr.Field<int>("IdObjCentro").Equals(pIdCentro)
                             && pr.Field<string>("FechaPrevista").Equals(Format.General(pFechaPrevista))
                             && pr.Field<string>("CodigoRevision").Equals(pCodigoRevision)
                             && pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)
                             select pr).ToList();

                // When there are no edited rows, this stays empty, so the loop below adds nothing.
                queryVerificacionPreventivoDst = new List<DataRow>();

                if (qry_dt_zona_dst.Any())
                {
                    // Edited rows are only required to match the centre and the date text. Their
                    // code and follow-up value are not checked.
                    queryVerificacionPreventivoDst = (from pr in qry_dt_zona_dst
                                                      where pr.Field<int>("IdObjCentro").Equals(pIdCentro)
                                                      && pr.Field<string>("FechaPrevista").Equals(Format.General(pFechaPrevista))
                                                      select pr).ToList();
                }

                // Appending the edited rows gives one work list. For example, 2 matching unchanged
                // rows and 1 edited row give 3 devices to recalculate.
                foreach(DataRow oin in queryVerificacionPreventivoDst)
                {
                    queryVerificacionPreventivo.Add(oin);
                }

                if (queryVerificacionPreventivo.Count>0)
                {
                    var listdata = queryVerificacionPreventivo.ToList();

                    foreach (DataRow oZonaDetalle in listdata)
                    {
                        DateTime fechaPrevista = oZonaDetalle.Field<DateTime>("fechaPrevista");
                        int idEquipo = oZonaDetalle.Field<int>("IdObjEquipo");
                        int idobjrevisioneq = oZonaDetalle.Field<int>("IdObjRevisionEq");

                        // The revision id is taken from a modified row with the same IdObjeto when
                        // there is one. For a modified row this finds the row itself, so the value
                        // is unchanged.
                        int oidobjeto = oZonaDetalle.Field<int>("IdObjeto");

                        var qry = (from odm in qry_dt_zona_dst
                                  where odm.Field<int>("IdObjeto").Equals(oidobjeto)
                                  select odm).ToList();

                        if (qry.Count>0)
                        {
                            DataRow rd = qry[0];
                            idobjrevisioneq = rd.Field<int>("IdObjRevisionEq");
                        }

                        Programacion Programacion;
                        var oTipoEquipo = oEquipoNE.GetByID(idEquipo, false).TipoEquipo;

                        var temp = oTipoEquipo.GetPrimeroPadre;
                        // When the first parent comes wrapped in a RevisionableDB, PadreInterno of
                        // the wrapped type is set to temp cast to TipoEquipamiento. When it is not
                        // wrapped, this step is skipped.
                        if (temp is RevisionableDB) 
                        {
                            if((temp as RevisionableDB).ObjectDB is TipoEquipamiento)
                            {
                                ((temp as RevisionableDB).ObjectDB as TipoEquipamiento).PadreInterno = temp as TipoEquipamiento;
                            }
                        }

                        var oTipoEquipoPadre = (temp is RevisionableDB) 
                            ? ((temp as RevisionableDB).ObjectDB as TipoEquipamiento)
                            : temp as TipoEquipamiento;

                        // This uses the Performance variant of the sub-type query, with the same
                        // parent and child ids as the other methods.
                        var sub1 = oTipoEquipamientoNE.GetSubTiposEquipamientoPerformance
                            (oTipoEquipoPadre.IdObjeto, idTipoEquipamiento: oTipoEquipo.IdObjeto);
                        var sub2 = oTipoEquipamientoNE.GetSubTiposEquipamientoPerformance
                            (oTipoEquipoPadre.IdObjeto, idClaseEquipamiento: 3, idTipoEquipamiento: oTipoEquipo.IdObjeto);

                        oTipoEquipoPadre.SubTipoList = new List<TipoEquipamiento>(sub1);
                        oTipoEquipoPadre.SubTipoList = new List<TipoEquipamiento>(sub2);

                        // The call passes the revision id chosen above, from the row itself or
                        // from its matching modified row, as the last argument, along with fixed
                        // values for the other options.
                        CargarListaRevision(oTipoEquipoPadre,
                            oTipoEquipo,
                            idEquipo,
                            fechaPrevista,
                            true,
                            out Programacion,
                            null,
                            false,
                            -1,
                            true,
                            idobjrevisioneq);
                    }

                    // This repeats the source filter without the centre condition. It only decides
                    // which rows the result table holds when there are no edited rows.
                    var qry_dt_zona = from pr in qry_dt_zona_src
                                      where pr.Field<string>("FechaPrevista").Equals(Format.General(pFechaPrevista))
                                      && pr.Field<string>("CodigoRevision").Equals(pCodigoRevision)
                                      && pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)
                                      select pr;

                    // When edits exist, the result is every modified row of the table, with no
                    // centre or date filter. Otherwise it is the matching unchanged rows. When
                    // neither set has rows, the caller's table, with the added column, is
                    // returned.
                    if (qry_dt_zona_dst.Any())
                    {
                        //Solo se filtran las filas que quedan en el dt
                        dtZonaDetalles = qry_dt_zona_dst.CopyToDataTable();
                    }
                    else
                    {
                        if(qry_dt_zona.Any())
                            dtZonaDetalles = qry_dt_zona.CopyToDataTable();
                    }

                    // This only runs when the work list is non-empty. Otherwise dtProgramaciones
                    // keeps the value the caller passed in.
                    dtProgramaciones = dtZonaDetalles;
                }

                bool save_status = false;

                // save_status becomes true when the result is empty but source rows exist. It also
                // becomes true when nothing was selected but edited rows exist.
                if (dtProgramaciones.Rows.Count == 0 && qry_dt_zona_src.Any())
                    save_status = true;

                if(queryVerificacionPreventivo.Count ==0 && qry_dt_zona_dst.Any())
                    save_status = true;

                if (save_status)
                {
                    // The queries below group rows by IdObjPuntoKey (keys above 0) and by date
                    // text, for the source rows and the result table. They are deferred LINQ
                    // queries, so they only run when enumerated.
                    var save_punto_key = qry_dt_zona_src.AsEnumerable()
                    .Where(p => p.Field<int>("IdObjPuntoKey") > 0)
                    .Select(q => new { IdObjPuntoKey = q.Field<int>("IdObjPuntoKey") });

                    var distinctpkidValue = (from row in qry_dt_zona_src
                                          where row.Field<int>("IdObjPuntoKey") > 0
                                          group row by row.Field<int>("IdObjPuntoKey") into g
                                          let count = g.Count()
                                          select new
                                          {
                                              // Every row in a group shares the grouping key, so
                                              // the first row's IdObjPuntoKey always equals g.Key.
                                              id = g.Distinct().FirstOrDefault().Field<int>("IdObjPuntoKey"),
                                              cnt = count
                                          });

                    var distinctpkidValue2 = (from row in dtProgramaciones.AsEnumerable()
                                             where row.Field<int>("IdObjPuntoKey") > 0
                                             group row by row.Field<int>("IdObjPuntoKey") into g
                                             let count = g.Count()
                                             select new
                                             {
                                                 id = g.Distinct().FirstOrDefault().Field<int>("IdObjPuntoKey"),
                                                 cnt = count
                                             });

                    var fpData = (from row in dtProgramaciones.AsEnumerable()
                                  where row.Field<string>("fechaPrevista") == Format.General(pFechaPrevista)
                                  group row by row.Field<string>("fechaPrevista") into g
                                  let count = g.Count()
                                  select new
                                  {
                                      FechaPrevista = g.Distinct().FirstOrDefault().Field<string>("fechaPrevista"),
                                      cnt = count
                                  });

                    var fpData2 = (from row in qry_dt_zona_src
                                  where row.Field<string>("fechaPrevista") == Format.General(pFechaPrevista)
                                  group row by row.Field<string>("fechaPrevista") into g
                                  let count = g.Count()
                                  select new
                                  {
                                      FechaPrevista = g.Distinct().FirstOrDefault().Field<string>("fechaPrevista"),
                                      cnt = count
                                  });
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same flow as CargarEquipoxCentroZonaRevisionUnsaved3, except that rows are not filtered
        /// by revision code. The zone's rows can also be narrowed to one equipment type, and the
        /// date text uses Format.General.
        /// </summary>
        public void CargarEquipoxCentroZonaRevisionOLD(int pIdCentro, int pIdZona, DateTime FechaPrevistaXUnsaved, ref DataTable dtProgramaciones)
        {
            int id_tipoEquipo = 0;
            int id_tipoEquipoPadre = 0;
            try
            {
                DateTime pFechaPrevista = FechaPrevistaXUnsaved;
                
                DataTable dt = _datos.ZonaDetalleGetList(pIdZona.ToString(), ref id_tipoEquipo);
                // The zone's equipment type, returned through the ref argument, is mapped to a
                // system type id. A non-zero result narrows the FormatoNombre 5 rows to that zone
                // type.
                id_tipoEquipoPadre = oTipoEquipoNE._datos.TipoEquipamientoSistemaGetIdTipoEquipamiento(id_tipoEquipo);

                var query = from pr in dt.AsEnumerable()
                            where pr.Field<int>("FormatoNombre").Equals(5)
                            select pr;

                if(id_tipoEquipoPadre!=0)
                {
                    query = from pr in dt.AsEnumerable()
                                where pr.Field<int>("FormatoNombre").Equals(5)
                                && pr.Field<int>("IdObjTipoEquipamiento").Equals(id_tipoEquipo)
                                select pr;
                }

                // CopyToDataTable throws when no row passes, for example when no row has the
                // zone's type. The catch then leaves dtProgramaciones as the caller passed it.
                DataTable dtZonaDetalles = query.CopyToDataTable();
                
                DataColumn column = new DataColumn("FechaPrevista");
                column.DataType = typeof(string);
                dtZonaDetalles.Columns.Add(column);
                
                foreach (DataRow fila in dtZonaDetalles.Rows)
                    fila["FechaPrevista"] = Format.General(Convert.ToDateTime(fila.Field<DateTime>("fechaPrevista")));

                pFechaPrevista = FechaPrevistaXUnsaved;

                var queryVerificacionPreventivo = from pr in dtZonaDetalles.AsEnumerable()
                                                  where pr.Field<int>("IdObjCentro").Equals(pIdCentro)
                                                  && pr.Field<string>("FechaPrevista").Equals(Format.General(pFechaPrevista))
                                                  && pr.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)
                                                  select pr;

                if (queryVerificacionPreventivo.Any())
                {
                    dtZonaDetalles = queryVerificacionPreventivo.CopyToDataTable();

                    foreach (DataRow oZonaDetalle in dtZonaDetalles.Rows)
                    {
                        DateTime fechaPrevista = oZonaDetalle.Field<DateTime>("fechaPrevista");
                        int idEquipo = oZonaDetalle.Field<int>("IdObjEquipo");
                        var oTipoEquipo = oEquipoNE.GetByID(idEquipo, false).TipoEquipo;
                        var temp = oTipoEquipo.GetPrimeroPadre;
                        var oTipoEquipoPadre = (temp is RevisionableDB) ? (temp as RevisionableDB).ObjectDB as TipoEquipamiento : temp as TipoEquipamiento;
                        var sub1 = oTipoEquipamientoNE.GetSubTiposEquipamiento(oTipoEquipoPadre.IdObjeto, idTipoEquipamiento: oTipoEquipo.IdObjeto);
                        var sub2 = oTipoEquipamientoNE.GetSubTiposEquipamiento(oTipoEquipoPadre.IdObjeto, idClaseEquipamiento: 3, idTipoEquipamiento: oTipoEquipo.IdObjeto);

                        oTipoEquipoPadre.SubTipoList = new List<TipoEquipamiento>(sub1);
                        oTipoEquipoPadre.SubTipoList = new List<TipoEquipamiento>(sub2);
                        Programacion Programacion;
                        // Each device is recalculated with the flag overload, passing true, as in
                        // the other zone detail methods.
                        CargarListaRevision(oTipoEquipoPadre, oTipoEquipo, idEquipo, fechaPrevista, true, out Programacion);
                    }
                }

                // The deferred query is read again over the FormatoNombre 5 table. When it yields
                // nothing, an empty copy of the columns is returned.
                dtProgramaciones = queryVerificacionPreventivo.Any() ? queryVerificacionPreventivo.CopyToDataTable() : dtZonaDetalles.Clone();

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        //Busca revisiones adelantadas
        private void CargarListaRevisionAnterior(TipoEquipamiento oTipoEquipoPadre, TipoEquipamiento oTipoEquipo, int idEquipo, DateTime fecha,
            DateTime fechaAnterior,
        out Programacion Programacion)
        {
            // The out value is never assigned after this line, so callers always receive null. The
            // calculated schedule stays in a local variable.
            Programacion = null;
            Revision Revision = null;

            if (oTipoEquipoPadre.TieneRevisiones2)
            {
                // If GetRevisiones yields nothing, Revision is null and the next line throws
                // NullReferenceException.
                Revision = oTipoEquipoPadre.GetRevisiones().FirstOrDefault();
                int mesIni;
                int diaIni;
                Revision.GetFechasInicioCalculo(fecha, oTipoEquipo, out mesIni, out diaIni);
                Periodicidad rProgramacion = oPeriodicidadNE.GetByID_Complete(Revision.IdObjPeridicidadRangoProgramacion.ToString(), false);

                //Desde la fecha anterior consultar
                int MesIniCalc = 1;
                // The earlier-date search starts from fixed month and day values of 1. It does not
                // use the mesIni and diaIni just computed. The date passed on is fechaAnterior,
                // not fecha.
                int DiaIniCalc = 1;
                int idProgramacion = 0;
                int idProgramacionAntigua = 0;
                bool esRangoMultiple = false;

                Programacion oProgramacion;
                oProgramacion = oProgramacionNE.GetByIDCalcular2(idEquipo.ToString(), MesIniCalc, DiaIniCalc,
                    fechaAnterior, idRevision: Revision.IdObjeto, out idProgramacion,
                    esRangoMultiple: esRangoMultiple, idProgramacionAntigua: idProgramacionAntigua, iLevel: 2);
            }
        }

        //Busca en los siguientes dias, este si coincide con la naturaleza del codigo
        public void CargarListaRevision(TipoEquipamiento oTipoEquipoPadre, TipoEquipamiento oTipoEquipo, int idEquipo, DateTime fecha,
            string pCodigoRevision,
            out Programacion Programacion)
        {
            // The named argument selects the overload that takes idObjPuntoAux but has no alerta
            // flag, and passes null for it.
            CargarListaRevision(oTipoEquipoPadre, oTipoEquipo, idEquipo, fecha, pCodigoRevision, out Programacion,idObjPuntoAux: null);
        }

        //Busca en los siguientes dias, este si coincide con la naturaleza del codigo
        public void CargarListaRevision(TipoEquipamiento oTipoEquipoPadre, TipoEquipamiento oTipoEquipo, int idEquipo, DateTime fecha,
            string pCodigoRevision, out Programacion Programacion, int? idObjPuntoAux)
        {
            // The schedule is calculated from the first revision of the parent type, with start
            // month and day derived from fecha and the child type, at level 2. If the parent type
            // reports no revisions, Programacion stays null.
            Programacion = null;
            Revision Revision = null;
            bool prog_valida = false;

            if (oTipoEquipoPadre.TieneRevisiones2)
            {
                int idProgramacion = 0;
                Revision = oTipoEquipoPadre.GetRevisiones().FirstOrDefault();
                int mesIni;
                int diaIni;
                Revision.GetFechasInicioCalculo(fecha, oTipoEquipo, out mesIni, out diaIni);
                if (Revision != null)
                {
                    Programacion = oProgramacionNE.GetByIDCalcular2(idEquipo.ToString(), mesIni, diaIni, fecha, Revision.IdObjeto,out idProgramacion, false, iLevel: 2);
                }

                // A result is valid when its code is not "Generica" and its revision id equals the
                // parent's first revision. This also requires Programacion.Revision to be set.
                if (Programacion != null)
                {
                    //Si la programacion es generica -> significa que no se encontraron revisiones que coincidan
                    if(Programacion.CodigoRevision != "Generica")
                    {
                        var cod = Programacion.Revision.IdObjeto;
                        if(Revision.IdObjeto == cod)
                        {
                            prog_valida = true;
                        }
                    }
                }
            }
        }

        //Busca en los siguientes dias, este si coincide con la naturaleza del codigo
        public void CargarListaRevision(TipoEquipamiento oTipoEquipoPadre, TipoEquipamiento oTipoEquipo, 
            int idEquipo, DateTime fecha,
            string pCodigoRevision,
            out Programacion Programacion, 
            int? idObjPuntoAux, bool alerta
            )
        {
            // This works like the overload without alerta, but a "Generica" result triggers a
            // second search. The second search is GetProgramacionRevisionNoPadre at level 3.
            Programacion = null;
            Revision Revision = null;
            bool prog_valida = false;

            if (oTipoEquipoPadre.TieneRevisiones2)
            {
                int idProgramacion = 0;
                Revision = oTipoEquipoPadre.GetRevisiones().FirstOrDefault();
                int mesIni;
                int diaIni;
                Revision.GetFechasInicioCalculo(fecha, oTipoEquipo, out mesIni, out diaIni);

                Programacion = oProgramacionNE.GetByIDCalcular2(idEquipo.ToString(), mesIni, diaIni, fecha, Revision.IdObjeto, out idProgramacion, false, iLevel: 2);

                if (Programacion != null)
                {
                    //Si la programacion es generica -> significa que no se encontraron revisiones que coincidan, por tanto se buscaran las que si pertenezcan
                    if (Programacion.CodigoRevision == "Generica")
                    {
                        Programacion = oProgramacionNE.GetProgramacionRevisionNoPadre(
                            idEquipo.ToString(),
                            Revision.IdObjeto, out idProgramacion, false, iLevel: 3);

                        if (Programacion != null)
                        {
                            prog_valida = true;
                        }
                        if (Programacion == null)
                        {
                            //Recomponer la Programacion con la informacion de mi revision
                            Programacion = new Programacion();
                            Programacion.Equipo = oEquipoNE.GetByID(idEquipo, false);
                            Programacion.Revision = Revision;
                            Programacion.FechaPrevista = fecha;
                            Programacion.CodigoRevision = Revision.Codigo;
                        }

                    }
                    else
                    {
                        // For a non-generic result, the ids are compared the same way as in the
                        // other overload.
                        var cod = Programacion.Revision.IdObjeto;
                        if (Revision.IdObjeto == cod)
                        {
                            prog_valida = true;
                        }
                    }
                }
            }
        }

        //Busca la prog siempre priorizando preventiva en este caso
        private void CargarListaRevisionSoloPreventiva(TipoEquipamiento oTipoEquipoPadre, TipoEquipamiento oTipoEquipo, int idEquipo, DateTime fecha,
            out Programacion Programacion)
        {
            // The schedule is calculated from the parent type's first revision, with no generic
            // fallback and no validity check. If the parent type reports no revisions,
            // Programacion stays null.
            Programacion = null;
            Revision Revision = null;

            int idProgramacion = 0;

            if (oTipoEquipoPadre.TieneRevisiones2)
            {
                Revision = oTipoEquipoPadre.GetRevisiones().FirstOrDefault();
                int mesIni;
                int diaIni;
                Revision.GetFechasInicioCalculo(fecha, oTipoEquipo, out mesIni, out diaIni);

                Programacion = oProgramacionNE.GetByIDCalcular2(idEquipo.ToString(), mesIni, diaIni, fecha, Revision.IdObjeto, out idProgramacion, false, iLevel: 2);
            }
        }
    }
}
