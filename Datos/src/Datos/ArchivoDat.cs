/*
 * Wraps a working DataSet with loaded and saved flags, and controls how its pending changes are
 * read, accepted, discarded and merged. GetChanges copies out whatever has changed, and rebuilds
 * the copy table by table if copying the whole set fails. Commit accepts changes either wholesale
 * or, when given a DataSet of confirmed rows, row by row through AceptarTabla for a fixed list of
 * tables, consuming the matched confirmation rows as it goes. RollBack discards pending changes,
 * and the Merge overloads bring outside data into the same DataSet. Commit and GetChanges take one
 * lock shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Fasterflect;

namespace Datos
{
    [Serializable]
	public class ArchivoDat
	{
         public int IdLogCambios { get; set; } = -1;

        private bool _guardado = false;
        public bool Guardado
        {
            get { return _guardado; }
            set { _guardado = value; }
        }

        private bool _cargado= false;
        public bool Cargado
        {
            get { return _cargado; }
            set { _cargado = value; }
        }

        private string _codigo= "";
        public string Codigo
        {
            get { return _codigo; }
            set { _codigo = value; }
        }

        /// <summary>
        /// Working DataSet that every action below operates on; it stays null until assigned
        /// through Ds, and while it is null Commit returns false and GetChanges returns null.
        /// </summary>
        private DataSet _ds;
        public DataSet Ds
        {
            get { return _ds; }
            set {
                // Binary remoting format makes binary serialization of this object write the
                // DataSet in binary rather than XML form.
                _ds = value;
                if(_ds!=null)
                    _ds.RemotingFormat = SerializationFormat.Binary;
            }
        }

        /// <summary>
        /// Rows.Clear removes the rows outright instead of marking them Deleted, so a later
        /// GetChanges or Commit sees no deletions for them; an unknown table name or a null DataSet
        /// does nothing.
        /// </summary>
        public void LimpiarTabla(string pTabla)
        {
            if (_ds != null)
            {
                if (_ds.Tables.Contains(pTabla))
                    _ds.Tables[pTabla].Rows.Clear();
            }
        }

        private byte[] _ds_bytes;
        public byte[] DS_bytes
        {
            get
            {
                return _ds_bytes;
            }
            set
            {
                _ds_bytes = value;
            }
        }

        /// <summary>
        /// Static, so a Commit or GetChanges on one instance blocks those calls on every other
        /// instance, not only on the same one.
        /// </summary>
        private static readonly object lockObject = new object();

        #region Acciones

        /// <summary>
        /// Returns true whenever _ds is set, including when it has no pending changes, and false
        /// when _ds is null or an exception escapes the inner handlers. With pDatosConfirmar, the
        /// listed tables accept only the rows confirmed there and every other table accepts
        /// wholesale. Without it, every table accepts wholesale except EquipamientoGeneral, which
        /// accepts row by row.
        /// </summary>
        public bool Commit(DataSet pDatosConfirmar = null)
        {
            lock (lockObject)
            {
                try
                {
                    if (_ds != null)
                    {

                        // Reapplied on every commit so it holds even if the format was changed on
                        // the DataSet after it was assigned through Ds.
                        _ds.RemotingFormat = SerializationFormat.Binary;

                        if (_ds.HasChanges())
                        {

                            try
                            {
                                // RegistroError's rows are removed before any acceptance, so none
                                // of them survive a commit; a failure while clearing is ignored
                                // and the commit continues.
                                if (_ds.Tables.Contains("RegistroError"))
                                    _ds.Tables["RegistroError"].Rows.Clear();
                            }
                            catch (Exception e)
                            {
                            }

                            if (pDatosConfirmar != null)
                            {
                                // INICIO ACEPTACION TABLA A TABLA
                                foreach (DataTable oTabla in _ds.Tables)
                                {

                                    // Listed tables go through AceptarTabla, which accepts only
                                    // rows matched in pDatosConfirmar and leaves the rest pending;
                                    // any table not listed accepts all its changes, whatever
                                    // pDatosConfirmar holds.
                                    switch (oTabla.TableName)
                                    {
                                        case "AccionCorrectiva":
                                        case "AccionCorrectivaEquipamiento":
                                        case "AccionCorrectivaEquipamientoImagen":
                                        case "AccionCorrectivaMaterial":
                                        case "AccionCorrectivaTiempo":
                                        case "AccionCorrectivaImagen":
                                        case "ResultadoRevisionAccionCorrectiva":
                                        case "Aviso":
                                        case "AvisoActividad":
                                        case "AvisoDocumento":
                                        case "TrackingEquipamiento":
                                        case "Recogida":
                                        case "Entrega":
                                        case "Taller":
                                        case "RecogidaEquipamiento":
                                        case "RecogidaEquipamientoPropio":
                                        case "EntregaEquipamiento":
                                        case "EntregaEquipamientoPropio":
                                        case "Servicio":
                                        case "ServicioTrabajo":
                                        case "GastoActividad":
                                        case "GastoActividadDocumento":
                                        case "ParteDiarioAsistencia":
                                        case "ParteDiarioAsistenciaTecnico":
                                        case "ParteDiarioAsistenciaTecnicoHorario":
                                        case "ParteDiarioAsistenciaMaterial":
                                        case "RegistroTiempoTrabajo":
                                        case "RegistroTiempoTrabajoDetalle":
                                        case "EquipamientoGeneral":
                                        case "PlanificacionTrabajoTecnico":
                                        case "MovimientosStock":
                                        case "MovimientosStockLotes":
                                        case "GrupoEquipamiento":
                                        case "DocumentoGlobal":

                                            AceptarTabla(oTabla, pDatosConfirmar);
                                            break;
                                        default:


                                            // The copy is used only to test for pending changes,
                                            // since GetChanges returns null when a table has none,
                                            // and it is then discarded.
                                            DataTable table1Changes = oTabla.GetChanges();
                                            if (table1Changes != null)
                                            {
                                                oTabla.AcceptChanges();
                                                Datos.Consola.WriteLine("Confirmada tabla:" + oTabla.TableName);
                                            }

                                            break;
                                    }



                                
                                }
                            }
                            else
                            {
                                // Any exception anywhere in this loop falls back to accepting
                                // every pending change in the whole DataSet, including tables not
                                // yet reached.
                                try
                                {
                                    // Confirmar cambios
                                    foreach (DataTable oTabla in _ds.Tables)
                                    {
                                        DataTable table1Changes = oTabla.GetChanges();

                                        if (table1Changes != null)
                                        {
                                            // Only EquipamientoGeneral is accepted row by row;
                                            // every other changed table accepts all its changes at
                                            // once.
                                            if (table1Changes.TableName == "EquipamientoGeneral")
                                            {
                                                foreach (DataRow dr in table1Changes.Rows)
                                                {
                                                    if (dr.RowState == DataRowState.Added || dr.RowState == DataRowState.Modified || dr.RowState == DataRowState.Deleted)
                                                    {
                                                        // table1Changes is a detached copy, so accepting on
                                                        // it would not touch _ds; the live row is looked up
                                                        // by its primary key instead. This needs an integer
                                                        // primary key on IdObjeto, and a row that is not
                                                        // found makes the next line throw into the fallback
                                                        // catch.
                                                        DataRow drEquip = oTabla.Rows.Find((int)dr["IdObjeto"]);
                                                        drEquip.AcceptChanges();
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                oTabla.AcceptChanges();
                                            }
                                        }
                                    }
                                }
                                catch (Exception e2)
                                {
                                    // Fallback after a failure: accepts everything still pending
                                    // in the whole DataSet.
                                    _ds.AcceptChanges();
                                }
                            }
                        }
                        return true;
                    }
                    return false;
                }
                catch (Exception e)
                {
                    Datos.Consola.WriteLine("No se pudieron aceptar los cambios del principal");
                    return false;
                }
            }
        }

        /// <summary>
        /// Rows of oTabla that pDatosConfirmar does not confirm keep their pending state. Every
        /// confirmation row that gets matched is removed from pDatosConfirmar, so the caller's
        /// DataSet shrinks as rows are accepted. If pDatosConfirmar is null or lacks a table of the
        /// same name, nothing in oTabla is accepted.
        /// </summary>
        public void AceptarTabla(DataTable oTabla, DataSet pDatosConfirmar)
        {
            // Any exception stops processing for the rest of this table without being reported,
            // while rows already accepted stay accepted.
            try
            {
                int i = 0;

                // The changed rows are copied into an array first, because accepting a deleted row
                // detaches it from oTabla.Rows and would disturb a loop over the live collection.
                DataRow[] rows = oTabla.AsEnumerable2().Where(x => x.RowState == DataRowState.Added || x.RowState == DataRowState.Modified || x.RowState == DataRowState.Deleted).Select(f => f).ToArray();

                if (rows != null)
                {
                    for (i = 0; i <= rows.Length - 1; i++)
                    {
                        if (pDatosConfirmar !=null)
                        {
                            if (pDatosConfirmar.Tables.Contains(oTabla.TableName))
                            {
                                DataTable tablaConf = pDatosConfirmar.Tables[oTabla.TableName];
                                if (rows[i].RowState != DataRowState.Deleted)
                                {
                                    // Rows.Contains and Rows.Find look up by primary key, so the
                                    // confirmation table must have its integer key on IdObjeto.
                                    if (tablaConf.Rows.Contains((int)rows[i]["IdObjeto"]))
                                    {
                                        DataRow drConf = tablaConf.Rows.Find((int)rows[i]["IdObjeto"]);
                                        // A positive IdObjeto is accepted as soon as it is
                                        // confirmed; zero or a negative id goes to the checks in
                                        // the else branch.
                                        int idObjeto = (int)rows[i]["IdObjeto"];

                                        // Si ya está en la tabla de guardados, es que ya se ha enviado
                                        // Si no es nuevo, hay que aceptar cambios directamente
                                        if (idObjeto > 0)
                                        {
                                            // For EquipamientoGeneral, aux is blanked before
                                            // acceptance so the blank value becomes the row's
                                            // original value.
                                            if (tablaConf.TableName == "EquipamientoGeneral") {
                                                rows[i]["aux"] = "";
                                            }
                                            rows[i].AcceptChanges();
                                            tablaConf.Rows.Remove(drConf);

                                        }
                                        else
                                        {
                                            // A Modified confirmation row with IdServer above zero
                                            // is accepted only if oTabla has a row with that
                                            // IdServer. For example, IdObjeto -3 confirmed with
                                            // IdServer 120 is accepted only when
                                            // Select("IdServer=120") finds a row. Otherwise it
                                            // stays pending and its confirmation row is kept.
                                            if (drConf.RowState == DataRowState.Modified)
                                            {
                                                if(drConf.Field2<int>("IdServer") > 0)
                                                {
                                               System.Data.DataRow[] drIdServer =  oTabla.Select("IdServer=" + drConf["IdServer"]);
                                                 if (drIdServer != null && drIdServer.Length > 0)
                                                    {
                                                        rows[i].AcceptChanges();
                                                        tablaConf.Rows.Remove(drConf);

                                                    }
                                                }
                                                else
                                                {
                                                // Without a positive IdServer, only MovimientosStock
                                                // can still be accepted, and only if a local row's
                                                // IdObjeto equals the confirmation row's IdServer;
                                                // any other table leaves the row pending.
                                                if (tablaConf.TableName == "MovimientosStock")
                                                {
                                                    System.Data.DataRow[] drIdServer = oTabla.Select("IdObjeto=" + drConf["IdServer"]);
                                                    if (drIdServer.Length > 0)
                                                    {
                                                        rows[i].AcceptChanges();
                                                        tablaConf.Rows.Remove(drConf);
                                                    }
                                                }
                                            }

                                            }
                                            else
                                            {
                                                // A confirmation row that is not Modified (for
                                                // example Added or Unchanged) accepts the local row
                                                // straight away.
                                                rows[i].AcceptChanges();
                                                tablaConf.Rows.Remove(drConf);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // An unconfirmed row is accepted only in ServicioTrabajo
                                        // when it is Modified; in every other table it stays
                                        // pending.
                                        if (tablaConf.TableName == "ServicioTrabajo")
                                        {
                                            if (rows[i].RowState == DataRowState.Modified)
                                                rows[i].AcceptChanges();
                                        }
                                    }
                                }
                                else
                                {
                                    // The key of a deleted row is read from its Original version,
                                    // because the Current version of a deleted row cannot be read.
                                    // It is read before the delete is accepted, which detaches the row.
                                    int idOriginal = (int)rows[i]["IdObjeto", DataRowVersion.Original];
                                    // The deletion is accepted whether or not the confirmation
                                    // table holds the row.
                                    rows[i].AcceptChanges();

                                    if (tablaConf.Rows.Contains(idOriginal))
                                    {
                                        DataRow drConf = tablaConf.Rows.Find(idOriginal);
                                        int idObjeto = idOriginal;
                                        // Only a positive id's confirmation row is removed; a
                                        // confirmation row whose id is zero or negative stays in
                                        // pDatosConfirmar.
                                        if (idObjeto > 0)
                                        {
                                            if (tablaConf.TableName == "EquipamientoGeneral")
                                            {
                                                drConf["aux"] = "";
                                            }
                                            tablaConf.Rows.Remove(drConf);
                                        }
                                    }
                                    
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// RejectChanges restores modified and deleted rows to their original values and drops
        /// added rows. Any exception, including the NullReferenceException raised when _ds is null,
        /// is swallowed.
        /// </summary>
        public void RollBack()
        {
            try
            {
                _ds.RejectChanges();
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Returns null when _ds is null, when it has no changes, or when an unexpected error
        /// occurs. If copying the whole set fails, it returns a new DataSet built table by table
        /// instead; that DataSet is never null, may be empty, and carries no relations.
        /// </summary>
        public DataSet GetChanges()
        {
            DataSet datosRetorno = null;
            lock (lockObject)
            {
                try
                {
                    if (_ds != null)
                    {
                        // Constraint checking is switched off on the working DataSet itself before
                        // copying, and it stays off after this method returns.
                        _ds.EnforceConstraints = false;
                        try
                        {
                            datosRetorno = _ds.GetChanges();
                        }
                        catch (Exception e)
                        {
                            // No se ha podido clonar del tirón. Vamos a hacerlo tabla a tabla, para identificar cuál tabla no lo estaba permitiendo
                            // e intentar corregirla automáticamente.

                            DataTable dtCambios = null;
                            // Tables that cannot be copied even after the repair below are left
                            // out of the result. For example, with three changed tables where one
                            // fails both attempts, the result holds the other two and the failure
                            // is logged.
                            DataSet dsRetornar = new DataSet();
                            foreach (DataTable dtModif in _ds.Tables)
                            {
                                try
                                {

                                    dtCambios = dtModif.GetChanges();

                                    if (dtCambios != null)
                                    {
                                        // A table returned by GetChanges belongs to no DataSet, so
                                        // it can be added directly; a name that is already present
                                        // is merged instead of added, since adding it would fail.
                                        if (dsRetornar.Tables.Contains(dtCambios.TableName) == false)
                                            dsRetornar.Tables.Add(dtCambios);
                                        else
                                            dsRetornar.Merge(dtCambios);
                                    }
                                }
                                catch (Exception e2)
                                {
                                    // Vamos a intentar reinicializar la colección de errores
                                    try
                                    {
                                        DataTable dtModif2 = dtModif;
                                        // The table is handed to CheckErrorsTable by reference,
                                        // and its changes are retried only if a non-null table
                                        // comes back.
                                        Data.DataService.CheckErrorsTable(ref dtModif2);
                                        if (dtModif2 != null)
                                        {
                                            dtCambios = dtModif2.GetChanges();
                                            if (dtCambios != null)
                                            {
                                                if (dsRetornar.Tables.Contains(dtCambios.TableName) == false)
                                                    dsRetornar.Tables.Add(dtCambios);
                                                else
                                                    dsRetornar.Merge(dtCambios);
                                            }
                                        }
                                    }
                                    catch (Exception e3)
                                    {
                                        // The message logged is the first copy failure, e2, not
                                        // the repair failure, e3.
                                        Datos.Consola.WriteLine("Error GetChanges general en tabla: " + dtModif.TableName + " - Error:" + e2.Message);
                                    }
                                }
                            }
                            return dsRetornar;
                        }
                    }
                    return datosRetorno;
                }
                catch (Exception e)
                {
                    Datos.Consola.WriteLine("Error GetChanges general:" + e.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Each Merge overload adds its input to _ds: rows whose primary key matches an existing
        /// row update it, and other rows are appended. A null argument is ignored, while a null _ds
        /// throws a NullReferenceException that is not caught.
        /// </summary>
        public void Merge(DataTable pTabla)
        {
            if (pTabla != null)
            {
                _ds.Merge(pTabla);
            }

        }

        public void Merge(DataSet pDataSet)
        {
            if (pDataSet != null)
            {
                _ds.Merge(pDataSet);
            }

        }

        /// <summary>
        /// An empty array passes the null check and is handed to Merge as it is.
        /// </summary>
        public void Merge(DataRow[] pFilas)
        {
            if (pFilas != null)
            {
                _ds.Merge(pFilas);
            }
        }



        #endregion
        
	}
}
