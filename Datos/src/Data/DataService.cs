/*
 * Merges the server's sync results into the local revision DataSet
 * (GestorArchivos.ArchivoDatRevision), alongside small helpers: a per-table last-updated-id
 * lookup, static settings, a CLR-to-SqlDbType map and a read-only toggle for DataSet columns.
 * AgregarCambiosAClienteUpdate walks every added or modified client row and finds its local
 * counterpart by IdObjeto. It rewrites that counterpart to the server id and settles its RowState.
 * It then drops the matching pending row from GestorArchivos.ArchivoCambiosRevision and calls
 * ActualizarIdsRelacionados so dependent rows follow the new id. When the lookup hits duplicate
 * ids, it keeps the first row, removes the rest and reruns itself on the whole change set.
 */
using System; 
using System.Data; 
using System.Collections.Generic; 
 
namespace Data 
{ 
    public sealed partial class DataService 
    { 
 
        //Metodo para obtener el ultimo Id Modificado del Servidor 
        public static int getLastUpdateId(string pTabla) 
        { 
            int retId = 0; 
            // When pTabla has no entry, TryGetValue leaves retId at 0, so an unknown table reads
            // as last updated id 0.
            oDicTablaUltimoIdActualizado.TryGetValue(pTabla, out retId); 
            return retId; 
        } 
 
        /// <summary>
        /// Forgets the stored id for pTabla, so the next getLastUpdateId for it returns 0. An
        /// absent key is a no-op, and any exception is swallowed, so callers never see a failure.
        /// </summary>
        public static void removeUpdateId(string pTabla) 
        { 
            try 
            { 
                if (oDicTablaUltimoIdActualizado.ContainsKey(pTabla)) 
                { 
                    oDicTablaUltimoIdActualizado.Remove(pTabla); 
                } 
            } 
            catch (Exception) 
            { 
 
            } 
        } 
 
        /// <summary>
        /// Static, so a single Type is shared by every caller in the process; the accessor below
        /// only stores and returns it.
        /// </summary>
        private static Type mTypeDataSyncro; 
        public static Type TypeDataSyncro 
        { 
            get { return mTypeDataSyncro; } 
            set { mTypeDataSyncro = value; } 
        } 
 
        /// <summary>
        /// Process-wide flag kept in the static field mUsarClavesAutogeneradas of this partial
        /// class; the property adds no checks.
        /// </summary>
        public static bool UsarClavesAutogeneradas 
        { 
            get { return mUsarClavesAutogeneradas; } 
            set { mUsarClavesAutogeneradas = value; } 
        } 
 
        /// <summary>
        /// Process-wide flag kept in the static field mPermitirGuardar; the setter stores whatever
        /// it is given.
        /// </summary>
        public static bool PermitirGuardar 
        { 
            get { return mPermitirGuardar; } 
            set { mPermitirGuardar = value; } 
        } 
 
        /// <summary>
        /// Matches on Type.Name, the short name without namespace. For example, typeof(bool) gives
        /// "Boolean" and maps to TinyInt, and typeof(byte[]) gives "Byte[]" and maps to Image. A
        /// nullable such as typeof(int?) has the name "Nullable`1", so it falls to default and
        /// returns null, as does any other unlisted type. A null pType throws
        /// NullReferenceException when Name is read.
        /// </summary>
        public static SqlDbType? MapType(Type pType) 
        { 
            switch (pType.Name) 
            { 
                case "String": 
                    return SqlDbType.VarChar; 
                case "Int32": 
                    return SqlDbType.Int; 
                case "Double": 
                    return SqlDbType.Float; 
                case "Boolean": 
                    return SqlDbType.TinyInt; 
                case "Byte[]": 
                    return SqlDbType.Image; 
                default: 
                    return null; 
            } 
        } 
 
