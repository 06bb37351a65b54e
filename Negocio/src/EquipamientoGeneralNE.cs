/*
 * Builds equipment objects from the "EquipamientoGeneral" table of the shared in-memory DataSet
 * held by GestorArchivos.ArchivoDat.Ds, and filters them by where each one currently is. Every
 * list method selects rows with DataTable.Select and wraps each row in a new EquipamientoGeneral
 * through SetDataRow. The availability methods also load the tracking table and judge each
 * equipment only by its most recent tracking row. GetByID fills the shared row cache
 * Data.DataService.oDicEquipos, and GetByIDDataRow and GetValor only find ids that are already in
 * that cache, so GetByID must run first for an id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Entidades;
using Datos;

using System.Linq;
using BaseNegocio;

namespace Negocio
{
    /// <summary>
    /// Business layer for general equipment. Reads go straight to the shared DataSet rather than
    /// through a per-instance store, so every instance sees the same rows.
    /// </summary>
    public class EquipamientoGeneralNE: BaseNE<EquipamientoGeneral>
    {
        private enum eOrden { Ascendente, Descendente}
        /// <summary>
        /// Static, so one type-lookup object is created with the class and shared by every
        /// instance; GetValor uses it to turn a type id into its description.
        /// </summary>
        private static TipoEquipamientoNE oTipoEquipamientoNE = new TipoEquipamientoNE();


        #region METODOS BASE

        /// <summary>
        /// Runs the inherited Iniciar as soon as the object is built.
        /// </summary>
        public EquipamientoGeneralNE()
        {
            Iniciar();
        }

        /// <summary>
        /// Returns null when the DataSet is not loaded or no row has that key. Convert.ToInt32
        /// throws FormatException for a non-numeric id and turns a null string into 0.
        /// </summary>
        public EquipamientoGeneral GetByID(string strId, bool completo = true)
        {
            try
            {
                EquipamientoGeneral oEquipo = null;

                if (GestorArchivos.ArchivoDat.Ds != null)
                {
                    DataRow drEquipo;
                    DataTable dt = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];
                    // Rows.Find searches by primary key, so the table needs one on IdObjeto;
                    // without one it throws MissingPrimaryKeyException.
                    drEquipo = dt.Rows.Find(Convert.ToInt32(strId));
                       
                    if (drEquipo != null)
                    {
                        oEquipo = new EquipamientoGeneral();

                        oEquipo.IdObjeto = (int)drEquipo["IdObjeto"];
                        oEquipo.SetDataRow(drEquipo);

                        // Caches the found row under its integer id for GetValor and
                        // GetByIDDataRow. The check keeps a repeated lookup of the same id from
                        // adding it twice.
                        if (!Data.DataService.oDicEquipos.ContainsKey(Convert.ToInt32(strId)))
                        {
                            Data.DataService.oDicEquipos.Add(Convert.ToInt32(strId), drEquipo);
                        }

                    }

                }

                return oEquipo;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Returns null for any id that GetByID has not cached yet, even if the table holds that
        /// row; for a cached id it reads the row fresh from the table by key.
        /// </summary>
        public DataRow GetByIDDataRow(int Id)
        {
            try
            {
                DataRow drEquipo = null;

                DataTable dt = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];

                // The cache works here only as a membership test; the row itself comes from
                // Rows.Find.
                if (Data.DataService.oDicEquipos.ContainsKey(Id))
                {
                    drEquipo = dt.Rows.Find(Id);
                }

                return drEquipo;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        #endregion METODOS BASE

        #region FUNCIONES BASE

        /// <summary>
        /// Lists the equipment of one centre and one equipment type. Both arguments must be
        /// non-null, because their IdObjeto values are read to build the filter.
        /// </summary>
        public List<EquipamientoGeneral> GetAll(Centro pCentro, TipoEquipamiento pTipoEquipamiento)
        {
            try
            {

                List<EquipamientoGeneral> listadoEquipamientoGeneral = new List<EquipamientoGeneral>();

                // This overload checks DataSourceRevision, not the DataSet itself, before it reads
                // the table. When DataSourceRevision is null it returns an empty list.
                if (Data.DataService.DataSourceRevision != null)
                {

                    DataRow[] rows;

                    DataTable dtEquipos = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];

                    // Builds the filter from two integers, for example centre 3 and type 12 give
                    // "IdObjCentro=3 And IdObjTipoEquipamiento=12". The empty sort string keeps
                    // the table's default order.
                    rows = dtEquipos.Select("IdObjCentro=" + pCentro.IdObjeto.ToString() + " And IdObjTipoEquipamiento=" + pTipoEquipamiento.IdObjeto.ToString(), "");

                    foreach (DataRow dr in rows)
                    {
                        EquipamientoGeneral Equipamiento = null;

                        Equipamiento = new EquipamientoGeneral();
                        Equipamiento.IdObjeto = (int)dr["IdObjeto"];
                        Equipamiento.SetDataRow(dr);

                        listadoEquipamientoGeneral.Add(Equipamiento);
                    }
                }

                return listadoEquipamientoGeneral;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }


        /// <summary>
        /// With the default empty filter and sort, Select returns every row in the table. intTop is
        /// not read here, so the list is never cut short.
        /// </summary>
        public override List<EquipamientoGeneral> GetAll(string filtro = "", string orden = "", int intTop = 0)
        {
            try
            {
                List<EquipamientoGeneral> listadoEquipamientoGeneral = new List<EquipamientoGeneral>();


                if (GestorArchivos.ArchivoDat.Ds != null)
                {
                    DataRow[] rows;

                    DataTable dtEquipos = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];
                    // filtro and orden go straight into DataTable expression syntax, so a
                    // malformed expression throws here.
                    rows = dtEquipos.Select(filtro, orden);

                    foreach (DataRow dr in rows)
                    {
                        EquipamientoGeneral Equipamiento = null;

                        Equipamiento = new EquipamientoGeneral();
                        Equipamiento.IdObjeto = (int)dr["IdObjeto"];
                        Equipamiento.SetDataRow(dr);

                        listadoEquipamientoGeneral.Add(Equipamiento);
                    }
                }

                return listadoEquipamientoGeneral;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }


        /// <summary>
        /// Devuelve la lista de equipos disponibles en un determinado Centro y Almacen
        /// </summary>
        /// <param name="filtro"></param>
        /// <param name="orden"></param>
        /// <param name="idAlmacen"></param>
        /// <returns></returns>
        public List<EquipamientoGeneral> GetAllDisponiblesAlmacen(string filtro = "",string orden= "", int idAlmacen=0)
        {
            try
            {
                // Loads the whole tracking table once for the call, and each equipment row then
                // runs its own Select over it. An equipment with no tracking rows is never
                // returned by this method.
                TrackingEquipamientoNE neTracking = new TrackingEquipamientoNE();
                DataTable dtTracking = neTracking.GetDataTable();

                List<EquipamientoGeneral> listadoEquipamientoGeneral = new List<EquipamientoGeneral>();
                

                if (GestorArchivos.ArchivoDat.Ds != null)
                {
                    DataRow[] rows;

                    DataTable dtEquipos = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];
                    rows = dtEquipos.Select(filtro, orden);

                    foreach (DataRow dr in rows)
                    {
                        EquipamientoGeneral Equipamiento = null;

                        Equipamiento = new EquipamientoGeneral();
                        Equipamiento.IdObjeto = (int)dr["IdObjeto"];
                        // The equipment's own home centre, compared below with the centre in its
                        // latest tracking row. Field<int> throws if this column is DBNull.
                        int idCentroEquipo = dr.Field<int>("IdObjCentro");
                       
                        DataRow drTracking =null;
                        // Sorting by fecharegistro descending puts the newest movement first, so
                        // temp[0] is the equipment's current location.
                        DataRow[] temp = dtTracking.Select("IdObjEquipamiento=" + Equipamiento.IdObjeto.ToString(), "fecharegistro DESC");
                        if (temp.Length > 0)
                        {
                            drTracking = temp[0];
                        }
                       

                        if (drTracking != null )
                        {
                            int IdObjCentro = 0;
                            int IdObjAlmacen = 0;
                            Byte EnTaller = 0;

                            // A DBNull centre, store or workshop flag counts as 0 in the tests
                            // below.
                            if (drTracking["IdObjCentro"] != DBNull.Value)
                            {
                               IdObjCentro  = drTracking.Field<int>("IdObjCentro");
                            }

                            if (drTracking["IdObjAlmacen"] != DBNull.Value)
                            {
                                IdObjAlmacen = drTracking.Field<int>("IdObjAlmacen");
                            }

                            if (drTracking["EnTaller"] != DBNull.Value)
                            {
                                EnTaller = drTracking.Field<Byte>("EnTaller");
                            }

                       
                            // Keeps equipment that is out of the workshop, in store idAlmacen, and
                            // either has no centre or sits in its own home centre. Example with
                            // idAlmacen 5 and home centre 3: latest tracking (centre 3, store 5,
                            // EnTaller 0) is kept, and (centre 7, store 5, EnTaller 0) is dropped.
                            // With the default idAlmacen 0, a row with a null store matches.
                            if (IdObjCentro ==0 && IdObjAlmacen ==idAlmacen && EnTaller == 0)
                            {
                                Equipamiento.SetDataRow(dr);
                                listadoEquipamientoGeneral.Add(Equipamiento);
                            }

                            else if (IdObjCentro==idCentroEquipo && IdObjAlmacen==idAlmacen && EnTaller == 0)
                            {
                                Equipamiento.SetDataRow(dr);
                                listadoEquipamientoGeneral.Add(Equipamiento);
                            }

                        }
                    }
                }

                return listadoEquipamientoGeneral;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }



        /// <summary>
        /// Devuelve la lista de equipos disponibles en un almacen del centro cliente
        /// </summary>
        /// <param name="filtro"></param>
        /// <param name="orden"></param>
        /// <returns></returns>
        public List<EquipamientoGeneral> GetAllDisponiblesEnCentroCliente(string filtro = "", string orden = "")
        {
            try
            {
                // Like GetAllDisponiblesAlmacen, this judges only the latest tracking row, and it
                // skips equipment that has no tracking at all.
                TrackingEquipamientoNE neTracking = new TrackingEquipamientoNE();
                DataTable dtTracking = neTracking.GetDataTable();

                List<EquipamientoGeneral> listadoEquipamientoGeneral = new List<EquipamientoGeneral>();


                if (GestorArchivos.ArchivoDat.Ds != null)
                {
                    DataRow[] rows;

                    DataTable dtEquipos = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];
                    rows = dtEquipos.Select(filtro, orden);

                    foreach (DataRow dr in rows)
                    {
                        EquipamientoGeneral Equipamiento = null;

                        Equipamiento = new EquipamientoGeneral();
                        Equipamiento.IdObjeto = (int)dr["IdObjeto"];
                        // Field<int> throws when the equipment's IdObjCentro is DBNull.
                        int idCentroEquipo = dr.Field<int>("IdObjCentro");

                        DataRow drTracking = null;
                        DataRow[] temp = dtTracking.Select("IdObjEquipamiento=" + Equipamiento.IdObjeto.ToString(),"fecharegistro DESC");
                        if (temp.Length > 0)
                        {
                            drTracking = temp[0];
                        }

                        if (drTracking != null)
                        {
                            int IdObjCentro = 0;
                            int IdObjAlmacen = 0;
                            Byte EnTaller = 0;

                            if (drTracking["IdObjCentro"] != DBNull.Value)
                            {
                                IdObjCentro = drTracking.Field<int>("IdObjCentro");
                            }

                            if (drTracking["IdObjAlmacen"] != DBNull.Value)
                            {
                                IdObjAlmacen = drTracking.Field<int>("IdObjAlmacen");
                            }

                            if (drTracking["EnTaller"] != DBNull.Value)
                            {
                                EnTaller = drTracking.Field<Byte>("EnTaller");
                            }

                            // Keeps equipment that now sits in some centre other than its home
                            // centre, in no store, and out of the workshop. Example: home centre 3
                            // with latest tracking (centre 8, store null, EnTaller null) is kept,
                            // and (centre 3, store null) is dropped.
                            if (IdObjCentro != 0 &&  IdObjCentro != idCentroEquipo && IdObjAlmacen == 0 && EnTaller == 0)
                            {
                                Equipamiento.SetDataRow(dr);
                                listadoEquipamientoGeneral.Add(Equipamiento);
                            }
                        }
                    }
                }

                return listadoEquipamientoGeneral;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }


        /// <summary>
        /// Devuelve la lista de equipos disponibles en General
        /// </summary>
        /// <param name="filtro"></param>
        /// <param name="orden"></param>
        /// <param name="idAlmacen"></param>
        /// <returns></returns>
        public List<EquipamientoGeneral> GetAllDisponibles(string filtro = "", string orden = "", int idAlmacen = 0)
        {
            try
            {
                // Unlike the other two availability methods, this one keeps equipment that has no
                // tracking history at all.
                TrackingEquipamientoNE neTracking = new TrackingEquipamientoNE();
                DataTable dtTracking = neTracking.GetDataTable();

                List<EquipamientoGeneral> listadoEquipamientoGeneral = new List<EquipamientoGeneral>();


                if (GestorArchivos.ArchivoDat.Ds != null)
                {
                    DataRow[] rows;

                    DataTable dtEquipos = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];
                    rows = dtEquipos.Select(filtro, orden);

                    foreach (DataRow dr in rows)
                    {
                        EquipamientoGeneral Equipamiento = null;

                        Equipamiento = new EquipamientoGeneral();
                        Equipamiento.IdObjeto = (int)dr["IdObjeto"];
                        DataRow drTracking = null;
                        // Runs one Select over the tracking table for each equipment row, so the
                        // cost grows with the equipment count times the tracking rows.
                        DataRow[] temp = dtTracking.Select("IdObjEquipamiento=" + Equipamiento.IdObjeto.ToString(), "fecharegistro DESC");
                        if (temp.Length > 0)
                        {
                            drTracking = temp[0];
                        }
                      
                       

                        // No movement has been recorded, so the equipment counts as available.
                        if (drTracking == null)
                        {
                            Equipamiento.SetDataRow(dr);
                            listadoEquipamientoGeneral.Add(Equipamiento);
                        }


                        if (drTracking != null)
                        {
                            int IdObjCentro = 0;
                            int IdObjAlmacen = 0;
                           

                            if (drTracking["IdObjCentro"] != DBNull.Value)
                            {
                                IdObjCentro = drTracking.Field<int>("IdObjCentro");
                            }

                            if (drTracking["IdObjAlmacen"] != DBNull.Value)
                            {
                                IdObjAlmacen = drTracking.Field<int>("IdObjAlmacen");
                            }

                            // Keeps equipment whose latest tracking row has no centre and no
                            // store, with null counted as 0. EnTaller is not checked here, so such
                            // a row is kept even when it is marked as in the workshop.
                            if (IdObjCentro == 0 && IdObjAlmacen == 0 )
                            {
                                Equipamiento.SetDataRow(dr);
                                listadoEquipamientoGeneral.Add(Equipamiento);
                            }

                        }
                    }
                }

                return listadoEquipamientoGeneral;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }




        /// <summary>
        /// Returns one column of a cached equipment row as a string typed as object. It returns
        /// null when DataSourceRevision is null or the id is not cached, "" for a DBNull column,
        /// and the type's description for "TipoEquipamiento". A pPropiedad that names no column
        /// throws ArgumentException.
        /// </summary>
        public object GetValor(string strId, string pPropiedad, int pTipoDato=0)
        {
            try
            {
                string valor=null;

                if (Data.DataService.DataSourceRevision != null)
                {
                    DataRow drEquipo;
                    DataTable dt = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];

                    // Reads only from the cache that GetByID fills, so an id that has not been
                    // loaded gives null even if the table holds its row.
                    if (Data.DataService.oDicEquipos.ContainsKey(Convert.ToInt32(strId)))
                    {
                        drEquipo = Data.DataService.oDicEquipos[Convert.ToInt32(strId)];
                        
                        if (drEquipo != null)
                        {
                            // A type id of 0 or an unknown type leaves valor null.
                            if (pPropiedad == "TipoEquipamiento")
                            {
                                Int32 IdTipoEquipamiento = (Int32)drEquipo["IdObjTipoEquipamiento"];
                                if (IdTipoEquipamiento != 0)
                                {
                                    TipoEquipamiento oTipoEquipamiento = oTipoEquipamientoNE.GetByID(Convert.ToString(IdTipoEquipamiento), true);
                                    if (oTipoEquipamiento != null)
                                    {
                                        valor = oTipoEquipamiento.Descripcion;
                                    }
                                }

                            }

                            else
                            {

                                if (drEquipo[pPropiedad] != DBNull.Value)
                                {
                                    valor = drEquipo[pPropiedad].ToString();

                                    // Type code 4 shows flag values as words, so "0" becomes "NO"
                                    // and "1" becomes "SI". Any other text, such as "2", passes
                                    // through unchanged.
                                    if (pTipoDato == 4)
                                    {
                                        if (valor == "0")
                                        {
                                            valor = "NO";
                                        }
                                        else if (valor == "1")
                                        {
                                            valor = "SI";
                                        }

                                    }


                                }

                                else
                                {
                                    // An empty string separates a present but empty column from
                                    // the null returned for a missing row.
                                    valor = "";

                                }
                            }


                        }

                    }

                }

                return valor;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Método que permite compatibilizar el valor de salida en función del tipo de dato
        /// </summary>
        /// <param name="pValor"></param>
        /// <returns></returns>
        private object CompatibilizarValor(object pValor)
        {
            try
            {
                object valor;
                // Picks the case from the lower-case runtime type name, so pValor must be non-null
                // or GetType throws before the switch. A decimal such as 2.5m comes back as the
                // double 2.5, and a byte or any unlisted type comes back unchanged.
                switch (pValor.GetType().Name.ToLower())
                {
                    case "decimal":
                        valor = Convert.ToDouble(pValor);
                        break;
                    case "float":
                        valor = Convert.ToDouble(pValor);
                        break;
                    case "byte":
                        valor = pValor;
                        break;
                    case "datetime":
                        if (pValor != null) 
                        {
                            string cadena = (string) pValor;
                            valor = cadena.ToDateTime().ToShortDateString2(); 
                        }
                        else
                        {
                            valor = null;
                        }
                       
                        break;
                    default:
                        valor = pValor;
                        break;
                }

                return valor;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Función que permite ordenar la listado de equipos dependiendo de la propiedad que pases como parámetro (Nroorden) y si el orden es Ascendente(0) o Descendente(1)
        /// </summary>
        /// <param name="pListaEquipos"></param>
        /// <param name="pPropiedadOrden"></param>
        /// <param name="pTipoOrden"></param>
        /// <returns></returns>
        public List<EquipamientoGeneral> OrdenarLista(ref List<EquipamientoGeneral> pListaEquipos, string pPropiedadOrden = "Nroorden", int pTipoOrden = 0)
        {
            try
            {
                // Sorts the underlying DataRows rather than the objects, so the order depends on
                // the raw column value and every item must have a row from GetDataRow.
                List<DataRow> listaDataRowEquipos = new List<DataRow>();
                foreach (EquipamientoGeneral o in pListaEquipos)
                {
                    listaDataRowEquipos.Add(o.GetDataRow());
                }
                DataRow[] myArr = listaDataRowEquipos.ToArray();

                IOrderedEnumerable<DataRow> sortResult = null;

                // 0 gives ascending order and any other value gives descending. The LINQ orderby
                // is stable, so rows with equal keys keep their input order.
                if (pTipoOrden==0)
                {
                    sortResult = from row in myArr
                             orderby row[pPropiedadOrden]
                             select row;
                }

                else
                {
                    sortResult = from row in myArr
                             orderby row[pPropiedadOrden] descending
                             select row;
                }


                
                // Builds new objects from the sorted rows and returns them. The list passed by ref
                // is neither reordered nor replaced.
                List<EquipamientoGeneral> listaEquiposOrdenados = new List<EquipamientoGeneral>();
                EquipamientoGeneral equipo = null;
                foreach (DataRow row in sortResult)
                {
                    equipo = new EquipamientoGeneral();
                    equipo.IdObjeto = (int)row["IdObjeto"];
                    equipo.SetDataRow(row);
                    listaEquiposOrdenados.Add(equipo);
                }

                return listaEquiposOrdenados;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }




#endregion FUNCIONES BASE
    
    }
}
