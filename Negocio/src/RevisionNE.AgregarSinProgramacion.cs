/*
 * Adds an equipment type to a revision that has no schedule yet, and reads the next-revision date
 * of an existing revision. Both methods work on in-memory DataTables held in the ArchivoDat and
 * ArchivoDatRevision datasets. AgregarTipoEquipamientoRevisionSinProgramacion runs only when the
 * equipment type has revision attributes not yet tied to a revision. It then creates one
 * ProgRevisionEq schedule row and one Revision row, each with a provisional negative id unless a
 * reusable schedule id is found. It links the pending attributes to the new revision and pushes
 * the result through DataProvider.UpdateSincroClienteServidor while DataService.PermitirGuardar is
 * temporarily true. ObtenerFechaSiguienteRevision narrows the schedules to a centre, zone and
 * equipment type, then finds the revision on a given planned date within them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BaseNegocio;
using Data;
using Datos;
using Entidades;
using GrupoTecnico = Entidades.GrupoTecnico;


namespace Negocio {
    using static GestorArchivos;

    /// <summary>
    /// Clase RevisionNE. 
    /// </summary>
    public partial class RevisionNE : BaseNE<Revision> {

        /// <summary>
        /// Reports its outcome through pRet. The value is 1 when the type has no pending revision
        /// attributes, and the method then throws. It is 2 when the sync call returned false, and 0
        /// when the sync succeeded or a schedule already existed so nothing was added.
        /// </summary>
        public void AgregarTipoEquipamientoRevisionSinProgramacion(TipoEquipamiento pTipoEquipamiento, DateTime pFechaPrevista, int idPeriodicidad, int idCentro, int idZona, string pCodigoRevision, ref int pRet) {
            try {
                // Both start at zero and are passed by reference to UpdateSincroClienteServidor,
                // which may overwrite them.
                double pFechaSincroProgRevCliente = 0;
                double pFechaSincroProgRevServidor = 0;

                var idTipoEquipamiento = 0;
                var mesincio = 0;
                DateTime fechaFin;
                var diaInicio = 1;

                // pRet stays -1 only if an exception escapes before any later assignment.
                pRet = -1;

                var dtProgComp = ArchivoDat.Ds.Tables["ProgramacionCentro"];
                var programacion = new ZonaDetalleRevisionNE();
                var dtProgramacion = programacion.GetDataTable();

                var dtAtributoTipoRevision = ArchivoDatRevision.Ds.Tables["AtributoTipoRevision"];

                var tipoEquipamientoNe = new TipoEquipamientoNE();

                var periodicidadNE = new PeriodicidadNE();
                var periodicidad = periodicidadNE.GetByID(idPeriodicidad.ToString());

                var dtProgRevisionEq = ArchivoDatRevision.Ds.Tables["ProgRevisionEq"];

                var dtRevision = ArchivoDatRevision.Ds.Tables["Revision"];

                // Counts attribute rows for this type that are not yet linked to a revision; the
                // same filter is reused later to link exactly these rows to the new revision.
                var count = dtAtributoTipoRevision.AsEnumerable().Where(atr => atr.Field<int>("IdObjTipoEquipamiento").Equals(pTipoEquipamiento.IdObjeto) && atr["IdObjRevision"] == DBNull.Value).Count();

                var guardar = false;

                //Creo la programación de la revisión vacía
                var listTiposEquipamientoSeleccionados = new List<TipoEquipamiento>();
                // The list holds only the one type, so the loop below runs once.
                listTiposEquipamientoSeleccionados.Add(pTipoEquipamiento);


                if (count > 0)// tiene atributos de revisión
                {
                    foreach (var tipoEquipamiento in listTiposEquipamientoSeleccionados) {
                        idTipoEquipamiento = tipoEquipamiento.IdObjeto;

                        var grupoTecnico = new TecnicoGrupoTecnicoNE();
                        // Groups of the current technician; the code later reads element [0], so
                        // at least one row must come back.
                        var tecnicoGrupoTecnico = grupoTecnico.GetAll("IdObjTecnico=" + DataProvider.IdObjTecnico, "", 0);



                        // A schedule is keyed here by equipment type and centre only; when one
                        // exists nothing is created for this type and guardar stays false.
                        var progRevisionExistente = dtProgRevisionEq.AsEnumerable().Where(pr => pr.Field<int>("IdObjTipoEquipamiento").Equals(idTipoEquipamiento) && pr.Field<int>("IdObjCentro").Equals(idCentro)).FirstOrDefault();

                        //si todavía no hay ningun tipo de equipamiento de esta revisión
                        if (progRevisionExistente == null) {
                            int pIdProgRevision = 0;

                            int idPgromRev = 0;
                            bool paraCrear = false;

                            // Looks for a centre programme row for this centre, zone and type that
                            // has no revision yet; its IdObjProgRevisionEq, if any, is reused as
                            // the schedule id.
                            var pc2 =
                                dtProgComp.AsEnumerable()
                                    .Where(
                                        pc =>
                                            pc.Field<int>("IdObjCentro").Equals(idCentro) &&
                                            pc.Field<int>("IdObjZona").Equals(idZona) &&
                                            pc.Field<int>("IdObjTipoEquipamiento").Equals(pTipoEquipamiento.IdObjeto)
                                            && pc["IdObjRevision"] == DBNull.Value)
                                    .FirstOrDefault();

                            if (pc2 != null) {
                                idPgromRev = ((int)pc2["IdObjProgRevisionEq"]);
                            }


                            // Without a reusable id a provisional negative id is made. If the
                            // smallest existing IdObjeto is -3 the new id is -4; if it is 5, or
                            // the table is empty, it is clamped to 0 and becomes -1.
                            if (idPgromRev == 0) {
                                pIdProgRevision = 0;
                                //busco el anterior menor en la tabla y le resto uno
                                if (dtProgRevisionEq.Rows.Count > 0) {
                                    pIdProgRevision =
                                        dtProgRevisionEq.AsEnumerable()
                                            .Select(pc => pc.Field<int>("IdObjeto"))
                                            .Min();
                                    if (pIdProgRevision > 0) {
                                        pIdProgRevision = 0;
                                    }
                                }
                                pIdProgRevision--;
                            }
                            else {
                                pIdProgRevision = idPgromRev;
                            }

                            // mesincio and fechaFin come from the first programme row for the
                            // centre and zone, whatever its type; with no match they are 0 and
                            // default(DateTime).
                            mesincio = dtProgComp.AsEnumerable()
                                .Where(
                                    pc =>
                                        pc.Field<int>("IdObjCentro").Equals(idCentro) &&
                                        pc.Field<int>("IdObjZona").Equals(idZona)).Select(
                                            pc => pc.Field<int>("mesinciocalculo")).FirstOrDefault();

                            fechaFin = dtProgComp.AsEnumerable()
                                .Where(
                                    pc =>
                                        (pc.Field<int>("IdObjCentro").Equals(idCentro) &&
                                         pc.Field<int>("IdObjZona").Equals(idZona))).Select(
                                             pc => pc.Field<DateTime>("fechainiciovigencia")).FirstOrDefault();


                            // Overwrites the initial 1: FirstOrDefault yields 0 when no programme
                            // row with a revision matches this type, centre and code.
                            diaInicio = dtProgComp.AsEnumerable().Where(x => x["IdObjRevision"] != DBNull.Value).Where(pc =>
                                pc.Field<int>("IdObjTipoEquipamiento").Equals(idTipoEquipamiento) &&
                                pc.Field<int>("IdObjCentro").Equals(idCentro) &&
                                pc.Field<string>("CodigoRevision").Equals(pCodigoRevision)).Select(
                                    pc => pc.Field<int>("diainiciocalculo")).FirstOrDefault();

                            // Falls back to 0 when no programme row with a revision type exists
                            // for this centre and type.
                            var idObjTipoRevision = dtProgComp.AsEnumerable().Where(x => x["IdObjTipoRevision"] != DBNull.Value).Where(pc =>
                                pc.Field<int>("IdObjCentro").Equals(idCentro) &&
                                pc.Field<int>("IdObjTipoEquipamiento").Equals(idTipoEquipamiento)).Select(
                                    pc => pc.Field<int>("IdObjTipoRevision")).FirstOrDefault();


                            var dr = dtProgRevisionEq.NewRow();
                            // IdObjeto, IdCliente and IdServer all get the same id, negative when
                            // provisional.
                            dr.SetField("IdObjeto", pIdProgRevision);
                            dr.SetField("IdCliente", pIdProgRevision);
                            dr.SetField("IdServer", pIdProgRevision);
                            dr.SetField("idObjCentro", idCentro);
                            dr.SetField("IdObjTipoEquipamiento", idTipoEquipamiento);
                            dr.SetField("IdObjPeriodicidad", idPeriodicidad);
                            dr.SetField("codigoRevision", "");
                            dr.SetField("fechaalta", DateTime.Now.ToFullDateString());
                            dr.SetField("activo", (byte)1);
                            dr.SetField("fechainactivo", DateTime.Now.ToFullDateString());


                            // A default(DateTime) from the earlier FirstOrDefault means no
                            // programme row existed; it is detected by its formatted text.
                            if (fechaFin.ToShortDateString2() == "01/01/0001") {
                                //No tenía fecha de inicio, significaba que se estaba creando por la parte de zonas.
                                string fechaIni = "";
                                // The start date becomes the first day of the planned month. With
                                // month 3, the text "01/3/<year>" is built, and Convert.ToDateTime
                                // reads it using the current culture's day and month order.
                                fechaIni = Convert.ToDateTime("01/" + pFechaPrevista.Month + "/" + pFechaPrevista.Year).ToShortDateString2();
                                dr.SetField("fechainiciovigencia", fechaIni);

                            }
                            else {
                                // A found start date is converted to UTC before being formatted.
                                dr.SetField("fechainiciovigencia", fechaFin.ToUniversalTime().ToFullDateString());

                            }

                            dr.SetField("mesinciocalculo", mesincio);
                            dr.SetField("idObjZona", idZona);
                            // Indexing [0] throws if the technician belongs to no group.
                            dr.SetField("IdObjGrupoTecnico", tecnicoGrupoTecnico[0].IdObjGrupoTecnico);
                            dr.SetField("diainiciocalculo", diaInicio);   
                            Global.GenerarIDSincroAlta(dr);

                            dtProgRevisionEq.Rows.Add(dr);

                            // AcceptChanges marks every pending row of ProgRevisionEq as
                            // Unchanged, not only this one. A schedule that reuses an existing id
                            // is therefore not left as Added, while a new negative-id schedule
                            // keeps its Added state.
                            if (idPgromRev != 0) { dtProgRevisionEq.AcceptChanges(); }



                            var pIdRevision = 0;
                            pIdRevision = 0;
                            //busco el anterior menor en la tabla y le resto uno
                            if (dtRevision.Rows.Count > 0) {
                                // Same scheme as the schedule id: smallest existing id, clamped to
                                // 0 if positive, then decremented, so revision ids created here
                                // are always negative.
                                pIdRevision =
                                    dtRevision.AsEnumerable().Select(pc => pc.Field<int>("IdObjeto")).Min();
                                if (pIdRevision > 0) {
                                    pIdRevision = 0;
                                }
                            }
                            pIdRevision--;

                            //Creo la revision asociada
                            var newDr = dtRevision.NewRow();
                            newDr.SetField("IdObjeto", pIdRevision);
                            newDr.SetField("IdCliente", pIdRevision);
                            newDr.SetField("IdServer", pIdRevision);
                            newDr.SetField("Codigo", pCodigoRevision);
                            newDr.SetField("codigoBarra", "");
                            newDr.SetField("facturado", (byte)0);
                            newDr.SetField("codigofactura", "");
                            newDr.SetField("descripcionfactura", "");
                            newDr.SetField("precioUnitarioFactura", (float)0);
                            newDr.SetField("observaciontecnico", "");
                            newDr.SetField("fechaRevision", "");
                            newDr.SetField("tiemposeg", 0);
                            // The planned date is stored as the real start, while the real end and
                            // revision date stay empty until the revision is worked.
                            newDr.SetField("fechainicioreal", pFechaPrevista.ToFullDateString());
                            newDr.SetField("fechafinreal", "");
                            newDr.SetField("CantEquipos", 0);
                            newDr.SetField("CantEquiposRevisados", 0);
                            newDr.SetField("IdObjTipoEquipamiento", idTipoEquipamiento);
                            newDr.SetField("precerrado", (byte)0);
                            newDr.SetField("FechaPrevista", pFechaPrevista.ToShortDateString2());
                            newDr.SetField("cerrado", (byte)0);
                            newDr.SetField("precerrado", (byte)0);
                            newDr.SetField("IdObjGrupoTecnico", tecnicoGrupoTecnico[0].IdObjGrupoTecnico);
                            // Ties the revision to the schedule created above, by its provisional
                            // or reused id.
                            newDr.SetField("IdObjProgRevisionEq", pIdProgRevision);
                            newDr.SetField("IdObjTipoRevision", idObjTipoRevision);
                            Global.GenerarIDSincroAlta(newDr);

                            dtRevision.Rows.Add(newDr);


                            //Actualizo la referencia al ID Provisorio de la Revision en los atributos, si es que los hay
                            var atributos = dtAtributoTipoRevision.AsEnumerable().Where(atr => atr.Field<int>("IdObjTipoEquipamiento").Equals(idTipoEquipamiento) && atr["IdObjRevision"] == DBNull.Value).ToList();
                            // Each pending attribute gets the revision's provisional id, so the
                            // count check will not match them again for this type.
                            foreach (var atributo in atributos) {
                                atributo.SetField("IdObjRevision", pIdRevision);
                            }



                            guardar = true;
                        }
                    }


                    // Runs even when no schedule was added, committing any pending changes in the
                    // attribute table.
                    dtAtributoTipoRevision.AcceptChanges();

                    // 2 remains only if the sync below is attempted and returns false.
                    pRet = 2;
                    //Si le agregamos alguna programación entonces guardo los cambios
                    if (guardar) {
                        // Saving is enabled only around the sync call and disabled right after it.
                        DataService.PermitirGuardar = true;

                        var censoAsentaminetosSincro = "";
                        var censoAsentaminetosSyncId = "";
                        var tipoEquipamientoSincro = false;
                       

                        var pFechaSincroGrupoTecnicoCliente = Global.GetFechaUltimaSincronizacionZonaRevision();
                        // The zone-revision sync time and the other locals are passed by
                        // reference, so the call can update them; the returned flag decides pRet.
                        var ret = DataProvider.UpdateSincroClienteServidor(pCodigoRevision, idZona, ref pFechaSincroGrupoTecnicoCliente, ref tipoEquipamientoSincro, false, ref pFechaSincroProgRevCliente, ref pFechaSincroProgRevServidor, ref censoAsentaminetosSincro, ref censoAsentaminetosSyncId, true);

                        DataService.PermitirGuardar = false;
                        if (ret) { pRet = 0; }


                    }
                    else {
                        // An existing schedule meant nothing was added, so no sync is needed and
                        // the result counts as success.
                        pRet = 0;
                    }


                }
                else {
                    // Because pRet is passed by reference, the caller still sees 1 after the
                    // exception below.
                    pRet = 1;//no tiene atributos de revision asociados a ese tipo de equipamiento
                    throw new Exception("No se puede agregar el tipo de equipamiento seleccionado porque no tiene atributos de revision asociados al tipo de revision actual");
                }



            }
            catch (Exception ex) {
                throw ex;
            }
        }




        /// <summary>
        /// Returns the FechaSiguienteRevision of the first revision planned for pFechaPrevista
        /// under a schedule of the given centre, zone and equipment type, or DateTime.MinValue when
        /// none is found.
        /// </summary>
        public DateTime ObtenerFechaSiguienteRevision(int idCEntro, int idZona, int idTipoEquipamiento, DateTime pFechaPrevista) {

            // Stays DateTime.MinValue on no match and on any error.
            var missingdate = DateTime.MinValue;

            try {


                var dt = GetDataTable();

                // Schedules of the requested centre, zone and equipment type; each revision points
                // to one of them.
                var dtProg = ArchivoDatRevision.Ds.Tables["ProgRevisionEq"];
                // Deleted rows are skipped because reading fields of a deleted DataRow throws.
                // Nullable reads make rows with a null centre, zone or type compare unequal and
                // drop out, and the HashSet gives constant-time lookups below.
                var idsProg = new HashSet<int>(dtProg.AsEnumerable()
                    .Where(p => p.RowState != DataRowState.Deleted && p.Field<int?>("IdObjCentro") == idCEntro && p.Field<int?>("IdObjZona") == idZona
                        && p.Field<int?>("IdObjTipoEquipamiento") == idTipoEquipamiento)
                    .Select(p => p.Field<int>("IdObjeto")));


                // FechaPrevista is stored as text, so the date is compared in ToShortDateString2
                // form. Rows without a schedule link are filtered before the lookup. A null
                // FechaSiguienteRevision on the match makes Field<DateTime> throw, which the catch
                // turns into MinValue.
                missingdate = dt.AsEnumerable().Where(x => x.RowState != DataRowState.Deleted).Where(r => r.Field<string>("FechaPrevista").Equals(pFechaPrevista.ToShortDateString2())
                        && r["IdObjProgRevisionEq"] != DBNull.Value && idsProg.Contains(r.Field<int>("IdObjProgRevisionEq")))
                    .Select(r => r.Field<DateTime>("FechaSiguienteRevision")).FirstOrDefault();

                return missingdate;
            }
            catch (Exception ex) {
                // Errors are logged to the console instead of propagating, and the caller receives
                // MinValue.
                Consola.WriteLine("Error al obtener fecha siguiente revision: " + ex.Message);
                return missingdate;
            }
        }






    }
}