        /// <summary> 
        /// Pone todas las columnas de un DataSet en ReadOnly o disponibles para modificar. 
        /// </summary> 
        /// <param name="pEstado">True para que las columnas queden ReadOnly, False para que estén disponibles para modificación.</param> 
        /// <param name="pDS">Conjunto de datos a modificar.</param> 
        public static void SetReadOnlyColumns(bool pEstado, DataSet pDS) 
        { 
            // The outer catch absorbs the rethrow from the inner catch. The first column that
            // fails therefore stops the whole pass: later columns and tables keep their old
            // ReadOnly state, and the caller receives no exception.
            try 
            { 
                // A null DataSet is silently ignored.
                if (pDS != null) 
                { 
                    foreach (DataTable oTabla in pDS.Tables) 
                    { 
                        foreach (DataColumn oColumna in oTabla.Columns) 
                        { 
                            try 
                            { 
                                // FechaUltimoCambio is never touched, so it keeps whatever
                                // ReadOnly value it already had, whichever pEstado is passed.
                                if (oColumna.ColumnName != "FechaUltimoCambio") 
                                { 
                                    // DataColumn rejects ReadOnly = false on an expression
                                    // (computed) column with an exception, which is the usual way
                                    // this line fails.
                                    oColumna.ReadOnly = pEstado; 
                                } 
                            } 
                            catch (System.Exception ex) 
                            { 
                                // Logs the table and column that failed and registers the
                                // exception before rethrowing, so the outer catch's message is a
                                // second, shorter log line for the same failure.
                                Datos.Consola.WriteLine("Error en SetReadOnlyColumns tabla: " + oTabla.TableName + " columna: " + oColumna.ColumnName+" Error:"+ex.Message); 
                                Datos.Log.RegisterException(ex); 
                                throw ex; 
                            } 
                        } 
                    } 
                }
            }
            catch (System.Exception ex)
            {
                Datos.Consola.WriteLine("Error en SetReadOnlyColumns: " + ex.Message);
            }
        } 
 
