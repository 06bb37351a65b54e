/*
 * Turns a scanned string into rows of the in-memory EquipamientoGeneral table that match the
 * current corrective action in drAccionCorrectiva. BuscarConServidor awaits a search scoped to the
 * action's centre and zone, which returns candidate ids. It then picks a set of equipment types
 * from the action's own type and keeps candidates whose row type is one of them. When the action
 * has a revision code, a candidate must also appear in that type's anomaly list. Matches are
 * appended to the list the caller passes in. ReIniciarLista refreshes the adapter and stores its
 * result in the static bBloquearCierre.
 */
using System;
using System.Threading.Tasks;
using Android.Widget;
using Android.Runtime;
using Android.Content;
using Android.App;
using Android.Views;
using Android.OS;
using static Android.Views.View;
using Negocio;
using Entidades;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using Android.Views.InputMethods;
using static Android.Widget.AdapterView;
using Datos;
using Xamarin.Essentials;

namespace aaaaaaaaaaaaaa
{

    public partial class DetalleRevision : Activity
    {
        public async Task BuscarConServidor(string scannedString, List<DataRow> oListEquiposEncontrados)
        {
            // Rows.Contains and Rows.Find below need this table to have a primary key, and it must
            // be the equipment id.
            var tablaEquipamientoGeneral = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];
            // Field<int> throws on DBNull, so these three columns must be filled for any action
            // searched.
            var idObjCentro = drAccionCorrectiva.Field<int>("IdObjCentro");
            var idObjZonaCentro = drAccionCorrectiva.Field<int>("IdObjZona_Centro");
            var idObjTipoEquipamiento = drAccionCorrectiva.Field<int>("IdObjTipoEquipamiento");
            var codigoRevision = "";
            // A null or missing revision code stays "", and the anomaly filter below is then
            // skipped entirely.
            if (drAccionCorrectiva["CodigoRevision"] != DBNull.Value)
                codigoRevision = drAccionCorrectiva.Field<string>("CodigoRevision");

