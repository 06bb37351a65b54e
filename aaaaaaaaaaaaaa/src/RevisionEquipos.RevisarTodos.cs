/*
 * Drives bulk actions of the equipment review screen: it fills the pickers of its dialogs, finds
 * an equipment from a scanned code, marks every listed equipment as reviewed, writes one attribute
 * value to every equipment of the chosen type, and then saves and syncs the changes. RevisarTodos
 * and AplicarValorAtributoTodos loop over oListaEquipos with SincroTimer turned off. Each moves
 * _progressDialog one step per equipment it handles and sets bHuboCambios. FinRevisarTodos and
 * FinAplicarValorAtributoTodos then run Guardar on a background task and refresh the list on the
 * UI thread. Guardar returns false without saving while the guardando flag, SincroTimer.Proceso or
 * Global._guardando_local shows another save or sync running. The attribute combo loader sets
 * oListValoresPredefinidosAtributoSeleccionado, which AplicarValorAtributoTodos hands to
 * GuardarAtributoRevision to judge conformity.
 */
using Android.OS;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Android.Widget;
using Android.Content.Res;
using Android.Views;
using Android.App;
using Android.Content;
using Entidades;
using Android.Net;
using System.Threading.Tasks;
using Android.Graphics;
using NAVISIONEnums;

namespace aaaaaaaaaaaaaa
{
    public partial class RevisionEquipos : Activity
    {
        /// <summary>
        /// Fills the spinner of the equipment type configuration dialog. Each entry shows the
        /// Alias, or NombreAtributo when the Alias is empty. The preselected entry is the first one
        /// with DefectoBusqueda == 1. If none has it, or the list is null, position 0 is selected.
        /// </summary>
        /// <summary>The predefined values of a review attribute, read once and kept by attribute.</summary>
        private List<ValorPredefinidoAtrib> getValoresAtributoRevision(int idAtributoRevision)
        {
            // Each attribute id reaches the data layer only once. Later calls return the list
            // stored in oDicListValoresPredefinidos, so the combo loader and the selection handler
            // share the cached entry.
            if (!oDicListValoresPredefinidos.ContainsKey(idAtributoRevision))
            {
                // The filter is built as text from the integer id, so id 7 gives
                // "IdObjAtributoRevision = 7". Whatever GetAll returns is stored under the key, so
                // an attribute with no values is not queried again either.
                oDicListValoresPredefinidos[idAtributoRevision] = oValorPredefinidoAtribNE.GetAll("IdObjAtributoRevision = " + idAtributoRevision);
            }
            return oDicListValoresPredefinidos[idAtributoRevision];
        }

        /// <summary>
        /// Writes pValor as the value of the attribute's result (pIdResultado) for the equipment,
        /// approved when its predefined value (of pValores) is conforming, and moves the
        /// equipment's and the zone's anomalies when the approval changes, as a single rating
        /// does (an equipment not yet considered counts as approved before). The equipment is
        /// marked as partly reviewed. False when the result is not found.
        /// </summary>
        private bool GuardarAtributoRevision(List<ValorPredefinidoAtrib> pValores, List<AtributoRevision> pAtributos, int pIdEquipo, int pIdTipoEquipo, int pIdRevision, AtributoRevision pAtributo, int pIdResultado, string pValor)
        {
            // pIdResultado is the id of the stored result row. AplicarValorAtributoTodos passes
            // the iOrden it got from GetValorResultadoAtributo.
            ResultadoRevision oResultado = oResultadoRevisionNE.GetByID2(pIdResultado);
            if (oResultado == null)
            {
                return false;
            }
            // This runs on the row from GetDataRow before any SetValor call, so the result row
            // gets its sync modification id together with the new values below.
            Global.GenerarIDSincroModificacion(oResultado.GetDataRow());
            // The value is matched by exact text against the predefined values. Example: with
            // values OK (Conforme 1) and KO (Conforme 0), pValor KO gives bConforme false, while
            // pValor 12 matches nothing and gives true.
            ValorPredefinidoAtrib oValor = pValores.FirstOrDefault(v => v.Valor == pValor);
            bool bConforme = oValor == null || Convert.ToBoolean(oValor.Conforme);
            // aprob is the approval before this write. Trace: for an equipment with EquipoRevisado
            // status 0, aprob is 1. A non-conforming value then takes the second branch and adds
            // one anomaly, and a conforming one changes no counter.
            byte aprob = oEquipamientoNE.EquipoRevisado(pIdRevision, pIdEquipo) == 0 ? (byte)1 : Convert.ToByte(oResultado.GetValor("Aprobado"));
            oResultado.SetValor("ValorRevision", pValor);
            oResultado.SetValor("Aprobado", bConforme ? 1 : 0);
            // Only a change of approval moves the counters. Conforming over a stored 0 removes one
            // anomaly from the equipment and from the zone detail, and resets resuelto. Writing
            // the same approval again leaves both counters alone.
            if (bConforme && aprob == 0)
            {
                Negocio.EquipamientoNE.DecrementarAnomalias(pIdEquipo, pIdRevision);
                new Negocio.ZonaDetalleAnomaliaNE().QuitarAnomalia(oResultado.IdObjeto, pIdEquipo);
                oResultado.SetValor("resuelto", 0);
            }
            else if (!bConforme && aprob == 1)
            {
                Negocio.EquipamientoNE.IncrementarAnomalias(pIdEquipo, pIdRevision);
                // AgregarAnomalia gets the whole result row plus the zone, system type and plan
                // code held by the activity, so those fields must already be loaded.
                new Negocio.ZonaDetalleAnomaliaNE().AgregarAnomalia(oResultado, oZona, oTipoEquipamientoSistema, oRevisionPlanificada.Codigo);
            }
            // This runs after every write that found its row, whatever happened to the approval.
            oEquipamientoNE.MarcarEquipoRevisadoParcial(pIdEquipo, pIdRevision);
            return true;
        }