        /// <summary>
        /// Works only when bSincroCompleta is false and both pDataSet and the local revision
        /// DataSet are non-null; with the default true the call does nothing. pDataSet holds the
        /// client rows as returned by the server, carrying IdCliente (the id the client used),
        /// IdObjeto and IdServer (the id the server assigned). The local rows those ids point to
        /// are renumbered in place. All exceptions end in log lines, never at the caller.
        /// </summary>
        public static void AgregarCambiosAClienteUpdate(DataSet pDataSet, bool bSincroCompleta=true,DataSet pDataSetRetorno=null) 
        { 
            // Holds the name of the table being processed, used both for log messages and to find
            // the same-named table in the pending-changes DataSet.
            string sTabla = ""; 
 
            try 
            { 
                if (GestorArchivos.ArchivoDatRevision.Ds != null) 
                { 
                    if (!bSincroCompleta) 
                    { 
                        // Before the table loop, EnforceConstraints on the revision DataSet is
                        // switched off, so rows can be renumbered and duplicates removed without
                        // constraint exceptions from intermediate states. It is switched back on
                        // at the end of each table's pass.
                        if (pDataSet != null) 
                        { 
                            //Dar el id del servidor a cualquier operacion que provenga del cliente 
                            GestorArchivos.ArchivoDatRevision.Ds.EnforceConstraints = false; 
                             
 
                            //Recorrer todas las tablas del DataSet de Cambios 
                            foreach (DataTable oTablaCliente in pDataSet.Tables) 
                            { 
 
                                //Si existe la tabla en el dataset a modificar 
                                if (GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains(oTablaCliente.TableName)) 
                                { 
                                    // Local table with the same name as the incoming one; all
                                    // lookups and renumbering below happen in this table.
                                    DataTable oTablaADS = GestorArchivos.ArchivoDatRevision.Ds.Tables[oTablaCliente.TableName]; 
 
                                    sTabla = oTablaCliente.TableName; 
                                    // IdObjeto may have been locked by SetReadOnlyColumns(true);
                                    // it is unlocked here because the renumbering below writes to
                                    // it.
                                    oTablaADS.Columns["IdObjeto"].ReadOnly = false; 
 
                                    foreach (DataRow oFilaCliente in oTablaCliente.Rows) 
                                    { 
                                        // Only Added or Modified client rows are merged. Deleted
                                        // rows are skipped, and reading their fields would throw
                                        // anyway.
                                        if (oFilaCliente.RowState != DataRowState.Deleted && oFilaCliente.RowState != DataRowState.Unchanged) 
                                        { 
                                            DataRow[] oDataRowArray = null; 
 
                                            // IdCliente is preferred as the lookup key, with
                                            // IdObjeto as the fallback. For example, IdCliente 57
                                            // builds the filter "IdObjeto=57". If both are DBNull,
                                            // oDataRowArray stays null and the row is skipped.
                                            if (oFilaCliente["IdCliente"] != DBNull.Value) 
                                            { 
                                                oDataRowArray = oTablaADS.Select("IdObjeto=" + oFilaCliente["IdCliente"].ToString()); 
                                            } 
                                            else 
                                            { 
                                                if (oFilaCliente["IdObjeto"] != DBNull.Value) 
                                                { 
                                                    oDataRowArray = oTablaADS.Select("IdObjeto=" + oFilaCliente["IdObjeto"].ToString()); 
                                                } 
                                            } 
 
 
 
                                            // Exactly one local match leads to renumbering. Any
                                            // other count, including zero, goes to the
                                            // duplicate-handling else branch below; with zero
                                            // matches that branch removes nothing and logs
                                            // nothing.
                                            if (oDataRowArray != null) 
                                            { 
                                                if (oDataRowArray.Length == 1) 
                                                { 
                                                    // The local id before any change. It is the key used
                                                    // later to find the pending change and to tell
                                                    // ActualizarIdsRelacionados which old id to replace.
                                                    // The cast requires IdObjeto to hold an Int32.
                                                    int pIdAnterior = (int)oDataRowArray[0]["IdObjeto"]; 
                                                     
                                                    // OrganizarIdsRegistros rethrows its own exceptions.
                                                    // This call sits outside the inner try blocks, so a
                                                    // failure there ends the whole merge through the
                                                    // outermost catch.
                                                    OrganizarIdsRegistros(sTabla, ref oDataRowArray[0]); 
                                                     
                                                    // Renumbering needs a non-null, non-zero IdServer
                                                    // from the server, and the local row must still be
                                                    // in Modified state. Added local rows are not
                                                    // renumbered on this path.
                                                    if (oFilaCliente["IdServer"] != DBNull.Value) 
                                                    { 
                                                        if ((int)oFilaCliente["IdServer"] != 0) 
                                                        { 
                                                            if (oDataRowArray[0].RowState == DataRowState.Modified) 
                                                            { 
                                                                // Checks whether the server id is already used by
                                                                // another local row, to avoid creating a duplicate
                                                                // key.
                                                                DataRow[] oDataRowArray2 = oTablaADS.Select("IdObjeto=" + oFilaCliente["IdServer"].ToString()); 
 
                                                                try 
                                                                { 
                                                                    // Proceeds when the server id is free locally or
                                                                    // equals the old id. Example: local 57 and server
                                                                    // 120 with no row 120 renumbers 57 to 120. Local 57
                                                                    // and server 57 takes the else branch, which only
                                                                    // accepts the row. If 120 already belongs to a
                                                                    // different row, nothing happens and the row keeps
                                                                    // 57.
                                                                    if (oDataRowArray2.Length == 0 || pIdAnterior == (int)oFilaCliente["IdServer"]) 
                                                                    { 
                                                                        if (pIdAnterior != (int)oFilaCliente["IdServer"]) 
                                                                        { 
                                                                            // All three id columns receive the server id, so the
                                                                            // row looks the same whichever id column later
                                                                            // lookups use.
                                                                            oDataRowArray[0]["IdObjeto"] = oFilaCliente["IdServer"]; 
                                                                            oDataRowArray[0]["IdServer"] = oFilaCliente["IdServer"]; 
                                                                            oDataRowArray[0]["IdCliente"] = oFilaCliente["IdServer"]; 
 
 
                                                                            // Controls whether the pending row for this record
                                                                            // is removed from ArchivoCambiosRevision after its
                                                                            // ids are rewritten; it is true on this path.
                                                                            bool pEliminarCambioLocal = true; 
                                                                            // ResultadoRevision rows are compared field by field
                                                                            // with the incoming row (tipoaveria, valorrevision,
                                                                            // observacion, solucion) to decide whether the
                                                                            // server already holds the local values.
                                                                            if (oTablaCliente.TableName == "ResultadoRevision") 
                                                                            { 
                                                                                string sTipoAveriaDest = ""; 
                                                                                string sTipoAveriaOri = ""; 
 
                                                                                string sValorDest = ""; 
                                                                                string sValorOri = ""; 
 
                                                                                string sObservaci = ""; 
                                                                                string sObservaDest = ""; 
 
                                                                                string sSolucionDest = ""; 
                                                                                string sSolucionOri = ""; 
 
                                                                                // Each field is read as a string, with DBNull
                                                                                // treated as an empty string. A non-string column
                                                                                // would throw InvalidCastException, which the catch
                                                                                // further down logs for this row only.
                                                                                if (oFilaCliente["tipoaveria"] != DBNull.Value) 
                                                                                { 
                                                                                    sTipoAveriaOri = (string)oFilaCliente["tipoaveria"]; 
                                                                                } 
 
                                                                                if (oDataRowArray[0]["tipoaveria"] != DBNull.Value) 
                                                                                { 
                                                                                    sTipoAveriaDest = (string)oDataRowArray[0]["tipoaveria"]; 
                                                                                } 
 
                                                                                //valorrevision 
 
                                                                                if (oFilaCliente["valorrevision"] != DBNull.Value) 
                                                                                { 
                                                                                    sValorDest = (string)oFilaCliente["valorrevision"]; 
                                                                                } 
                                                                                if (oDataRowArray[0]["valorrevision"] != DBNull.Value) 
                                                                                { 
                                                                                    sValorOri = (string)oDataRowArray[0]["valorrevision"]; 
                                                                                } 
 
                                                                                //observacion 
                                                                                if (oFilaCliente["observacion"] != DBNull.Value) 
                                                                                { 
                                                                                    sObservaci = (string)oFilaCliente["observacion"]; 
                                                                                } 
                                                                                if (oDataRowArray[0]["observacion"] != DBNull.Value) 
                                                                                { 
                                                                                    sObservaDest = (string)oDataRowArray[0]["observacion"]; 
                                                                                } 
 
                                                                                //solucion 
                                                                                if (oDataRowArray[0]["solucion"] != DBNull.Value) 
                                                                                { 
                                                                                    sSolucionDest = (string)oDataRowArray[0]["solucion"]; 
                                                                                } 
                                                                                if (oFilaCliente["solucion"] != DBNull.Value) 
                                                                                { 
                                                                                    sSolucionOri = (string)oFilaCliente["solucion"]; 
                                                                                }
                                                                                
                                                                                // If all four fields match, the server copy is
                                                                                // current, so the row is accepted and will not be
                                                                                // sent again. Because DBNull was mapped to "", a
                                                                                // null on one side and an empty string on the other
                                                                                // count as equal.
                                                                                if (sTipoAveriaOri == sTipoAveriaDest && sValorOri == sValorDest && sObservaci == sObservaDest && sSolucionDest == sSolucionOri) 
                                                                                { 
                                                                                    //Si se actualizo el Id de registros de la tabla resultados y ni el valor, ni el tipo de averia ni la observacion eran diferentes .. 
                                                                                    //..entonces ya no es necesario modificarla, puesto que en el servidor ya se guardaron... 
                                                                                    //..estos datos. 
                                                                                    oDataRowArray[0].AcceptChanges(); 
 
                                                                                } 
                                                                                else 
                                                                                { 
                                                                                    // The fields differ, so the row must still be
                                                                                    // uploaded. AcceptChanges makes the renumbered
                                                                                    // values the row's original version, and SetModified
                                                                                    // then flags it again. SetModified requires the
                                                                                    // Unchanged state that AcceptChanges has just
                                                                                    // produced.
                                                                                    if (oDataRowArray[0].RowState == DataRowState.Modified) 
                                                                                    { 
                                                                                        //Poner el estado como modificado 
                                                                                        try 
                                                                                        { 
                                                                                            Datos.Consola.WriteLine("Resultado revision marcado como modificado"); 
                                                                                            oDataRowArray[0].AcceptChanges(); 
                                                                                            oDataRowArray[0].SetModified(); 
                                                                                        } 
                                                                                        catch (Exception) 
                                                                                        { 
                                                                                            //No se pudo setear como modificado 
                                                                                        } 
                                                                                    } 
                                                                                } 
                                                                            } 
                                                                            else 
                                                                            { 
                                                                                // Tables other than ResultadoRevision and
                                                                                // Equipamiento are accepted outright: once
                                                                                // renumbered to the server id, the row counts as
                                                                                // saved. Equipamiento is settled separately below.
                                                                                if (oTablaCliente.TableName != "Equipamiento") 
                                                                                { 
                                                                                    oDataRowArray[0].AcceptChanges(); 
                                                                                } 
                                                                            } 
 
                                                                            // Equipamiento rows stay pending only when aux
                                                                            // splits on '|' into exactly five parts. For
                                                                            // example, "a|b|c|d|e" gives 5 parts, so the row is
                                                                            // accepted then re-flagged Modified. "a|b" gives 2
                                                                            // parts, and blank or null aux also leads to
                                                                            // acceptance.
                                                                            if (oTablaCliente.TableName == "Equipamiento") 
                                                                            { 
                                                                                // A row no longer in Modified state is simply
                                                                                // accepted in the else branch.
                                                                                if (oDataRowArray[0].RowState == DataRowState.Modified) 
                                                                                { 
                                                                                    //Poner el estado como modificado 
                                                                                    try 
                                                                                    { 
                                                                                        // Every exit from this chain calls AcceptChanges,
                                                                                        // and only the five-part case adds SetModified. The
                                                                                        // catch swallows failures, so the row can be left in
                                                                                        // whatever state it reached.
                                                                                        if (oDataRowArray[0]["aux"] != DBNull.Value) 
                                                                                        { 
                                                                                            if (oDataRowArray[0]["aux"].ToString().Trim() != "") 
                                                                                            { 
                                                                                                string[] sArrayAux = oDataRowArray[0]["aux"].ToString().Split('|'); 
                                                                                                if (sArrayAux.Length == 5) 
                                                                                                { 
                                                                                                    Datos.Consola.WriteLine("Equipo marcado como modificado:" + oDataRowArray[0]["aux"].ToString()); 
                                                                                                    oDataRowArray[0].AcceptChanges(); 
                                                                                                    oDataRowArray[0].SetModified(); 
                                                                                                } 
                                                                                                else 
                                                                                                { 
                                                                                                    oDataRowArray[0].AcceptChanges(); 
                                                                                                } 
                                                                                            } 
                                                                                            else 
                                                                                            { 
                                                                                                oDataRowArray[0].AcceptChanges(); 
                                                                                            } 
                                                                                        } 
                                                                                        else 
                                                                                        { 
                                                                                            oDataRowArray[0].AcceptChanges(); 
                                                                                        } 
                                                                                    } 
                                                                                    catch (Exception) 
                                                                                    { 
                                                                                        //No se pudo setear como modificado 
                                                                                    } 
                                                                                } 
                                                                                else 
                                                                                { 
                                                                                    oDataRowArray[0].AcceptChanges(); 
                                                                                } 
                                                                            } 
 
                                                                            // Pending-change cleanup: looks up the record by its
                                                                            // old id in the same-named table of
                                                                            // ArchivoCambiosRevision. Rows.Contains and
                                                                            // Rows.Find work by primary key, so a table without
                                                                            // one throws, and that is logged by the catch below.
                                                                            try 
                                                                            { 
                                                                                if (GestorArchivos.ArchivoCambiosRevision != null) 
                                                                                { 
                                                                                    if (GestorArchivos.ArchivoCambiosRevision.Ds != null) 
                                                                                    { 
                                                                                        if (GestorArchivos.ArchivoCambiosRevision.Ds.Tables.Contains(sTabla)) 
                                                                                        { 
                                                                                            DataTable oTablaCambiosRevision = GestorArchivos.ArchivoCambiosRevision.Ds.Tables[sTabla]; 
                                                                                            if (oTablaCambiosRevision.Rows.Contains(pIdAnterior)) 
                                                                                            { 
                                                                                                DataRow oFilaEnTablaCambiosRevision = oTablaCambiosRevision.Rows.Find(pIdAnterior); 
                                                                                                //actualizar id iservidor 
                                                                                                int pIdServidor = (int)oFilaCliente["IdServer"]; 
                                                                                                // The pending row's ids are rewritten to the server
                                                                                                // id before the pEliminarCambioLocal check, which
                                                                                                // then removes the row from the pending set.
                                                                                                oFilaEnTablaCambiosRevision["IdObjeto"] = pIdServidor; 
                                                                                                oFilaEnTablaCambiosRevision["IdServer"] = pIdServidor; 
                                                                                                oFilaEnTablaCambiosRevision["IdCliente"] = pIdServidor;  
                                                                                                if (pEliminarCambioLocal) 
                                                                                                { 
                                                                                                    oTablaCambiosRevision.Rows.Remove(oFilaEnTablaCambiosRevision); 
                                                                                                } 
                                                                                            } 
                                                                                        } 
                                                                                    } 
                                                                                } 
 
                                                                            } 
                                                                            catch (Exception ex) 
                                                                            { 
                                                                                // A cleanup failure is only logged; renumbering of
                                                                                // dependents still runs below.
                                                                                Datos.Consola.WriteLine("Error en AgregarCambiosAClienteUpdate: " + ex.Message); 
                                                                            } 
                                                                             
                                                                                //Actualizar los otros registros que dependan de este id que se actualizo 
 
                                                                                string pIdSincro = ""; 
                                                                                // id_sincro is optional; when it is null an empty
                                                                                // string is passed on.
                                                                                if (oFilaCliente["id_sincro"] != DBNull.Value)  pIdSincro=(string) oFilaCliente["id_sincro"]; 
 
                                                                                // Passes the old id, the server id, the sync token
                                                                                // and the table name, so rows that referenced the
                                                                                // old id can be moved to the new one.
                                                                                ActualizarIdsRelacionados(pIdAnterior, (int)oFilaCliente["IdServer"], pIdSincro, sTabla); 
 
                                                                              
                                                                        } 
                                                                        else 
                                                                        { 
                                                                            // The server kept the client's id, so nothing is
                                                                            // renumbered. The row is accepted, and the pending
                                                                            // row in ArchivoCambiosRevision is left untouched on
                                                                            // this path.
                                                                            oDataRowArray[0].AcceptChanges(); 
 
                                                                            //Actualizar los otros registros que dependan de este id que se actualizo 
                                                                            string pIdSincro = ""; 
                                                                            // Same token handling as the renumbering branch: a
                                                                            // null id_sincro becomes an empty string.
                                                                            if (oFilaCliente["id_sincro"] != DBNull.Value) pIdSincro = (string)oFilaCliente["id_sincro"]; 
 
                                                                            // Dependent rows are still processed even though the
                                                                            // old and new id are equal.
                                                                            ActualizarIdsRelacionados(pIdAnterior, (int)oFilaCliente["IdServer"], pIdSincro, sTabla); 
 
 
                                                                            Datos.Consola.WriteLine("El Id generado en el servidor es el mismo que en el cliente - Tabla:"+sTabla+" - ID: "+pIdAnterior.ToString()); 
                                                                        } 
                                                                    } 
                                                                } 
                                                                catch (Exception ex) 
                                                                { 
                                                                    // Any failure while renumbering this row is logged
                                                                    // with the old and server ids, and the loop goes on
                                                                    // with the next client row.
                                                                    Datos.Consola.WriteLine("No se pudo actualizar id cliente en tabla " + sTabla + ":" + pIdAnterior.ToString() + " a " + oFilaCliente["IdServer"].ToString()+" - "+ex); 
                                                                } 
                                                            } 
                                                        } 
                                                    } 
                                                } 
                                                else 
                                                { 
                                                    //Tienen IDs repetidos-> revisar todos 
                                                    try 
                                                    { 
                                                        //Quedarse con el primer registro similar 
                                                        int numerorecorridos = 0; 
                                                        // Collects every match after the first. For example,
                                                        // three local rows with IdObjeto 57 queue the second
                                                        // and third, and the first is kept.
                                                        List< DataRow> oEliminar=new List<DataRow>(); 
                                                         
                                                        foreach (DataRow oRegi in oDataRowArray) 
                                                        { 
                                                            // numerorecorridos counts rows seen, so only index 1
                                                            // onward is queued.
                                                            if (numerorecorridos >= 1) 
                                                            { 
                                                                oEliminar.Add(oRegi); 
                                                            } 
                                                            numerorecorridos++; 
                                                        } 
 
                                                        try 
                                                        { 
                                                            // All queued rows matched the same IdObjeto. The
                                                            // first iteration therefore removes the single
                                                            // pending row with that key, and later iterations
                                                            // find nothing to remove.
                                                            if (GestorArchivos.ArchivoCambiosRevision != null) 
                                                            { 
                                                                if (GestorArchivos.ArchivoCambiosRevision.Ds != null) 
                                                                { 
                                                                    if (GestorArchivos.ArchivoCambiosRevision.Ds.Tables.Contains(sTabla)) 
                                                                    { 
                                                                        DataTable oTablaCambiosRevision = GestorArchivos.ArchivoCambiosRevision.Ds.Tables[sTabla]; 
                                                                        foreach (DataRow oEliminarItem in oEliminar) 
                                                                        { 
                                                                            // Reads the duplicate's IdObjeto as Int32; with the
                                                                            // same filter it equals the id shared by all
                                                                            // matches.
                                                                            int pIdAnterior = (int)oEliminarItem["IdObjeto"]; 
                                                                            if (oTablaCambiosRevision.Rows.Contains(pIdAnterior)) 
                                                                            { 
                                                                                DataRow oFilaEnTablaCambiosRevision = oTablaCambiosRevision.Rows.Find(pIdAnterior); 
                                                                                oTablaCambiosRevision.Rows.Remove(oFilaEnTablaCambiosRevision); 
                                                                            } 
                                                                        } 
                                                                    } 
                                                                } 
                                                            } 
                                                        } 
                                                        catch (Exception ex) 
                                                        { 
                                                            // Failure to clean up pending changes is logged and
                                                            // does not stop the duplicate rows from being
                                                            // removed below.
                                                            Datos.Consola.WriteLine("Error al quitar registro en conflicto desde el datasource de cambios: "+ex.Message); 
                                                        } 
 
                                                        foreach (DataRow oEliminarItem in oEliminar) 
                                                        { 
                                                            // Rows.Remove detaches the row outright instead of
                                                            // marking it Deleted, so no deletion is ever sent
                                                            // for the removed duplicates.
                                                            oEliminarItem.Table.Rows.Remove(oEliminarItem); 
                                                            Datos.Consola.WriteLine("Se quito la fila en conflicto en la tabla "+oTablaADS.TableName); 
                                                        } 
 
                                                        // Repeats the lookup with the same key preference as
                                                        // before, to see whether the conflict is gone.
                                                        if (oFilaCliente["IdCliente"] != DBNull.Value) 
                                                        { 
                                                            oDataRowArray = oTablaADS.Select("IdObjeto=" + oFilaCliente["IdCliente"].ToString()); 
                                                        } 
                                                        else 
                                                        { 
                                                            if (oFilaCliente["IdObjeto"] != DBNull.Value) 
                                                            { 
                                                                oDataRowArray = oTablaADS.Select("IdObjeto=" + oFilaCliente["IdObjeto"].ToString()); 
                                                            } 
                                                        } 
 
                                                        // With one match left, the whole method runs again
                                                        // on the full pDataSet, reprocessing every table and
                                                        // row from the start. pDataSetRetorno is passed as
                                                        // null. When that call returns, the current loop
                                                        // continues with its next row.
                                                        if (oDataRowArray.Length == 1) 
                                                        { 
                                                            // A null IdCliente prints as an empty string here.
                                                            Datos.Consola.WriteLine("Conflicto de Ids corregido: Tabla "+oTablaADS.TableName+" -  ID -> "+ oFilaCliente["IdCliente"].ToString()); 
                                                            AgregarCambiosAClienteUpdate(pDataSet, bSincroCompleta, null); 
                                                        } 
                                                        else 
                                                        { 
                                                            // Still more than one match is only logged. Zero
                                                            // matches ends silently, and that client row stays
                                                            // unmerged.
                                                            if (oDataRowArray.Length > 0) 
                                                            { 
                                                                Datos.Consola.WriteLine("El conflicto continua en tabla " + oTablaADS.TableName +" el id se repite "+ oDataRowArray.Length.ToString()); 
                                                            } 
                                                        } 
                                                    } 
                                                    catch (Exception) 
                                                    { 
 
                                                    } 
                                                } 
                                            } 
                                        } 
 
                                    } 
                                } 
                                else 
                                { 
                                    // Incoming tables with no local counterpart are skipped with a
                                    // console message.
                                    Datos.Consola.WriteLine("La tabla " + oTablaCliente.TableName + " no se pudo actualizar en local, verifique los datos recibidos"); 
                                } 
 
 
                                //Si hay errores en el DataSet 
                                try 
                                { 
                                    // Runs after each table. CheckErrorsRevision is called only if
                                    // some row carries an error, and EnforceConstraints is then
                                    // restored. Restoring it throws ConstraintException if the
                                    // data break a constraint, and that is logged below without
                                    // reaching the caller.
                                    if (GestorArchivos.ArchivoDatRevision.Ds.HasErrors) 
                                    { 
                                        CheckErrorsRevision(); 
                                    } 
                                    GestorArchivos.ArchivoDatRevision.Ds.EnforceConstraints = true; 
                                } 
                                catch (Exception ex) 
                                { 
                                    Datos.Consola.WriteLine("Error general en AgregarCambiosAClienteUpdate: " + ex.Message); 
                                } 
                            } 
                        } 
                    } 
                } 
            } 
            catch (Exception ex) 
            { 
                // Outermost catch: the caller never gets an exception from this method, only a
                // console line.
                Datos.Consola.WriteLine("Error en AgregarCambiosAClienteUpdate "+ex.Message); 
            } 
        } 
 
         
        /// <summary>
        /// Throws when the DataSet has any row error. PrintRowErrs raises an Exception naming the
        /// first failing row of the first table that has errors. A null dataSet throws
        /// NullReferenceException, which is rethrown.
        /// </summary>
        private static void TestForErrors(DataSet dataSet) 
        { 
            try 
            { 
                if (dataSet.HasErrors) 
                { 
                    foreach (DataTable oTable in dataSet.Tables) 
                    { 
                        if (oTable.HasErrors) 
                            PrintRowErrs(oTable); 
                    } 
                } 
            } 
            catch (Exception ex) 
            { 
                throw ex; 
            } 
        } 
 
