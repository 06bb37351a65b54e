/*
 * Answers questions about revision attributes (AtributoRevision) by combining this entity's own
 * table with other in-memory DataTables: the results table from ResultadoRevisionNE, the
 * ResultadoRevisionAnomalia table of ArchivoDat and the AtributoTipoRevision table of
 * ArchivoDatRevision. Most methods take one of two routes. Some build a filter string of column
 * conditions or id lists and pass it to the inherited GetAll. Others fetch a full list of
 * attributes and keep only those with a matching live row in one of the other tables. The link
 * tables are re-read on each call, and GetCountRevision and GetAllByRevisionDataRow also write
 * into AtributoTipoRevision when a revision has no linked attributes yet.
 */
using System;
using System.Collections.Generic;
using BaseNegocio;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Entidades;
using static GestorArchivos;


namespace Negocio
{
    /// <summary>
    /// Business class for AtributoRevision built on BaseNE; the inherited GetAll(filter, order),
    /// GetAllAsync and GetDataTable are the sources most queries below start from.
    /// </summary>
    public class AtributoRevisionNE:BaseNE<AtributoRevision>
    {
        /// <summary>
        /// Gives access to the revision results table; methods call its GetDataTable on each use
        /// instead of keeping a copy, so they see pending, not yet accepted changes.
        /// </summary>
        ResultadoRevisionNE oResultadoRevisionNE = new ResultadoRevisionNE();
        RevisionNE oRevisionNE = new RevisionNE();
        public AtributoRevisionNE()
        {
            try
            {
                // Runs the base initialisation from BaseNE; if it throws, the exception is
                // rethrown and the object is not created.
                Iniciar();
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        #region Metodos Personalizados grabar-editar-eliminar-buscar
        

        /// <summary>
        /// Busca en la entidad AtributoRevision el atributo indicado
        /// </summary>
        /// <param name="pPropiedad">Nombre del atributo buscado</param>
        /// <returns></returns>
        public AtributoRevision BuscarAtributoPorNombre(string pPropiedad, int pIdTipoEquipamiento)
        {
            
            try
            {
                AtributoRevision oAtributoRevision = null;
                // The filter text is built by hand, so single quotes are doubled: a name Presion
                // 'A' becomes Descripcion='Presion ''A''' . A null name is turned into an empty
                // string instead of failing, and the type id is appended as plain integer text.
                List<AtributoRevision> oLista = GetAll("Descripcion='" + (pPropiedad ?? "").Replace("'", "''") + "' AND IdObjTipoEquipamiento=" + pIdTipoEquipamiento.ToString());
                if (oLista != null)
                {
                    // If several attributes share the name within the type, the first row GetAll
                    // returns wins; with no match the method returns null.
                    if (oLista.Count > 0)
                        oAtributoRevision = oLista[0];
                }
                return oAtributoRevision;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Busca en la entidad AtributoRevision el atributo indicado
        /// </summary>
        /// <param name="pPropiedad">Nombre del atributo buscado</param>
        /// <returns></returns>
        public void BuscarAtributoPorNombre2(ref AtributoRevision pAtributoRevision, string pPropiedad)
        {
            try
            {
                // Loads every attribute unfiltered and compares Descripcion with C# string
                // equality, which is ordinal and case-sensitive; unlike BuscarAtributoPorNombre
                // the equipment type plays no part here.
                List<AtributoRevision> oLista = GetAll();
                foreach (AtributoRevision oAtributoRevisionAux in oLista)
                {
                    if (oAtributoRevisionAux.Descripcion == pPropiedad)
                    {
                        // Only the first match is written to the caller's variable. On a miss the
                        // variable keeps whatever it held on entry, so a caller that needs to
                        // detect a miss should set it to null first.
                        pAtributoRevision = oAtributoRevisionAux;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Busca en la entidad AtributoRevision el código de un atributo indicado
        /// </summary>
        /// <param name="pPropiedad">Nombre del atributo buscado</param>
        /// <returns></returns>
        public string BuscarAtributoCodigo(string pPropiedad)
        {
            try
            {
                string codigo = "";
                // Matches by name across all equipment types, with quotes doubled and null treated
                // as empty. It returns the Codigo of the first row, or an empty string when
                // nothing matches, so a miss looks the same as a stored empty code.
                List<AtributoRevision> oLista = GetAll("Descripcion='" + (pPropiedad ?? "").Replace("'", "''") + "'");
                if (oLista != null)
                {
                    if (oLista.Count > 0)
                        codigo = oLista[0].Codigo;
                }
                return codigo;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Busca en la entidad AtributoRevision el atributo indicado
        /// </summary>
        /// <param name="pPropiedad">Nombre del atributo buscado</param>
        /// <returns></returns>
        public AtributoRevision BuscarAtributoPorCodigo(string pPropiedad, int pIdTipoEquipamiento)
        {
            
            try
            {
                AtributoRevision oAtributoRevision = null;
                // Same lookup as BuscarAtributoPorNombre but on the Codigo column; single quotes
                // are doubled and a null code is searched as an empty string.
                List<AtributoRevision> oLista = GetAll("Codigo='" + (pPropiedad ?? "").Replace("'", "''") + "' AND IdObjTipoEquipamiento=" + pIdTipoEquipamiento.ToString());
                if (oLista != null)
                {
                    if (oLista.Count > 0)
                        oAtributoRevision = oLista[0];
                }
                return oAtributoRevision;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Devuelve el conjunto de registros hay en la entidad Atributo Revision segùn el tipo de equipamiento
        /// </summary>
        /// <returns></returns>

        public int GetCantidad(TipoEquipamiento pTipo)
        {
            try
            {
                DataTable dtResultadoRevision = oResultadoRevisionNE.GetDataTable();
                DataTable dtAtributo = this.GetDataTable();
                // Counts result rows, not distinct attributes: each live result row is joined to
                // its attribute by IdObjAtributoRevision = IdObjeto and kept when that attribute
                // belongs to pTipo. Example: three results pointing at attribute 5 of type 2 and
                // one at attribute 8 of type 3 give 3 for type 2.
                int cant = (from dataRow in dtResultadoRevision.AsEnumerable()
                            where dataRow.RowState != DataRowState.Deleted
                            join rr in dtAtributo.AsEnumerable()
                            on dataRow.Field<int>("IdObjAtributoRevision") equals rr.Field<int>("IdObjeto")
                            select new { rr, dataRow }).Where(a => a.rr.Field<int>("IdObjTipoEquipamiento").Equals(pTipo.IdObjeto)).Select(a => a.rr).Count();


                return cant;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Devuelve el conjunto de registros hay en la entidad Atributo Revision segùn la revision y el filtro aplicado
        /// </summary>
        /// <returns></returns>
        public List<AtributoRevision> GetAll(int pIdRevision, string strFiltro = "", string orden = "", bool validarresultados = true, bool pSoloVisibles = false)
        {
            try
            {
                DataTable dtResultadoRevision = oResultadoRevisionNE.GetDataTable();
                List<AtributoRevision> oLista = null;
                if (validarresultados)
                {
                    // Collects the attribute ids that have at least one non-deleted result in this
                    // revision. The query is lazy and only runs when string.Join enumerates it.
                    EnumerableRowCollection<int> resultadosRevisionPorRevision = (from dataRow in dtResultadoRevision.AsEnumerable()
                                                                                  where dataRow.RowState != DataRowState.Deleted
                                                                                  where dataRow.Field<int>("IdObjRevision").Equals(pIdRevision)
                                                                                  select dataRow.Field<int>("IdObjAtributoRevision"));
                    // Duplicates are kept, one per result row; they are harmless inside IN.
                    // Example: results for attributes 3, 7 and 3 give "3, 7, 3" and then "IdObjeto
                    // IN (3, 7, 3)".
                    string ids = string.Join(", ", resultadosRevisionPorRevision);
                    // With no results for the revision the method returns an empty list at once
                    // instead of running the filter, whatever strFiltro contains.
                    if (ids == "")
                        return new List<AtributoRevision>();
                    if (string.IsNullOrEmpty(strFiltro))
                    {
                        strFiltro = "IdObjeto IN (" + ids + ")";
                    }
                    else
                    {
                        // The caller's filter is combined with AND, so it narrows the revision's
                        // attributes and cannot widen them.
                        strFiltro = strFiltro + " AND IdObjeto IN (" + ids + ")";
                    }
                }
                // Visibility is one more AND condition on the esVisibleAppAndroid column; when no
                // earlier condition exists it becomes the whole filter. When validarresultados is
                // false, strFiltro is used as passed.
                if (pSoloVisibles)
                {
                    if (strFiltro.Trim() == "")
                    {
                        strFiltro = " esVisibleAppAndroid =1";
                    }
                    else
                        strFiltro += " AND esVisibleAppAndroid =1";
                    oLista = GetAll(strFiltro, orden);
                }
                else
                {
                    oLista = GetAll(strFiltro, orden);
                }

                return oLista;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }


        /// <summary>
        /// Devuelve el conjunto de registros hay en la entidad Atributo Revision segùn la revision y el filtro aplicado
        /// </summary>
        /// <returns></returns>
        public List<AtributoRevision> GetAllEquipoRevision(int pIdRevision, int pIdEquipamiento, string orden = "", bool pSoloVisibles = false)
        {
            try
            {
                DataTable dtResultadoRevision = oResultadoRevisionNE.GetDataTable();
                // Deleted rows are excluded. Results created since the last AcceptChanges count
                // too, such as those of an equipment just added (AgregarEquipo).
                string[] ids =(from dataRow in dtResultadoRevision.AsEnumerable()
                                                                              where dataRow.RowState != DataRowState.Deleted
                                                                              where dataRow.Field<int>("IdObjEquipamiento").Equals(pIdEquipamiento) && dataRow.Field<int>("IdObjRevision").Equals(pIdRevision)
                                                                              select dataRow.Field<int>("IdObjAtributoRevision").ToString()).ToArray();
                // The ids are joined without spaces, e.g. 3,7,12 becomes "IdObjeto in (3,7,12)".
                // When no result matches, an empty list is returned.
                string strFiltro = string.Join(",", ids);
                if (ids.Length == 0)
                    return new List<AtributoRevision>();
                if (!string.IsNullOrEmpty(strFiltro))
                {
                    strFiltro = "IdObjeto in (" + strFiltro + ")";
                }

                List<AtributoRevision> oLista = null;

                // Same visibility rule as in GetAll(int, ...): the flag adds an AND condition on
                // esVisibleAppAndroid to the IN list.
                if (pSoloVisibles)
                {
                    if (strFiltro.Trim() == "")
                    {
                        strFiltro = " esVisibleAppAndroid =1";
                    }
                    else
                        strFiltro += " AND esVisibleAppAndroid =1";
                    oLista = GetAll(strFiltro, orden);
                }
                else
                {
                    oLista = GetAll(strFiltro, orden);
                }
                return oLista;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Devuelve el conjunto de registros hay en la entidad Atributo Revision segùn la revision y el filtro aplicado
        /// </summary>
        /// <returns></returns>
        public List<DataRow> GetAllEquipoRevisionDataRow(int pIdRevision, int pIdEquipamiento, string orden = "", bool pSoloVisibles = false)
        {
            try
            {
                // Works on the attribute DataTable itself instead of GetAll, so the caller gets
                // the raw DataRows of the matching attributes.
                DataTable dtAtributoRevision = this.GetDataTable();
                DataTable dtResultadoRevision = oResultadoRevisionNE.GetDataTable();
                // Deleted rows are excluded. Results created since the last AcceptChanges count
                // too, such as those of an equipment just added (AgregarEquipo).
                string[] ids = (from dataRow in dtResultadoRevision.AsEnumerable()
                                where dataRow.RowState != DataRowState.Deleted
                                where dataRow.Field<int>("IdObjEquipamiento").Equals(pIdEquipamiento) && dataRow.Field<int>("IdObjRevision").Equals(pIdRevision)
                                select dataRow.Field<int>("IdObjAtributoRevision").ToString()).ToArray();
                string strFiltro = string.Join(",", ids);
                // When no result matches, an empty list is returned.
                if (ids.Length == 0)
                    return new List<DataRow>();
                if (!string.IsNullOrEmpty(strFiltro))
                {
                    strFiltro = "IdObjeto in (" + strFiltro + ")";
                }

                DataRow[] oLista;
                if (pSoloVisibles)
                {
                    if (strFiltro.Trim() == "")
                    {
                        strFiltro = " esVisibleAppAndroid =1";
                    }
                    else
                        strFiltro += " AND esVisibleAppAndroid =1";
                    // DataTable.Select applies the filter and the sort expression in orden to
                    // current rows only, so attribute rows marked Deleted are left out.
                    oLista = dtAtributoRevision.Select(strFiltro, orden);
                }
                else
                {
                    oLista = dtAtributoRevision.Select(strFiltro, orden);
                }

                if (oLista != null)
                {
                    // Select returns an array; it is copied into a list here so the return type
                    // matches the other methods.
                    return oLista.ToList();
                }
                else
                {
                    return new List<DataRow>();
                }


            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Devuelve el conjunto de registros hay en la entidad Atributo Revision segùn la revision y el filtro aplicado
        /// </summary>
        /// <returns></returns>
        public async Task<List<AtributoRevision>> GetAllAsync(int pIdRevision, string strFiltro = "", string orden = "", bool validarresultados = true, bool pSoloVisibles = false)
        {
            try
            {
                // Unlike GetAll(int, ...), no id list is built in advance: all attributes that
                // pass strFiltro and visibility are fetched first, then filtered in memory against
                // the results table.
                DataTable dtResultadoRevision = oResultadoRevisionNE.GetDataTable();
                List<AtributoRevision> oLista = null;
                if (pSoloVisibles)
                {
                    if (strFiltro.Trim() == "")
                    {
                        strFiltro = " esVisibleAppAndroid =1";
                    }
                    else
                        strFiltro += " AND esVisibleAppAndroid =1";
                    oLista = await GetAllAsync(strFiltro, orden);
                }
                else
                {
                    oLista = await GetAllAsync(strFiltro, orden);
                }

                List<AtributoRevision> listaAux = new List<AtributoRevision>();
                // Each attribute is kept when a non-deleted result row links it to pIdRevision.
                // This is one scan of the results table per attribute, so the cost grows with
                // attributes times results.
                foreach (AtributoRevision oAtribAux in oLista)
                {
                    // When validarresultados is false, or the results table has no rows at all,
                    // every fetched attribute is returned unfiltered. GetAll(int, ...) returns an
                    // empty list in that case instead.
                    if (validarresultados && dtResultadoRevision.Rows.Count > 0)
                    {
                        DataRow dr = (from dataRow in dtResultadoRevision.AsEnumerable()
                                      where dataRow.RowState != DataRowState.Deleted
                                      where dataRow.Field<int>("IdObjAtributoRevision").Equals(oAtribAux.IdObjeto) && dataRow.Field<int>("IdObjRevision").Equals(pIdRevision)
                                      select dataRow).FirstOrDefault();
                        if (dr != null)
                        {

                            listaAux.Add(oAtribAux);
                        }
                    }
                    else
                    {
                        listaAux.Add(oAtribAux);
                    }
                }
                return listaAux;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Keeps only the attributes, visible ones by default, that have a live result in any of
        /// the given revisions; the revisions are matched by their IdObjeto.
        /// </summary>
        public List<AtributoRevision> GetAll(List<Revision> pListRevision, string strFiltro = "", string orden = "", bool validarresultados = true, bool pSoloVisibles = true)
        {
            try
            {
                DataTable dtResultadoRevision = oResultadoRevisionNE.GetDataTable();
                List<AtributoRevision> oLista = null;
                if (pSoloVisibles)
                {
                    if (strFiltro.Trim() == "")
                    {
                        strFiltro = " esVisibleAppAndroid =1";
                    }
                    else
                        strFiltro += " AND esVisibleAppAndroid =1";
                    oLista = GetAll(strFiltro, orden);
                }
                else
                {
                    oLista = GetAll(strFiltro, orden);
                }
                oLista = GetAll(strFiltro, orden);
                List<AtributoRevision> listaAux = new List<AtributoRevision>();
                // The revision ids are copied into an array once, so the per-row Contains check
                // does not re-project the list for every result row.
                int[] arrayRevisiones = (from r in pListRevision.AsEnumerable()
                                         select r.IdObjeto).ToArray();
                foreach (AtributoRevision oAtribAux in oLista)
                {
                    // An attribute is added only inside this branch, when the results table has a
                    // non-deleted row linking it to one of the revisions; an empty results table
                    // gives an empty list.
                    if (validarresultados)
                    {
                        if (dtResultadoRevision.Rows.Count > 0)
                        {
                            DataRow dr = (from dataRow in dtResultadoRevision.AsEnumerable()
                                          where dataRow.RowState != DataRowState.Deleted
                                          where dataRow.Field<int>("IdObjAtributoRevision").Equals(oAtribAux.IdObjeto) && arrayRevisiones.Contains(dataRow.Field<int>("IdObjRevision"))
                                          select dataRow).FirstOrDefault();
                            if (dr != null)
                            {
                                listaAux.Add(oAtribAux);
                            }
                        }
                    }
                }
                return listaAux;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Devuelve el conjunto de AtributosRevisión con anomalías
        /// </summary>
        /// <returns></returns>
        public List<AtributoRevision> GetAllConAnomalias(string strFiltro = "", string orden = "")
        {
            try
            {
                // The anomaly table is read straight from the ArchivoDat dataset by name, not
                // through a business class.
                DataTable dtResultadoRevisionAnomalia = ArchivoDat.Ds.Tables["ResultadoRevisionAnomalia"];
                List<AtributoRevision> oLista = GetAll(strFiltro, orden);
                List<AtributoRevision> listaAux = new List<AtributoRevision>();
                foreach (AtributoRevision oAtribAux in oLista)
                {
                    // Counts live anomaly rows for this attribute; one or more keeps the
                    // attribute. Revision, equipment and resolved state play no part in this
                    // check.
                    int cantidad = (from dataRow in dtResultadoRevisionAnomalia.AsEnumerable()
                                    where dataRow.RowState != DataRowState.Deleted
                                    where dataRow.Field<int>("IdObjAtributoRevision").Equals(oAtribAux.IdObjeto)
                                    select dataRow).Count();
                    if (cantidad > 0)
                    {
                        listaAux.Add(oAtribAux);

                    }

                }
                return listaAux;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Devuelve el conjunto de registros hay en la entidad Atributo Revision segùn la revision
        /// </summary>
        /// <returns></returns>
        public List<AtributoRevision> GetAtributosConConAnomalias(int idEquipamiento, int idTipoEquipamiento, string CodigoRevision)
        {
            try
            {
                DataTable dtResultadoRevisionAnomalia = ArchivoDat.Ds.Tables["ResultadoRevisionAnomalia"];
                // Starts from the attributes of the equipment type, ordered by Orden ascending.
                List<AtributoRevision> listaAtributosTipoEquipamiento = GetAll("IdObjTipoEquipamiento=" + idTipoEquipamiento.ToString(), " Orden ASC");
                List<AtributoRevision> listaAux = new List<AtributoRevision>();
                // Joins anomaly rows to those attributes and keeps only the rows for this
                // equipment and revision code that are still unresolved, resuelto = 0. The join
                // walks the anomaly rows, so attributes come out in anomaly row order rather than
                // by Orden. Distinct removes repeats when one attribute has several anomalies,
                // because every match yields the same instance from the list above.
                listaAux =(from dataRow in dtResultadoRevisionAnomalia.AsEnumerable()
                                                      where dataRow.RowState != DataRowState.Deleted
                                                      join rr in listaAtributosTipoEquipamiento.AsEnumerable()
                                                      on dataRow.Field<int>("IdObjAtributoRevision") equals rr.IdObjeto
                                                      select new { dataRow, rr })
                                                     .Where(a => a.dataRow.Field<int>("IdObjEquipamiento").Equals(idEquipamiento)
                                                                 && a.dataRow.Field<string>("CodigoRevision").Equals(CodigoRevision)
                                                                 && a.dataRow.Field<byte>("resuelto").Equals(byte.Parse("0")))
                                                     .Select(a => a.rr).Distinct().ToList();


                return listaAux;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        public List<AtributoRevision> GetAllByRevision(int idRevision, string orden = "")
        {
            try
            {
                List<AtributoRevision> listaAtributosRevision = null;
                DataTable dtAtributoRevision = GetDataTable();
                DataTable dtAtributoTipoRevision = ArchivoDatRevision.Ds.Tables["AtributoTipoRevision"];
                // Finds the attributes linked to the revision through AtributoTipoRevision. Rows
                // whose IdObjRevision is DBNull are dropped before Field<int> reads that column,
                // because Field<int> cannot convert DBNull. Each id appears once.
                IEnumerable<int> IdAtributos = (from arp in dtAtributoTipoRevision.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                                 .Where(dataRow => dataRow["IdObjRevision"] != System.DBNull.Value)
                                                join a in dtAtributoRevision.AsEnumerable()
                                                  on arp.Field<int>("IdObjAtributoRevision") equals a.Field<int>("IdObjeto")
                                                select new { arp, a })
                                                      .Where(a => a.arp.Field<int>("IdObjRevision").Equals(idRevision))
                                                      .OrderBy(a => a.a.Field<int>("Orden"))
                                                      .Select(a => a.a.Field<int>("IdObjeto"))
                                                      .Distinct();

                if (IdAtributos != null)
                {
                    string filtroOid = "";
                    // Builds an OR chain inside parentheses. Example: ids 3 and 7 give
                    // "(IdObjeto=3 OR IdObjeto=7)". The Orden sort above only affects the order of
                    // the terms in this text; the list GetAll returns is ordered by orden.
                    foreach (int id in IdAtributos)
                    {
                        if (filtroOid == "")
                            filtroOid = "(IdObjeto=" + id;
                        else
                            filtroOid = filtroOid + " OR IdObjeto=" + id;
                    }

                    if (filtroOid != "")
                        filtroOid += ")";

                    // With no linked attributes the result is an empty list rather than an
                    // unfiltered GetAll.
                    if (filtroOid != "")
                        listaAtributosRevision = GetAll(filtroOid, orden);
                    else
                        listaAtributosRevision = new List<AtributoRevision>();
                }
                return listaAtributosRevision;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Devuelve la cantidad de atributos de una revisión 
        /// </summary>
        /// <returns></returns>
        public int GetCountRevision(int idRevision, int idTipoEquipamiento)
        {
            try
            {
                int cantidad = 0;
                DataTable dtAtributoRevision = GetDataTable();
                DataTable dtAtributoTipoRevision = ArchivoDatRevision.Ds.Tables["AtributoTipoRevision"];
                // Same linkage query as GetAllByRevision: distinct attribute ids tied to
                // idRevision through AtributoTipoRevision rows that have a revision set.
                IEnumerable<int> IdAtributos = (from arp in dtAtributoTipoRevision.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                                 .Where(dataRow => dataRow["IdObjRevision"] != System.DBNull.Value)
                                                join a in dtAtributoRevision.AsEnumerable()
                                                  on arp.Field<int>("IdObjAtributoRevision") equals a.Field<int>("IdObjeto")
                                                select new { arp, a })
                                                      .Where(a => a.arp.Field<int>("IdObjRevision").Equals(idRevision))
                                                      .OrderBy(a => a.a.Field<int>("Orden"))
                                                      .Select(a => a.a.Field<int>("IdObjeto"))
                                                      .Distinct();

                if (IdAtributos != null)
                {
                    cantidad = IdAtributos.Count();
                }

                // When the revision has no attributes yet, it takes the type's template rows:
                // every non-deleted AtributoTipoRevision row of the equipment type gets this
                // revision, including rows that already point to another one. The change is made
                // in the shared dataset and leaves the rows in the Modified state.
                if (cantidad == 0)
                {
                    // The rows are materialised with ToList before the loop, so the loop writes to
                    // a fixed set rather than a live query.
                    List<DataRow> listaAtributosTipoRevision = (from atr in dtAtributoTipoRevision.AsEnumerable() where atr.RowState != DataRowState.Deleted where atr.Field<int>("IdObjTipoEquipamiento").Equals(idTipoEquipamiento) select atr).ToList();
                    foreach (DataRow dr in listaAtributosTipoRevision)
                    {
                        dr.SetField<int>("IdObjRevision", idRevision);
                    }
                    IEnumerable<int> IdAtributosNuevo = (from arp in dtAtributoTipoRevision.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                                             .Where(dataRow => dataRow["IdObjRevision"] != System.DBNull.Value)
                                                         join a in dtAtributoRevision.AsEnumerable()
                                                           on arp.Field<int>("IdObjAtributoRevision") equals a.Field<int>("IdObjeto")
                                                         select new { arp, a })
                                                          .Where(a => a.arp.Field<int>("IdObjRevision").Equals(idRevision))
                                                          .OrderBy(a => a.a.Field<int>("Orden"))
                                                          .Select(a => a.a.Field<int>("IdObjeto"))
                                                          .Distinct();
                    if (IdAtributosNuevo != null)
                    {
                        // IdAtributos is a lazy LINQ query, so calling Count again re-runs it over
                        // the rows just updated and returns the new number. Example: revision 10
                        // with no links and three rows of type 2 whose attributes exist gives 3.
                        cantidad = IdAtributos.Count();
                    }
                }
                return cantidad;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Devuelve el conjunto de registros hay en la entidad Atributo Revision segùn la revision
        /// </summary>
        /// <returns></returns>
        public List<DataRow> GetAllByRevision2(int idRevision, string orden = "")
        {
            try
            {
                List<DataRow> listaAtributosRevision = null;
                DataTable dtAtributoRevision = GetDataTable();
                DataTable dtResultadoRevision = oResultadoRevisionNE.GetDataTable();
                // Here the link comes from the results table, not from AtributoTipoRevision. Live
                // results of the revision are joined to their attribute rows and sorted by the
                // attribute's Orden column.
                IEnumerable<DataRow> IdAtributos = (from rr in dtResultadoRevision.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                                    join a in dtAtributoRevision.AsEnumerable()
                                                      on rr.Field<int>("IdObjAtributoRevision") equals a.Field<int>("IdObjeto")
                                                    select new { rr, a })
                                                      .Where(a => a.rr.Field<int>("IdObjRevision").Equals(idRevision))
                                                      .OrderBy(a => a.a.Field<int>("Orden"))
                                                      .Select(a => a.a)
                                                      .Distinct();

                if (IdAtributos != null)
                {

                    // Distinct works on DataRow instances, so an attribute with results for
                    // several equipments appears once. The rows keep the Orden sort from the
                    // query.
                    listaAtributosRevision = IdAtributos.ToList();

                }
                return listaAtributosRevision;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Devuelve el conjunto de registros hay en la entidad Atributo Revision segùn la revision
        /// </summary>
        /// <returns></returns>
        public List<DataRow> GetAllByRevisionDataRow(int idRevision, int idTipoEquipamiento, string orden = "")
        {
            try
            {
                List<DataRow> listaAtributosRevision = null;
                DataTable dtAtributoRevision = GetDataTable();
                DataTable dtAtributoTipoRevision = ArchivoDatRevision.Ds.Tables["AtributoTipoRevision"];
                // Same linkage as GetAllByRevision but returns the attribute DataRows themselves,
                // one per attribute, sorted by Orden.
                IEnumerable<DataRow> IdAtributos = (from arp in dtAtributoTipoRevision.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                                 .Where(dataRow => dataRow["IdObjRevision"] != System.DBNull.Value)
                                                 join a in dtAtributoRevision.AsEnumerable()
                                                   on arp.Field<int>("IdObjAtributoRevision") equals a.Field<int>("IdObjeto")
                                                 select new { arp, a })
                                                      .Where(a => a.arp.Field<int>("IdObjRevision").Equals(idRevision))
                                                      .OrderBy(a => a.a.Field<int>("Orden"))
                                                      .Select(a => a.a)
                                                      .Distinct();

                if (IdAtributos != null)
                {

                    listaAtributosRevision = IdAtributos.ToList();

                }
                // Same fallback as GetCountRevision: when nothing is linked, every non-deleted
                // AtributoTipoRevision row of the equipment type is assigned to idRevision in the
                // shared dataset, and the query is run again.
                if (listaAtributosRevision.Count == 0)
                {
                    List<DataRow> listaAtributosTipoRevision = (from atr in dtAtributoTipoRevision.AsEnumerable() where atr.RowState != DataRowState.Deleted where atr.Field<int>("IdObjTipoEquipamiento").Equals(idTipoEquipamiento) select atr).ToList();
                    foreach (DataRow dr in listaAtributosTipoRevision)
                    {
                        dr.SetField<int>("IdObjRevision", idRevision);
                    }
                    IEnumerable<DataRow> IdAtributosNuevo = (from arp in dtAtributoTipoRevision.AsEnumerable().Where(dataRow => dataRow.RowState != DataRowState.Deleted)
                                                   .Where(dataRow => dataRow["IdObjRevision"] != System.DBNull.Value)
                                                             join a in dtAtributoRevision.AsEnumerable()
                                                               on arp.Field<int>("IdObjAtributoRevision") equals a.Field<int>("IdObjeto")
                                                             select new { arp, a })
                                                          .Where(a => a.arp.Field<int>("IdObjRevision").Equals(idRevision))
                                                          .OrderBy(a => a.a.Field<int>("Orden"))
                                                          .Select(a => a.a)
                                                          .Distinct();
                    if (IdAtributosNuevo != null)
                    {
                        // The second query is a fresh LINQ expression over the updated rows. If
                        // the type has no template rows, the list stays empty.
                        listaAtributosRevision = IdAtributosNuevo.ToList();
                    }
                }
                return listaAtributosRevision;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
  
        /// <summary>
        /// Devuelve el conjunto de registros hay en la entidad AtributoRevision segùn la revision
        /// </summary>
        /// <returns></returns>
        public List<AtributoRevision> GetAllTipoRevision(int pIdRevision, string strFiltro = "", string orden = "")
        {
            try
            {
                DataTable dtAtributoTipoRevision = ArchivoDatRevision.Ds.Tables["AtributoTipoRevision"];
                // Fetches all attributes matching strFiltro, then keeps those with a live
                // AtributoTipoRevision row for pIdRevision. If that table has no rows, the result
                // is empty.
                List<AtributoRevision> oLista = GetAll(strFiltro, orden);
                List<AtributoRevision> listaAux = new List<AtributoRevision>();
                foreach (AtributoRevision oAtribAux in oLista)
                {
                    if (dtAtributoTipoRevision.Rows.Count > 0)
                    {
                        // The DBNull check must stay before the Field<int> call on IdObjRevision,
                        // because rows without a revision would otherwise make Field<int> throw.
                        DataRow dr = (from dataRow in dtAtributoTipoRevision.AsEnumerable()
                                      where dataRow.RowState != DataRowState.Deleted
                                      where dataRow["IdObjRevision"] != System.DBNull.Value
                                      where dataRow.Field<int>("IdObjAtributoRevision").Equals(oAtribAux.IdObjeto) && dataRow.Field<int>("IdObjRevision").Equals(pIdRevision)
                                      select dataRow).FirstOrDefault();
                        if (dr != null)
                        {
                            listaAux.Add(oAtribAux);

                        }

                    }

                }

                return listaAux;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Devuelve el conjunto de registros de AtributoRevision segùn la revision
        /// </summary>
        /// <returns></returns>
        public List<AtributoRevision> GetAllTipoRevisionTipoEquipamiento(string strFiltro = "", string orden = "")
        {
            try
            {
                DataTable dtAtributoTipoRevision = ArchivoDatRevision.Ds.Tables["AtributoTipoRevision"];
                // Same in-memory filtering as GetAllTipoRevision, but an attribute is kept when
                // any AtributoTipoRevision row links it to some revision, whichever it is.
                List<AtributoRevision> oLista = GetAll(strFiltro, orden);
                List<AtributoRevision> listaAux = new List<AtributoRevision>();
                foreach (AtributoRevision oAtribAux in oLista)
                {
                    if (dtAtributoTipoRevision.Rows.Count > 0)
                    {
                        // Only the presence of a non-null IdObjRevision matters here; its value is
                        // never compared.
                        DataRow dr = (from dataRow in dtAtributoTipoRevision.AsEnumerable()
                                      where dataRow.RowState != DataRowState.Deleted
                                      where dataRow["IdObjRevision"] != System.DBNull.Value
                                      where dataRow.Field<int>("IdObjAtributoRevision").Equals(oAtribAux.IdObjeto)
                                      select dataRow).FirstOrDefault();
                        if (dr != null)
                        {
                            listaAux.Add(oAtribAux);

                        }

                    }

                }

                return listaAux;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        #endregion



    }
}