        private void CargarComboDialogConfTipoEq(List<ConfTipoEq> pListaValores, Android.App.Dialog dialogConfTipoEq)
        {
            try
            {
                ArrayAdapter adapter = new ArrayAdapter<string>(this, Resource.Layout.spinner_item_airport);
                int iPosicion = 0;
                int iPosicionDefecto = 0;
                bool bDefectoSeteado = false;
                if (pListaValores != null)
                {
                    foreach (var oRevision in pListaValores)
                    {
                        if (oRevision.Alias != "")
                        {
                            // Each entry is inserted at iPosicion, which rises by one per entry,
                            // so spinner position i shows pListaValores[i].
                            adapter.Insert(oRevision.Alias.ToString(), iPosicion);
                        }
                        else
                        {
                            adapter.Insert(oRevision.NombreAtributo.ToString(), iPosicion);
                        }
                        // bDefectoSeteado keeps the first match. With DefectoBusqueda values 0, 1,
                        // 1 the default position ends at 1, not 2.
                        if (!bDefectoSeteado && oRevision.DefectoBusqueda == 1)
                        {
                            iPosicionDefecto = iPosicion;
                            bDefectoSeteado = true;
                        }
                        iPosicion += 1;
                    }
                }

                adapter.SetDropDownViewResource(Resource.Layout.spinner_item_airport_dropdown);
                // The spinner is looked up inside the dialog under the shared spnCombo id, so the
                // dialog must already have its content view set.
                Android.Widget.Spinner combo = (Android.Widget.Spinner)dialogConfTipoEq.FindViewById(Resource.Id.spnCombo);
                combo.Adapter = adapter;
                // The selection is set after the adapter is attached. For a null or empty list the
                // adapter stays empty and position 0 is requested.
                combo.SetSelection(iPosicionDefecto);
                combo.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs e) =>
                {

                };
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Fills two linked spinners in one dialog. The attribute spinner lists only attributes
        /// that have at least one predefined value. The value spinner shows the values of the
        /// selected attribute. The handlers write the chosen attribute, its value list and the
        /// chosen value into activity fields that later bulk actions read.
        /// </summary>
        private void CargarComboDialogAtributoRevision(List<AtributoRevision> pListAtributosRevision, Android.App.Dialog dialogAtributosRevision)
        {
            try
            {

                ArrayAdapter adapter = new ArrayAdapter<string>(this, Resource.Layout.spinner_item_airport);
                ArrayAdapter adapterValor = new ArrayAdapter<string>(this, Resource.Layout.spinner_item_airport);
                int iPosicion = 0;
                // This filtered list is the one the selection handler indexes, which keeps spinner
                // positions and list indexes aligned even when attributes are skipped.
                List<AtributoRevision> pListAtributosRevisionFinal = new List<AtributoRevision>();
                if (pListAtributosRevision != null)
                {
                    AtributoRevision oAtributoRev = null;
                    foreach (var oRevision in pListAtributosRevision)
                    {
                        // This lookup also fills the cache for every attribute, so later lookups
                        // by the handler cost nothing. Example: attributes A (2 values), B (none)
                        // and C (1 value) give entries A at 0 and C at 1.
                        if (getValoresAtributoRevision(oRevision.IdObjeto).Count > 0)
                        {
                            adapter.Insert(oRevision.Descripcion.ToString(), iPosicion);
                            pListAtributosRevisionFinal.Add(oRevision);
                            // oAtributoRev is the first kept attribute. Its values fill the value
                            // spinner before any selection event arrives.
                            if (iPosicion == 0)
                            {
                                oAtributoRev = oRevision;
                            }
                            iPosicion += 1;
                        }
                    }
                    // iPosicion is reset and reused as the insert index for the value adapter. The
                    // handler below captures this same variable and resets it itself before
                    // inserting.
                    iPosicion = 0;
                    if (oAtributoRev != null)
                    {
                        foreach (var oValorPredef in getValoresAtributoRevision(oAtributoRev.IdObjeto))
                        {
                            adapterValor.Insert(oValorPredef.Valor, iPosicion);
                            iPosicion += 1;
                        }
                    }
                }

                adapter.SetDropDownViewResource(Resource.Layout.spinner_item_airport_dropdown);
                Android.Widget.Spinner combo = (Android.Widget.Spinner)dialogAtributosRevision.FindViewById(Resource.Id.spnCombo);
                combo.Adapter = adapter;
                combo.SetSelection(0);
                // Until this handler runs, oAtributoSeleccionado and the value-list field keep
                // whatever they held before this method was called.
                combo.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs e) =>
                {

                    // The value adapter is cleared and refilled in place. comboValores keeps this
                    // same adapter, so it shows the new values without being rebound.
                    adapterValor.Clear();


                    // e.Id is used as the index. For an ArrayAdapter the item id is its position,
                    // so choosing C in the example gives id 1 and pListAtributosRevisionFinal[1],
                    // which is C.
                    oAtributoSeleccionado = pListAtributosRevisionFinal[(int)e.Id];
                    if (oAtributoSeleccionado != null)
                    {
                        // This list is what AplicarValorAtributoTodos later passes to
                        // GuardarAtributoRevision to decide conformity.
                        oListValoresPredefinidosAtributoSeleccionado = getValoresAtributoRevision(oAtributoSeleccionado.IdObjeto);
                        iPosicion = 0;
                        foreach (var oValorPredef in oListValoresPredefinidosAtributoSeleccionado)
                        {
                            adapterValor.Insert(oValorPredef.Valor, iPosicion);
                            iPosicion++;
                        }
                        // The first value becomes the default, matching position 0 of the refilled
                        // value spinner. With no values, the previous
                        // oValorPredefinidoSeleccionado stays as it was.
                        if (oListValoresPredefinidosAtributoSeleccionado.Count > 0)
                        {
                            oValorPredefinidoSeleccionado = oListValoresPredefinidosAtributoSeleccionado[0];
                        }
                    }


                };





                adapterValor.SetDropDownViewResource(Resource.Layout.spinner_item_airport_dropdown);
                Android.Widget.Spinner comboValores = (Android.Widget.Spinner)dialogAtributosRevision.FindViewById(Resource.Id.spnComboValores);
                comboValores.Adapter = adapterValor;
                comboValores.SetSelection(0);
                comboValores.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs e) =>
                {
                    // Indexes the list stored by the attribute handler, so an attribute must have
                    // been selected before a value is picked.
                    oValorPredefinidoSeleccionado = oListValoresPredefinidosAtributoSeleccionado[(int)e.Id];
                };

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }




        /// <summary>
        /// Asks the data layer for equipment ids that match the code (and optional attribute) for
        /// the current type and centre, then takes the matching entry from oListaEquipos. In review
        /// mode it records an on-site verification for the current technician and opens that
        /// equipment's review. In installation or corrective mode it opens the add-equipment screen
        /// instead. An empty code does nothing.
        /// </summary>
        public void BuscarEquipoCodigoBarras(string pCodigo, string pAtributo = null)
        {
            try
            {
                if (pCodigo != "")
                {
                    int[] arrEquipos = oEquipamientoNE.BuscarEquipo(pCodigo, pAtributo, oTipoEquipamiento.IdObjeto, oZonaDetalleRevision.IdObjCentro);
                    int iPosicion = 0;
                    bool bEquipoEncontrado = false;
                    Equipamiento oEquipoSeleccionado = null;
                    // break only leaves the inner loop, so the scan covers the whole list and the
                    // last listed equipment whose id is in arrEquipos wins. Example: with list E5,
                    // E9 and ids 9, 5, E9 is selected.
                    foreach (var oEquipo in oListaEquipos)
                    {
                        if (arrEquipos != null)
                        {
                            foreach (var idEquipo in arrEquipos)
                            {
                                if (oEquipo.IdObjeto == idEquipo)
                                {
                                    oEquipoSeleccionado = oEquipo;
                                    bEquipoEncontrado = true;
                                    break;
                                }
                            }
                        }
                        iPosicion++;
                    }

                    if (bEquipoEncontrado)
                    {
                        if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
                        {
                            // The review id comes from the adapter's mapping for this equipment
                            // and is stored with the technician id from DataProvider.
                            int idRevisionEquipamiento = oAdapter.GetIdRevisionEquipamiento(oEquipoSeleccionado);

                            oEquipamientoNE.GuardarVerificacionPresencial(idRevisionEquipamiento, oEquipoSeleccionado.IdObjeto, DataProvider.IdObjTecnico);
                            // The refresh comes before EntrarARevisarEquipo, so the list already
                            // holds the new verification when the review opens.
                            oAdapter.ActualizarLista();
                            oAdapter.EntrarARevisarEquipo(oEquipoSeleccionado);
                        }
                        else
                        {
                            // The first argument is null, and the screen's type oTipoEquipamiento
                            // is passed rather than a type read from the found equipment.
                            AbrirPantallaAgregarEquipo(null, oEquipoSeleccionado.IdObjeto, oTipoEquipamiento);
                        }
                    }
                    else
                    {
                        Consola.MostrarMensaje("No se encontro el equipo especificado", "Telrator", 0, true, false, false, false);
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Marks every equipment in oListaEquipos as reviewed when its required attributes allow
        /// it, working on the calling thread. It returns the names of required attributes still
        /// missing through pListaAtributosFaltan. pMostrarMensajeRevisionParcial is set when any
        /// equipment could only be left partly reviewed. The method returns true when it finishes.
        /// Any exception dismisses the progress dialog and returns false, leaving
        /// pListaAtributosFaltan untouched.
        /// </summary>
        public bool RevisarTodos(ref List<string> pListaAtributosFaltan, ref bool pMostrarMensajeRevisionParcial)
        {
            try
            {
                // Periodic sync stays off for the whole loop. The finally block turns it back on
                // whichever way the method exits.
                SincroTimer.Activado = false;
                // Maps equipment id to review id. Review ids resolved in the loop are added to the
                // dictionary the adapter returned.
                Dictionary<int, int> oDic = oAdapter.GetDicRevisiones();
                double iCountTotal = oListaEquipos.Count;
                int iCountCurrent = 0;
                int iContadorTotal = 0;
                int iIdObjRevision = 0;
                List<string> oListaAtributosFaltan = new List<string>();
                List<DataRow> oListaDatarowAtributos = new List<DataRow>();
                Dictionary<int, byte> oDiccionario;
                // Holds the review status per equipment. Entries written below replace the old
                // status, and any equipment missing from it is looked up in the data layer.
                oDiccionario = oAdapter.GetDicRevisadoEquipos();
                List<ConfTipoEq> oListAtributosNoRevisables = oAdapter.GetAtributosNoRevisables();
                DataRow oEquipamiento;
                pMostrarMensajeRevisionParcial = false;
                foreach (var oEquip in oListaEquipos)
                {
                    // Loads this equipment's attribute and default-value dictionaries into the
                    // adapter. The defaults read on the next line are per equipment, so this call
                    // must come first.
                    oAdapter.UpdateDiccionariosAtributosYValores(oEquip);
                    Dictionary<int, ValorPredefinidoAtrib> oDicValoresPredefDefecto = oAdapter.GetDicValoresPredefinidosDefecto();
                    List<DataRow> oDatarowAtributosRev = oAdapter.GetAtributosRevision();


                    if (!oDic.ContainsKey(oEquip.IdObjeto))
                    {
                        // With no known review, one is resolved from the plan's centre, the
                        // equipment's type, the planned date in UTC, the periodicity, the zone,
                        // the equipment and the plan code.
                        iIdObjRevision = oRevisionNE.GetIdRevisionCentroPorIds(
                                                              oRevisionPlanificada.IdObjCentro,
                                                              (int)oEquip.GetValor("IdObjTipoEquipamiento"),
                                                              oRevisionPlanificada.FechaPrevista.ToUniversalTime(),
                                                              oRevisionPlanificada.IdObjPeriodicidad,
                                                              oZonaDetalleRevision.IdObjZona,
                                                              oEquip.IdObjeto,
                                                              oRevisionPlanificada.Codigo,
                                                              true);
                        oDic.Add(oEquip.IdObjeto, iIdObjRevision);
                    }
                    else
                    {
                        iIdObjRevision = oDic[oEquip.IdObjeto];
                    }


                    byte iRevisadoEquipo = 0;
                    if (oDiccionario.ContainsKey(oEquip.IdObjeto))
                    {
                        iRevisadoEquipo = oDiccionario[oEquip.IdObjeto];
                    }
                    else
                    {
                        iRevisadoEquipo = oEquipamientoNE.EquipoRevisado(iIdObjRevision, oEquip.IdObjeto);

                    }

                    oEquipamiento = oEquip.GetDataRow();

                    oDatarowAtributosRev = oAdapter.GetAtributosRevisionRevision(iIdObjRevision, (int)oEquipamiento["IdObjTipoEquipamiento"]);
                    // The rest of the loop uses the equipment's attribute rows for this review, in
                    // ascending Orden. This assignment replaces both earlier values of
                    // oDatarowAtributosRev.
                    oDatarowAtributosRev = oAtributoRevisionNE.GetAllEquipoRevisionDataRow(iIdObjRevision, (int)oEquipamiento["IdObjeto"], "Orden Asc");
                    // Keeps the rows that are visible in the Android app or that have a value from
                    // an earlier review. Comparing this count with the full count shows whether
                    // some attributes can't be rated here. Example: 10 rows with 8 kept.
                    oListaDatarowAtributos = oDatarowAtributosRev.AsEnumerable().Where(a =>
                    {
                        return a.Field<byte>("esVisibleAppAndroid") == 1 ||
                        oResultadoRevisionNE.TieneValorRevisionAnterior(a.Field<int>("IdObjeto"), oEquip.IdObjeto);
                    }).ToList();
                    // Only equipment that is not reviewed or partly reviewed is touched. Fully
                    // reviewed equipment only moves the progress on.
                    if (iRevisadoEquipo == (byte)Enums.ResultadoRevision.NoRevisado ||
                       iRevisadoEquipo == (byte)Enums.ResultadoRevision.RevisadoParcial
                    )
                    {
                        var _lista_atributos_faltan = oResultadoRevisionNE.GetAtributosObligatoriosFaltantesEquipoLista(iIdObjRevision, oEquip.IdObjeto, oDatarowAtributosRev);
                        // No required attribute is missing. An equipment that is not reviewed is
                        // always rated. A partly reviewed one is rated only when no row was
                        // filtered out; otherwise only the partial-message flag is raised.
                        if (_lista_atributos_faltan.Count == 0)
                        {
                            if ((iRevisadoEquipo == (byte)Enums.ResultadoRevision.RevisadoParcial && oDatarowAtributosRev.Count == oListaDatarowAtributos.Count) || iRevisadoEquipo == (byte)Enums.ResultadoRevision.NoRevisado)
                            {
                                // iContadorTotal is passed by ref and keeps counting across all
                                // equipment in the loop.
                                oEquipamientoNE.RevisarEquipoPorId(oEquip.IdObjeto, iIdObjRevision, ref iContadorTotal,
                                    oListAtributosNoRevisables, oDatarowAtributosRev, false, oDicValoresPredefDefecto);

                                // Remove then Add replaces the cached status. Remove on a missing
                                // key just returns false, whereas Add on an existing key would
                                // throw.
                                oDiccionario.Remove(oEquip.IdObjeto);
                                oDiccionario.Add(oEquip.IdObjeto, (byte)Enums.ResultadoRevision.Revisado);

                                // Anomalies from earlier reviews are handled with the status the
                                // equipment had before this pass (iRevisadoEquipo), not the new
                                // one.
                                oResultadoRevisionNE.RevisarAnomaliasRevisionesAnteriores(iIdObjRevision, oEquip.IdObjeto, oZona, oTipoEquipamientoSistema, oRevisionPlanificada.Codigo, iRevisadoEquipo);

                                // Rows filtered out were not rated, so the just-rated equipment
                                // drops back to partly reviewed, both in storage and in the cache.
                                // In the 10/8 example, a not-reviewed equipment is rated and then
                                // marked partial.
                                if (oDatarowAtributosRev.Count != oListaDatarowAtributos.Count)
                                {
                                    pMostrarMensajeRevisionParcial = true;

                                    oEquipamientoNE.MarcarEquipoRevisadoParcial(oEquip.IdObjeto, iIdObjRevision, true);
                                    oDiccionario.Remove(oEquip.IdObjeto);
                                    oDiccionario.Add(oEquip.IdObjeto, (byte)Enums.ResultadoRevision.RevisadoParcial);
                                }
                            }
                            else
                            {
                                pMostrarMensajeRevisionParcial = true;
                            }

                        }
                        else
                        {
                            // With required attributes missing, the rating call gets a final true.
                            // Only when it returns true is the equipment stored as partly reviewed
                            // and its missing names appended. Names are appended per equipment, so
                            // the same name can appear more than once.
                            if (oEquipamientoNE.RevisarEquipoPorId(oEquip.IdObjeto, iIdObjRevision, ref iContadorTotal,
                            oListAtributosNoRevisables, oDatarowAtributosRev, false, oDicValoresPredefDefecto, true))
                            {

                                oResultadoRevisionNE.RevisarAnomaliasRevisionesAnteriores(iIdObjRevision, oEquip.IdObjeto, oZona, oTipoEquipamientoSistema, oRevisionPlanificada.Codigo, iRevisadoEquipo);

                                oEquipamientoNE.MarcarEquipoRevisadoParcial(oEquip.IdObjeto, iIdObjRevision, true);
                                oListaAtributosFaltan.AddRange(_lista_atributos_faltan);
                                oDiccionario.Remove(oEquip.IdObjeto);
                                oDiccionario.Add(oEquip.IdObjeto, (byte)Enums.ResultadoRevision.RevisadoParcial);
                            }
                        }
                    }
                    int _iProgressCurrent = ((iCountCurrent * 100) / (int)iCountTotal);
                    // Progress moves one step per listed equipment, whether or not anything was
                    // written for it.
                    _progressDialog.Progress = _progressDialog.Progress + 1;
                    iCountCurrent++;
                    // bHuboCambios is set for every equipment visited, so any non-empty list flags
                    // the screen as changed.
                    bHuboCambios = true;
                }
                SincroTimer.Activado = true;

                // The missing names are handed back only on success.
                pListaAtributosFaltan = oListaAtributosFaltan;
                return true;
            }
            catch (Exception ex)
            {
                // On failure the dialog is dismissed and the field nulled, so later null checks on
                // _progressDialog treat it as gone.
                if (_progressDialog != null)
                {
                    _progressDialog.Dismiss();
                    _progressDialog = null;
                }
                SincroTimer.Activado = true;
                return false;
            }
            finally
            {
                SincroTimer.Activado = true;
            }
        }

        /// <summary>
        /// Writes pValor for one attribute to every listed equipment of the selected type, within
        /// the reviews that match the plan's centre, type, date, periodicity, zone and code. On any
        /// exception it returns false with the message in mensaje_error. That includes the first
        /// equipment whose result row cannot be saved. Nothing here undoes the writes already made
        /// for earlier equipment.
        /// </summary>
        public bool AplicarValorAtributoTodos(AtributoRevision pAtributoRevisionCambiar, string pValor, ref string mensaje_error)
        {
            try
            {
                mensaje_error = "";
                // Falls back to the screen's equipment type when no type was chosen in a dialog.
                if (oTipoEquipoSeleccionado == null)
                {
                    oTipoEquipoSeleccionado = oTipoEquipamiento;
                }
                SincroTimer.Activado = false;
                double iCountTotal = 0;
                int iCountCurrent = 0;
                Dictionary<int, int> oDic = oAdapter.GetDicRevisiones();
                List<Revision> oRevisionesZona = oRevisionNE.GetRevisionesCentroPorIds(
                                                                                       oRevisionPlanificada.IdObjCentro,
                                                                                       oTipoEquipoSeleccionado.IdObjeto,
                                                                                       oRevisionPlanificada.FechaPrevista.ToUniversalTime(),
                                                                                       oRevisionPlanificada.IdObjPeriodicidad,
                                                                                       oZonaDetalleRevision.IdObjZona,
                                                                                       oRevisionPlanificada.Codigo);

                List<int> oIdObjetsRevisiones = oRevisionesZona.AsEnumerable().Select(r => r.IdObjeto).ToList();
                // For an inheritable system the total comes from a count over the zone's reviews
                // for intConjunto. Otherwise it is the list size. Either way it becomes the
                // progress maximum.
                if (oTipoEquipamientoSistema.SistemaHeredable == 1)
                {
                    iCountTotal = oEquipamientoNE.GetCountEnRevision(oIdObjetsRevisiones, oTipoEquipoSeleccionado.IdObjeto, oZonaDetalleRevision.IdObjZona, intConjunto);
                }
                else
                {
                    iCountTotal = oListaEquipos.Count;
                }
                // _progressDialog must exist before this method runs.
                _progressDialog.Max = (int)iCountTotal;

                // Keeps each review by id, so equipment that share a review fetch it once.
                Dictionary<int, Revision> oRevisionesDicEnsayadas = new Dictionary<int, Revision>();
                // With no matching review nothing is written and the method still returns true.
                // The real start date is only set inside this branch.
                if (oRevisionesZona.Count > 0)
                {
                    List<AtributoRevision> oListAtributosRevision = oAtributoRevisionNE
                        .GetAll(oRevisionesZona, "IdObjTipoEquipamiento=" + oTipoEquipoSeleccionado.IdObjeto,
                        "Orden Asc", true, true);




                    foreach (var oEquip in oListaEquipos)
                    {
                        int idTipoEquipEquipo = (int)oEquip.GetValor("IdObjTipoEquipamiento");
                        // Equipment of other types is skipped and neither moves the progress nor
                        // sets bHuboCambios.
                        if (idTipoEquipEquipo == oTipoEquipoSeleccionado.IdObjeto)
                        {
                            int iIdObjRevision = oAdapter.GetIdRevisionEquipamiento(oEquip);
                            Revision oRevi = null;
                            if (!oRevisionesDicEnsayadas.ContainsKey(iIdObjRevision))
                            {
                                oRevi = oRevisionNE.GetByID(iIdObjRevision.ToString());
                                oRevisionesDicEnsayadas.Add(iIdObjRevision, oRevi);
                            }
                            else
                            {
                                oRevi = oRevisionesDicEnsayadas[iIdObjRevision];
                            }

                            int iOrden = 0;
                            object idValorSelect = null;
                            bool bBuscarValorAnterior = false;
                            DataRow noAtributoAportado = null;
                            // Finds the equipment's existing result for the attribute in this
                            // review. On success, iOrden holds the result id passed to
                            // GuardarAtributoRevision. On false the equipment is left as it is but
                            // still counts in the progress.
                            if (oResultadoRevisionNE.GetValorResultadoAtributo(pAtributoRevisionCambiar,
                                   oRevi,
                                   oEquip.IdObjeto, ref iOrden, ref idValorSelect,
                                   ref bBuscarValorAnterior, ref noAtributoAportado))
                            {
                                // Conformity is judged with the value list of the attribute last
                                // chosen in the attribute combo, so pAtributoRevisionCambiar must
                                // be that same attribute.
                                if (!GuardarAtributoRevision(oListValoresPredefinidosAtributoSeleccionado, oListAtributosRevision,
                            oEquip.IdObjeto,
                            idTipoEquipEquipo,
                            oRevi.IdObjeto,
                            pAtributoRevisionCambiar,
                            iOrden, pValor))
                                {

                                    // Stops the loop. The catch turns this into a false return
                                    // with this text.
                                    throw new Exception("No se pudo guardar para el equipo:" + oEquip.IdObjeto.ToString());
                                }
                            }
                            int _iProgressCurrent = ((iCountCurrent * 100) / (int)iCountTotal);
                            _progressDialog.Progress = _progressDialog.Progress + 1;
                            iCountCurrent++;
                            bHuboCambios = true;
                        }
                    }

                    // The real start date is stamped only on the first review of the zone list.
                    oEquipamientoNE.EstablecerFechaInicioRealRevision(oIdObjetsRevisiones[0]);
                }
                SincroTimer.Activado = true;

                return true;
            }
            catch (Exception ex)
            {
                mensaje_error = ex.Message;
                return false;
            }
            finally
            {
                SincroTimer.Activado = true;
            }
        }

        /// <summary>
        /// When revision changes are pending, shows a save progress bar and runs Guardar on a
        /// background task. Back on the UI thread it closes the bar, notifies and refreshes the
        /// equipment list. With no pending changes it does nothing.
        /// </summary>
        public void FinAplicarValorAtributoTodos()
        {
            try
            {

                bool bResultadoGuardar = false;
                string mensaje_guardar = "";
                if (DataProvider.ExistenCambiosRevision())
                {
                    // Only the message differs, depending on whether the sync client is offline.
                    if (!Sincronizacion.SyncroServiceCliente.Desconectado)
                    {
                        CrearProgressBar("Guardando...", "Por favor espere, se estan sincronizando los cambios al servidor...", 0);
                    }
                    else
                    {
                        CrearProgressBar("Guardando...", "Por favor espere, se estan guardando los cambios...", 0);
                    }
                    Task.Factory.StartNew(() =>
                    {
                        // When a sync is running, Guardar is not called, and the continuation
                        // below runs either way.
                        if (SincroTimer.Proceso == false)
                        {
                            try
                            {
                                bool bRequiereSincronizarzona = true;
                                DateTimeOffset? dtFechaUltimaSincronizacion = null;
                                Data.DataService.PermitirGuardar = true;
                                bResultadoGuardar = Guardar(ref bRequiereSincronizarzona, ref dtFechaUltimaSincronizacion, pUpdateGeneral: false);
                            }
                            catch (Exception ex)
                            {
                                // An exception from Guardar is kept as text for the UI thread
                                // instead of faulting the task.
                                mensaje_guardar = ex.Message;
                            }
                        }
                    }).ContinueWith((task) =>
                    {
                        // ContinueWith can run off the UI thread, so the dialog, the notifications
                        // and the list refresh are posted back with RunOnUiThread.
                        RunOnUiThread(() =>
                        {
                            FinalizarProgressBar();
                            if (Sincronizacion.SyncroServiceCliente.Desconectado)
                            {
                                Global.showNotification("Los datos se han guardado correctamente", "Telrator", false);
                            }
                            else
                            {
                                Global.showNotification("Los datos se han guardado y sincronizado al servidor correctamente", "Telrator", false);
                            }

                            // An error text is shown as a message and as a notification, after the
                            // save notification.
                            if (mensaje_guardar != "")
                            {
                                Consola.MostrarMensaje(mensaje_guardar, "Telrator");
                                Global.showNotification(mensaje_guardar, "Telrator", false);
                            }

                            // The refresh happens only when both the adapter and the list view
                            // field are set.
                            if (adapter != null && lstEquipos != null)
                            {
                                adapter.ActualizarLista();
                            }

                        });
                    });
                }

            }
            catch (Exception ex)
            {
                if (_progressDialog != null)
                {
                    _progressDialog.Dismiss();
                    _progressDialog = null;
                }
                // Errors raised while setting up the save are reported with the failing method and
                // its source.
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
            }
        }

        /// <summary>
        /// Runs after RevisarTodos. It closes that pass's progress dialog. When revision changes
        /// are pending, it saves them on a background task once any running local save has ended,
        /// then notifies and refreshes the list on the UI thread.
        /// </summary>
        public void FinRevisarTodos()
        {
            try
            {

                bool bResultadoGuardar = false;
                // The bulk pass's dialog is dismissed first, because a new progress bar is created
                // for the save.
                if (_progressDialog != null)
                {
                    _progressDialog.Dismiss();
                    _progressDialog = null;
                }

                if (DataProvider.ExistenCambiosRevision())
                {
                    if (!Sincronizacion.SyncroServiceCliente.Desconectado)
                    {
                        CrearProgressBar("Guardando...", "Por favor espere, se estan sincronizando los cambios al servidor...", 0);
                    }
                    else
                    {
                        CrearProgressBar("Guardando...", "Por favor espere, se estan guardando los cambios...", 0);
                    }
                    Task.Factory.StartNew(() =>
                    {
                        if (SincroTimer.Proceso == false)
                        {
                            bool bRequiereSincronizarzona = true;
                            DateTimeOffset? dtFechaUltimaSincronizacion = null;
                            // The local save RevisarTodos' end started (GuardarCambiosLocales)
                            // ends first: Guardar does nothing while it runs.
                            Negocio.Global.WaitProcess();
                            Data.DataService.PermitirGuardar = true;
                            bResultadoGuardar =
                            Guardar(ref bRequiereSincronizarzona, ref dtFechaUltimaSincronizacion, pUpdateGeneral: false);
                        }
                    }).ContinueWith((task) =>
                    {
                        RunOnUiThread(() =>
                        {
                            FinalizarProgressBar();
                            // bResultadoGuardar stays false when the guard skipped Guardar or when
                            // Guardar did not save. In that case no notification is shown, but the
                            // list is still refreshed.
                            if (bResultadoGuardar)
                            {
                                if (Sincronizacion.SyncroServiceCliente.Desconectado)
                                {
                                    Global.showNotification("Los datos se han guardado correctamente", "Telrator", false);
                                }
                                else
                                {
                                    Global.showNotification("Los datos se han guardado y sincronizado al servidor correctamente", "Telrator", false);
                                }
                            }

                            if (adapter != null && lstEquipos != null)
                            {
                                adapter.ActualizarLista();
                            }
                        });
                    });
                }

            }
            catch (Exception ex)
            {
                if (_progressDialog != null)
                {
                    _progressDialog.Dismiss();
                    _progressDialog = null;
                }
                Consola.MostrarMensaje(ex.Message, "Telrator");
            }
        }

        /// <summary>
        /// Sends the current plan's revision changes through
        /// DataProvider.UpdateSincroClienteServidor for the plan code and zone, and returns its
        /// result. While another save, a sync or a local save is running, it saves nothing, returns
        /// false and leaves pFechaUltimaSincronizacion unchanged. The GPS timer is paused during
        /// the call and turned back on in finally.
        /// </summary>
        public bool Guardar(ref bool pRequiereSincronizarzona, ref DateTimeOffset? pFechaUltimaSincronizacion, bool pUpdateGeneral = false)
        {
            try
            {
                SincroTimerGPS.Activado = false;
                double dLatitud = 0;
                double dLongitud = 0;
                bool bResultadoGuardar = false;
                if (guardando == false && SincroTimer.Proceso == false && Global._guardando_local == false)
                {
                    guardando = true;
                    string sUsuario = "";
                    string sOrigenGuardado = "";
                    // The zone-review sync date is read, passed by ref to the update, and the
                    // value after the call is copied to pFechaUltimaSincronizacion.
                    DateTimeOffset? dtFechaUltimaSincronizacion = Negocio.Global.GetFechaUltimaSincronizacionZonaRevision();
                    bResultadoGuardar = DataProvider.UpdateSincroClienteServidor(oRevisionPlanificada.Codigo, oZona.IdObjeto,
                        ref dtFechaUltimaSincronizacion, ref pRequiereSincronizarzona, false
                        , ref dLatitud, ref dLongitud, ref sUsuario, ref sOrigenGuardado,
                       solo_revision: !pUpdateGeneral);
                    Negocio.Global.StopClock("Fin DataProvider.UpdateSincroClienteServido()", true);
                    pFechaUltimaSincronizacion = dtFechaUltimaSincronizacion;
                }
                // The guard flag is reset here and, if the update throws, in the catch.
                guardando = false;
                return bResultadoGuardar;
            }
            catch (Exception ex)
            {
                Consola.WriteLine("Error al guardar " + ex.ToString());
                guardando = false;
                // Exceptions are logged and thrown again, so callers see them.
                // FinAplicarValorAtributoTodos catches them inside its task.
                throw ex;
            }
            finally
            {
                SincroTimerGPS.Activado = true;
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                var inflater = MenuInflater;
                inflater.Inflate(Resource.Menu.menu_pasar_revisar, menu);
                oMenu = menu;
                UIHelper.Init(this, oMenu);
                // Menu items are addressed by position: item 1 gets the activity-control initial
                // state and item 2 starts disabled. Reordering menu_pasar_revisar changes which
                // items these are.
                ControlActividad.ConfigurarEstadoInicial(menu.GetItem(1));
                menu.GetItem(2).SetEnabled(false);
                return true;
            }
            catch (Exception ex)
            {
                // Returning false tells Android not to show the menu.
                return false;
            }
        }



        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            try
            {
                switch (item.ItemId)
                {
                    case Resource.Id.volver:
                        // In review mode the plan goes into the list only while Cerrado and
                        // PreCerrado are both 0. ControlActividad gets the plan, its centre and
                        // that list, which may be empty.
                        if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
                        {
                            var lista_activity_para_control_actividad =
                                new List<Entidades.RevisionPlanificadaTecnico>();
                            if (oRevisionPlanificada.Cerrado == 0 && oRevisionPlanificada.PreCerrado == 0)
                            {
                                lista_activity_para_control_actividad.Add(oRevisionPlanificada);
                            }


                            List<Entidades.Centro> oListCentro = new List<Entidades.Centro>();
                            oListCentro.Add(oRevisionPlanificada.Centro);
                            new ControlActividad(this, item, oRevisionPlanificada, oListCentro,
                                                    lista_activity_para_control_actividad);
                        }
                        else
                        {
                            // In installation or corrective mode, oRevisionPlanificada.IdObjeto is
                            // used as the corrective action id. Its row gives the order type,
                            // centre and state, and a null state is read as 0.
                            DataRow drAccionCorrectiva = oAccionCorrectivaNE.GetAccionCorrectiva(oRevisionPlanificada.IdObjeto);
                            int iTipoOrdenTrabajo = (int)drAccionCorrectiva["tipoOrdenTrabajo"];
                            int idObjetoCentro = (int)drAccionCorrectiva["IdObjCentro"];
                            int iIdObjEstado = 0;
                            if (drAccionCorrectiva["IdObjEstadoCorrectivo"] != DBNull.Value)
                            {
                                iIdObjEstado = (int)drAccionCorrectiva["IdObjEstadoCorrectivo"];
                            }
                            List<DataRow> oLista_drAccionCorrectiva = new List<DataRow>();

                            // An action that is completed, with or without result, is passed with
                            // an empty list.
                            if (iIdObjEstado != (int)Enums.EstadoCorrectivo.CompletadoSinResultado && iIdObjEstado != (int)Enums.EstadoCorrectivo.Completado)
                            {
                                oLista_drAccionCorrectiva.Add(drAccionCorrectiva);
                            }

                            Entidades.Centro oCentro = oCentroNE.GetByID(idObjetoCentro.ToString());
                            List<Entidades.Centro> oListCentro = new List<Entidades.Centro>();
                            oListCentro.Add(oCentro);
                            // The order type decides whether the list is passed as installations
                            // or as correctives.
                            if (iTipoOrdenTrabajo == (int)Enums.CorrectivoTipoOperacionExterno.Instalaciones)
                            {
                                new ControlActividad(this, item, drAccionCorrectiva, oListCentro, pListInstalaciones: oLista_drAccionCorrectiva);
                            }
                            else
                            {
                                new ControlActividad(this, item, drAccionCorrectiva, oListCentro, pListCorrectivos: oLista_drAccionCorrectiva);
                            }
                        }
                        return true;
                    case Resource.Id.buscarzona:
                        try
                        {
                            // Exceptions from starting the code reader are caught and ignored, and
                            // the item still returns true.
                            Global.LecturaCodigoPistola(this, oRevisionPlanificada.Centro.IdObjeto, oTipoEquipamiento, oAdapter.GetEquipamientos());
                        }
                        catch (Exception ex)
                        {
                        }
                        return true;

                    case Resource.Id.exit:
                        try
                        {
                            var dialogConfirmacion = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                            dialogConfirmacion.SetTitle("Salir de Telrator");
                            dialogConfirmacion.SetCancelable(true);
                            dialogConfirmacion.SetContentView(Resource.Layout.dialog_cerrar_revision);
                            TextView titulo = (TextView)dialogConfirmacion.FindViewById(Resource.Id.lblTitulo);
                            titulo.Text = "¿Seguro quiere salir de la aplicación?";

                            Button btnSi = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnDialogSi);
                            Button btnNo = (Button)dialogConfirmacion.FindViewById(Resource.Id.btnDialogNo);
                            // Yes sets the close flag and, when the running flag is set, kills the
                            // app's own process. Environment.Exit follows in either case.
                            btnSi.Click += delegate
                            {
                                dialogConfirmacion.Dismiss();
                                InicioALLALIO.CerrarAplicacion = true;
                                if (InicioALLALIO.bAplicacionEjecutandose)
                                {
                                    Process.KillProcess(Process.MyPid());
                                }
                                System.Environment.Exit(0);
                            };
                            btnNo.Click += delegate
                            {
                                dialogConfirmacion.Dismiss();
                            };

                            dialogConfirmacion.Show();
                        }
                        catch (Exception ex)
                        {
                            Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString());
                        }
                        return true;

                    default:
                        // Unknown item ids go to the base Activity handler.
                        return base.OnOptionsItemSelected(item);
                }
            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message, "Telrator");
                return false;
            }
        }