        /// <summary>
        /// Stops at the first row with an error: it prints RowError and throws, so later rows and
        /// their errors are never reported.
        /// </summary>
        static void PrintRowErrs(DataTable table) 
        { 
            foreach (DataRow oRow in table.Rows) 
            { 
                if (oRow.HasErrors) 
                {
                    Datos.Consola.WriteLine(oRow.RowError);
                    throw new Exception("FILA CON ERROR:" + oRow.RowError + " - TABLA:" + table.TableName);
                }
            } 
        } 
 
       
 
        /// <summary>
        /// Takes the row by ref, although the shown branches do not reassign it. Unlisted table
        /// names fall through the switch without touching the row.
        /// </summary>
        public static void OrganizarIdsRegistros(string pTabla, ref DataRow pFilaACambiar) 
        { 
            try 
            { 
                switch (pTabla) 
                { 
                    case "Equipamiento": 
                        if (pFilaACambiar["activo"] != DBNull.Value)
                        {
                            // The cast requires activo to be a Byte. Any other stored type throws
                            // InvalidCastException, which is rethrown to the caller.
                            byte bEstado = (byte)pFilaACambiar["activo"];
                            if (bEstado == 0)
                            {
                                int bId = (int)pFilaACambiar["IdObjeto"];
                            }
                        }
                        break; 
                    case "ResultadoRevision": 
                        if (pFilaACambiar["tipoaveria"] != DBNull.Value)
                        {
                            // The cast requires tipoaveria to hold a string. A failure is rethrown
                            // and, from AgregarCambiosAClienteUpdate, ends the merge through its
                            // outermost catch.
                            string sTipoAveria = (string)pFilaACambiar["tipoaveria"];
                            if (sTipoAveria == "ELIMINAR")
                            {
                            }
                        }

                        break;
                } 
            } 
            catch (Exception ex) 
            { 
                throw ex; 
            } 
        } 
    } 
} 