            // An empty result skips every branch, leaving the caller's list unchanged.
            var equiposEncontrados = await oEquipamientoNE.BuscarEquipoGlobalConZonaAsyc(scannedString, idObjCentro, idObjZonaCentro);
            if (equiposEncontrados.Length > 0)
            {
                TipoEquipamiento tipoEqCentro = oTipoEquipamientoNE.GetByID(idObjTipoEquipamiento.ToString(), true);

                //es la zona
                if (tipoEqCentro.IdObjTipoEquipamiento_Padre == 0)
                {
                    // Two levels below the action's type are gathered: first its children, then
                    // each child's children, and only those grandchild types are matched against
                    // rows.
                    var lista = oTipoEquipamientoNE.GetAll("IdObjTipoEquipamiento_Padre=" + tipoEqCentro.IdObjeto, "", 0);
                    foreach (var item in lista)
                    {
                        var listaSistema = oTipoEquipamientoNE.GetAll("IdObjTipoEquipamiento_Padre=" + item.IdObjeto, "", 0);

                        foreach (var sistema in listaSistema)
                        {
                            // The anomaly query inside depends only on sistema and the action, so
                            // it runs again for every candidate id of the same sistema.
                            foreach (var Id in equiposEncontrados)
                            {
                                // idd starts as the candidate itself and ends as 0 when the
                                // anomaly filter rejects it.
                                var idd = Id;
                                if (tablaEquipamientoGeneral.Rows.Contains(Convert.ToInt32(Id)))
                                {
                                    if (!string.IsNullOrEmpty(codigoRevision))
                                    {
                                        var equipamientoConAnomalia = oAccionCorrectivaNE.GetEquipamientosConAnomalias(sistema.IdObjeto, idObjCentro, idObjZonaCentro, codigoRevision);
                                        if (equipamientoConAnomalia.Count > 0)
                                        {
                                            // FirstOrDefault on int yields 0 when no anomaly row
                                            // has this id. Example: candidates 15 and 22 with
                                            // anomaly rows for 22 only give idd 0 for 15, which is
                                            // skipped, and 22 for 22.
                                            idd = equipamientoConAnomalia.Where(a => a.Field<int>("IdObjeto").Equals(Id)).Select(a => a.Field<int>("IdObjeto")).FirstOrDefault();
                                        }
                                        else
                                        {
                                            // No anomalies for this type rejects every candidate
                                            // for it.
                                            idd = 0;
                                        }
                                    }

                                    if (idd != 0)
                                    {
                                        // Find cannot return null here because idd equals a key
                                        // already confirmed by Contains.
                                        var mirow = tablaEquipamientoGeneral.Rows.Find(Convert.ToInt32(idd));

                                        // A row is added only under the type equal to its
                                        // IdObjTipoEquipamiento. A candidate id repeated in the
                                        // search result would be added more than once.
                                        if (mirow.Field<int>("IdObjTipoEquipamiento") == sistema.IdObjeto)
                                        {

                                            oListEquiposEncontrados.Add(mirow);

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    //es sistema
                    if (tipoEqCentro.Sistema == 0)
                    {
                        // When the action's type has no parent and Sistema is 0, the action's type
                        // itself is the only type matched, so no hierarchy lookup is needed.
                        foreach (var Id in equiposEncontrados)
                        {
                            var id = Id;
                            if (tablaEquipamientoGeneral.Rows.Contains(Convert.ToInt32(Id)))
                            {
                                if (!string.IsNullOrEmpty(codigoRevision))
                                {
                                    var equipamientoConAnomalia = oAccionCorrectivaNE.GetEquipamientosConAnomalias(tipoEqCentro.IdObjeto, idObjCentro, idObjZonaCentro, codigoRevision);
                                    if (equipamientoConAnomalia.Count > 0)
                                    {
                                        // id still equals Id at this point, so this keeps the
                                        // candidate only if it is among the anomaly rows.
                                        id = equipamientoConAnomalia.Where(a => a.Field<int>("IdObjeto").Equals(id)).Select(a => a.Field<int>("IdObjeto")).FirstOrDefault();
                                    }
                                    else
                                    {
                                        id = 0;
                                    }
                                }

                                if (id != 0)
                                {
                                    var mirow = tablaEquipamientoGeneral.Rows.Find(Convert.ToInt32(id));

                                    if (mirow.Field<int>("IdObjTipoEquipamiento") == tipoEqCentro.IdObjeto)
                                    {
                                        oListEquiposEncontrados.Add(mirow);
                                    }
                                }
                            }

                        }
                    }
                    else//es equipamiento
                    {
                        // Here only the direct children of the action's type are matched, one
                        // level down rather than the two levels of the first branch.
                        var lista = oTipoEquipamientoNE.GetAll("IdObjTipoEquipamiento_Padre=" + tipoEqCentro.IdObjeto, "", 0);

                        foreach (var sistema in lista)
                        {
                            foreach (var Id in equiposEncontrados)
                            {
                                var id = Id;
                                if (tablaEquipamientoGeneral.Rows.Contains(Convert.ToInt32(Id)))
                                {
                                    if (!string.IsNullOrEmpty(codigoRevision))
                                    {
                                        var equipamientoConAnomalia = oAccionCorrectivaNE.GetEquipamientosConAnomalias(sistema.IdObjeto, idObjCentro, idObjZonaCentro, codigoRevision);
                                        if (equipamientoConAnomalia.Count > 0)
                                        {
                                            id = equipamientoConAnomalia.Where(a => a.Field<int>("IdObjeto").Equals(id)).Select(a => a.Field<int>("IdObjeto")).FirstOrDefault();
                                        }
                                        else
                                        {
                                            id = 0;
                                        }
                                    }

                                    if (id != 0)
                                    {
                                        var mirow = tablaEquipamientoGeneral.Rows.Find(Convert.ToInt32(id));

                                        if (mirow.Field<int>("IdObjTipoEquipamiento") == sistema.IdObjeto)
                                        {
                                            oListEquiposEncontrados.Add(mirow);
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static, so the value is shared by every DetalleRevision instance and outlives any single
        /// activity.
        /// </summary>
        public static bool bBloquearCierre = false;

        /// <summary>
        /// Rebuilds the adapter's list for the activity's current zone and set, passing the zone
        /// and system ids to update. The adapter's return value becomes the shared bBloquearCierre
        /// flag.
        /// </summary>
        private void ReIniciarLista(int idZonaActualizar, int idSistemaActualizar)
        {
            // The two StopClock calls bracket the refresh so its duration can be timed.
            Negocio.Global.StopClock("inicia oAdapter.ActualizarLista()", true);
            bBloquearCierre = oAdapter.ActualizarLista(oRevision, this.intZona, this.intConjunto, false, idZonaActualizar, idSistemaActualizar, "");
            Negocio.Global.StopClock("Fin oAdapter.ActualizarLista()", true);

        }

    }
}
