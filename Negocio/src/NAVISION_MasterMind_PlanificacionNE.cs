/*
 * Reads planning rows linked to technician job planning. VerificarTrabajando decides whether a
 * technician has a corrective-action activity recorded for a job's open planning entry. It first
 * joins the technician planning table with this class's table to find an uncompleted entry for the
 * job code. It then scans the finished and in-progress activity tables held in
 * GestorArchivos.ArchivoDat.Ds for an activity whose observation text points to that entry. With
 * no configuration row, the check passes at once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Datos;
using Entidades;

namespace Negocio
{
   public class NAVISION_MasterMind_PlanificacionNE : BaseNegocio.BaseNE<NAVISION_MasterMind_Planificacion>
   {
       public NAVISION_MasterMind_PlanificacionNE()
		{
			Iniciar();
	   }

        public override NAVISION_MasterMind_Planificacion GetByID(string strID)
       {

           NAVISION_MasterMind_Planificacion oNAVISION_MasterMind_Planificacion = null;

           oNAVISION_MasterMind_Planificacion = base.GetByID(strID);
           return oNAVISION_MasterMind_Planificacion;


       }


        /// <summary>
        /// The base is asked with 0 as the top count, whatever intTop holds.
        /// </summary>
        public override List<NAVISION_MasterMind_Planificacion> GetAll(string pFiltro, string pOrden, int intTop = 0)
       {


           return base.GetAll(pFiltro, pOrden, 0);

       }

       /// <summary>
       /// Returns the first row with no filter or order, or null on an empty table.
       /// </summary>
       public NAVISION_MasterMind_Planificacion Get()
       {
           List<NAVISION_MasterMind_Planificacion> lst = this.GetAll("", "", 0);
           if(lst.Count > 0)
           {
               return lst[0];
           }
           return null;
       }

        /// <summary>
        /// Static, so it can be called without an instance. It builds its own business objects for
        /// planning, configuration and technician planning.
        /// </summary>
        public static bool VerificarTrabajando(string pCodTrabajo)
        {
            try
            {
                NAVISION_MasterMind_PlanificacionNE oNAVISION_MasterMind_PlanificacionNE = new NAVISION_MasterMind_PlanificacionNE();
                NAVISION_MasterMind_ConfigNE oNAVISION_MasterMind_ConfigNE = new NAVISION_MasterMind_ConfigNE();
                int pIdTecnico = DataProvider.IdObjTecnico;
                // A missing configuration makes the method return true without checking anything
                // else.
                NAVISION_MasterMind_Config oNAVISION_MasterMind_Config = oNAVISION_MasterMind_ConfigNE.Get();

                if (oNAVISION_MasterMind_Config != null)
                {

                    PlanificacionTrabajoTecnicoNE oPlanificacionTrabajoTecnicoNE = new PlanificacionTrabajoTecnicoNE();
                    DataTable dtpNAVISION_MasterMind_Planificacion = oNAVISION_MasterMind_PlanificacionNE.GetDataTable();
                    DataTable dtPlanificacionTrabajoTecnico = oPlanificacionTrabajoTecnicoNE.GetDataTable();

                    // Planning rows are matched on IdObjeto = idObjPlanificacionTrabajoTecnico,
                    // keeping entries whose completadoMasterMind is 0 and whose linked document
                    // code is pCodTrabajo. Only the first match is used. Field<byte> and
                    // Field<int> throw if a column holds another type.
                    DataRow oRow = (from p in dtPlanificacionTrabajoTecnico.AsEnumerable()
                                    join pm in dtpNAVISION_MasterMind_Planificacion.AsEnumerable()
                                    on p.Field<int>("IdObjeto") equals pm.Field<int>("idObjPlanificacionTrabajoTecnico")
                                    where pm.Field<byte>("completadoMasterMind").Equals(0) && p.Field<string>("codigoDocumentoVinculado").Equals(pCodTrabajo)
                                    select p).FirstOrDefault<DataRow>();
                    // No open planning entry for the job means false.
                    if (oRow != null)
                    {
                        // This IdObjeto is the value the observation text must carry.
                        int pIdObjectoPlanificacionTrabajoTecnico = oRow.Field<int>("IdObjeto");
                        // Both activity tables must exist in the dataset. If either is missing,
                        // the result is false.
                        if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("ActividadTecnico") && GestorArchivos.ArchivoDat.Ds.Tables.Contains("ActividadTecnicoTrabajando"))
                        {
                            DataTable dtActividadTecnicoTrabajando = GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnicoTrabajando"];
                            DataTable dtActividadTecnicoFinalizado = GestorArchivos.ArchivoDat.Ds.Tables["ActividadTecnico"];

                            // When both activity tables are empty, nothing is scanned and the
                            // result is false.
                            if ((dtActividadTecnicoFinalizado.Rows.Count > 0) || (dtActividadTecnicoTrabajando.Rows.Count > 0))
                            {

                                // Finished activities count only when the observation is not null
                                // and is not the text Registro automático, the type is a
                                // corrective action, and the linked action code is pCodTrabajo.
                                List<DataRow> lstActividadTecnicoFinalizado = (from x in dtActividadTecnicoFinalizado.AsEnumerable()
                                                                               where x["observaciones"] != System.DBNull.Value
                                                                               select x).Where(r => (r.Field<string>("observaciones")!="Registro automático" 
                                                                               && r.Field<byte>("IdObjTipoActividad").Equals((Byte)GestorArchivos.TiposActividad.AccionCorrectiva) && r.Field<string>("CodigoAccionVinculada").Equals(pCodTrabajo)))
                                                                               .ToList();
                                foreach(DataRow oRowLstActividadTecnicoFinalizado in lstActividadTecnicoFinalizado)
                                {
                                    string observaciones = oRowLstActividadTecnicoFinalizado.Field<string>("observaciones");
                                    if(observaciones != "")
                                    {
                                        // The observation is split on @@ and must give exactly
                                        // three parts, the third being the planning id. Example:
                                        // a@@b@@42 matches planning entry 42, while a@@b is
                                        // skipped.
                                        string[] observaciones_clase = observaciones.Split(new string[] { "@@" }, StringSplitOptions.None);
                                        if (observaciones_clase.Length == 3)
                                        {
                                            // Convert.ToInt32 throws on a non-numeric third part,
                                            // and that exception reaches the caller.
                                            int idAccionCorrectivaNecesidadAsociacion = Convert.ToInt32(observaciones_clase[2]);
                                            if (idAccionCorrectivaNecesidadAsociacion == pIdObjectoPlanificacionTrabajoTecnico)
                                            {
                                                return true;
                                            }
                                        }
                                    }

                                }

                                // In-progress activities are checked next, with the same
                                // conditions and the same observation format.
                                List<DataRow> lstActividadTecnicoTrabajando = (from x in dtActividadTecnicoTrabajando.AsEnumerable()
                                                                               where x["observaciones"] != System.DBNull.Value
                                                                               select x).Where(r => r.Field<string>("observaciones") != "Registro automático"
                                                                               && r.Field<byte>("IdObjTipoActividad").Equals((Byte)GestorArchivos.TiposActividad.AccionCorrectiva) && r.Field<string>("CodigoAccionVinculada").Equals(pCodTrabajo))
                                                                               .ToList();
                                foreach (DataRow oRowLstActividadTecnicoTrabajando in lstActividadTecnicoTrabajando)
                                {
                                    string observaciones = oRowLstActividadTecnicoTrabajando.Field<string>("observaciones");
                                    if (observaciones != "")
                                    {
                                        string[] observaciones_clase = observaciones.Split(new string[] { "@@" }, StringSplitOptions.None);
                                        if (observaciones_clase.Length == 3)
                                        {
                                            int idAccionCorrectivaNecesidadAsociacion = Convert.ToInt32(observaciones_clase[2]);
                                            if (idAccionCorrectivaNecesidadAsociacion == pIdObjectoPlanificacionTrabajoTecnico)
                                            {
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Reached when no activity in either table points to the planning entry.
                    return false;
                }
                else
                {
                    return true;
                }
            }catch(Exception ex)
            {
                throw ex;
            }
        }
   }
}
