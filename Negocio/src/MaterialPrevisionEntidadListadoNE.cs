/*
 * Keeps the material forecast for each job in two tables. Detail rows are read and written through
 * the MaterialPrevisionEntidadNE field, and this class handles one listing row per product and job
 * code, holding forecast and consumed units. Preventive work is keyed by revision code: detail
 * rows with IdObjRevision 0 are the general forecast and the rest are per equipment. Corrective
 * work is keyed by the action id, while its listing uses the action's code. Writes recompute the
 * listing's forecast from the detail totals, and results come back as a bool or as a message where
 * an empty string means success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Datos;
using Entidades;

namespace Negocio
{
    public class MaterialPrevisionEntidadListadoNE : BaseNegocio.BaseNE<MaterialPrevisionEntidadListado>
    {
        /// <summary>
        /// Every method here uses this for detail-row queries, counts and saves. It is created
        /// along with this object, so its constructor runs with ours.
        /// </summary>
        private MaterialPrevisionEntidadNE oMaterialPrevisionEntidadNE = new MaterialPrevisionEntidadNE();
        
        public MaterialPrevisionEntidadListadoNE()
        {
            Iniciar();
        }

        /// <summary>
        /// Each value placed inside quotes in a filter has its single quotes doubled, so O'Ring
        /// becomes O''Ring. Null stays null.
        /// </summary>
        private static string EscaparValor(string pValor)
        {
            return pValor == null ? null : pValor.Replace("'", "''");
        }

        /// <summary>
        /// Actualiza el listado de productos usados como previsión por cada trabajo
        /// </summary>
        public bool ActualizarPrevisionListado(int pIdInstalacionCorrectivo, string pCodigoCorrectivoInstalacion, int pTipoTrabajo, string pIdObjProducto)
        {
            // Created outside the try, so a failure building it is not caught by the handler
            // below.
            ProductoNE oProductoNE = new ProductoNE();
            try
            {
                // base.GetAll gives the stored rows without the consumed-unit summing done by this
                // class's GetAll override.
                List<MaterialPrevisionEntidadListado> lstListado = base.GetAll("IdObjProducto='" + EscaparValor(pIdObjProducto) + "' AND CodigoTrabajo='" + EscaparValor(pCodigoCorrectivoInstalacion) + "'");
                // A listing row is created only when none exists for this product and job code. An
                // existing one is left as is and counts as success.
                if(lstListado.Count == 0)
                {
                    // Any exception here, including one from the product lookup, is caught below
                    // and gives false.
                    Producto oProducto = oProductoNE.GetByCodigo(pIdObjProducto);
                    MaterialPrevisionEntidadListado oMaterialListado = new MaterialPrevisionEntidadListado();
                    oMaterialListado.IdObjProducto = pIdObjProducto;
                    oMaterialListado.Articulo = oProducto.Descripcion;
                    oMaterialListado.UnidadesConsumidas = 0;
                    oMaterialListado.UnidadesPrevistas = 0;
                    oMaterialListado.TipoEntidad = pTipoTrabajo;
                    oMaterialListado.CodigoTrabajo = pCodigoCorrectivoInstalacion;
                    oMaterialListado.IdEntidad = pIdInstalacionCorrectivo;
                    // The third argument true marks an insert, as in Guardar below, where it
                    // carries whether the listing is new.
                    bool bolRes = this.Guardar(ref oMaterialListado, false, true);
                    return bolRes;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Failures are only written out and reported as false. The exception itself is
                // dropped.
                Consola.WriteLine("Error al insertar registro de previsiones para consumo automatico");
                return false;
            }
        }

        /// <summary>
        /// A forecast of pCantidad units of the product for the equipment in the revision
        /// (pIdRevision) of the planned revision pIdEntidad, and the product's listing for that job
        /// (created with pDescripcion as its article) set to the job's total forecast. The
        /// forecast tables have no brand or model columns, so pMarca and pModelo are not kept.
        /// </summary>
        public bool Guardar(int pIdEquipo, int pIdEntidad, string pIdObjProducto, double pCantidad, string pDescripcion, int pIdRevision, string pMarca, string pModelo)
        {
            // The revision is loaded first because its Codigo keys both the detail row and the
            // listing, so nothing is saved before this lookup.
            string codigo = new RevisionPlanificadaTecnicoNE().GetByID(pIdEntidad).Codigo;
            MaterialPrevisionEntidad oPrevision = new MaterialPrevisionEntidad { IdObjEquipamiento = pIdEquipo, IdObjRevision = pIdRevision, IdObjProducto = pIdObjProducto, Cantidad = pCantidad, CodigoRevision = codigo };
            // The detail row is saved before the totals are summed, so its own quantity is part of
            // the new total. If it can't be saved, the listing is left untouched.
            if (!this.oMaterialPrevisionEntidadNE.Guardar(ref oPrevision, false, true))
                return false;
            MaterialPrevisionEntidadListado oListado = base.GetAll("IdObjProducto='" + EscaparValor(pIdObjProducto) + "' AND CodigoTrabajo='" + EscaparValor(codigo) + "'").FirstOrDefault();
            bool bNuevo = oListado == null;
            // A missing listing is created as preventive work with pDescripcion as its article. An
            // existing one keeps its article and other fields.
            if (bNuevo)
                oListado = new MaterialPrevisionEntidadListado { IdObjProducto = pIdObjProducto, Articulo = pDescripcion, CodigoTrabajo = codigo, IdEntidad = pIdEntidad, TipoEntidad = (int)GestorArchivos.EstadosAccCorrectiva.TipoTrabajoPreventivo };
            // Example: general rows (IdObjRevision 0) of 2 and equipment rows of 3 and 1.5 give
            // 6.5 forecast units. A pIdRevision of 0 makes the new row count as general.
            oListado.UnidadesPrevistas = GetTotalPrevistoGeneralPreventivo(codigo, pIdObjProducto) + GetTotalPrevistoEquiposPreventivo(codigo, pIdObjProducto);
            // bNuevo picks an insert for a new listing and an update for a found one.
            return this.Guardar(ref oListado, false, bNuevo);
        }

        /// <summary>
        /// Obtiene el id del listado de previsiones para poder editar la misma
        /// </summary>
        public int GetIdMaterialPrevisionEntidadAccionCorrectiva(int pIdAccionCorrectiva,string pIdObjProducto)
        {
            try
            {
                // Returns the IdObjeto of the detail row for this product and action id, or 0 when
                // there is none, so 0 means no forecast.
                List<MaterialPrevisionEntidad> lstMaterialEntidad = this.oMaterialPrevisionEntidadNE.GetAll("IdObjProducto='"+EscaparValor(pIdObjProducto)+"' and IdObjAccionCorrectiva=" + pIdAccionCorrectiva.ToString());
                if (lstMaterialEntidad.Count > 0)
                {
                    // When several rows match, the first one returned by the base is used.
                    return lstMaterialEntidad[0].IdObjeto;
                }else
                {
                    return 0;
                }
            }catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Obtiene el Id del listado de previsiones para la realización de un trabajo preventivo en general
        /// </summary>
        public int GetIdMaterialPrevisionEntidadCodigoRevision(string pCodigoRevision, string pIdObjProducto)
        {
            try
            {
                // Only the general forecast rows, those with IdObjRevision 0, are searched.
                List<MaterialPrevisionEntidad> lstMaterialEntidad = this.oMaterialPrevisionEntidadNE.GetAll("IdObjProducto='" + EscaparValor(pIdObjProducto) + "' and IdObjRevision=0 and codigoRevision='" + EscaparValor(pCodigoRevision) + "'");
                if (lstMaterialEntidad.Count > 0)
                {
                    return lstMaterialEntidad[0].IdObjeto;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Obtiene el Id del listado de previsiones para la realización de un trabajo preventivo a un equipo
        /// </summary>
        public int GetIdMaterialPrevisionEntidadCodigoRevisionEquipamiento(string pCodigoRevision,int pIdEquipo, string pIdObjProducto)
        {
            try
            {
                List<MaterialPrevisionEntidad> lstMaterialEntidad = this.oMaterialPrevisionEntidadNE.GetAll("IdObjProducto='" + EscaparValor(pIdObjProducto) + "' and IdObjEquipamiento="+pIdEquipo.ToString()+" and codigoRevision='" + EscaparValor(pCodigoRevision) + "'");
                if (lstMaterialEntidad.Count > 0)
                {
                    return lstMaterialEntidad[0].IdObjeto;
                }else if(lstMaterialEntidad.Count == 0)
                {
                    // With no row for this equipment, the id of the revision's general forecast
                    // row is returned instead, so the result may not belong to the equipment. 0
                    // still means neither exists.
                    return this.GetIdMaterialPrevisionEntidadCodigoRevision(pCodigoRevision, pIdObjProducto);
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sobreescribe el get all de entidades de material para realizar modificaciones en el objeto
        /// </summary>
        public override List<MaterialPrevisionEntidadListado> GetAll(string filtro = "", string orden = "", int intTop = 0)
        {
            // Whatever intTop holds, the base is asked with 0 as the top count.
            List<MaterialPrevisionEntidadListado> lstMaterialListados = base.GetAll(filtro, orden, 0);
            foreach (MaterialPrevisionEntidadListado oMaterialListado in lstMaterialListados)
            {
                // One extra query per returned row reads every listing row with the same job code.
                List<MaterialPrevisionEntidadListado> lstListadoAux = base.GetAll("CodigoTrabajo='" + EscaparValor(oMaterialListado.CodigoTrabajo) + "'", orden);
                // Each row's consumed units become the sum over all rows with its product and job
                // code. Example: two rows for product P and code C holding 2 and 3 are both
                // returned with 5. Methods in this class that call base.GetAll see the stored,
                // unsummed values.
                double totalUnidad = lstListadoAux.Where(m => m.IdObjProducto.Equals(oMaterialListado.IdObjProducto) && m.CodigoTrabajo.Equals(oMaterialListado.CodigoTrabajo)).AsEnumerable().Select(m => m.UnidadesConsumidas).Sum();
                oMaterialListado.UnidadesConsumidas = totalUnidad;
            }
            return lstMaterialListados;
        }

        /// <summary>
        /// Obtiene el total de las unidades para los equipos de un preventivo
        /// </summary>
        public double GetTotalPrevistoEquiposPreventivo(string pCodigoRevision, string pIdObjProducto)
        {
            double totalCantidades = 0;
            try
            {
                // Rows with IdObjRevision not 0 are the per-equipment forecasts. Their quantities
                // are added up, so no rows gives 0.
                List<MaterialPrevisionEntidad> lstMaterialEntidad = this.oMaterialPrevisionEntidadNE.GetAll("IdObjProducto='" + EscaparValor(pIdObjProducto) + "' and IdObjRevision <> 0 AND codigoRevision='" + EscaparValor(pCodigoRevision) + "'");
                foreach (MaterialPrevisionEntidad oMaterialEntidad in lstMaterialEntidad)
                {
                    totalCantidades = totalCantidades + oMaterialEntidad.Cantidad;
                }
                return totalCantidades;
            }
            catch (Exception ex)
            {
                // Any failure also gives 0, which callers can't tell apart from having no
                // forecast.
                return 0;
            }
        }

        /// <summary>
        /// Obtiene el total de las unidades a nivel de preventivo general
        /// </summary>
        public double GetTotalPrevistoGeneralPreventivo(string pCodigoRevision, string pIdObjProducto)
        {
            double totalCantidades = 0;
            try
            {
                // IdObjRevision 0 marks the general forecast of the revision. Example: rows of 1
                // and 2.5 give 3.5.
                List<MaterialPrevisionEntidad> lstMaterialEntidad = this.oMaterialPrevisionEntidadNE.GetAll("IdObjProducto='" + EscaparValor(pIdObjProducto) + "' and IdObjRevision = 0 AND codigoRevision='" + EscaparValor(pCodigoRevision) + "'");
                foreach (MaterialPrevisionEntidad oMaterialEntidad in lstMaterialEntidad)
                {
                    totalCantidades = totalCantidades + oMaterialEntidad.Cantidad;
                }
                return totalCantidades;
            }
            catch (Exception ex)
            {
                // As in the equipment total, a failure reads as 0 units.
                return 0;
            }
        }

        /// <summary>
        /// Verifica si el material para un trabajo posee total o parcialmente previsión en el sistema
        /// </summary>
        public bool TienePrevision(string pIdObjProducto, string pCodigoTrabajo, int pTipo)
        {
            try
            {
                int numResultados= 0;
                switch (pTipo)
                {
                    case (int)GestorArchivos.EstadosAccCorrectiva.TipoTrabajoAccionCorrectiva: //AccCorrectivas
                    case (int)GestorArchivos.EstadosAccCorrectiva.TipoTrabajoGeneralEquipamiento:
                        // For these types pCodigoTrabajo holds the action id as digits.
                        // Convert.ToInt32 throws on anything else, and the exception is rethrown.
                        numResultados = this.oMaterialPrevisionEntidadNE.GetCount("IdObjProducto='"+EscaparValor(pIdObjProducto)+"' AND IdObjAccionCorrectiva=" + Convert.ToInt32(pCodigoTrabajo).ToString() );
                        break;
                    case (int)GestorArchivos.EstadosAccCorrectiva.TipoTrabajoPreventivo: //preventivo
                        // Preventive work is counted by revision code, across general and
                        // per-equipment rows alike.
                        numResultados = this.oMaterialPrevisionEntidadNE.GetCount("IdObjProducto='" + EscaparValor(pIdObjProducto) + "' AND codigoRevision='"+EscaparValor(pCodigoTrabajo)+"'");
                        break;
                    case (int)GestorArchivos.EstadosAccCorrectiva.TipoTrabajoDocumento:
                        // Document and offer or demand jobs, and any type not listed, keep the
                        // count at 0 and so report no forecast.
                        break;
                    case (int)GestorArchivos.EstadosAccCorrectiva.TipoTrabajoOfertaDemanda:
                        break;
                }
                return numResultados > 0;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Obtiene el numero de unidades consumidas en relacion a un trabajo
        /// </summary>
        public double GetUnidadesConsumidas(string pIdObjProducto, string pCodigoTrabajo)
        {
            try
            {
                // base.GetAll is used, so the first matching row's stored consumption comes back,
                // not the sum the GetAll override would give. With no row the result is 0.
                List<MaterialPrevisionEntidadListado> lstMaterialPrevisionEntidad = base.GetAll("IdObjProducto='" + EscaparValor(pIdObjProducto) + "' AND CodigoTrabajo='"+EscaparValor(pCodigoTrabajo)+"'");
                MaterialPrevisionEntidadListado oListado = null;
                if(lstMaterialPrevisionEntidad.Count > 0)
                {
                    oListado = lstMaterialPrevisionEntidad[0];    
                }
                if (oListado != null)
                {
                    return oListado.UnidadesConsumidas;
                }
                else
                {
                    return 0;
                }
            }catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Obtiene las unidades ibicialmente estimadas para una tarea antes de comenzarla
        /// </summary>
        public double GetUnidadesPrevistas(string pIdObjProducto, string pCodigoTrabajo)
        {
            try
            {
                // Only the first matching listing row is read. With none, the forecast is 0.
                List<MaterialPrevisionEntidadListado> lstMaterialPrevisionEntidad = base.GetAll("IdObjProducto='" + EscaparValor(pIdObjProducto) + "' AND CodigoTrabajo='" + EscaparValor(pCodigoTrabajo) + "'");
                MaterialPrevisionEntidadListado oListado = null;
                if (lstMaterialPrevisionEntidad.Count > 0)
                {
                    oListado = lstMaterialPrevisionEntidad[0];
                }
                if (oListado != null)
                {
                    return oListado.UnidadesPrevistas;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Elimina de la previsiones que el material pueda tener asociado
        /// </summary>
        public bool EliminarPrevisionListado(string pIdObjProducto,string pCodigoTrabajo)
        {
            try
            {
                // Only the first matching listing row is deleted. The detail forecast rows are not
                // touched.
                List<MaterialPrevisionEntidadListado> lstMaterialPrevisionEntidad = base.GetAll("IdObjProducto='" + EscaparValor(pIdObjProducto) + "' AND CodigoTrabajo='"+EscaparValor(pCodigoTrabajo)+"'");
                MaterialPrevisionEntidadListado oListado = null;
                if (lstMaterialPrevisionEntidad.Count > 0)
                {
                    oListado = lstMaterialPrevisionEntidad[0];
                }
                if (oListado != null)
                {
                    this.Eliminar(ref oListado, false);
                    return true;
                }else
                {
                    // false means no listing row matched for this product and job code.
                    return false;
                }
            }catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Actualiza el número de unidades consumidas en el productos según accion que ha registrado
        /// los resultado de la consulta son  posibles 2 en caso de codigo de acciones repetidos debido al autonºincremental en el servicio
        /// pero solo puede existir un producto a la misma referencia de accion
        /// </summary>
        public string ActualizarUnidadesConsumidas(string pIdObjProducto , string pCodigoTrabajo , double pCantidad)
        {
            try
            {
                // Rows come straight from the base, so each holds its own stored consumption
                // rather than the summed value.
                List<MaterialPrevisionEntidadListado> lstMaterialPrevisionEntidad = base.GetAll("IdObjProducto='"+EscaparValor(pIdObjProducto)+"' AND CodigoTrabajo='"+EscaparValor(pCodigoTrabajo)+"'");
                bool bolRes = false;
                MaterialPrevisionEntidadListado oListado = null;
                // Duplicate action codes can give two rows. The quantity is added to the first
                // one only, since GetAll shows each row with the consumed units of all rows of the
                // same job code and product.
                foreach(MaterialPrevisionEntidadListado oPrevision in lstMaterialPrevisionEntidad.Take(1))
                {
                    oListado = oPrevision;
                    // The quantity is added, not set: 2 stored plus 1.5 gives 3.5, and a negative
                    // pCantidad lowers it.
                    oListado.UnidadesConsumidas = (oListado.UnidadesConsumidas + pCantidad);
                    // The third argument false saves the row as an update of the existing listing.
                    bolRes = this.Guardar(ref oListado,false,false);
                    if (!bolRes)
                    {
                        break;
                    }
                }
                // With no listing row the loop never runs and an empty string is still returned,
                // so the consumption is not recorded anywhere.
                if((lstMaterialPrevisionEntidad.Count > 0) && (!bolRes))
                {
                    return "No se puedo actualizar la prevision del material";
                }
                return "";
            }catch (Exception ex)
            {
                // Failures come back as message text, never as exceptions.
                return "No se puedo actualizar la prevision del material: "+ex.Message;
            }
        }

        /// <summary>
        /// Actualiza las unidades que en el sistema se han registrado como previstas para la realizacion de un trabajo
        /// </summary>
        public string ActualizarUnidadesPrevistas(string pIdObjProducto, string pCodigoTrabajo, int pTipo,  double pCantidad,ref double pTotal)
        {
            try
            {
                ProductoNE oProductoNE = new ProductoNE();
                List<MaterialPrevisionEntidad> lstMaterialPrevisionEntidad = new List<MaterialPrevisionEntidad>();
                List<MaterialPrevisionEntidadListado> lstMaterialPrevisionEntidadListado = new List<MaterialPrevisionEntidadListado>();
                    
                bool bolRes = false;
                // Stays empty unless a corrective action is found. It then holds the action's
                // code, which keys the listing while the detail rows use the action id.
                string strCodigoTrabajo = "";
                switch (pTipo)
                {
                    case (int)GestorArchivos.EstadosAccCorrectiva.TipoTrabajoPreventivo:
                        // Only general rows (IdObjRevision 0) are loaded for update. Per-equipment
                        // rows keep their own quantities.
                        lstMaterialPrevisionEntidad = this.oMaterialPrevisionEntidadNE.GetAll("IdObjProducto='" + EscaparValor(pIdObjProducto) + "' AND CodigoRevision='" + EscaparValor(pCodigoTrabajo) + "' and IdObjRevision=0");
                        lstMaterialPrevisionEntidadListado = base.GetAll("IdObjProducto='" + EscaparValor(pIdObjProducto) + "' AND CodigoTrabajo='" + EscaparValor(pCodigoTrabajo) + "'");
                        break;
                    case (int)GestorArchivos.EstadosAccCorrectiva.TipoTrabajoAccionCorrectiva: //AccCorrectivas
                    case (int)GestorArchivos.EstadosAccCorrectiva.TipoTrabajoGeneralEquipamiento:
                        AccionCorrectivaNE oAccionCorrectivaNE = new AccionCorrectivaNE();
                        // pCodigoTrabajo is the action id as digits here. If no action is found,
                        // both lists stay empty.
                        DataRow oAccCorrectivaVinculada = oAccionCorrectivaNE.GetAccionCorrectiva(System.Convert.ToInt32(pCodigoTrabajo));
                        if(oAccCorrectivaVinculada != null)
                        {
                            strCodigoTrabajo = (string)oAccCorrectivaVinculada["codigo"];
                            lstMaterialPrevisionEntidad = this.oMaterialPrevisionEntidadNE.GetAll("IdObjProducto='" + EscaparValor(pIdObjProducto) + "' AND IdObjAccionCorrectiva=" + System.Convert.ToInt32(pCodigoTrabajo).ToString() );
                            lstMaterialPrevisionEntidadListado = base.GetAll("IdObjProducto='" + EscaparValor(pIdObjProducto) + "' AND CodigoTrabajo='" + EscaparValor(strCodigoTrabajo) + "'");
                        }
                        break;
                    // Document and offer or demand jobs load nothing here.
                    case (int)GestorArchivos.EstadosAccCorrectiva.TipoTrabajoDocumento:
                        break;
                    case (int)GestorArchivos.EstadosAccCorrectiva.TipoTrabajoOfertaDemanda:
                        break;
                }
                // An existing detail forecast sends the call down the update path. Otherwise new
                // rows are created.
                if(this.TienePrevision(pIdObjProducto,pCodigoTrabajo,pTipo))
                {
                    MaterialPrevisionEntidad oMaterialPrevisionEntidad = null;
                    foreach (MaterialPrevisionEntidad oMaterial in lstMaterialPrevisionEntidad)
                    {
                        // Rows already holding pCantidad are not saved again but still count as
                        // success. The loop stops at the first failed save.
                        if(oMaterial.Cantidad != pCantidad)
                        {
                            oMaterial.Cantidad = pCantidad;
                            oMaterialPrevisionEntidad = oMaterial;
                            // The third argument false saves these loaded rows as updates.
                            bolRes = this.oMaterialPrevisionEntidadNE.Guardar(ref oMaterialPrevisionEntidad, true, false);
                            if(!bolRes)//si fallo se sale del bucle
                            {
                                break;
                            }
                        }else
                        {
                            bolRes = true;
                        }
                        
                    }
                    if (lstMaterialPrevisionEntidadListado.Count > 0)
                    {
                        MaterialPrevisionEntidadListado oMaterialPrevisionEntidadPrevision = lstMaterialPrevisionEntidadListado[0];
                        // Preventive listings hold the general quantity plus all equipment
                        // quantities, and corrective ones hold pCantidad alone. Example: pCantidad
                        // 4 with equipment rows totalling 6 stores 10.
                        double totalEquipos = pTipo == (int)GestorArchivos.EstadosAccCorrectiva.TipoTrabajoPreventivo ? this.GetTotalPrevistoEquiposPreventivo(oMaterialPrevisionEntidadPrevision.CodigoTrabajo, oMaterialPrevisionEntidadPrevision.IdObjProducto) : 0;
                        oMaterialPrevisionEntidadPrevision.UnidadesPrevistas = pCantidad + totalEquipos;
                        bolRes = this.Guardar(ref oMaterialPrevisionEntidadPrevision, false, false);
                        // For preventive work the general total is read back after saving, so pTotal
                        // reflects what was actually stored; for corrective work it is the quantity saved.
                        double totalGeneral = pTipo == (int)GestorArchivos.EstadosAccCorrectiva.TipoTrabajoPreventivo ? this.GetTotalPrevistoGeneralPreventivo(oMaterialPrevisionEntidadPrevision.CodigoTrabajo, oMaterialPrevisionEntidadPrevision.IdObjProducto) : pCantidad;
                        if (bolRes)
                        {
                            // pTotal changes only when the listing save succeeds. On failure the
                            // caller's value is left as it was.
                            pTotal = totalGeneral + totalEquipos;
                        }                   
                    }
                    // With no listing row, the outcome of the detail saves alone decides this
                    // result.
                    if (!bolRes)
                    {
                        return "No se pudo guardar la prevision para el material seleccionado";  
                    }                  
                }else
                {
                    // With no forecast yet, a detail row is inserted only for a positive quantity.
                    // Preventive rows get the revision code and the rest get the action id.
                    if(pCantidad >0)
                    {
                        MaterialPrevisionEntidad oMaterialPrevisionEntidad = new MaterialPrevisionEntidad();
                        oMaterialPrevisionEntidad.Cantidad = pCantidad;
                        if (pTipo == (int)GestorArchivos.EstadosAccCorrectiva.TipoTrabajoPreventivo)
                        {
                            oMaterialPrevisionEntidad.CodigoRevision = pCodigoTrabajo;
                        }
                        else
                        {
                            // Convert.ToInt32 throws for a non-numeric code, which the catch below
                            // turns into a message.
                            oMaterialPrevisionEntidad.IdObjAccionCorrectiva = Convert.ToInt32(pCodigoTrabajo);
                        }
                        oMaterialPrevisionEntidad.IdObjProducto = pIdObjProducto;
                        // true as the third argument inserts the new detail row.
                        bolRes = this.oMaterialPrevisionEntidadNE.Guardar(ref oMaterialPrevisionEntidad,false,true);
                    } else //en caso de las unidades no sean mayor a 0 no se realizara la prevision sin saltar error
                    { 
                        bolRes = true;
                    }
                    
                    if (!bolRes)
                    {
                        return "No se pudo guardar la prevision para el material seleccionado";
                    }else
                    {
                        // A listing row is created even when pCantidad is 0, so a product can be
                        // listed with no forecast.
                        if (lstMaterialPrevisionEntidadListado.Count == 0)
                        {
                            // The article comes from the product's description. A failure here
                            // reaches the catch and comes back as a message.
                            Producto oProducto = oProductoNE.GetByCodigo(pIdObjProducto);
                            MaterialPrevisionEntidadListado oMaterialEntidadPrevision = new MaterialPrevisionEntidadListado();
                            oMaterialEntidadPrevision.UnidadesPrevistas = pCantidad;
                            oMaterialEntidadPrevision.IdObjProducto = pIdObjProducto;
                            oMaterialEntidadPrevision.Articulo = oProducto.Descripcion;                        
                            if (pTipo == (int)GestorArchivos.EstadosAccCorrectiva.TipoTrabajoPreventivo)
                            {
                                oMaterialEntidadPrevision.CodigoTrabajo = pCodigoTrabajo;
                            }
                            else
                            {
                                // Corrective listings use the action's code as CodigoTrabajo and
                                // its id as IdEntidad, while preventive ones use the revision
                                // code.
                                oMaterialEntidadPrevision.CodigoTrabajo = strCodigoTrabajo;
                                oMaterialEntidadPrevision.IdEntidad = Convert.ToInt32(pCodigoTrabajo);
                            }
                            bolRes = this.Guardar(ref oMaterialEntidadPrevision, false, true);
                            if (!bolRes)
                            {
                                return "No se pudo guardar la prevision para el material seleccionado";
                            }

                            // These totals are looked up by pCodigoTrabajo only for preventive
                            // work. For corrective work the total is the quantity just saved.
                            double totalEquipos = pTipo == (int)GestorArchivos.EstadosAccCorrectiva.TipoTrabajoPreventivo ? this.GetTotalPrevistoEquiposPreventivo(pCodigoTrabajo, oMaterialEntidadPrevision.IdObjProducto) : 0;
                            // Because they are read after the insert, the preventive totals
                            // include the row just saved. Example: a new general row of 4 and
                            // equipment rows of 6 give a pTotal of 10.
                            double totalGeneral = pTipo == (int)GestorArchivos.EstadosAccCorrectiva.TipoTrabajoPreventivo ? this.GetTotalPrevistoGeneralPreventivo(pCodigoTrabajo, oMaterialEntidadPrevision.IdObjProducto) : pCantidad;
                            if (bolRes)
                            {
                                pTotal = totalGeneral + totalEquipos;
                            }
                            return "";
                        }
                        else
                        {
                            MaterialPrevisionEntidadListado oMaterialEntidadPrevision = lstMaterialPrevisionEntidadListado[0];
                            // The existing listing is set to pCantidad alone, without equipment
                            // quantities, while pTotal below still adds them for preventive work.
                            oMaterialEntidadPrevision.UnidadesPrevistas = pCantidad;

                            bolRes = this.Guardar(ref oMaterialEntidadPrevision, false, false);
                            // pTotal is again the general total plus the equipment totals for
                            // preventive work, and pCantidad otherwise.
                            double totalEquipos = pTipo == (int)GestorArchivos.EstadosAccCorrectiva.TipoTrabajoPreventivo ? this.GetTotalPrevistoEquiposPreventivo(pCodigoTrabajo, oMaterialEntidadPrevision.IdObjProducto) : 0;
                            double totalGeneral = pTipo == (int)GestorArchivos.EstadosAccCorrectiva.TipoTrabajoPreventivo ? this.GetTotalPrevistoGeneralPreventivo(pCodigoTrabajo, oMaterialEntidadPrevision.IdObjProducto) : pCantidad;
                            if (bolRes)
                            {
                                pTotal = totalGeneral + totalEquipos;
                            }
                        }
                        // A failed save of the existing listing leaves pTotal unchanged and
                        // returns the error message.
                        if (!bolRes)
                        {
                            return "No se pudo guardar la prevision para el material seleccionado";
                        }
                    }                
                }
                return "";
            }
            catch (Exception ex)
            {
                // Any exception, such as one from a non-numeric action id, is returned as message
                // text with its own message appended.
                return "No se puedo actualizar la prevision del material: " + ex.Message;
            }
        }
    }
}
