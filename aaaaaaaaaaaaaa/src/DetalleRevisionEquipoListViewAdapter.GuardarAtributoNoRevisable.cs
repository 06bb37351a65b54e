/*
 * Writes an edited non-revisable equipment attribute, or the equipment group when no attribute
 * configuration is given, into three places: the revision dataset row, the matching row in the
 * general dataset, and the pending-changes row. It then persists them. The same adapter builds the
 * four group header views of the expandable list. The "Conjunto" header opens a dialog whose
 * spinner calls that save method, rebuilds the data source and replays a child click. The rest of
 * the code scrolls to and checks the selected revisable attribute. It also resolves predefined
 * attribute values through dictionary caches that fall back to queries, and these values drive the
 * conformity flag and a spinner that saves on change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;
using Android.Util;
using Android.Views;
using Android.Content;
using Android.App;
using Android.Graphics;
using Data;
using BaseNegocio;
using Datos;
using Entidades;
using System.Data;
using SignaturePad;
using System.Diagnostics.Contracts;
using Negocio;
using Plugin.FirebaseCrashlytics;
using Android.Content.Res;
using AtributoEquipamiento = Entidades.ConfTipoEq;

namespace aaaaaaaaaaaaaa
{
    partial class DetalleRevisionEquipoListViewAdapter : Android.Widget.BaseExpandableListAdapter
    {
        //Guarda un atributo no revisable
        public bool GuardarAtributoNoRevisable(string pValor, ConfTipoEq oConfigTipoEq)
        {
            // Returns true when pValor is null without touching any table. Any failure along the
            // way reaches the caller as an exception, so false is never returned.
            try
            {
                if (pValor != null)
                {
                    // Turns the sync timer flag off before any row is edited. Nothing in this
                    // method turns it back on.
                    SincroTimer.Activado = false;

                    DataRow oRowEquipo = null;
                    DataRow oCambioRow = null;
                    // Single quotes become backticks before the value is stored, so "O'Brien" is
                    // saved as "O`Brien".
                    if (pValor.Contains("'"))
                        pValor = pValor.Replace("'", "`");
                    // Pending changes for this technician's "Equipamiento" table. The result can
                    // be null, which is handled when the change row is looked up.
                    DataTable oCambios = GestorArchivos.GetTablaCambiosRevisionPendientes(DataProvider.IdObjTecnico, "Equipamiento");
                    DataTable dtEquipamiento = GestorArchivos.ArchivoDatRevision.Ds.Tables["Equipamiento"];
                    // The attribute column is added on first use so that the SetField calls below
                    // have a typed column. Type ids map as 1 int, 2 double, 3 string, 4 byte and 5
                    // DateTime. Any other id gets a string column and is rewritten to 3 on the
                    // configuration, so every later switch in this call treats the value as text.
                    if (oConfigTipoEq != null && !dtEquipamiento.Columns.Contains(oConfigTipoEq.NombreAtributo))
                    {
                        switch (oConfigTipoEq.IdObjTipoDato)
                        {

                            case 1:
                                dtEquipamiento.Columns.Add(oConfigTipoEq.NombreAtributo, typeof(int));
                                break;
                            case 2:
                                dtEquipamiento.Columns.Add(oConfigTipoEq.NombreAtributo, typeof(double));
                                break;
                            case 3:
                                dtEquipamiento.Columns.Add(oConfigTipoEq.NombreAtributo, typeof(string));
                                break;
                            case 4:
                                dtEquipamiento.Columns.Add(oConfigTipoEq.NombreAtributo, typeof(byte));
                                break;
                            case 5:
                                dtEquipamiento.Columns.Add(oConfigTipoEq.NombreAtributo, typeof(DateTime));
                                break;
                            default:
                                dtEquipamiento.Columns.Add(oConfigTipoEq.NombreAtributo, typeof(string));
                                oConfigTipoEq.IdObjTipoDato = 3;
                                break;

                        }
                    }
                    DataRow oRowEquipoGrTemp = null;
                    DataTable dtEquipamientoGeneral_Temp = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];
                    // The general row is taken only when the dataset, the table and the key
                    // idEquipo all exist. Otherwise it stays null and every write to it below is
                    // skipped.
                    if (GestorArchivos.ArchivoDat.Ds != null && GestorArchivos.ArchivoDat.Ds.Tables.Contains("EquipamientoGeneral") && GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"].Rows.Contains(idEquipo))
                    {
                        oRowEquipoGrTemp = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"].Rows.Find(idEquipo);
                    }
                    // Repeats the column creation for the general table, so both tables get the
                    // same typed column. An unknown id has already been rewritten to 3 above, so
                    // case 3 and the default give the same result here.
                    if (oConfigTipoEq != null && !dtEquipamientoGeneral_Temp.Columns.Contains(oConfigTipoEq.NombreAtributo))
                    {
                        switch (oConfigTipoEq.IdObjTipoDato)
                        {

                            case 1:
                                dtEquipamientoGeneral_Temp.Columns.Add(oConfigTipoEq.NombreAtributo, typeof(int));
                                break;
                            case 2:
                                dtEquipamientoGeneral_Temp.Columns.Add(oConfigTipoEq.NombreAtributo, typeof(double));
                                break;
                            case 3:
                                dtEquipamientoGeneral_Temp.Columns.Add(oConfigTipoEq.NombreAtributo, typeof(string));
                                break;
                            case 4:
                                dtEquipamientoGeneral_Temp.Columns.Add(oConfigTipoEq.NombreAtributo, typeof(byte));
                                break;
                            case 5:
                                dtEquipamientoGeneral_Temp.Columns.Add(oConfigTipoEq.NombreAtributo, typeof(DateTime));
                                break;
                            default:
                                dtEquipamientoGeneral_Temp.Columns.Add(oConfigTipoEq.NombreAtributo, typeof(string));
                                break;

                        }
                    }
                    // Rows.Contains and Rows.Find look up by primary key, so the changes table
                    // must have its key set on the equipment id.
                    if (oCambios != null && oCambios.Rows.Contains(idEquipo))
                    {
                        oCambioRow = oCambios.Rows.Find(idEquipo);
                    }
                    // The equipment must already exist in the revision table. The steps that
                    // follow use this row with no null check.
                    oRowEquipo = GestorArchivos.ArchivoDatRevision.Ds.Tables["Equipamiento"].Rows.Find(idEquipo);


                    // Group 0 of _dictGroup is the non-revisable group.
                    GrupoEquipo oGrupoNoRevisables = _dictGroup[0];
                    #region Guardado

                    // Sync modification ids are generated for the revision and general rows before
                    // editing starts. The change row only gets BeginEdit.
                    Datos.Global.GenerarIDSincroModificacion(oRowEquipo, false);
                    oRowEquipo.BeginEdit();
                    if (oRowEquipoGrTemp != null)
                    {
                        Datos.Global.GenerarIDSincroModificacion(oRowEquipoGrTemp, false);
                        oRowEquipoGrTemp.BeginEdit();
                    }
                    if (oCambioRow != null) { oCambioRow.BeginEdit(); }

                    string id_sincro_grupo = "";
                    // A null configuration means pValor carries a group id. For example, "12"
                    // becomes 12 on the revision row and the change row, but it is not written to
                    // the general row.
                    if (oConfigTipoEq == null) //es el grupo
                    {
                        if (pValor == null)
                        {
                            pValor = "0";
                        }
                        oRowEquipo.SetField("IdObjGrupoEquipamiento", Convert.ToInt32(pValor));
                        if (oCambioRow != null) { oCambioRow.SetField<double>("IdObjGrupoEquipamiento", Convert.ToInt32(pValor)); }
                        Int32 idObjGE = Convert.ToInt32(pValor);
                        // Group 0 means no group, so the sync id lookup is skipped and
                        // id_sincro_grupo stays an empty string in the aux trail.
                        if (idObjGE != 0)
                        {
                            DataTable dtGE = oGrupoEquipamientoNE.GetDataTable();
                            if (dtGE != null && dtGE.Rows.Contains(idObjGE))
                            {
                                id_sincro_grupo = dtGE.Rows.Find(idObjGE).Field<string>("id_sincro");
                            }
                        }
                    }

                    List<AtributoEquipamiento> lstNoRevisables = oGrupoNoRevisables.ListNoRevisable;


                    if (oConfigTipoEq != null)
                    {
                        // The value is converted by the column's type id, and the same converted
                        // value is written to every row that was found.
                        switch (oConfigTipoEq.IdObjTipoDato)
                        {

                            // An empty string leaves the integer field unchanged. Non-numeric text
                            // makes Convert.ToInt32 throw, and the exception is rethrown to the
                            // caller.
                            case 1:
                                //si no esta vacio el txt que corresponde al atributo
                                if (pValor != string.Empty)
                                {
                                    oRowEquipo.SetField(oConfigTipoEq.NombreAtributo, Convert.ToInt32(pValor));
                                    if (oRowEquipoGrTemp != null) { oRowEquipoGrTemp.SetField(oConfigTipoEq.NombreAtributo, Convert.ToInt32(pValor)); }
                                    if (oCambioRow != null) { oCambioRow.SetField(oConfigTipoEq.NombreAtributo, Convert.ToInt32(pValor)); }

                                }
                                break;
                            case 2:

                                //si no esta vacio el txt que corresponde al atributo
                                if (pValor != string.Empty)
                                {
                                    oRowEquipo.SetField(oConfigTipoEq.NombreAtributo, Convert.ToDouble(pValor));
                                    if (oRowEquipoGrTemp != null) { oRowEquipoGrTemp.SetField(oConfigTipoEq.NombreAtributo, Convert.ToDouble(pValor)); }
                                    if (oCambioRow != null) { oCambioRow.SetField(oConfigTipoEq.NombreAtributo, Convert.ToDouble(pValor)); }
                                }

                                break;
                            case 3:
                                oRowEquipo.SetField(oConfigTipoEq.NombreAtributo, pValor);
                                if (oRowEquipoGrTemp != null) { oRowEquipoGrTemp.SetField(oConfigTipoEq.NombreAtributo, pValor); }
                                if (oCambioRow != null) { oCambioRow.SetField(oConfigTipoEq.NombreAtributo, pValor); }
                                break;
                            // Only the exact text "SI" stores 1. Any other value, including "si"
                            // or an empty string, stores 0.
                            case 4:
                                if (pValor == "SI")
                                {
                                    oRowEquipo.SetField(oConfigTipoEq.NombreAtributo, (byte)1);
                                    if (oRowEquipoGrTemp != null) { oRowEquipoGrTemp.SetField(oConfigTipoEq.NombreAtributo, (byte)1); }
                                    if (oCambioRow != null) { oCambioRow.SetField(oConfigTipoEq.NombreAtributo, (byte)1); }

                                }
                                else
                                {
                                    oRowEquipo.SetField(oConfigTipoEq.NombreAtributo, (byte)0);
                                    if (oRowEquipoGrTemp != null) { oRowEquipoGrTemp.SetField(oConfigTipoEq.NombreAtributo, (byte)0); }
                                    if (oCambioRow != null) { oCambioRow.SetField(oConfigTipoEq.NombreAtributo, (byte)0); }

                                }
                                break;
                            // Both "01/01/0001" and an empty string store DateTime.MinValue. Any
                            // other text is stored only if DateTime.TryParse accepts it, and
                            // unparseable text leaves the date fields as they were.
                            case 5:
                                if (pValor != null)
                                {
                                    if (pValor != null)
                                    {
                                        if (pValor == "01/01/0001")
                                        {
                                            oRowEquipo.SetField(oConfigTipoEq.NombreAtributo, DateTime.MinValue);
                                            if (oRowEquipoGrTemp != null) { oRowEquipoGrTemp.SetField(oConfigTipoEq.NombreAtributo, DateTime.MinValue); }
                                            if (oCambioRow != null) { oCambioRow.SetField(oConfigTipoEq.NombreAtributo, DateTime.MinValue); }

                                        }
                                        else
                                        {

                                            if (pValor == "")
                                            {
                                                oRowEquipo.SetField(oConfigTipoEq.NombreAtributo, DateTime.MinValue);
                                                if (oRowEquipoGrTemp != null) { oRowEquipoGrTemp.SetField(oConfigTipoEq.NombreAtributo, DateTime.MinValue); }
                                                if (oCambioRow != null) { oCambioRow.SetField(oConfigTipoEq.NombreAtributo, DateTime.MinValue); }
                                            }
                                            else
                                            {

                                                DateTime fecha = new DateTime();
                                                if (DateTime.TryParse(pValor, out fecha))
                                                {
                                                    oRowEquipo.SetField(oConfigTipoEq.NombreAtributo, pValor.ToDateTime());
                                                    if (oRowEquipoGrTemp != null) { oRowEquipoGrTemp.SetField(oConfigTipoEq.NombreAtributo, Convert.ToDateTime(pValor)); }
                                                    if (oCambioRow != null) { oCambioRow.SetField(oConfigTipoEq.NombreAtributo, pValor.ToDateTime()); }
                                                }



                                            }


                                        }


                                    }
                                    else
                                    {
                                        oRowEquipo.SetField(oConfigTipoEq.NombreAtributo, DateTime.MinValue);
                                        if (oRowEquipoGrTemp != null) { oRowEquipoGrTemp.SetField(oConfigTipoEq.NombreAtributo, DateTime.MinValue); }
                                        if (oCambioRow != null) { oCambioRow.SetField(oConfigTipoEq.NombreAtributo, DateTime.MinValue); }
                                    }
                                }
                                else
                                {
                                    oRowEquipo.SetField(oConfigTipoEq.NombreAtributo, DateTime.MinValue);
                                    if (oRowEquipoGrTemp != null) { oRowEquipoGrTemp.SetField(oConfigTipoEq.NombreAtributo, DateTime.MinValue); }
                                    if (oCambioRow != null) { oCambioRow.SetField(oConfigTipoEq.NombreAtributo, DateTime.MinValue); }
                                }
                                break;
                            // Reached only when the type id was already outside 1–5 before this
                            // call, because the column creation above rewrites unknown ids to 3
                            // when it adds the column.
                            default:
                                oRowEquipo.SetField(oConfigTipoEq.NombreAtributo, pValor);
                                if (oRowEquipoGrTemp != null) { oRowEquipoGrTemp.SetField(oConfigTipoEq.NombreAtributo, pValor); }
                                if (oCambioRow != null) { oCambioRow.SetField(oConfigTipoEq.NombreAtributo, pValor); }
                                break;
                        }

                    }
                    // When the table has an "aux" column, it records a pipe-separated trail:
                    // revision, attribute name, technician, current timestamp, and then a blank or
                    // the group's sync id. For example, revision 7, attribute "Marca" and
                    // technician 3 give "7|Marca|3|<now>| ". The trail goes only to the revision
                    // and change rows.
                    if (dtEquipamiento.Columns.Contains("aux"))
                    {
                        if (oConfigTipoEq != null)
                        {

                            oRowEquipo.SetField("aux", idRevision + "|" + oConfigTipoEq.NombreAtributo + "|" + DataProvider.IdObjTecnico + "|" + DateTime.Now.ToDateTimeString() + "| ");
                            if (oCambioRow != null) { oCambioRow.SetField<string>("aux", idRevision + "|" + oConfigTipoEq.NombreAtributo + "|" + DataProvider.IdObjTecnico + "|" + DateTime.Now.ToDateTimeString() + "| "); }

                        }
                        else
                        {
                            oRowEquipo.SetField("aux", idRevision + "|IdObjGrupoEquipamiento|" + DataProvider.IdObjTecnico + "|" + DateTime.Now.ToDateTimeString() + "|" + id_sincro_grupo);
                            if (oCambioRow != null) { oCambioRow.SetField<string>("aux", idRevision + "|IdObjGrupoEquipamiento|" + DataProvider.IdObjTecnico + "|" + DateTime.Now.ToDateTimeString() + "|" + id_sincro_grupo); }
                        }
                    }


                    // The edit is committed before the row is cached. The cached entry is removed
                    // first so that the Add does not meet an existing entry for the same
                    // equipment.
                    oRowEquipo.EndEdit();
                    Data.DataService.oDicEquipos.Remove(this.idEquipo);
                    Data.DataService.oDicEquipos.Add(this.idEquipo, oRowEquipo);
                    if (oRowEquipoGrTemp != null) { oRowEquipoGrTemp.EndEdit(); }
                    // The pending-changes file is rewritten only when a change row was actually
                    // edited.
                    if (oCambioRow != null) { oCambioRow.EndEdit(); GestorArchivos.GuardarArchivoCambiosRevisionPendientes(DataProvider.IdObjTecnico, oCambios); }
                    // Persistence runs after every EndEdit so that committed values are written.
                    // The revision start date is set, the row is marked edited, and the activity
                    // is registered before the general data is saved directly.
                    Global.GuardarCambiosLocales();
                    oEquipamientoNE.EstablecerFechaInicioRealRevision(idRevision);
                    _editado = true;
                    ControlActividad.RegistrarTrabajandoAutomatico(_activity, codigo_revision);
                    Global.GuardarCambiosLocalesGeneralDirecto();
                    #endregion


                }
                // True comes back both after a save and when pValor was null.
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// The group object is the id stored in _lstGroupID at that position, cast to a Java object
        /// for the Android list.
        /// </summary>
        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return (Java.Lang.Object)this._lstGroupID[groupPosition];
        }

        public override long GetGroupId(int groupPosition)
        {
            // The position itself serves as the id. Together with HasStableIds being true, this
            // assumes the group order never changes.
            return groupPosition;
        }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            // The inflater is created once and kept in li for later calls.
            if (this.li == null)
                this.li = (LayoutInflater)this._context.GetSystemService(Context.LayoutInflaterService);

            int key = this._lstGroupID[groupPosition];

            // The revision data source is checked for the current zone each time a group header is
            // drawn.
            if (oZona != null)
            {
                DataProvider.VerificarDataSourceRevision(oRevisionPlan, oZona.IdObjeto);
            }

            // Views are inflated only when there is no recycled view. A reused view keeps its
            // layout, visibility and click handler, so the handler below is attached only once per
            // inflated view.
            if (this.li != null && convertView == null)
            {
                // Group 0 is the characteristics header, 1 the group ("Conjunto") header with an
                // edit image, 2 the workshop header, and 3 the revision header.
                switch (groupPosition)
                {
                    case 0:
                        convertView = li.Inflate(Resource.Layout.ColapsableItemEquipoDetalle, null);
                        break;
                    case 1:
                        convertView = li.Inflate(Resource.Layout.ColapseExpandableItemDetalle, null);
                        // In corrective mode the whole group header is hidden and no edit handler
                        // is attached.
                        if (modo_correctivos)
                        {
                            convertView.Visibility = ViewStates.Gone;
                        }
                        if (!modo_correctivos)
                        {
                            ImageView image_edit = convertView.FindViewById<ImageView>(Resource.Id.img_editarAtributos);
                            if (image_edit != null)
                            {
                                image_edit.Click += delegate (object senderImagen, EventArgs eImagen)
                                {
                                    SincroTimer.Activado = false;

                                    // Opens a dialog whose spinner lists every equipment group
                                    // from DataProvider and lets the technician pick a new group
                                    // for this equipment.
                                    Dialog _dialog = new Dialog(_context, Resource.Style.Custom_Dialog);
                                    _dialog.SetContentView(Resource.Layout.modal_editar_item_revision);
                                    Button btnGuardar = _dialog.FindViewById<Button>(Resource.Id.oK_BTN);
                                    Button btnCancelar = _dialog.FindViewById<Button>(Resource.Id.nO_BTN);

                                    _dialog.SetTitle("Equipamiento - Conjunto");
                                    TextView oLblValor = _dialog.FindViewById<TextView>(Resource.Id.lbl_dialogatributo);
                                    Spinner oCmbValor = _dialog.FindViewById<Spinner>(Resource.Id.cmbValor);
                                    List<GrupoEquipamiento> ListaConjunto = this.oGrupoEquipamientoNE.GetAll("");

                                    var listgrupo = DataProvider.ListaGruposEquipamiento;
                                    Spinner s = oCmbValor;
                                    var simpleSpinnerAdapter = new ArrayAdapter<string>(_activity, Android.Resource.Layout.SimpleSpinnerItem);
                                    int posicionActual = 0;
                                    int actual = 0;
                                    // Each description is inserted at the running index, so
                                    // spinner order matches listgrupo and ElementAt(position)
                                    // below returns the same group. The preselected entry is the
                                    // one whose description equals the current value in the first
                                    // non-revisable item of group 1. Without a match, position 0
                                    // is used.
                                    foreach (var item in listgrupo)
                                    {
                                        simpleSpinnerAdapter.Insert(item.Descripcion.ToString(), actual);
                                        if (_dictGroup[1].ListNoRevisable[0].Valor.ToString() == item.Descripcion.ToString())
                                        {
                                            posicionActual = actual;
                                        }
                                        actual++;
                                    }
                                    simpleSpinnerAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleDropDownItem1Line);
                                    s.Adapter = simpleSpinnerAdapter;
                                    s.SetSelection(posicionActual);
                                    // The initial selection is remembered so that the ItemSelected
                                    // event raised when the spinner binds is ignored. Only a real
                                    // change saves.
                                    int posicionInicial = s.SelectedItemPosition;
                                    oLblValor.Text = "Conjunto: ";
                                    _dialog.FindViewById<TextView>(Resource.Id.lbl_atributo_nombre).Text = _dictGroup[1].ListNoRevisable[0].Descripcion;


                                    s.ItemSelected += (sender, e) =>
                                    {
                                        try
                                        {
                                            if (e.Position != posicionInicial)
                                            {
                                                // The chosen description is written into the cached
                                                // item, and the chosen group's id is passed on as the
                                                // group value, which GuardarAtributoNoRevisable
                                                // converts with Convert.ToInt32.
                                                _dictGroup[1].ListNoRevisable[0].Valor = e.Parent.GetItemAtPosition(e.Position).ToString();
                                                string pValor = listgrupo.ElementAt(e.Position).IdObjeto.ToString();
                                                ConfTipoEq oConfigTipoEq = null;
                                                GuardarAtributoNoRevisable(pValor, oConfigTipoEq);

                                                // After the save, the equipment cache is invalidated
                                                // and the dataset is rebuilt with configuration. The
                                                // result becomes the DataSource of the adapter
                                                // attached to oListView.
                                                List<Negocio.EquipPrimerNivelNE.EquipamientoFiltro> _LstFiltros = null;
                                                float puntaje = 0;
                                                AtributoEquipamientoNE oAtributoEquipamientoNE = new AtributoEquipamientoNE();
                                                GestorEquipamientos.InvalidarCacheEquipamiento();
                                                DataSet ds = GestorEquipamientos.GetEquipamientoDataSetConConfiguracion(DataProvider.ListaTipoEquipamiento, DataProvider.ListaGruposEquipamiento, oAtributoEquipamientoNE, _LstFiltros, out puntaje);
                                                (oListView.ExpandableListAdapter as DetalleRevisionEquipoListViewAdapter).DataSource = ds;


                                                // A child click on the current row is replayed while
                                                // EditandoRevisionEquipo is set and auto-selection
                                                // is off, which reloads the detail. Both values are
                                                // reset right after the replay.
                                                DataProvider.EditandoRevisionEquipo = oRow;

                                                ActividadDetalleRevisionEquipoListView.AutoSeleccionarCaracteristica = false;
                                                lgGrupoCaracteristica_ChildClick(oListView, new ExpandableListView.ChildClickEventArgs(oListView, null, 0, ((int)id), 0));
                                                DataProvider.EditandoRevisionEquipo = null;
                                                ActividadDetalleRevisionEquipoListView.CaracteristicaSeleccionadaPorDefecto = 0;
                                                _dialog.Dismiss();
                                                // The revision file is saved after the dialog
                                                // closes. If the save fails, a warning is shown and
                                                // both dialog buttons stop responding. Any exception
                                                // in this handler is swallowed.
                                                if (!GestorArchivos.GuardarArchivoDatRevision())
                                                {
                                                    Consola.MostrarMensaje("Hubo un problema al guardar los datos en el dispositivo. No sigua realizando la revision si sigue recibiendo este mensaje y reinicie la aplicación");
                                                    btnGuardar.Clickable = false;
                                                    btnCancelar.Clickable = false;
                                                }

                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    };

                                    // Cancel only closes the dialog. The group stays unchanged
                                    // because saving happens only on a spinner change.
                                    btnCancelar.Click += (sender, e) =>
                                    {
                                        try
                                        {
                                            _dialog.Dismiss();
                                        }
                                        catch (Exception ex)
                                        {
                                            Consola.MostrarError(ex.Message);
                                        }
                                    };

                                    _dialog.Show();
                                };
                            }
                        }

                        break;
                    case 2:
                        convertView = li.Inflate(Resource.Layout.ColapsableItemEquipoDetalle, null);
                        if (oConfig.tieneTaller == 0 || modo_correctivos)
                        {
                            convertView.Visibility = Android.Views.ViewStates.Gone;
                        }
                        break;
                    case 3:
                        convertView = li.Inflate(Resource.Layout.ColapseExpandableHeaderRevisionItemDetalle, null);
                        break;
                }
            }
            TextView txtAtributo = (TextView)convertView.FindViewById(Resource.Id.ChildAtributoRevision);
            TextView txtResultado = (TextView)convertView.FindViewById(Resource.Id.ChildReResultadoRevision);
            TextView txtObservaciones = (TextView)convertView.FindViewById(Resource.Id.ChildReObservacionRevision);
            // Result and observation labels exist only in some layouts, so each is hidden in
            // corrective mode only when it is found.
            if (txtResultado != null && modo_correctivos)
            {
                txtResultado.Visibility = Android.Views.ViewStates.Gone;
            }

            if (txtObservaciones != null && modo_correctivos)
            {
                txtObservaciones.Visibility = Android.Views.ViewStates.Gone;
            }

            TextView ischild = (TextView)convertView.FindViewById(Resource.Id.ChildItemRevision);
            // A view that has ChildAtributoRevision is treated as the revision header. Any other
            // view with ChildItemRevision gets a title by group position. If neither label is
            // found, the method returns null.
            if (txtAtributo != null || ischild != null)
            {
                if (txtAtributo == null)
                {
                    TextView ChildItemRevision = (TextView)convertView.FindViewById(Resource.Id.ChildItemRevision);
                    switch (groupPosition)
                    {

                        case 0:
                            // The characteristics title shows the equipment type description when
                            // a type is loaded.
                            if (oTipoEquipamiento != null)
                                ChildItemRevision.Text = "      Caracteristicas (" + oTipoEquipamiento.Descripcion + ")";
                            else
                                ChildItemRevision.Text = "      Caracteristicas";
                            break;
                        case 1:
                            ChildItemRevision.Text = "      Conjunto";
                            break;
                        case 2:
                            ChildItemRevision.Text = "      Taller";
                            break;
                    }
                }
                else
                {
                    ischild = (TextView)convertView.FindViewById(Resource.Id.ChildItemRevision);
                    // The revision header title depends on the mode, and its result column always
                    // reads "Resultado".
                    if (!modo_correctivos)
                    {
                        ischild.Text = "      Atributos a revisar";
                    }
                    else
                    {
                        ischild.Text = "      Anomalias encontradas en el equipamiento";
                    }
                    txtAtributo = (TextView)convertView.FindViewById(Resource.Id.ChildAtributoRevision);
                    txtAtributo.Text = "Resultado";
                }
                return convertView;
            }
            return null;

        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            // Every child row can be selected in every group.
            return true;
        }

        public override int GroupCount
        {
            get
            {
                // The group count follows _dictGroup, so its entries must line up with the
                // positions used in GetGroupView.
                return _dictGroup.Count;
            }
        }

        public override bool HasStableIds
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Scrolls to and checks the currently selected revisable attribute. Failures in the outer
        /// part are swallowed, and scroll failures are logged and reported to Crashlytics.
        /// </summary>
        public void SeleccionarAtributoRevision()
        {
            try
            {
                //Obtener el ID del atributo revisable seleccionado
                int idAtributoSeleccionado = GetIdAtributoRevisionSeleccionado();

                // An id of 0 means no attribute is selected, so nothing moves.
                if (idAtributoSeleccionado != 0)
                {
                    //Obtenemos la posición del identificador del atributo revisable en el grupo de atributos revisables
                    int postionGrupoAt = GetPostionIdATributoRevisable(idAtributoSeleccionado);

                    // The position is -1 only when the lookup threw. An id that is not found gives
                    // the list count, which is one past the last index.
                    if (postionGrupoAt != -1)
                    {

                        oListView.SetSelectedGroup(2);
                        oListView.SetSelectedChild(2, postionGrupoAt, true);
                        try
                        {

                            //Obtenemos la posición en la lista total teniendo en cuenta los grupos y los atributos revisables.
                            int postionTotal = oListView.Count - _dictGroup[3].ListRevisable.Count + postionGrupoAt;
                            oListView.SmoothScrollToPosition(postionTotal);

                            SetCheckedPositionInternal(postionTotal);
                        }
                        catch (Exception e)
                        {
                            Consola.WriteLine(e.Message);
                            CrossFirebaseCrashlytics.Current.RecordException(e);
                        }

                    }

                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Converts the position with GetFlatListPosition and marks that row checked. Errors are
        /// ignored.
        /// </summary>
        public void SetCheckedPositionInternal(long position)
        {
            try
            {
                var flatlvPosition = oListView.GetFlatListPosition(position);
                oListView.SetItemChecked(flatlvPosition, true);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Counts the items before the first one whose IdObjeto matches. With items [4, 9, 5] and
        /// id 9 the result is 1, and with id 8 it is 3.
        /// </summary>
        public int GetPostionIdATributoRevisable(int pIdAtributoRevisable)
        {
            try
            {
                int resultado = 0;
                foreach (AtributoRevision oAtributoAux in _dictGroup[3].ListRevisable)
                {
                    if (oAtributoAux.IdObjeto == pIdAtributoRevisable)
                    {
                        break;
                    }
                    resultado++;
                }
                return resultado;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        #region Valores predefinidos
        /// <summary>
        /// Checks the cache under the attribute id joined with the value, so 12 and "A" give "12A".
        /// On a miss, it queries with single quotes doubled for the filter expression and returns
        /// the first match, or null if none. This method only reads the cache and does not add the
        /// queried result to it.
        /// </summary>
        private ValorPredefinidoAtrib getValoresAtributoRevisionValor(int idAtributoRevision, string pValor)
        {
            ValorPredefinidoAtrib result = null;
            String nombreValor = idAtributoRevision.ToString() + pValor.ToString();
            if (oDicValoresPredefinidos.ContainsKey(nombreValor))
            {
                result = oDicValoresPredefinidos[nombreValor];
            }
            else
            {
                string filtro = pValor.Replace("'", "''");
                List<ValorPredefinidoAtrib> lstValores = oValorPredefinidoAtribNE.GetAll("Valor='" + filtro + "' AND IdObjAtributoRevision=" + idAtributoRevision);
                if (lstValores.Count > 0)
                {
                    result = lstValores[0];
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the cached list for the attribute, or the query result on a miss. The initial
        /// empty list is always replaced, so what comes back is the cache entry or the query
        /// result.
        /// </summary>
        private List<ValorPredefinidoAtrib> getValoresAtributoRevision(int idAtributoRevision)
        {
            List<ValorPredefinidoAtrib> result = new List<ValorPredefinidoAtrib>();
            if (oDicListValoresPredefinidos.ContainsKey(idAtributoRevision))
            {
                result = oDicListValoresPredefinidos[idAtributoRevision];
            }
            else
            {
                result = oValorPredefinidoAtribNE.GetAll("IdObjAtributoRevision = " + idAtributoRevision);
            }
            return result;
        }
        /// <summary>
        /// Returns the cached default value or the first row flagged Defecto=True. Null means the
        /// attribute has no default, and a queried result is not cached here.
        /// </summary>
        private ValorPredefinidoAtrib getValorDefectoAtributoRevision(int idAtributoRevision)
        {
            ValorPredefinidoAtrib result = null;
            if (oDicValoresPredefinidosDefecto.ContainsKey(idAtributoRevision))
            {
                result = oDicValoresPredefinidosDefecto[idAtributoRevision];
            }
            else
            {
                List<ValorPredefinidoAtrib> lstValores = oValorPredefinidoAtribNE.GetAll("Defecto=True And IdObjAtributoRevision=" + idAtributoRevision);
                if (lstValores.Count > 0)
                {
                    result = lstValores[0];
                }
            }
            return result;
        }
        /// <summary>
        /// Returns 1 or 0 as the conformity of a chosen value.
        /// </summary>
        public byte getConformeValorRevisionAtributoPredefinido(String pValor, AtributoRevision pAtributo)
        {
            byte conforme;
            try
            {
                // Attributes with TipoValores 1 are always conforming. For the others, a
                // predefined value decides through its Conforme flag, and a value with no
                // predefined match counts as conforming.
                if (pAtributo.TipoValores != 1)
                {

                    ValorPredefinidoAtrib valorpredef = null;
                    valorpredef = getValoresAtributoRevisionValor(pAtributo.IdObjeto, pValor);

                    if (valorpredef != null)
                    {

                        if (Convert.ToBoolean(valorpredef.Conforme))
                        {
                            conforme = 1;
                        }
                        else
                        {
                            conforme = 0;

                        }
                    }
                    else
                    {
                        conforme = 1;
                    }
                }
                else
                {
                    conforme = 1;
                }
                return conforme;
            }
            catch (Exception e)
            {
                // Exceptions, such as a null attribute or a Conforme that Convert.ToBoolean cannot
                // read, go back to the caller.
                throw e;
            }
        }

        /// <summary>
        /// Fills a dialog spinner with predefined values and saves the revision attribute when the
        /// user picks a different one.
        /// </summary>
        private void CargarComboDialogValoresPredefinidos(Android.Widget.Spinner pCombo, List<ValorPredefinidoAtrib> pListaValores, TextView txtValor, Dialog dialog)
        {
            try
            {
                Spinner spinner = pCombo;
                ArrayAdapter simpleSpinnerAdapter = new ArrayAdapter<string>(_activity, Android.Resource.Layout.SimpleSpinnerItem);
                string valorSeleccionado = txtValor.Text;
                int actual = 0;
                int posicionActual = 0;
                // A null list leaves the spinner empty. The preselected entry is the one matching
                // the text currently shown in txtValor, otherwise position 0.
                if (pListaValores != null)
                {
                    foreach (var item in pListaValores)
                    {
                        simpleSpinnerAdapter.Insert(item.Valor.ToString(), actual);
                        if (valorSeleccionado == item.Valor.ToString())
                        {
                            posicionActual = actual;
                        }
                        actual++;
                    }
                }
                ImageView imgUnidad = ((View)txtValor.Parent).FindViewById<ImageView>(Resource.Id.dialogoImagenUnidad);
                simpleSpinnerAdapter.SetDropDownViewResource(Resource.Layout.spinner_desplegable_tipo_equipamiento);
                spinner.Adapter = simpleSpinnerAdapter;
                spinner.SetSelection(posicionActual);
                // The initial position is stored so that the selection event raised at binding
                // time does not trigger a save.
                int posicionInicial = spinner.SelectedItemPosition;
                spinner.ItemSelected += (sender, e) =>
                {
                    try
                    {
                        if (e.Position != posicionInicial)
                        {
                            // GuardarAtributoRevision receives the adapter's current
                            // idAtributoRevision and idResultadoRevision. Only when it returns
                            // true are local changes saved and both dialog buttons made
                            // unclickable. Exceptions in this handler are swallowed.
                            if (GuardarAtributoRevision(pListaValores, dialog, idAtributoRevision, idResultadoRevision, txtValor))
                            {
                                if (!Global.GuardarCambiosLocales())
                                {
                                    Consola.MostrarMensaje("Hubo un problema al guardar los datos en el dispositivo. No sigua realizando la revision si sigue recibiendo este mensaje y reinicie la aplicación");
                                }
                                ((Button)dialog.FindViewById(Resource.Id.oK_BTN)).Clickable = false;
                                ((Button)dialog.FindViewById(Resource.Id.nO_BTN)).Clickable = false;

                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                };
            }
            catch (Exception ex)
            {
                // Setup errors are shown with the failing method name and the exception source.
                Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source);
            }
        }
        #endregion
    }
}
