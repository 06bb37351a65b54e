/*
 * Filters a technician's work items against a planning table, whose rows link IdObjTecnico to a
 * linked document (IdObjTipoDocumentoVinculado plus CodigoDocumentoVinculado) with a
 * fechahorainicio and a fechahorafin. GetMinMaxFechaPlan takes the rows of one document for
 * DataProvider.IdObjTecnico and reduces them to a single start-to-end text span.
 * FiltrarTrabajosPlan works in two stages. It first narrows a list of revisions, Trabajo objects
 * or DataRows by centre and numeric state. It then keeps only the items that have a planning row
 * for that technician inside a date window. Both methods reload the table into the shared field
 * before reading it, so they work from current data rather than the constructor's copy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Negocio
{
    /// <summary>
    /// Inherits Iniciar, GetDataTable and GetByID from
    /// BaseNE&lt;Entidades.PlanificacionTrabajoTecnico&gt;. The methods here read the planning data
    /// as a DataTable and match its rows by column name, not as entity objects.
    /// </summary>
    public class PlanificacionTrabajoTecnicoNE : BaseNegocio.BaseNE<Entidades.PlanificacionTrabajoTecnico>
    {
        /// <summary>
        /// Shared snapshot of the planning table. The constructor fills it first, and each
        /// filtering method overwrites it with a fresh GetDataTable result, so after any call it
        /// holds the latest reload.
        /// </summary>
        DataTable dtPlanificacionTrabajoTecnico;
        #region Constructores

        /// <summary>
        /// Runs the base-class Iniciar first and only then loads the planning table into
        /// dtPlanificacionTrabajoTecnico.
        /// </summary>
        public PlanificacionTrabajoTecnicoNE()
        {
            Iniciar();
            dtPlanificacionTrabajoTecnico = GetDataTable();
        }

        /// <summary>
        /// Forwards the key unchanged to the base-class GetByID and returns whatever entity that
        /// lookup yields.
        /// </summary>
        public Entidades.PlanificacionTrabajoTecnico GetById(string strID)
        {

            Entidades.PlanificacionTrabajoTecnico oPlanificacionTrabajoTecnico = GetByID(strID);
            return oPlanificacionTrabajoTecnico;
        }

        /// <summary>
        /// Returns one text span for the document identified by pTipoDocumento and
        /// pCodigoDocumento, using only the planning rows of DataProvider.IdObjTecnico. The span
        /// runs from the earliest fechahorainicio to the latest fechahorafin, each formatted by
        /// ToDateTimeString and joined with " - ". For example, rows 09:00–11:00 and 15:00–18:00
        /// give the 09:00 start and the 18:00 end, and the gap between them is not shown.
        /// </summary>
        public string GetMinMaxFechaPlan(string pCodigoDocumento, int pTipoDocumento)
        {
            // The empty initial value is never returned, because result is overwritten before the
            // only return and every failure leaves through the catch.
            string result = "";
            try
            {
                // Reloads the table so that rows added or changed since construction are included.
                dtPlanificacionTrabajoTecnico = GetDataTable();

                // The nested ifs act as an AND over technician, document type and document code,
                // and a row failing any test returns false. Field<int> throws on a DBNull cell,
                // and Min on an empty DateTime sequence throws InvalidOperationException, so a
                // document with no matching row ends in the catch below.
                var fechaDesde = dtPlanificacionTrabajoTecnico.AsEnumerable().Where(p =>
                                                {
                                                    if (p.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico))
                                                        if (p.Field<int>("IdObjTipoDocumentoVinculado").Equals(pTipoDocumento))
                                                            return p.Field<string>("CodigoDocumentoVinculado").Equals(pCodigoDocumento);
                                                    return false;
                                                })
                                             .Select(p => p.Field<DateTime>("fechahorainicio")).Min();

                // Runs the same filter a second time, and Max picks the latest end. That end may
                // belong to a different row than the earliest start found above.
                var fechaHasta = dtPlanificacionTrabajoTecnico.AsEnumerable().Where(p =>
                                                {
                                                    if (p.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico))
                                                        if (p.Field<int>("IdObjTipoDocumentoVinculado").Equals(pTipoDocumento))
                                                            return p.Field<string>("CodigoDocumentoVinculado").Equals(pCodigoDocumento);
                                                    return false;
                                                })
                                             .Select(p => p.Field<DateTime>("fechahorafin")).Max();



                // The two dates come from the same set of matching rows, so the span covers every
                // planned row of the document.
                result = fechaDesde.ToDateTimeString() + " - " + fechaHasta.ToDateTimeString();
                return result;

            }
            catch (Exception ex)
            {
                // The exception is passed on to the caller, so a missing document surfaces as an
                // exception rather than as an empty or default string.
                throw ex;
            }
        }

        /// <summary>
        /// Narrows oList in two stages and returns a new list. The first stage filters by centre
        /// (only when idCentro is not null) and by the numeric estado, with rules that depend on T.
        /// The second stage requires a planning row for DataProvider.IdObjTecnico whose document
        /// type and code match the item and whose start and end dates both fall in
        /// pFechaDesde..pFechaHasta. Only the Date parts are compared, so a plan from the 10th at
        /// 22:00 to the 11th at 02:00 passes a 10th–11th window but fails a 10th–10th one.
        /// </summary>
        public List<T> FiltrarTrabajosPlan<T>(List<T> oList, int[] idCentro, int estado,
            DateTime pFechaDesde, DateTime pFechaHasta)
        {
            // Any exception inside makes the method return null instead of a list; this includes a
            // DBNull read through Field<int> or a failed cast. Callers therefore get null on
            // failure and an empty list when nothing matches.
            try
            {
                // Tabla de planificaciones
                dtPlanificacionTrabajoTecnico = GetDataTable();
                // Stays empty when T is none of the three handled type names, so such calls return
                // an empty list.
                List<T> resultado = new List<T>();

                // Dispatches on the simple type name rather than on the type itself, because
                // nameof yields only the short names RevisionPlanificadaTecnico, Trabajo and
                // DataRow.
                switch (typeof(T).Name)
                {
                    case nameof(Entidades.RevisionPlanificadaTecnico):
                        // The cast succeeds because T is this type here. The result is a new List
                        // that holds the caller's own items.
                        var listaRevisiones = oList.Cast<Entidades.RevisionPlanificadaTecnico>().ToList();
                        // With centres given, every state also requires the item's IdObjCentro to
                        // be in idCentro. An estado outside 0 to 5 matches no case and leaves the
                        // list unfiltered, even by centre.
                        if (idCentro != null)
                            switch (estado)
                            {
                                // Pendientes
                                case 0:
                                    // State 0 applies the centre test alone, with no flag check.
                                    listaRevisiones = listaRevisiones.Where(oTrabajo => idCentro.Contains(oTrabajo.IdObjCentro)).ToList();
                                    break;
                                // En Curso
                                case 1:
                                    // State 1 requires EstadoAvance, Cerrado and PreCerrado all to
                                    // be 0.
                                    listaRevisiones = listaRevisiones.Where(oTrabajo => idCentro.Contains(oTrabajo.IdObjCentro)
                                        && oTrabajo.EstadoAvance.Equals(0) && oTrabajo.Cerrado.Equals(0) && oTrabajo.PreCerrado.Equals(0)).ToList();
                                    break;
                                // Programadas
                                case 2:
                                    // State 2 excludes closed and pre-closed items but, unlike
                                    // state 1, accepts any EstadoAvance.
                                    listaRevisiones = listaRevisiones.Where(oTrabajo => idCentro.Contains(oTrabajo.IdObjCentro) && oTrabajo.Cerrado.Equals(0) && oTrabajo.PreCerrado.Equals(0)).ToList();
                                    break;
                                // Iniciadas
                                case 3:
                                    // State 3 accepts EstadoAvance 1 or any FechaRealInicio later
                                    // than DateTime.MinValue, provided PreCerrado is 0. An item
                                    // that is closed but not pre-closed can still pass.
                                    listaRevisiones = listaRevisiones.Where(oTrabajo => idCentro.Contains(oTrabajo.IdObjCentro) && (oTrabajo.EstadoAvance.Equals(1)
                                        || oTrabajo.FechaRealInicio != DateTime.MinValue) && oTrabajo.PreCerrado.Equals(0)).ToList();
                                    break;
                                // Precerradas
                                case 4:
                                    // Only PreCerrado is tested here, so Cerrado may hold either
                                    // value.
                                    listaRevisiones = listaRevisiones.Where(oTrabajo => idCentro.Contains(oTrabajo.IdObjCentro) && oTrabajo.PreCerrado.Equals(1)).ToList();
                                    break;
                                // Cerradas
                                case 5:
                                    // Only Cerrado is tested here, so PreCerrado may hold either
                                    // value.
                                    listaRevisiones = listaRevisiones.Where(oTrabajo => idCentro.Contains(oTrabajo.IdObjCentro) && oTrabajo.Cerrado.Equals(1)).ToList();
                                    break;
                            }
                        else
                            switch (estado)
                            {
                                // Pendientes
                                case 0:
                                    // Without centres, states 0 and 1 keep every item, and the
                                    // Select only makes an identity copy.
                                    listaRevisiones = listaRevisiones.Select(oTrabajo => oTrabajo).ToList();
                                    break;
                                // En Curso
                                case 1:
                                    listaRevisiones = listaRevisiones.Select(oTrabajo => oTrabajo).ToList();
                                    break;
                                // Programadas
                                case 2:
                                    // Same flag rule as state 2 in the centre branch, without the
                                    // centre test.
                                    listaRevisiones = listaRevisiones.Where(oTrabajo => oTrabajo.Cerrado.Equals(0) && oTrabajo.PreCerrado.Equals(0)).ToList();
                                    break;
                                // Iniciadas
                                case 3:
                                    // Without centres, state 3 checks EstadoAvance 1 only. The
                                    // FechaRealInicio alternative from the centre branch is not
                                    // applied here.
                                    listaRevisiones = listaRevisiones.Where(oTrabajo => oTrabajo.EstadoAvance.Equals(1) && oTrabajo.PreCerrado.Equals(0)).ToList();
                                    break;
                                // Precerradas
                                case 4:
                                    listaRevisiones = listaRevisiones.Where(oTrabajo => oTrabajo.PreCerrado.Equals(1)).ToList();
                                    break;
                                // Cerradas
                                case 5:
                                    listaRevisiones = listaRevisiones.Where(oTrabajo => oTrabajo.Cerrado.Equals(1)).ToList();
                                    break;
                            }

                        // Second stage: an item survives only if at least one planning row matches
                        // it, and the survivors keep their order from listaRevisiones.
                        List<Entidades.RevisionPlanificadaTecnico> listaFiltradoRevisiones = new List<Entidades.RevisionPlanificadaTecnico>();

                        // Iterates the list already narrowed by state, so items dropped there are
                        // never looked up.
                        foreach (var oTrabajo in listaRevisiones)
                        {
                            // Scans the whole planning table for each item, so the cost grows with
                            // the number of items times the number of planning rows.
                            // FirstOrDefault stops at the first match in table order, and the
                            // matched row is only tested against null.
                            var oPlanificacionTrabajoTecnico = dtPlanificacionTrabajoTecnico.AsEnumerable().Where(p =>
                            {
                                // Compares the revision's IdTipoEntidad and Codigo with the row's
                                // linked document type and code. The code test is case-sensitive
                                // string equality.
                                if (p.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico))
                                    if (p.Field<DateTime>("fechahorainicio").Date >= pFechaDesde.Date)
                                        if (p.Field<DateTime>("fechahorafin").Date <= pFechaHasta.Date)
                                            if (p.Field<int>("IdObjTipoDocumentoVinculado").Equals(oTrabajo.IdTipoEntidad))
                                                return p.Field<string>("CodigoDocumentoVinculado").Equals(oTrabajo.Codigo);
                                return false;
                            }).FirstOrDefault();

                            if (oPlanificacionTrabajoTecnico != null)
                                listaFiltradoRevisiones.Add(oTrabajo);
                        }
                        // T is RevisionPlanificadaTecnico here, so the cast only changes the
                        // static type of the list.
                        resultado = listaFiltradoRevisiones.Cast<T>().ToList();
                        break;

                    // The Trabajo branch applies the same centre and state rules as the revision
                    // branch, case for case. It differs only in the planning lookup further down.
                    case nameof(Entidades.Trabajo):
                        var listaTrabajos = oList.Cast<Entidades.Trabajo>().ToList();
                        if (idCentro != null)
                            switch (estado)
                            {
                                // Pendientes
                                case 0:
                                    listaTrabajos = listaTrabajos.Where(oTrabajo => idCentro.Contains(oTrabajo.IdObjCentro)).ToList();
                                    break;
                                // En Curso
                                case 1:
                                    listaTrabajos = listaTrabajos.Where(oTrabajo => idCentro.Contains(oTrabajo.IdObjCentro)
                                        && oTrabajo.EstadoAvance.Equals(0) && oTrabajo.Cerrado.Equals(0) && oTrabajo.PreCerrado.Equals(0)).ToList();
                                    break;
                                // Programadas
                                case 2:
                                    listaTrabajos = listaTrabajos.Where(oTrabajo => idCentro.Contains(oTrabajo.IdObjCentro) && oTrabajo.Cerrado.Equals(0) && oTrabajo.PreCerrado.Equals(0)).ToList();
                                    break;
                                // Iniciadas
                                case 3:
                                    listaTrabajos = listaTrabajos.Where(oTrabajo => idCentro.Contains(oTrabajo.IdObjCentro) && (oTrabajo.EstadoAvance.Equals(1)
                                        || oTrabajo.FechaRealInicio != DateTime.MinValue) && oTrabajo.PreCerrado.Equals(0)).ToList();
                                    break;
                                // Precerradas
                                case 4:
                                    listaTrabajos = listaTrabajos.Where(oTrabajo => idCentro.Contains(oTrabajo.IdObjCentro) && oTrabajo.PreCerrado.Equals(1)).ToList();
                                    break;
                                // Cerradas
                                case 5:
                                    listaTrabajos = listaTrabajos.Where(oTrabajo => idCentro.Contains(oTrabajo.IdObjCentro) && oTrabajo.Cerrado.Equals(1)).ToList();
                                    break;
                            }
                        else
                            switch (estado)
                            {
                                // Pendientes
                                case 0:
                                    listaTrabajos = listaTrabajos.Select(oTrabajo => oTrabajo).ToList();
                                    break;
                                // En Curso
                                case 1:
                                    listaTrabajos = listaTrabajos.Select(oTrabajo => oTrabajo).ToList();
                                    break;
                                // Programadas
                                case 2:
                                    listaTrabajos = listaTrabajos.Where(oTrabajo => oTrabajo.Cerrado.Equals(0) && oTrabajo.PreCerrado.Equals(0)).ToList();
                                    break;
                                // Iniciadas
                                case 3:
                                    listaTrabajos = listaTrabajos.Where(oTrabajo => oTrabajo.EstadoAvance.Equals(1) && oTrabajo.PreCerrado.Equals(0)).ToList();
                                    break;
                                // Precerradas
                                case 4:
                                    listaTrabajos = listaTrabajos.Where(oTrabajo => oTrabajo.PreCerrado.Equals(1)).ToList();
                                    break;
                                // Cerradas
                                case 5:
                                    listaTrabajos = listaTrabajos.Where(oTrabajo => oTrabajo.Cerrado.Equals(1)).ToList();
                                    break;
                            }

                        List<Entidades.Trabajo> listaFiltradoTrabajos = new List<Entidades.Trabajo>();

                        // Items removed by the state stage never reach this loop and never get a
                        // FechaPlanificador from it.
                        foreach (var oTrabajo in listaTrabajos)
                        {
                            // Unlike the revision lookup, the matching rows are ordered by
                            // fechahorainicio before FirstOrDefault, so the chosen row has the
                            // earliest planned start within the window.
                            var oPlanificacionTrabajoTecnico = dtPlanificacionTrabajoTecnico.AsEnumerable().Where(p =>
                            {
                                if (p.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico))
                                    if (p.Field<DateTime>("fechahorainicio").Date >= pFechaDesde.Date)
                                        if (p.Field<DateTime>("fechahorafin").Date <= pFechaHasta.Date)
                                            if (p.Field<int>("IdObjTipoDocumentoVinculado").Equals(oTrabajo.IdTipoEntidad))
                                                return p.Field<string>("CodigoDocumentoVinculado").Equals(oTrabajo.Codigo);
                                return false;
                            }).OrderBy(p => p.Field<DateTime>("fechahorainicio")).FirstOrDefault();

                            // Items with no planning row in the window are dropped and keep
                            // whatever FechaPlanificador they had before.
                            if (oPlanificacionTrabajoTecnico != null)
                            {
                                // Writes that earliest start into FechaPlanificador on the
                                // caller's own Trabajo object, so the input items change even if
                                // the returned list is discarded. For example, plans starting at
                                // 14:00 and 09:00 on the same day give 09:00.
                                oTrabajo.FechaPlanificador = oPlanificacionTrabajoTecnico.Field<DateTime>("fechahorainicio");
                                listaFiltradoTrabajos.Add(oTrabajo);
                            }
                        }
                        resultado = listaFiltradoTrabajos.Cast<T>().ToList();
                        break;


                    // DataRow lists are handled according to the name of their source table. That
                    // name is read from the first row, and the whole list is treated as coming
                    // from that table.
                    case nameof(DataRow):
                        var dtList = oList.Cast<DataRow>().ToList();

                        // An empty list skips all filtering and returns the empty resultado.
                        if (dtList.Count > 0)
                        {
                            // Type code compared with IdObjTipoDocumentoVinculado. It stays 0 for
                            // a table name not listed below; then no centre or state filter runs,
                            // and only planning rows of type 0 can match.
                            int intTipoEntidad = 0;

                            // fila is taken before any filtering, so the table-name checks further
                            // down still work after dtList has been narrowed or emptied.
                            DataRow fila = dtList[0];

                            switch (fila.Table.TableName)
                            {

                                // For Aviso rows, every path first drops rows whose
                                // fechaUltimaModificacion is DBNull.
                                case "Aviso":

                                    // With centres given, IdObjCentro must be a non-null int;
                                    // otherwise Field<int> throws and the method returns null.
                                    if (idCentro != null)
                                        switch (estado)
                                        {
                                            // Pendientes
                                            case 0:
                                                // State 0 applies the centre test only, with no
                                                // state test.
                                                dtList = dtList.Where(x => x["fechaUltimaModificacion"] != System.DBNull.Value).
                                                    Where(oAviso => idCentro.Contains(oAviso.Field<int>("IdObjCentro"))).ToList();
                                                break;
                                            // Todos los demás estados
                                            default:
                                                // Any other estado, including negatives and values
                                                // above 5, must equal IdObjEstadoAviso exactly. For
                                                // example, estado 2 keeps only rows whose
                                                // IdObjEstadoAviso is 2.
                                                dtList = dtList.Where(x => x["fechaUltimaModificacion"] != System.DBNull.Value).
                                                    Where(oAviso => idCentro.Contains(oAviso.Field<int>("IdObjCentro")))
                                                    .Where(oAviso => oAviso.Field<int>("IdObjEstadoAviso").Equals(estado)).ToList();
                                                break;
                                        }
                                    else
                                        switch (estado)
                                        {
                                            // Pendientes
                                            case 0:
                                                dtList = dtList.Where(x => x["fechaUltimaModificacion"] != System.DBNull.Value).
                                                    Select(oAviso => oAviso).ToList();
                                                break;
                                            // Todos los demás estados
                                            default:
                                                dtList = dtList.Where(x => x["fechaUltimaModificacion"] != System.DBNull.Value).
                                                    Where(oAviso => oAviso.Field<int>("IdObjEstadoAviso").Equals(estado)).ToList();
                                                break;
                                        }

                                    // Aviso rows are looked up in the planning table with type
                                    // code 108.
                                    intTipoEntidad = 108;

                                    break;

                                // For corrective actions, states 0 to 3 share one rule and do not
                                // test IdObjEstadoCorrectivo. Any other estado is compared with
                                // that column.
                                case "AccionCorrectiva":

                                    if (idCentro != null)
                                        switch (estado)
                                        {
                                            // Pendientes
                                            case 0:
                                            case 1:
                                            case 2:
                                            case 3:
                                                // Applies the modification-date test and the centre
                                                // test only.
                                                dtList = dtList.Where(x => x["fechaUltimaModificacion"] != System.DBNull.Value)
                                                    .Where(oCorrectivo => idCentro.Contains(oCorrectivo.Field<int>("IdObjCentro"))).ToList();
                                                break;
                                            // Todos los demás estados
                                            default:
                                                // After the centre test, the row's
                                                // IdObjEstadoCorrectivo must equal estado.
                                                dtList = dtList.Where(x => x["fechaUltimaModificacion"] != System.DBNull.Value)
                                                    .Where(oCorrectivo => idCentro.Contains(oCorrectivo.Field<int>("IdObjCentro")))
                                                    .Where(oCorrectivo => oCorrectivo.Field<int>("IdObjEstadoCorrectivo").Equals(estado)).ToList();
                                                break;
                                        }
                                    else
                                        switch (estado)
                                        {
                                            // Pendientes
                                            case 0:
                                            case 1:
                                            case 2:
                                            case 3:
                                                dtList = dtList.Where(x => x["fechaUltimaModificacion"] != System.DBNull.Value).Select(oCorrectivo => oCorrectivo).ToList();
                                                break;
                                            // Todos los demás estados
                                            default:
                                                // Without centres, only the modification-date test
                                                // and the state column test apply.
                                                dtList = dtList.Where(x => x["fechaUltimaModificacion"] != System.DBNull.Value)
                                                    .Where(oCorrectivo => oCorrectivo.Field<int>("IdObjEstadoCorrectivo").Equals(estado)).ToList();
                                                break;
                                        }

                                    if (dtList.Count > 0)
                                    {
                                        // The first row that survived the filter sets the type
                                        // here as 101 when its tipoOrdenTrabajo is 1, and as 102
                                        // otherwise; the loop below picks each corrective action's
                                        // type from its own row. If nothing survives, the type stays 0 and
                                        // the loop below has no rows to check anyway.
                                        int intTipoOrdenTrabajo = (int)dtList[0]["tipoOrdenTrabajo"];
                                        if (intTipoOrdenTrabajo == 1)
                                        {
                                            intTipoEntidad = 101;
                                        }
                                        else
                                        {
                                            intTipoEntidad = 102;
                                        }
                                    }

                                    break;

                                // Recogida and Entrega share one branch. The table name selects
                                // both the state column to compare and the type code to use.
                                case "Recogida":
                                case "Entrega":


                                    // As for corrective actions, states 0 to 3 skip the state
                                    // column test.
                                    if (idCentro != null)
                                        switch (estado)
                                        {
                                            // Pendientes
                                            case 0:
                                            case 1:
                                            case 2:
                                            case 3:
                                                dtList = dtList.Where(x => x["fechaUltimaModificacion"] != System.DBNull.Value).Where(oRecogidaEntrega => idCentro.Contains(oRecogidaEntrega.Field<int>("IdObjCentro"))).ToList();
                                                if (fila.Table.TableName == "Recogida")
                                                    intTipoEntidad = 105;
                                                else
                                                    intTipoEntidad = 107;
                                                break;
                                            // Todos los demás estados
                                            default:
                                                dtList = dtList.Where(oRecogidaEntrega => idCentro.Contains(oRecogidaEntrega.Field<int>("IdObjCentro"))).
                                                    Where(oRecogidaEntrega => idCentro.Contains(oRecogidaEntrega.Field<int>("IdObjCentro"))).ToList();

                                                // Recogida rows compare estado with
                                                // IdObjEstadoRecogida, and Entrega rows with
                                                // IdObjEstadoEntrega.
                                                if (fila.Table.TableName == "Recogida")
                                                    dtList = dtList.Where(oRecogidaEntrega => oRecogidaEntrega.Field<int>("IdObjEstadoRecogida").Equals(estado)).ToList();
                                                else
                                                    dtList = dtList.Where(oRecogidaEntrega => oRecogidaEntrega.Field<int>("IdObjEstadoEntrega").Equals(estado)).ToList();

                                                break;
                                        }
                                    else
                                        switch (estado)
                                        {
                                            // Pendientes
                                            case 0:
                                            case 1:
                                            case 2:
                                            case 3:
                                                dtList = dtList.Where(x => x["fechaUltimaModificacion"] != System.DBNull.Value)
                                                    .Select(oRecogidaEntrega => oRecogidaEntrega).ToList();

                                                if (fila.Table.TableName == "Recogida")
                                                    intTipoEntidad = 105;
                                                else
                                                    intTipoEntidad = 107;
                                                break;
                                            // Todos los demás estados
                                            default:
                                                // Without centres, the modification-date test is
                                                // followed by the table-specific state column.
                                                if (fila.Table.TableName == "Recogida")
                                                    dtList = dtList.Where(x => x["fechaUltimaModificacion"] != System.DBNull.Value)
                                                        .Where(oRecogidaEntrega => oRecogidaEntrega.Field<int>("IdObjEstadoRecogida").Equals(estado)).ToList();
                                                else
                                                    dtList = dtList.Where(x => x["fechaUltimaModificacion"] != System.DBNull.Value)
                                                        .Where(oRecogidaEntrega => oRecogidaEntrega.Field<int>("IdObjEstadoEntrega").Equals(estado)).ToList();
                                                break;
                                        }

                                    // Assigned here on every path, 105 for Recogida and 107 for
                                    // Entrega, whichever state branch ran above.
                                    if (fila.Table.TableName == "Recogida")
                                        intTipoEntidad = 105;
                                    else
                                        intTipoEntidad = 107;
                                    break;

                                // Taller follows the corrective-action pattern: states 0 to 3 skip
                                // the state test, and any other estado is compared with
                                // IdObjEstadoTaller.
                                case "Taller":

                                    // With centres given, IdObjCentro must be in idCentro on every
                                    // state path.
                                    if (idCentro != null)
                                        switch (estado)
                                        {
                                            // Pendientes
                                            case 0:
                                            case 1:
                                            case 2:
                                            case 3:
                                                dtList = dtList.Where(x => x["fechaUltimaModificacion"] != System.DBNull.Value)
                                                    .Where(oTaller => idCentro.Contains(oTaller.Field<int>("IdObjCentro")))
                                                    .Where(oTaller => idCentro.Contains(oTaller.Field<int>("IdObjCentro"))).ToList();
                                                break;
                                            // Todos los demás estados
                                            default:
                                                dtList = dtList.Where(x => x["fechaUltimaModificacion"] != System.DBNull.Value)
                                                    .Where(oTaller => idCentro.Contains(oTaller.Field<int>("IdObjCentro")))
                                                    .Where(oTaller => oTaller.Field<int>("IdObjEstadoTaller").Equals(estado)).ToList();
                                                break;
                                        }
                                    else
                                        switch (estado)
                                        {
                                            // Pendientes
                                            case 0:
                                            case 1:
                                            case 2:
                                            case 3:
                                                dtList = dtList.Where(x => x["fechaUltimaModificacion"] != System.DBNull.Value).Select(oTaller => oTaller).ToList();
                                                break;
                                            // Todos los demás estados
                                            default:
                                                // Without centres, the modification-date test and
                                                // IdObjEstadoTaller equality are the only
                                                // conditions.
                                                dtList = dtList.Where(x => x["fechaUltimaModificacion"] != System.DBNull.Value).Where(oTaller => oTaller.Field<int>("IdObjEstadoTaller").Equals(estado)).ToList();
                                                break;
                                        }

                                    // Taller rows use type code 106 in the planning lookup.
                                    intTipoEntidad = 106;
                                    break;
                            }

                            // Second stage for DataRows: keeps each row that has a planning match,
                            // in dtList order.
                            List<DataRow> listaFiltradoDocumentosVinculados = new List<DataRow>();

                            // Scans the full planning table once per remaining row.
                            foreach (var oFila in dtList)
                            {
                                // intTipoFila is recomputed inside the loop, so one row's type
                                // never carries over to the next row.
                                int intTipoFila = intTipoEntidad;
                                if (fila.Table.TableName == "AccionCorrectiva")
                                    intTipoFila = (int)oFila["tipoOrdenTrabajo"] == 1 ? 101 : 102;
                                // Matches on technician, date window, the row's type code and its
                                // codigo column. Field<string> reads a DBNull codigo as null, and
                                // Equals(null) on the planning code is false, so such a row is
                                // dropped.
                                var oPlanificacionTrabajoTecnico = dtPlanificacionTrabajoTecnico.AsEnumerable().Where(p =>
                                {
                                    if (p.Field<int>("IdObjTecnico").Equals(DataProvider.IdObjTecnico))
                                        if (p.Field<DateTime>("fechahorainicio").Date >= pFechaDesde.Date)
                                            if (p.Field<DateTime>("fechahorafin").Date <= pFechaHasta.Date)
                                                if (p.Field<int>("IdObjTipoDocumentoVinculado").Equals(intTipoFila))
                                                    return p.Field<string>("CodigoDocumentoVinculado").Equals(oFila.Field<string>("codigo"));
                                    return false;
                                }).FirstOrDefault();

                                // Only the existence of a match matters; the planning row's dates
                                // are not copied onto the DataRow.
                                if (oPlanificacionTrabajoTecnico != null)
                                    listaFiltradoDocumentosVinculados.Add(oFila);
                            }

                            // Reached only for a non-empty input; T is DataRow here, so the cast
                            // only changes the list's static type.
                            resultado = listaFiltradoDocumentosVinculados.Cast<T>().ToList();
                        }

                        break;
                }

                // For an unhandled T or an empty DataRow input, this is still the empty list
                // created at the start.
                return resultado;
            }
            catch (Exception)
            {
                // The exception itself is discarded, and the caller learns of the failure only
                // through the null.
                return null;
            }
        }

        #endregion
    }
}