        /// <summary>
        /// Verifica si pValor está entre ValorMinPasa y ValorMaxPasa.
        /// </summary>
        private bool VerificarMinMax(AtributoRevision oAtributoValor, string pValor)
        {
            // Starts as a pass. Only a parsed value out of range, or a failure in the second
            // parse, makes it false.
            bool bResultado = true;
            try
            {
                // Only attributes of the Valor kind are range-checked. Any other kind passes.
                if (oAtributoValor.TipoValores == (int)Enums.TipoValoresAtributoRevision.Valor)
                {
                    AtributoRevision oAtributoRevision = oAtributoValor;
                    // Both limits must be set. If either is missing there is no range, and the
                    // value passes.
                    if (!string.IsNullOrEmpty(oAtributoRevision.ValorMinPasa) && !string.IsNullOrEmpty(oAtributoRevision.ValorMaxPasa))
                    {
                        string sValorMinPasa = Entidades.Global.GetSoloNumerosYComas(oAtributoRevision.ValorMinPasa);
                        string sValorMaxPasa = Entidades.Global.GetSoloNumerosYComas(oAtributoRevision.ValorMaxPasa);
                        string sValor = Entidades.Global.GetSoloNumerosYComas(pValor.Trim());
                        // A leading minus from the raw text is restored when the filtered string
                        // lacks it. Example: raw minimum " -5 " filtered to 5 becomes -5.
                        if (oAtributoRevision.ValorMinPasa.Trim().StartsWith("-") && !sValorMinPasa.Trim().StartsWith("-"))
                        {
                            sValorMinPasa = "-" + sValorMinPasa;
                        }
                        if (oAtributoRevision.ValorMaxPasa.Trim().StartsWith("-") && !sValorMaxPasa.Trim().StartsWith("-"))
                        {
                            sValorMaxPasa = "-" + sValorMaxPasa;
                        }
                        if (pValor.Trim().StartsWith("-") && !sValor.Trim().StartsWith("-"))
                        {
                            sValor = "-" + sValor;
                        }

                        // If filtering leaves any of the three strings empty, the value passes.
                        if (!string.IsNullOrEmpty(sValor) && !string.IsNullOrEmpty(sValorMinPasa) && !string.IsNullOrEmpty(sValorMaxPasa))
                        {
                            double dblValor = 0;
                            double dblValorMinPasa = 0;
                            double dblValorMaxPasa = 0;
                            // The parse uses the current culture, so a comma counts as a decimal
                            // separator only where that culture uses one. Limits are inclusive.
                            // Example: min 10, max 20 gives false for 25 and true for 15 and for
                            // 20.
                            if (double.TryParse(sValorMinPasa, out dblValorMinPasa) && double.TryParse(sValorMaxPasa, out dblValorMaxPasa) && double.TryParse(sValor, out dblValor))
                            {
                                if (dblValor < dblValorMinPasa || dblValor > dblValorMaxPasa)
                                {
                                    bResultado = false;
                                }
                                else
                                {
                                    bResultado = true;
                                }
                            }
                            else
                            {
                                // This is the fallback when a parse fails. The raw texts are
                                // reduced again with GetSoloNumeros, without the minus handling
                                // above, and here empty texts or a failed parse give false.
                                sValorMinPasa = Entidades.Global.GetSoloNumeros(oAtributoRevision.ValorMinPasa);
                                sValorMaxPasa = Entidades.Global.GetSoloNumeros(oAtributoRevision.ValorMaxPasa);
                                sValor = Entidades.Global.GetSoloNumeros(pValor);
                                if (!string.IsNullOrEmpty(sValor) && !string.IsNullOrEmpty(sValorMinPasa) && !string.IsNullOrEmpty(sValorMaxPasa))
                                {
                                    dblValor = 0;
                                    dblValorMinPasa = 0;
                                    dblValorMaxPasa = 0;
                                    if (double.TryParse(sValorMinPasa, out dblValorMinPasa) && double.TryParse(sValorMaxPasa, out dblValorMaxPasa) && double.TryParse(sValor, out dblValor))
                                    {
                                        if (dblValor < dblValorMinPasa || dblValor > dblValorMaxPasa)
                                        {
                                            bResultado = false;
                                        }
                                        else
                                        {
                                            bResultado = true;
                                        }
                                    }
                                    else
                                    {
                                        bResultado = false;
                                    }
                                }
                                else
                                {
                                    bResultado = false;
                                }
                            }
                        }
                        else
                        {
                            bResultado = true;
                        }
                    }
                    else
                    {
                        bResultado = true;
                    }
                }
                else
                {
                    bResultado = true;
                }
                return bResultado;
            }
            catch (Exception)
            {
                // Any exception counts as a pass, including a null pValor reaching Trim.
                return true;
            }
        }
    }
}
