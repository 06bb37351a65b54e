/*
 * Gives access to the technician table and answers permission and warehouse questions about the
 * technician whose id is in DataProvider.IdObjTecnico. Each static method builds its own
 * TecnicoNE, which runs Iniciar, and reads either one technician by id or the whole technician
 * table. The permission checks follow one rule: they return true when the id is 0, when no
 * technician is found or when any exception occurs, and otherwise they return whether the flag
 * equals 1. The warehouse methods instead return false or 0 when they fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Entidades;
using Datos;
using BaseNegocio;

namespace Negocio
{
    // Tabla de Técnicos
    public class TecnicoNE : BaseNegocio.BaseNE<Tecnico>
    {
        public TecnicoNE()
        {
            Iniciar();
        }
        /// <summary>
        /// intTop is ignored and 0 is always passed on; filtro and orden are forwarded unchanged.
        /// </summary>
        public override List<Tecnico> GetAll(string filtro = "", string orden = "", int intTop = 0)
        {
            try
            {
                List<Tecnico> strTecnico = new List<Tecnico>();
                strTecnico = base.GetAll(filtro, orden, 0);
                return strTecnico;
            }
            catch (Exception)
            {
                // Any failure while loading gives an empty list instead of an exception, so
                // callers cannot tell an error from a table with no technicians.
                return new List<Tecnico>();
            }
        }      
        public static bool SePermiteEdicionEquipos()
        {
            // A fresh instance is created on every call, so nothing is cached between checks.
            TecnicoNE tecNE = new TecnicoNE();
            bool result = true;

            try
            {
               int idobjTecnico  = DataProvider.IdObjTecnico;

                // An id of 0 skips the lookup and keeps the default of true.
                if (idobjTecnico != 0)
                {
                    Tecnico tecnico = tecNE.GetByID(idobjTecnico.ToString());
                    if (tecnico != null)
                    {
                        // Only the value 1 grants the permission; 0 or any other number denies it.
                        result = (tecnico.PuedeModificarEquipamiento == 1);
                    }

                }

                return result;

            }
            catch (Exception)
            {
                // Errors lean toward allowing the edit, not blocking it.
                return true;
            }

        }
        public static bool TieneAlmacen()
        {
            try
            {
                //Tecnico Ne para obtener el IdAlmacen.
                TecnicoNE tecnicoNe = new TecnicoNE();
                
                // The flag stays false if the IdAlmacen column is missing or if no row matches the
                // current technician's IdObjeto.
                bool tecnicoTieneAlmacen = false;
                //Tabla tecnico de la negocio
                DataTable dtTecnico = tecnicoNe.GetDataTable();
                // This checks that the column exists in the schema and that the current
                // technician's row has a value set (the table holds every technician).
                if (dtTecnico.Columns.Contains("IdAlmacen") &&
                    dtTecnico.AsEnumerable().Any(x => x.Field<int>("IdObjeto").Equals(DataProvider.IdObjTecnico) && !x["IdAlmacen"].Equals(DBNull.Value)))
                {
                   tecnicoTieneAlmacen = true;
                }

                return tecnicoTieneAlmacen;

            }
            catch (Exception)
            {
                // Any error, such as a cast failure on IdObjeto, is reported as having no
                // warehouse.
                return false;
            }

        }

        //IdAlmacen
        public static int GetIdAlmacen()
        {
            try
            {
                //Tecnico Ne para obtener el IdAlmacen.
                string strColIdAlmacen = "";
                TecnicoNE tecnicoNe = new TecnicoNE();
                //Tabla tecnico de la negocio
                DataTable dtTecnico = tecnicoNe.GetDataTable();
                // Without the IdAlmacen column the method returns 0, and GetLotesDocumento then
                // filters on warehouse 0.
                if (dtTecnico.Columns.Contains("IdAlmacen"))
                {
                    //Only one row.
                    strColIdAlmacen = dtTecnico.AsEnumerable()
                                      .Where(x => !x["IdAlmacen"].Equals(DBNull.Value))
                                      .Select(t => t.Field<string>("IdAlmacen")).FirstOrDefault();

                    //Retornamos el IdAlmacen.
                    return Convert.ToInt32(strColIdAlmacen);
                }

                // Unlike TieneAlmacen, this does not filter by DataProvider.IdObjTecnico; it takes
                // the first row whose IdAlmacen is not null.
                return 0;

            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error al verificar si se tiene  almacen  para el tecnico: " + ex.Message);
                // The error is logged to the console and 0 is returned, so callers treat a failure
                // like having no warehouse.
                return 0;
            }

        }

        public static bool TieneAlmacenGeneral()
        {
            try
            {
                //Tecnico Ne para obtener el IdAlmacen.
               bool tecnicoTieneAlmacenGeneral = false;
                TecnicoNE tecnicoNe = new TecnicoNE();
                //Tabla tecnico de la negocio
                DataTable dtTecnico = tecnicoNe.GetDataTable();
                // The value comes from the first row with a non-null EsAlmacenGeneral; if no row
                // has one, FirstOrDefault gives false.
                if (dtTecnico.Columns.Contains("EsAlmacenGeneral"))
                {
                    //Only one row.
                    tecnicoTieneAlmacenGeneral = dtTecnico.AsEnumerable()
                                      .Where(x => !x["EsAlmacenGeneral"].Equals(DBNull.Value))
                                      .Select(t => t.Field<bool>("EsAlmacenGeneral")).FirstOrDefault();

                    return tecnicoTieneAlmacenGeneral;  

                }

              return false;

            }
            catch (Exception ex)
            {
                Datos.Consola.WriteLine("Error al verificar si se tiene configurado almacen general para el tecnico: " + ex.Message);
                return false;
            }

        }

        public static bool EsComercial()
        {
            TecnicoNE tecNE = new TecnicoNE();
            // This check, like PuedeRePlanificar, PuedeCrearTrabajo and
            // PermitirModificarFechaNotificacion, defaults to true and keeps that value when the
            // id is 0, when the technician is missing or when an error occurs.
            bool result = true;

            try
            {
                int idobjTecnico = DataProvider.IdObjTecnico;

                if (idobjTecnico != 0)
                {
                    Tecnico tecnico = tecNE.GetByID(idobjTecnico.ToString());
                    if (tecnico != null)
                    {
                        // For example, EsComercial equal to 1 gives true, and EsComercial equal to
                        // 0 gives false.
                        result = (tecnico.EsComercial == 1);
                    }

                }

                return result;

            }
            catch (Exception)
            {
                return true;
            }

        }

        public static bool PuedeRePlanificar()
        {
            TecnicoNE tecNE = new TecnicoNE();
            bool result = true;

            try
            {
                int idobjTecnico = DataProvider.IdObjTecnico;

                if (idobjTecnico != 0)
                {
                    Tecnico tecnico = tecNE.GetByID(idobjTecnico.ToString());

                    if (tecnico != null)
                    {
                        // The technician's PuedeRePlanificar value replaces the default only when
                        // the record exists.
                        result = tecnico.PuedeRePlanificar == 1;           
                    }

                }

                return result;

            }
            catch (Exception)
            {
                return true;
            }
        }

        public static bool PuedeCrearTrabajo()
        {
            TecnicoNE tecNE = new TecnicoNE();
            bool result = true;

            try
            {
                int idobjTecnico = DataProvider.IdObjTecnico;

                if (idobjTecnico != 0)
                {
                    Tecnico tecnico = tecNE.GetByID(idobjTecnico.ToString());

                    if (tecnico != null)
                    {
                        // The same test decides whether the technician may create jobs: a flag of
                        // 1 allows it.
                        result = tecnico.PuedeCrearTrabajo == 1;
                    }

                }

                return result;

            }
            catch (Exception)
            {
                return true;
            }    

        }

        public static bool PermitirModificarFechaNotificacion()
        {
            TecnicoNE tecNE = new TecnicoNE();
            bool result = true;

            try
            {
                int idobjTecnico = DataProvider.IdObjTecnico;

                if (idobjTecnico != 0)
                {
                    Tecnico tecnico = tecNE.GetByID(idobjTecnico.ToString());

                    if (tecnico != null)
                    {
                        result = tecnico.PermitirModificarFechaNotificacion == 1;
                    }

                }

                return result;

            }
            catch (Exception)
            {
                // Any exception is swallowed, and the notification date stays editable.
                return true;
            }

        }

    }
}
