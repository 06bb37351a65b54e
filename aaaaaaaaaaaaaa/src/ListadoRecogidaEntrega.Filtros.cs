/*
 * Filter state and helpers for the generic listing of DataRow records. LeerDatos takes the listed
 * rows, collects the distinct centre ids they reference, loads those centres, then loads the areas
 * and clients those centres point to, and finally sorts all three lists through reflection.
 * EnlazarCentros hooks the centre spinner so that each selection reloads the area combo and
 * recomputes client and area filter strings, which it stores on the Tag of their spinners. The
 * predicate methods test one row against the fields idCentro, dFechaDesde, dFechaHasta and estado,
 * so those fields must be set before a predicate runs. ProcesosRecogidaEntrega is a separate
 * static holder for a nullable process id.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;


using Entidades;


using Negocio;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

using static Android.Widget.AdapterView;
using AlertDialog = Android.App.AlertDialog;
using Exception = System.Exception;

namespace aaaaaaaaaaaaaa
{
    public partial class ListadoRecogidaEntrega<T> : Activity
    {
        /// <summary>
        /// Centre ids a row must match in the predicates that check centre; if this is null, any
        /// predicate that reaches its Contains call throws.
        /// </summary>
        private int[] idCentro;
        /// <summary>
        /// Inclusive lower bound compared with the date part of FechaPrevista.
        /// </summary>
        private DateTime dFechaDesde;
        /// <summary>
        /// Inclusive upper bound; with a midnight bound of 3 March, a row dated 3 March 18:00 still
        /// passes because only its date part is compared.
        /// </summary>
        private DateTime dFechaHasta;
        /// <summary>
        /// State id compared with IdObjEstadoRecogida or IdObjEstadoEntrega, depending on the
        /// predicate.
        /// </summary>
        private int estado;
        /// <summary>
        /// Runs three lookups in sequence: rows to centre ids, centres to area ids, and centres to
        /// client ids. Each id list is turned into an "IdObjeto in (...)" clause for the matching
        /// NE object. The areas and clients depend on the centres loaded first, so this order
        /// cannot change.
        /// </summary>
        private async void LeerDatos(List<DataRow> pListRecogidasEntregas)
        {
            try
            {
                // These dictionaries act as sets of distinct ids; key and value are the same text.
                Dictionary<string, string> oCentrosIds = new Dictionary<string, string>();
                Dictionary<string, string> oAreasIds = new Dictionary<string, string>();
                Dictionary<string, string> oClientesIds = new Dictionary<string, string>();

                // The area and client lists are emptied here so that the Count == 0 checks further
                // down allow them to be reloaded.
                oListCentros.Clear();
                oListAreas.Clear();
                oListClientes = new List<Cliente>();
                foreach (var oRecogidaEntrega in pListRecogidasEntregas)
                {
                    // Removes duplicate ids. For example, rows with centres 5, 5 and 8 produce the
                    // clause "IdObjeto in (5,8)".
                    if (!oCentrosIds.ContainsKey(oRecogidaEntrega.Field<int>("IdObjCentro").ToString()))
                    {
                        oCentrosIds.Add(oRecogidaEntrega.Field<int>("IdObjCentro").ToString(), oRecogidaEntrega.Field<int>("IdObjCentro").ToString());
                    }
                }

                if (oCentrosIds.Count > 0)
                {
                    string pstrFiltro = String.Join(",", oCentrosIds.Values);
                    if (pstrFiltro != "")
                    {
                        oListCentros = await oCentroNE.GetAllAsync("IdObjeto in (" + pstrFiltro + ")") as List<Centro>;
                    }

                    foreach (var oCentro in oListCentros)
                    {
                        if (!oAreasIds.ContainsKey(oCentro.IdObjArea.ToString()))
                        {
                            // Centres whose IdObjArea is 0 add no area id.
                            if (oCentro.IdObjArea.ToString() != "0")
                            {
                                oAreasIds.Add(oCentro.IdObjArea.ToString(), oCentro.IdObjArea.ToString());
                            }
                        }
                    }

                    if (oAreasIds.Count > 0 && oListAreas.Count == 0)
                    {
                        string pstrFiltroAreas = String.Join(",", oAreasIds.Values);
                        if (pstrFiltroAreas != "")
                        {
                            oListAreas = await oAreaNE.GetAllAsync("IdObjeto in (" + pstrFiltroAreas + ")") as List<Area>;
                        }
                    }

                    foreach (var oCentro in oListCentros)
                    {
                        // Client ids go through PonerComillaSimple before they are used as keys,
                        // so the in-list is built from the transformed text.
                        if (!oClientesIds.ContainsKey(oCentro.IdObjCliente.ToString().PonerComillaSimple()))
                        {
                            oClientesIds.Add(oCentro.IdObjCliente.ToString().PonerComillaSimple(), oCentro.IdObjCliente.ToString().PonerComillaSimple());
                        }
                    }

                    if (oClientesIds.Count > 0 && oListClientes.Count == 0)
                    {
                        string pstrFiltroClientes = String.Join(",", oClientesIds.Values);
                        if (pstrFiltroClientes != "")
                        {
                            oListClientes = await oClienteNE.GetAllAsync("IdObjeto in (" + pstrFiltroClientes + ")") as List<Cliente>;
                        }
                    }
                }
                // Sorts by reading RazonSocial through reflection. When GetProperty returns null,
                // nothing is copied, and the client list is replaced by an empty one.
                System.Reflection.PropertyInfo prop = typeof(Cliente).GetProperty("RazonSocial");
                List<Cliente> listOrderCliente = new List<Cliente>();
                if (prop != null)
                {
                    foreach (var a in oListClientes.OrderBy(x => prop.GetValue(x, null)))
                    {
                        listOrderCliente.Add(a);
                    }
                }
                // Clear empties the old list object itself before the field is pointed at the
                // sorted copy.
                oListClientes.Clear();
                oListClientes = listOrderCliente;


                // Centres are sorted by Descripcion in the same way; a missing property leaves the
                // centre list empty.
                System.Reflection.PropertyInfo propCentro = typeof(Centro).GetProperty("Descripcion");
                List<Centro> listOrderCentro = new List<Centro>();
                if (propCentro != null)
                {
                    foreach (var a in oListCentros.OrderBy(x => propCentro.GetValue(x, null)))
                    {
                        listOrderCentro.Add(a);
                    }
                }
                oListCentros.Clear();
                oListCentros = listOrderCentro;

                // Areas are sorted by Descripcion in the same way.
                System.Reflection.PropertyInfo propArea = typeof(Area).GetProperty("Descripcion");
                List<Area> listOrderArea = new List<Area>();
                if (propArea != null)
                {
                    foreach (var a in oListAreas.OrderBy(x => propArea.GetValue(x, null)))
                    {
                        listOrderArea.Add(a);
                    }
                }
                oListAreas.Clear();
                oListAreas = listOrderArea;


            }
            catch (Exception oException)
            {

            }

        }

        /// <summary>
        /// The parameter oListCentros hides the field of the same name, so the handler indexes the
        /// list that was passed in. The handler reads the list when a selection fires, not when it
        /// is attached.
        /// </summary>
        private void EnlazarCentros(List<Centro> oListCentros, Dialog pContexto)
        {
            PropertyInfo propCentro = typeof(Centro).GetProperty("Descripcion");

            Spinner spnCentros = (Spinner)pContexto.FindViewById(Resource.Id.id_filtro_centro);
            spnCentros.ItemSelected += delegate (object sender, ItemSelectedEventArgs e)
            {
                try
                {
                    List<Cliente> pListClienteNuevos = new List<Cliente>();
                    // An Id of 0 means no specific centre. Any other Id n selects
                    // oListCentros[n-1]; for example, Id 3 picks index 2.
                    if (e.Id != 0)
                    {
                        // The area combo is limited to the single selected centre.
                        int[] pArrSelectedCentroItems = new int[] { oListCentros[(int)e.Id - 1].IdObjeto };

                        UIHelper.CargarComboArea(oListRecogidasEntregasInicial, pArrSelectedCentroItems, oListCentros, ref oListAreaFiltros, pContexto);

                        idCentroSeleccionado = oListCentros[(int)e.Id - 1].IdObjeto.ToString();
                        // Only the client that owns the selected centre is kept for the filter
                        // strings.
                        pListClienteNuevos = oListClientes.AsEnumerable().Where(c => c.IdObjeto.Equals(oListCentros[(int)e.Id - 1].IdObjCliente)).ToList();
                    }
                    else
                    {
                        // With no specific centre, the area combo covers every centre in
                        // oListCentrosFiltros. An empty selection is passed as null rather than as
                        // an empty array.
                        int[] pArrSelectedCentroItems = oListCentrosFiltros.AsEnumerable().Select(c => c.IdObjeto).ToArray();
                        if (pArrSelectedCentroItems.Length == 0)
                        {
                            pArrSelectedCentroItems = null;
                        }

                        UIHelper.CargarComboArea(oListRecogidasEntregasInicial, pArrSelectedCentroItems, oListCentros, ref oListAreaFiltros, pContexto);

                        idCentroSeleccionado = "";
                        pListClienteNuevos = oListClientes;
                    }

                    string strClientesFiltrosNuevo = "";
                    string strCentrosFiltrosNuevo = "";
                    string strAreasFiltrosNuevo = "";

                    // The three filter strings are filled through ref. The client and area strings
                    // are then stored as the Tag of their spinners.
                    Global.GenerarFiltrosClienteCentro(pListClienteNuevos, oListCentrosFiltros, oListAreas, ref strCentrosFiltrosNuevo, ref strClientesFiltrosNuevo, ref strAreasFiltrosNuevo);

                    ((Spinner)pContexto.FindViewById(Resource.Id.id_filtro_cliente)).Tag = strClientesFiltrosNuevo;
                    ((Spinner)pContexto.FindViewById(Resource.Id.id_filtro_area)).Tag = strAreasFiltrosNuevo;
                }
                catch (Exception oException)
                {
                    // Only the message is logged. Assignments made before the failure, such as
                    // idCentroSeleccionado, stay in place.
                    Consola.WriteLine(oException.Message);
                }
            };
        }

        /// <summary>
        /// A row passes when its IdObjCentro is in idCentro and its FechaPrevista date lies within
        /// the inclusive range. Field&lt;int&gt; and Field&lt;DateTime&gt; throw on a DBNull value.
        /// </summary>
        public Boolean FiltroRecogida(DataRow oRecogidaEntrega)
        {
            if (idCentro.Contains(oRecogidaEntrega.Field<int>("IdObjCentro")))
            {
                if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date >= dFechaDesde)
                {
                    if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date <= dFechaHasta)
                    {
                        return idCentro.Contains(oRecogidaEntrega.Field<int>("IdObjCentro"));
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// The checks run in order: date range, then IdObjEstadoRecogida equal to estado, then
        /// centre. idCentro is read only for rows that pass the first two checks.
        /// </summary>
        public Boolean FiltrarPorEstadoRecogida(DataRow oRecogidaEntrega)
        {
            if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date >= dFechaDesde)
            {
                if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date <= dFechaHasta)
                {
                    if (oRecogidaEntrega.Field<int>("IdObjEstadoRecogida").Equals(estado))
                    {
                        return idCentro.Contains(oRecogidaEntrega.Field<int>("IdObjCentro"));
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Works like FiltrarPorEstadoRecogida, but compares IdObjEstadoEntrega with estado.
        /// </summary>
        public Boolean FiltrarPorEstadoEntrega(DataRow oRecogidaEntrega)
        {
            if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date >= dFechaDesde)
            {
                if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date <= dFechaHasta)
                {
                    if (oRecogidaEntrega.Field<int>("IdObjEstadoEntrega").Equals(estado))
                    {
                        return idCentro.Contains(oRecogidaEntrega.Field<int>("IdObjCentro"));
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Applies the same centre and date-range test as FiltroRecogida.
        /// </summary>
        public Boolean FiltroEntrega(DataRow oRecogidaEntrega)
        {
            if (idCentro.Contains(oRecogidaEntrega.Field<int>("IdObjCentro")))
            {
                if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date >= dFechaDesde)
                {
                    if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date <= dFechaHasta)
                    {
                        return idCentro.Contains(oRecogidaEntrega.Field<int>("IdObjCentro"));
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Tests only the date range. It never reads idCentro or estado, so those fields may be
        /// unset.
        /// </summary>
        public Boolean FiltroSinCheckFecha(DataRow oRecogidaEntrega)
        {
            if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date >= dFechaDesde)
            {
                if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date <= dFechaHasta)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Tests the date range and IdObjEstadoRecogida against estado, ignoring the centre.
        /// </summary>
        public Boolean FiltrarPorEstadoRecogidaSinCheckFecha(DataRow oRecogidaEntrega)
        {
            if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date >= dFechaDesde)
            {
                if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date <= dFechaHasta)
                {
                    return (oRecogidaEntrega.Field<int>("IdObjEstadoRecogida").Equals(estado));
                }
            }
            return false;
        }
        /// <summary>
        /// Tests the date range and IdObjEstadoEntrega against estado, ignoring the centre.
        /// </summary>
        public Boolean FiltrarPorEstadoEntregaSinCheckFecha(DataRow oRecogidaEntrega)
        {
            if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date >= dFechaDesde)
            {
                if (oRecogidaEntrega.Field<DateTime>("FechaPrevista").Date <= dFechaHasta)
                {
                    return oRecogidaEntrega.Field<int>("IdObjEstadoEntrega").Equals(estado);
                }
            }
            return false;
        }

    }

    /// <summary>
    /// A single process id shared across the whole app through static state. It stays null until
    /// something assigns it.
    /// </summary>
    static public class ProcesosRecogidaEntrega
    {

        static private int? intIdProceso;
        static public int? IdProcesoRecogidaEntrega
        {
            get { return intIdProceso; }
            set { intIdProceso = value; }
        }

    }


}
