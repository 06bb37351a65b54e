/*
 * Reads and selects the per-equipment-type attribute configuration rows (ConfTipoEq) through the
 * inherited GetAll, which takes a filter string, an order string and a row limit. Most methods
 * build a filter on IdObjTipoEquipamiento plus a flag column. They return either the first row by
 * Orden or the whole list, and some fall back to all rows of the type when none is flagged. The
 * GetAll override here appends a synthetic entry, so methods that call base.GetAll never see it,
 * while callers of GetAll and the result of GetAtributosPorDefectoGeneral do. Methods that walk
 * the parent/child type hierarchy create their own TipoEquipamientoNE for each call.
 * GetValorAtributosEquipamientoCliente stands apart: it projects an equipment DataRow into a new
 * one-row table.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using Datos;
using Entidades;


namespace Negocio
{
    public class ConfTipoEqNE : BaseNegocio.BaseNE<ConfTipoEq>
    {
        public ConfTipoEqNE()
        {
            Iniciar();
        }

        /// <summary>
        /// Returns the attribute flagged identificador=1 for the type, or else the first attribute
        /// by Orden, or null if the type has no attribute rows at all. For example, a type with
        /// rows at Orden 2 and 5, none flagged, yields the Orden 2 row. Queries go through
        /// base.GetAll, so the synthetic CONJUNTO entry can never be returned.
        /// </summary>
        public ConfTipoEq GetAtributoIdentificador(TipoEquipamiento pTipoEquipamiento)
        {
            try
            {
                List<ConfTipoEq> lst = base.GetAll("identificador=1 AND IdObjTipoEquipamiento=" + pTipoEquipamiento.IdObjeto.ToString(), " Orden ASC");
                if (lst.Count > 0)
                {
                    return lst[0];
                }
                else
                {
                    // Fallback when no row is flagged: any attribute of the type counts, and the
                    // lowest Orden wins.
                    lst = base.GetAll("IdObjTipoEquipamiento=" + pTipoEquipamiento.IdObjeto.ToString(), " Orden ASC");
                    if (lst.Count > 0)
                    {
                        return lst[0];
                    }
                    else
                    {
                        return null;

                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Same search as the overload above, but takes the type's IdObjeto directly, so no
        /// TipoEquipamiento has to be loaded first.
        /// </summary>
        public ConfTipoEq GetAtributoIdentificador(int pIdTipoEquipamiento)
        {
            try
            {
                List<ConfTipoEq> lst = base.GetAll("identificador=1 AND IdObjTipoEquipamiento=" + pIdTipoEquipamiento.ToString(), " Orden ASC");
                if (lst.Count > 0)
                {
                    return lst[0];
                }
                else
                {
                    lst = base.GetAll("IdObjTipoEquipamiento=" + pIdTipoEquipamiento.ToString(), " Orden ASC");
                    if (lst.Count > 0)
                    {
                        return lst[0];
                    }
                    else
                    {
                        return null;

                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Unlike GetAtributoIdentificador, there is no fallback to the first attribute. A null
        /// result therefore means exactly that the type has no row with identificador=1.
        /// </summary>
        public ConfTipoEq GetAtributoIdentificadorValidar(TipoEquipamiento pTipoEquipamiento)
        {
            try
            {
                List<ConfTipoEq> lst = base.GetAll("identificador=1 AND IdObjTipoEquipamiento=" + pTipoEquipamiento.IdObjeto.ToString(), " Orden ASC");
                if (lst.Count > 0)
                {
                    return lst[0];
                }
                else
                {
                    return null;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// First row with defectobusqueda=1 for the type by Orden, else the type's first attribute
        /// by Orden, else null. It mirrors GetAtributoIdentificador with a different flag column.
        /// </summary>
        public ConfTipoEq GetAtributoPorDefecto(TipoEquipamiento pTipoEquipamiento)
        {
            try
            {
                List<ConfTipoEq> lst = base.GetAll("defectobusqueda=1 AND IdObjTipoEquipamiento=" + pTipoEquipamiento.IdObjeto.ToString(), " Orden ASC");
                if (lst.Count > 0)
                {
                    return lst[0];
                }
                else
                {
                    lst = base.GetAll("IdObjTipoEquipamiento=" + pTipoEquipamiento.IdObjeto.ToString(), " Orden ASC");
                    if (lst.Count > 0)
                    {
                        return lst[0];
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Collects default-search attributes for a type or for a family of types. When the
        /// argument has SistemaHeredable 0 or no parent, its child types are walked. Each child
        /// with Sistema=1 and SistemaHeredable=1 contributes its own defaults, and each child with
        /// Sistema=1 that is not heritable contributes the defaults of its own children, one level
        /// deeper. Children with Sistema other than 1 contribute their own defaults. Otherwise the
        /// argument's own defaults are used.
        /// </summary>
        public List<ConfTipoEq> GetAtributosPorDefectoGeneral(TipoEquipamiento pFamiliaSistemaOrTipoEquipamiento)
        {
            try
            {
                TipoEquipamientoNE neTipoEquipamiento = new TipoEquipamientoNE();
                List<ConfTipoEq> lst = new List<ConfTipoEq>();

                // Either condition sends the argument down the family path. A type with
                // SistemaHeredable=1 and a parent is the only case handled as a single type.
                if (pFamiliaSistemaOrTipoEquipamiento.SistemaHeredable == 0 || pFamiliaSistemaOrTipoEquipamiento.IdObjTipoEquipamiento_Padre == 0)
                {
                    List<TipoEquipamiento> lstTipoEquipamientoSistema = neTipoEquipamiento.GetAll("IdObjTipoEquipamiento_Padre=" + pFamiliaSistemaOrTipoEquipamiento.IdObjeto.ToString());

                    foreach (var tipoSistEquip in lstTipoEquipamientoSistema)
                    {
                        if (tipoSistEquip.Sistema == 1)
                        {
                            //CAMPOS RECURSIVOS
                            if (tipoSistEquip.SistemaHeredable == 1)
                            {
                                // GetAtributosPorDefecto returns null rather than an empty list
                                // when the type has no rows, hence the null checks around it.
                                List<ConfTipoEq> camposDefSubSist = GetAtributosPorDefecto(tipoSistEquip);

                                if (camposDefSubSist != null)
                                {
                                    foreach (var item in camposDefSubSist)
                                    {
                                        // Labels each attribute with the type it came from. For
                                        // example, Alias "Marca" under a type described "Bomba"
                                        // becomes "Marca (Bomba)".
                                        item.NombreAtributoTipoEquipamiento = item.Alias + " (" + tipoSistEquip.Descripcion + ")";
                                    }

                                }


                                if (camposDefSubSist != null)
                                {
                                    lst.AddRange(camposDefSubSist);
                                }
                            }
                            else
                            {
                                // Non-heritable system children are not read themselves; only
                                // their direct children are. Deeper levels are not visited.
                                List<TipoEquipamiento> lstTipoEquipamientoSubSistema = neTipoEquipamiento.GetAll("IdObjTipoEquipamiento_Padre=" + tipoSistEquip.IdObjeto.ToString());

                                foreach (var subTipoEqSist in lstTipoEquipamientoSubSistema)
                                {
                                    List<ConfTipoEq> camposDefSubSubSist = GetAtributosPorDefecto(subTipoEqSist);

                                    if (camposDefSubSubSist != null)
                                    {
                                        foreach (var item in camposDefSubSubSist)
                                        {
                                            item.NombreAtributoTipoEquipamiento = item.Alias + " (" + subTipoEqSist.Descripcion + ")";
                                        }

                                    }


                                    if (camposDefSubSubSist != null)
                                    {
                                        lst.AddRange(camposDefSubSubSist);
                                    }

                                }
                            }

                        }
                        else
                        {

                            List<ConfTipoEq> camposDef = GetAtributosPorDefecto(tipoSistEquip);

                            if (camposDef != null)
                            {
                                foreach (var item in camposDef)
                                {
                                    item.NombreAtributoTipoEquipamiento = item.Alias + " (" + tipoSistEquip.Descripcion + ")";
                                }

                            }


                            if (camposDef != null)
                            {
                                lst.AddRange(camposDef);
                            }

                        }

                    }
                }
                else
                {


                    List<ConfTipoEq> camposDef = GetAtributosPorDefecto(pFamiliaSistemaOrTipoEquipamiento);

                    if (camposDef != null)
                    {
                        foreach (var item in camposDef)
                        {
                            item.NombreAtributoTipoEquipamiento = item.Alias + " (" + pFamiliaSistemaOrTipoEquipamiento.Descripcion + ")";
                        }

                    }


                    if (camposDef != null)
                    {
                        lst.AddRange(camposDef);
                    }

                }

                // en el caso de una familia de sistema puede tener mas de un tipo equipamiento sistema
                //por lo que puede repetir campos en varios tipos equipamiento, aqui organizamos
                int[] lstIdObjConfTipoEq = lst.AsEnumerable().Select(t => t.IdObjeto).Distinct().ToArray();

                // For {5, 7} this gives "5,7". For an empty list it gives "", which skips the
                // query below and returns the empty list without a CONJUNTO entry.
                string strIdsEq = string.Join(",", lstIdObjConfTipoEq);


                if (!string.IsNullOrEmpty(strIdsEq))
                {
                    // This calls the override, not base.GetAll. The result therefore gains the
                    // CONJUNTO entry, tagged with the IdObjTipoEquipamiento of whichever row comes
                    // first. No order is passed. The returned list comes from this new query, not
                    // from the objects relabelled above.
                    lst = GetAll("IdObjeto in (" + strIdsEq + ")");
                    return lst;
                }
                else
                {
                    return lst;
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// List version of GetAtributoPorDefecto. It returns all rows flagged defectobusqueda=1, or
        /// else all rows of the type, in Orden. It returns null, never an empty list, when the type
        /// has no rows.
        /// </summary>
        public List<ConfTipoEq> GetAtributosPorDefecto(TipoEquipamiento pTipoEquipamiento)
        {
            try
            {
                List<ConfTipoEq> lst = base.GetAll("defectobusqueda=1 AND IdObjTipoEquipamiento=" + pTipoEquipamiento.IdObjeto.ToString(), " Orden ASC");
                if (lst.Count > 0)
                {
                    return lst;
                }
                else
                {
                    lst = base.GetAll("IdObjTipoEquipamiento=" + pTipoEquipamiento.IdObjeto.ToString(), " Orden ASC");
                    if (lst.Count > 0)
                    {
                        return lst;
                    }
                    else
                    {
                        return null;

                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// No fallback, so null means no defectobusqueda=1 row exists for the type.
        /// </summary>
        public ConfTipoEq GetAtributoPorDefectoValidar(TipoEquipamiento pTipoEquipamiento)
        {
            try
            {
                List<ConfTipoEq> lst = base.GetAll("defectobusqueda=1 AND IdObjTipoEquipamiento=" + pTipoEquipamiento.IdObjeto.ToString(), " Orden ASC");
                if (lst.Count > 0)
                {
                    return lst[0];
                }
                else
                {
                    return null;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// First row by Orden whose IdObjTipoDato equals 1, or null. The query uses base.GetAll, so
        /// the synthetic entry with IdObjTipoDato 6 is never among the candidates.
        /// </summary>
        public ConfTipoEq GetAtributoPrimerEntero(TipoEquipamiento pTipoEquipamiento)
        {
            try
            {
                List<ConfTipoEq> lst = base.GetAll("IdObjTipoDato=1 AND IdObjTipoEquipamiento=" + pTipoEquipamiento.IdObjeto.ToString(), " Orden ASC");
                if (lst.Count > 0)
                {
                    return lst[0];
                }
                else
                {
                    return null;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Override that appends a synthetic "CONJUNTO" entry (IdObjeto -1, IdObjTipoDato 6, not
        /// obligatory) after the stored rows, and only when at least one row matched. It takes
        /// IdObjTipoEquipamiento from the first row. The intTop argument is passed on to the base
        /// query.
        /// </summary>
        public override List<ConfTipoEq> GetAll(string pFiltro = "", string pOrden = "", int intTop = 0)
        {

            try
            {
                List<ConfTipoEq> lst = base.GetAll(pFiltro, pOrden, intTop);

                // An empty result stays empty. With intTop set, the base query is limited first
                // and the entry is added afterwards, so the list can hold intTop+1 items.
                if (lst.Count > 0)
                {
                    ConfTipoEq conf = new ConfTipoEq();
                    conf.IdObjeto = -1;
                    conf.IdObjTipoEquipamiento = lst[0].IdObjTipoEquipamiento;
                    conf.IdObjTipoDato = 6;
                    conf.NombreAtributo = "CONJUNTO";
                    conf.Alias = "CONJUNTO";
                    conf.Obligatorio = 0;
                    lst.Add(conf);
                }
                return lst;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same query as the GetAll override but without the appended CONJUNTO entry.
        /// </summary>
        public List<ConfTipoEq> GetAllSinConjunto(string pFiltro = "", string pOrden = "", int intTop = 0)
        {

            try
            {
                List<ConfTipoEq> lst = base.GetAll(pFiltro, pOrden, intTop);

                return lst;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// All attributes of one type in Orden, without the CONJUNTO entry. With vistaresumida true
        /// and a type whose IdObjeto is 12, the filter becomes "IdObjTipoEquipamiento=12 AND
        /// mostrarenvistaresumida=1".
        /// </summary>
        public List<ConfTipoEq> GetAll(TipoEquipamiento pTipoEquipamiento, bool vistaresumida = false)
        {
            try
            {

                List<ConfTipoEq> lst = null;
                string vistaResumida = "";
                if (vistaresumida)
                {
                    vistaResumida = " AND mostrarenvistaresumida=1";
                }


                lst = base.GetAll("IdObjTipoEquipamiento=" + pTipoEquipamiento.IdObjeto.ToString() + vistaResumida, "Orden ASC");
                return lst;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads the type by ID and returns the attributes in Orden of its parent when that parent
        /// has SistemaHeredable=1, and otherwise its own. With the summary flag, only rows marked
        /// mostrarenvistaresumida=1 are returned. The CONJUNTO entry is not added.
        /// </summary>
        public List<ConfTipoEq> GetAtributosNoRevisables(int idTipoEquipamiento, bool vistaresumida = false)
        {
            try
            {
                TipoEquipamientoNE neTipoEquipamiento = new TipoEquipamientoNE();
                List<ConfTipoEq> lst = null;
                string vistaResumida = "";
                if (vistaresumida)
                {
                    vistaResumida = " AND mostrarenvistaresumida=1";
                }

                // The loaded type is dereferenced right after, so the ID must resolve to a type.
                TipoEquipamiento tipoEquipamiento = neTipoEquipamiento.GetByID(idTipoEquipamiento.ToString(), true);
                //necesitamos obtener el tipo equipamiento de su tipo superior para los atributos de cabecera.
                TipoEquipamiento tipoEquipamientoPadre = null;
                // A parent ID of 0 means no parent, so no lookup is made and the type's own
                // attributes are used.
                if (tipoEquipamiento.IdObjTipoEquipamiento_Padre != 0)
                {
                    tipoEquipamientoPadre = neTipoEquipamiento.GetByID(tipoEquipamiento.IdObjTipoEquipamiento_Padre.ToString(), true);
                }

                // If the parent lookup yields null, the method also falls back to the type's own
                // attributes.
                if (tipoEquipamientoPadre != null)
                {
                    if (tipoEquipamientoPadre.SistemaHeredable == 1)
                    {
                        lst = base.GetAll("IdObjTipoEquipamiento=" + tipoEquipamientoPadre.IdObjeto.ToString() + vistaResumida, "Orden ASC");
                    }
                    else
                    {
                        lst = base.GetAll("IdObjTipoEquipamiento=" + tipoEquipamiento.IdObjeto.ToString() + vistaResumida, "Orden ASC");
                    }
                }
                else
                {
                    lst = base.GetAll("IdObjTipoEquipamiento=" + tipoEquipamiento.IdObjeto.ToString() + vistaResumida, "Orden ASC");
                }


                return lst;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same selection as the int overload, but uses the given object as it is instead of
        /// reloading it; only the parent is fetched.
        /// </summary>
        public List<ConfTipoEq> GetAtributosNoRevisables(TipoEquipamiento pTipoEquipamiento, bool vistaresumida = false)
        {
            try
            {
                TipoEquipamientoNE neTipoEquipamiento = new TipoEquipamientoNE();
                List<ConfTipoEq> lst = null;
                string vistaResumida = "";
                if (vistaresumida)
                {
                    vistaResumida = " AND mostrarenvistaresumida=1";
                }

                TipoEquipamiento tipoEquipamiento = pTipoEquipamiento;
                //necesitamos obtener el tipo equipamiento de su tipo superior para los atributos de cabecera.
                TipoEquipamiento tipoEquipamientoPadre = null;
                if (tipoEquipamiento.IdObjTipoEquipamiento_Padre != 0)
                {
                    tipoEquipamientoPadre = neTipoEquipamiento.GetByID(tipoEquipamiento.IdObjTipoEquipamiento_Padre.ToString(), true);
                }

                if (tipoEquipamientoPadre != null)
                {
                    if (tipoEquipamientoPadre.SistemaHeredable == 1)
                    {
                        lst = base.GetAll("IdObjTipoEquipamiento=" + tipoEquipamientoPadre.IdObjeto.ToString() + vistaResumida, "Orden ASC");
                    }
                    else
                    {
                        lst = base.GetAll("IdObjTipoEquipamiento=" + tipoEquipamiento.IdObjeto.ToString() + vistaResumida, "Orden ASC");
                    }
                }
                else
                {
                    lst = base.GetAll("IdObjTipoEquipamiento=" + tipoEquipamiento.IdObjeto.ToString() + vistaResumida, "Orden ASC");
                }


                return lst;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// First row matching the caller's filter, or null. No order is passed, so which row is
        /// "first" when several match is up to the query. The query goes through base.GetAll, so
        /// CONJUNTO is never returned.
        /// </summary>
        public ConfTipoEq BuscarEntidad(string pStrFiltro)
        {
            try
            {
                List<ConfTipoEq> lst = base.GetAll(pStrFiltro);
                if (lst.Count > 0)
                {
                    return lst[0];
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// A null type yields an empty list rather than null, so callers can iterate the result
        /// without a check.
        /// </summary>
        public List<ConfTipoEq> GetCamposConfVisiblesEnRegistroAverias(TipoEquipamiento pTipoEquipamiento)
        {

            if (pTipoEquipamiento != null)
            {
                //los campos que salian en el antiguo registro averias, los desactivamos en este, para que los salga, mientras esten activados
                //para que no salgan todos.
                List<ConfTipoEq> lst = base.GetAll("VerEnRegistroAverias=True AND IdObjTipoEquipamiento=" + pTipoEquipamiento.IdObjeto.ToString(), "Orden ASC");
                return lst;
            }
            else
            {
                return new List<ConfTipoEq>();
            }

        }




        /// <summary>
        /// The equipment row as the own-equipment list shows it: its IdObjeto and the listed
        /// columns, "TipoEquipamiento" being the description of its equipment type (from pTipos)
        /// and the rest its own values (empty where it has none).
        /// </summary>
        public DataRow GetValorAtributosEquipamientoCliente(DataRow pEquipo, Dictionary<int, TipoEquipamiento> pTipos, List<string> pColumnas)
        {
            // A fresh table is built on every call, so the returned row belongs to its own one-row
            // table and not to pEquipo's table.
            DataTable dtValores = new DataTable("EquipamientoCliente");
            dtValores.Columns.Add("IdObjeto", typeof(int));
            // Column names repeated in pColumnas are added only once; the "IdObjeto" column always
            // exists first. A name "IdObjeto" in pColumnas is also skipped here, but the loop
            // below then overwrites that cell with a string.
            foreach (string strColumna in pColumnas)
                if (!dtValores.Columns.Contains(strColumna)) dtValores.Columns.Add(strColumna);
            DataRow drValores = dtValores.NewRow();
            // Field<int> throws if the source IdObjeto or IdObjTipoEquipamiento is DBNull, so both
            // must be set on pEquipo.
            drValores["IdObjeto"] = pEquipo.Field<int>("IdObjeto");
            foreach (string strColumna in pColumnas)
            {
                TipoEquipamiento oTipo;
                // "TipoEquipamiento" is resolved through pTipos by the row's
                // IdObjTipoEquipamiento, and an unknown ID gives "". Every other name is copied
                // from pEquipo as text: a column pEquipo lacks gives "", and a DBNull value also
                // converts to "".
                if (strColumna == "TipoEquipamiento")
                    drValores[strColumna] = pTipos.TryGetValue(pEquipo.Field<int>("IdObjTipoEquipamiento"), out oTipo) ? oTipo.Descripcion : "";
                else
                    drValores[strColumna] = pEquipo.Table.Columns.Contains(strColumna) ? Convert.ToString(pEquipo[strColumna]) : "";
            }
            // Adding the row attaches it to dtValores before it is returned.
            dtValores.Rows.Add(drValores);
            return drValores;
        }
    }
}
