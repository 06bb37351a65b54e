/*
 * Builds the child rows of a four-group expandable list about one piece of equipment. Group 0
 * shows equipment attributes three to a row. Group 1 shows a spinner for choosing the equipment's
 * set. Group 2 shows pickup status with a button, and group 3 shows one revision attribute's
 * result with its icons. Each row is inflated and bound only once, then cached in _dictView under
 * a group/child key, and later calls return that cached view untouched. modo_correctivos switches
 * the values from stored revision results to corrective-action values and hides the editing parts.
 * Bound views are registered by attribute or result id in shared dictionaries, and click handlers
 * pass them to _actividadActual's editors.
 */
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Datos;

using System.Data;

using Entidades;
using Negocio;
using FlatUI;
using Android.App;
using Android.Graphics;
using Android.Content;
using Android.Content.Res;
using AtributoEquipamiento = Entidades.ConfTipoEq;
using EquipamientoBase = Entidades.Equipamiento;

namespace aaaaaaaaaaaaaa {
    internal partial class DetalleRevisionEquipoListViewAdapter : BaseExpandableListAdapter {
    /// <summary>
    /// Android calls this for each child it shows. The convertView it passes in is only the
    /// fallback return value: a position not yet in _dictView always gets a freshly inflated
    /// layout, and a cached position gets its stored view.
    /// </summary>
    public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent) {
        try {
            // This stays true on every path that builds a view, so all editor and dialog handlers
            // below are attached when a position is first built.
            bool useEditor = true;

            // The parent must be an ExpandableListView. Any other type makes this cast throw, and
            // the outer catch then returns the incoming convertView.
            this.oListView = (ExpandableListView)parent;
            // The position is first mapped to a group id through _lstGroupID, and that id selects
            // the group in _dictGroup. A bad position or a missing id throws into the outer catch
            // before anything is cached.
            GrupoEquipo oGrupo = _dictGroup[_lstGroupID[groupPosition]];
            // For every group past 2, ListRevisable is indexed before any inflation. A child
            // position beyond its end therefore ends the call in the outer catch, with nothing
            // added to _dictView.
            if (groupPosition > 2) {
                AtributoRevision oAtributoRevision = oGrupo.ListRevisable[childPosition];
            }
            // The letters keep keys apart that plain concatenation would merge. For example, group
            // 1 child 23 gives "g1c23" and group 12 child 3 gives "g12c3".
            var dictKey = "g" + groupPosition + "c" + childPosition;

            // The inflater is fetched from the context on the first call and reused on every later
            // one.
            if (this.li == null) {
                this.li = (LayoutInflater)_context.GetSystemService(Context.LayoutInflaterService);
            }
            // Once a key is added below, every later call for that position takes the cached
            // branch at the end. All binding and event wiring in this block therefore runs once
            // per position.
            if (!_dictView.ContainsKey(dictKey)) {
                // Layout by group: 0 gets the general-data row, 3 the revision row, and 1 the set
                // row. Group 2, and any group above 3, gets the pickup row, but only groups 1 and
                // 2 are bound further on that branch.
                if (groupPosition == 0) {
                    convertView = li.Inflate(Resource.Layout.DetalleRevisionEquipoDatosGeneralesItem, null);
                }
                else if (groupPosition == 3) {
                    convertView = li.Inflate(Resource.Layout.DetalleRevisionEquipoRevisionItem, null);
                }
                else if (groupPosition == 1) {
                    convertView = li.Inflate(Resource.Layout.DetalleRevisionEquipoConjuntoItem, null);
                }
                else {
                    convertView = li.Inflate(Resource.Layout.DetalleRevisionEquipoRecogidaItem, null);
                }
                // The view is cached before it is bound. If binding throws, the partly bound view
                // stays in _dictView and is what later calls for this position return.
                _dictView.Add(dictKey, convertView);
                // Each row shows three consecutive entries of ListNoRevisable: child c takes
                // indices 3c, 3c+1 and 3c+2. For example, with 7 entries, child 2 fills slot 1
                // from index 6 and leaves slots 2 and 3 null.
                if (groupPosition == 0) {
                    AtributoEquipamiento oCampo1 = null;
                    AtributoEquipamiento oCampo2 = null;
                    AtributoEquipamiento oCampo3 = null;

                    if ((childPosition * 3) < oGrupo.ListNoRevisable.Count) {
                        oCampo1 = oGrupo.ListNoRevisable[childPosition * 3];
                    }
                    if (childPosition * 3 + 1 < oGrupo.ListNoRevisable.Count) {
                        oCampo2 = oGrupo.ListNoRevisable[childPosition * 3 + 1];
                    }
                    if (childPosition * 3 + 2 < oGrupo.ListNoRevisable.Count) {
                        oCampo3 = oGrupo.ListNoRevisable[childPosition * 3 + 2];
                    }

                    // Slot n of the layout is made of tvValorCampoN, tvDescCampoN and editImgN.
                    // The same n pairs with oCampoN in every step below.
                    TextView txtValorCampo1 = (TextView)convertView.FindViewById(Resource.Id.tvValorCampo1);
                    TextView txtValorCampo2 = (TextView)convertView.FindViewById(Resource.Id.tvValorCampo2);
                    TextView txtValorCampo3 = (TextView)convertView.FindViewById(Resource.Id.tvValorCampo3);

                    TextView txtDescCampo1 = (TextView)convertView.FindViewById(Resource.Id.tvDescCampo1);
                    TextView txtDescCampo2 = (TextView)convertView.FindViewById(Resource.Id.tvDescCampo2);
                    TextView txtDescCampo3 = (TextView)convertView.FindViewById(Resource.Id.tvDescCampo3);


                    ImageView imgEditar1 = (ImageView)convertView.FindViewById(Resource.Id.editImg1);
                    ImageView imgEditar2 = (ImageView)convertView.FindViewById(Resource.Id.editImg2);
                    ImageView imgEditar3 = (ImageView)convertView.FindViewById(Resource.Id.editImg3);
                    // The value TextView of each shown attribute is registered under the
                    // attribute's IdObjeto. The old entry is removed first because Dictionary.Add
                    // throws on an existing key, so the most recently built view wins. Any
                    // exception in this block is swallowed, so the slots are still filled.
                    try {
                        if (oCampo1 != null) {
                            if (oDicTextViewEditoresCaracteristicas.ContainsKey(oCampo1.IdObjeto)) {
                                oDicTextViewEditoresCaracteristicas.Remove(oCampo1.IdObjeto);
                            }
                            oDicTextViewEditoresCaracteristicas.Add(oCampo1.IdObjeto, txtValorCampo1);
                        }
                        if (oCampo2 != null) {
                            if (oDicTextViewEditoresCaracteristicas.ContainsKey(oCampo2.IdObjeto)) {
                                oDicTextViewEditoresCaracteristicas.Remove(oCampo2.IdObjeto);
                            }
                            oDicTextViewEditoresCaracteristicas.Add(oCampo2.IdObjeto, txtValorCampo2);
                        }
                        if (oCampo3 != null) {
                            if (oDicTextViewEditoresCaracteristicas.ContainsKey(oCampo3.IdObjeto)) {
                                oDicTextViewEditoresCaracteristicas.Remove(oCampo3.IdObjeto);
                            }
                            oDicTextViewEditoresCaracteristicas.Add(oCampo3.IdObjeto, txtValorCampo3);
                        }
                    }
                    catch (System.Exception) {

                    }

                    // An empty slot is made Invisible rather than Gone so it keeps its space and
                    // the filled columns stay in place. Its parent container and edit icon are
                    // hidden with it.
                    if (oCampo1 == null) {
                        txtDescCampo1.Visibility = ViewStates.Invisible;
                        txtValorCampo1.Visibility = ViewStates.Invisible;
                        ((View)txtDescCampo1.Parent).Visibility = ViewStates.Invisible;
                        imgEditar1.Visibility = ViewStates.Invisible;
                    }
                    else {
                        // In corrective mode only the edit icon is hidden. The label and the value
                        // are still filled below.
                        if (modo_correctivos) {
                            imgEditar1.Visibility = ViewStates.Invisible;
                        }
                        // A non-empty Alias is shown as the label; otherwise the attribute's
                        // NombreAtributo is shown.
                        if (oCampo1.Alias != null & oCampo1.Alias != "") {
                            txtDescCampo1.Text = oCampo1.Alias;
                        }
                        else {
                            txtDescCampo1.Text = oCampo1.NombreAtributo;
                        }
                        // In normal mode the value comes from the equipment object through
                        // GetValor by attribute name. In corrective mode it comes from the group's
                        // EquipamientoDataRow instead.
                        Object oValor = null;

                        if (modo_correctivos == false) {
                            oValor = oGrupo.Equipamiento.GetValor(oCampo1.NombreAtributo);
                            if (oValor != null) {
                                // Values of data type 4 are shown as Si or No. "1" gives Si, while
                                // "0" and any other text such as "2" give No.
                                if (oCampo1.IdObjTipoDato == 4) {
                                    if (oValor.ToString() == "0") {
                                        oValor = "No";
                                    }
                                    else if (oValor.ToString() == "1") {
                                        oValor = "Si";
                                    }
                                    else {
                                        oValor = "No";
                                    }
                                }

                                // For data type 5, a value made only of whitespace is shown empty.
                                // Any other value keeps its spaces, because the trim only feeds
                                // this test.
                                if (oValor.ToString().Trim() == "" && oCampo1.IdObjTipoDato == 5) {
                                    oValor = "";
                                }
                            }
                        }
                        else {
                            // The row is read only if it exists, has a column of that name and
                            // holds no DBNull. Otherwise oValor stays null and the slot shows
                            // empty text.
                            if (oGrupo.EquipamientoDataRow != null && oGrupo.EquipamientoDataRow.Table.Columns.Contains(oCampo1.NombreAtributo) && oGrupo.EquipamientoDataRow[oCampo1.NombreAtributo] != System.DBNull.Value) {
                                oValor = oGrupo.EquipamientoDataRow[oCampo1.NombreAtributo];
                            }
                        }

                        if (oValor != null) {
                            txtValorCampo1.Text = oValor.ToString();
                        }
                        else {
                            txtValorCampo1.Text = "";
                        }
                        // The text an unset DateTime value gives in day/month/year form is shown
                        // as blank, not as a date.
                        if (txtValorCampo1.Text == "01/01/0001") {
                            txtValorCampo1.Text = "";
                        }

                        if (useEditor) {

                            // The icon's Tag carries the attribute so the handlers can read it
                            // back from sender. The shared highlight handler is removed before it
                            // is added, so it is never attached twice to this icon.
                            imgEditar1.Tag = oCampo1;
                            imgEditar1.Touch -= Global.TouchIconHighLight;
                            imgEditar1.Touch += Global.TouchIconHighLight;

                            // The handler reads the attribute from the icon's Tag and records this
                            // slot's value TextView under the attribute id, creating the inner
                            // dictionary on the first click. It then opens the characteristic
                            // editor at position 0. An id of -1 skips only the recording; the
                            // editor still opens.
                            imgEditar1.Click += delegate (object sender, EventArgs e) {
                                if (_actividadActual != null) {
                                    View itemParent = (View)sender;
                                Int32 intPosicion = 0;
                                if (itemParent != null) {
                                    AtributoEquipamiento oAtributo = (AtributoEquipamiento)itemParent.Tag;
                                    if (oAtributo.IdObjeto != -1) {
                                        if (!oDicTextViewValorEndidoRapido.ContainsKey(oAtributo.IdObjeto)) {
                                            Dictionary<int, Object> oDic = new Dictionary<int, Object>();
                                            oDicTextViewValorEndidoRapido.Add(oAtributo.IdObjeto, oDic);
                                        }
                                        // intPosicion is always 0: a later click on the same
                                        // attribute replaces the field kept under it.
                                        oDicTextViewValorEndidoRapido[oAtributo.IdObjeto][intPosicion] = txtValorCampo1;
                                    }
                                }

                                _actividadActual.inicializarEditorCaracteristicaEquipamiento(oCampo1, _actividadActual, intPosicion, oGrupo.Equipamiento);

                                }
                            };

                            // The history dialog opens only when the id is not -1, the equipment
                            // resolves a name for that id, and the slot currently shows non-empty
                            // text. Label and value are read from the views at click time, not at
                            // bind time.
                            imgEditar1.LongClick += (sender, e) => {
                                if (_actividadActual != null) {

                                    View itemParent = (View)sender;
                                    Int32 intPosicion = 0;
                                    if (itemParent != null) {
                                        AtributoEquipamiento oAtributo = (AtributoEquipamiento)itemParent.Tag;
                                        if (oAtributo.IdObjeto != -1) {
                                            string strNombreAtributo = oGrupo.Equipamiento.GetAttrNameByIdAtributo(oAtributo.IdObjeto);
                                            if (strNombreAtributo != null) {
                                                if (txtValorCampo1.Text != null && txtValorCampo1.Text != "") {
                                                    EquipamientoNE.ShowDialogHistoricoAtributoEquipamiento(txtDescCampo1.Text, txtValorCampo1.Text, strNombreAtributo, _actividadActual._oBaseDatosInstituto.GetIdObjInstituto(), "", "", _actividadActual, _actividadActual._oBaseDatos, 2, oGrupo.Equipamiento, oAtributo);
                                                }
                                            }
                                        }
                                    }
                                }
                            };
                        }
                    }

                    // The middle slot follows the same rules as the first, using index 3c+1. Its
                    // handlers capture txtValorCampo2, so edits and history refer to this column
                    // only.
                    if (oCampo2 == null) {
                        txtDescCampo2.Visibility = ViewStates.Invisible;
                        txtValorCampo2.Visibility = ViewStates.Invisible;
                        ((View)txtDescCampo2.Parent).Visibility = ViewStates.Invisible;
                        imgEditar2.Visibility = ViewStates.Invisible;
                    }
                    else {
                        if (modo_correctivos) {
                            imgEditar2.Visibility = ViewStates.Invisible;
                        }
                        if (oCampo2.Alias != null & oCampo2.Alias != "") {
                            txtDescCampo2.Text = oCampo2.Alias;
                        }
                        else {
                            txtDescCampo2.Text = oCampo2.NombreAtributo;
                        }
                        Object oValor = null;

                        if (modo_correctivos == false) {
                            // Each slot reads its own attribute name, so one equipment object
                            // feeds all three columns of the row.
                            oValor = oGrupo.Equipamiento.GetValor(oCampo2.NombreAtributo);


                            if (oValor != null) {
                                if (oCampo2.IdObjTipoDato == 4) {
                                    if (oValor.ToString() == "0") {
                                        oValor = "No";
                                    }
                                    else if (oValor.ToString() == "1") {
                                        oValor = "Si";
                                    }
                                    else {
                                        oValor = "No";
                                    }
                                }

                                if (oValor.ToString().Trim() == "" && oCampo2.IdObjTipoDato == 5) {
                                    oValor = "";
                                }
                            }
                        }
                        else {
                            // In corrective mode the value again comes only from an existing,
                            // non-DBNull column of the row.
                            if (oGrupo.EquipamientoDataRow != null && oGrupo.EquipamientoDataRow.Table.Columns.Contains(oCampo2.NombreAtributo) && oGrupo.EquipamientoDataRow[oCampo2.NombreAtributo] != System.DBNull.Value) {
                                oValor = oGrupo.EquipamientoDataRow[oCampo2.NombreAtributo];
                            }
                        }

                        if (oValor != null) {
                            txtValorCampo2.Text = oValor.ToString();
                        }
                        else {
                            txtValorCampo2.Text = "";
                        }

                        // The unset-date text is blanked here as in the first slot.
                        if (txtValorCampo2.Text == "01/01/0001") {
                            txtValorCampo2.Text = "";
                        }

                        if (useEditor) {
                            // oCampo2 is both captured by the closures and stored in the Tag, so
                            // at click time they are the same attribute object.
                            imgEditar2.Tag = oCampo2;
                            imgEditar2.Touch -= Global.TouchIconHighLight;
                            imgEditar2.Touch += Global.TouchIconHighLight;

                            imgEditar2.Click += delegate (object sender, EventArgs e) { 
                                if (_actividadActual != null) {
                                View itemParent = (View)sender;
                                Int32 intPosicion = 0;
                                if (itemParent != null) {
                                    AtributoEquipamiento oAtributo = (AtributoEquipamiento)itemParent.Tag;
                                    if (oAtributo.IdObjeto != -1) {
                                        if (!oDicTextViewValorEndidoRapido.ContainsKey(oAtributo.IdObjeto)) {
                                            Dictionary<int, Object> oDic = new Dictionary<int, Object>();
                                            oDicTextViewValorEndidoRapido.Add(oAtributo.IdObjeto, oDic);
                                        }
                                        oDicTextViewValorEndidoRapido[oAtributo.IdObjeto][intPosicion] = txtValorCampo2;
                                    }

                                }
                                _actividadActual.inicializarEditorCaracteristicaEquipamiento(oCampo2, _actividadActual, intPosicion, oGrupo.Equipamiento);
                                }
                            };

                            imgEditar2.LongClick += (sender, e) => {
                                if (_actividadActual != null) {

                                    View itemParent = (View)sender;
                                    Int32 intPosicion = 0;
                                    if (itemParent != null) {
                                        AtributoEquipamiento oAtributo = (AtributoEquipamiento)itemParent.Tag;
                                        if (oAtributo.IdObjeto != -1) {
                                            string strNombreAtributo = oGrupo.Equipamiento.GetAttrNameByIdAtributo(oAtributo.IdObjeto);
                                            if (strNombreAtributo != null) {
                                                if (txtValorCampo2.Text != null && txtValorCampo2.Text != "") {
                                                    EquipamientoNE.ShowDialogHistoricoAtributoEquipamiento(txtDescCampo2.Text, txtValorCampo2.Text, strNombreAtributo, _actividadActual._oBaseDatosInstituto.GetIdObjInstituto(), "", "", _actividadActual, _actividadActual._oBaseDatos, 2, oGrupo.Equipamiento, oAtributo);
                                                }
                                            }
                                        }
                                    }
                                }
                            };
                        }
                    }

                    // The last slot uses index 3c+2. For example, with 8 entries, child 2 shows
                    // indices 6 and 7 in slots 1 and 2 and hides this slot, because index 8 is out
                    // of range.
                    if (oCampo3 == null) {
                        txtDescCampo3.Visibility = ViewStates.Invisible;
                        txtValorCampo3.Visibility = ViewStates.Invisible;
                        ((View)txtDescCampo3.Parent).Visibility = ViewStates.Invisible;
                        imgEditar3.Visibility = ViewStates.Invisible;
                    }
                    else {
                        if (modo_correctivos) {
                            imgEditar3.Visibility = ViewStates.Invisible;
                        }
                        if (oCampo3.Alias != null & oCampo3.Alias != "") {
                            txtDescCampo3.Text = oCampo3.Alias;
                        }
                        else {
                            txtDescCampo3.Text = oCampo3.NombreAtributo;
                        }
                        Object oValor = null;
                        if (modo_correctivos == false) {
                            // The conversions to Si/No and to empty text follow the same data-type
                            // rules as the other two slots.
                            oValor = oGrupo.Equipamiento.GetValor(oCampo3.NombreAtributo);
                            if (oValor != null) {
                                if (oCampo3.IdObjTipoDato == 4) {
                                    if (oValor.ToString() == "0") {
                                        oValor = "No";
                                    }
                                    else if (oValor.ToString() == "1") {
                                        oValor = "Si";
                                    }
                                    else {
                                        oValor = "No";
                                    }
                                }

                                if (oValor.ToString().Trim() == "" && oCampo3.IdObjTipoDato == 5) {
                                    oValor = "";
                                }
                            }
                        }
                        else {
                            if (oGrupo.EquipamientoDataRow != null && oGrupo.EquipamientoDataRow.Table.Columns.Contains(oCampo3.NombreAtributo) && oGrupo.EquipamientoDataRow[oCampo3.NombreAtributo] != System.DBNull.Value) {
                                oValor = oGrupo.EquipamientoDataRow[oCampo3.NombreAtributo];
                            }
                        }
                        if (oValor != null) {
                            txtValorCampo3.Text = oValor.ToString();
                        }
                        else {
                            txtValorCampo3.Text = "";
                        }

                        if (txtValorCampo3.Text == "01/01/0001") {
                            txtValorCampo3.Text = "";
                        }
                        if (useEditor) {
                            // The third icon carries oCampo3 in its Tag and writes back to
                            // txtValorCampo3 when it is clicked.
                            imgEditar3.Tag = oCampo3;
                            imgEditar3.Touch -= Global.TouchIconHighLight;
                            imgEditar3.Touch += Global.TouchIconHighLight;

                            imgEditar3.Click += delegate (object sender, EventArgs e) { 
                                if (_actividadActual != null) {

                                View itemParent = (View)sender;
                                Int32 intPosicion = 0;
                                if (itemParent != null) {
                                    AtributoEquipamiento oAtributo = (AtributoEquipamiento)itemParent.Tag;
                                    if (oAtributo.IdObjeto != -1) {
                                        if (!oDicTextViewValorEndidoRapido.ContainsKey(oAtributo.IdObjeto)) {
                                            Dictionary<int, Object> oDic = new Dictionary<int, Object>();
                                            oDicTextViewValorEndidoRapido.Add(oAtributo.IdObjeto, oDic);
                                        }
                                        oDicTextViewValorEndidoRapido[oAtributo.IdObjeto][intPosicion] = txtValorCampo3;
                                    }

                                }

                                _actividadActual.inicializarEditorCaracteristicaEquipamiento(oCampo3, _actividadActual, intPosicion, oGrupo.Equipamiento);

                                }

                            };

                            imgEditar3.LongClick += (sender, e) => {
                                if (_actividadActual != null) {

                                    View itemParent = (View)sender;
                                    Int32 intPosicion = 0;
                                    if (itemParent != null) {
                                        AtributoEquipamiento oAtributo = (AtributoEquipamiento)itemParent.Tag;
                                        if (oAtributo.IdObjeto != -1) {
                                            string strNombreAtributo = oGrupo.Equipamiento.GetAttrNameByIdAtributo(oAtributo.IdObjeto);
                                            if (strNombreAtributo != null) {
                                                if (txtValorCampo3.Text != null && txtValorCampo3.Text != "") {
                                                    EquipamientoNE.ShowDialogHistoricoAtributoEquipamiento(txtDescCampo3.Text, txtValorCampo3.Text, strNombreAtributo, _actividadActual._oBaseDatosInstituto.GetIdObjInstituto(), "", "", _actividadActual, _actividadActual._oBaseDatos, 2, oGrupo.Equipamiento, oAtributo);
                                                }
                                            }
                                        }
                                    }
                                }
                            };
                        }
                    }
                }
                else if (groupPosition == 3) {
                    // Each child of this group is one revisable attribute, taken from
                    // ListRevisable at the child position.
                    AtributoRevision oAtributoRevision = oGrupo.ListRevisable[childPosition];
                    // In multi-selection mode a check is created and put first in the floating
                    // button container, tagged with the attribute id.
                    if (seleccion_multiple) {
                        CheckedTextView chkTextCheckRevision = CrearCheck(100);
                        chkTextCheckRevision.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent, 1);
                        chkTextCheckRevision.Tag = oAtributoRevision.IdObjeto;
                        ((LinearLayout)convertView.FindViewById(Resource.Id.linearLayoutFloatingButtonContainer)).AddView(chkTextCheckRevision, 0);
                        if (chkTextCheckRevision != null)
                        {
                            try {
                                // SetCheckEvent is raised with the new check and a
                                // ListadoEventArgs carrying the attribute id. Nothing happens
                                // without subscribers, and exceptions from subscribers are
                                // swallowed.
                                ListadoEventArgs Lea = new ListadoEventArgs(oAtributoRevision.IdObjeto);
                                if (SetCheckEvent != null) {
                                    SetCheckEvent(chkTextCheckRevision, Lea);
                                }
                            }
                            catch (System.Exception) {

                            }
                        }
                    }


                    // The anomaly count is read from EquipamientoNE for this equipment and
                    // revision only in normal mode. In corrective mode it stays 0. It later
                    // decides between a red warning and a green mark for a non-conforming result.
                    int intCantAnomalias = 0;
                    if (!modo_correctivos) {

                        intCantAnomalias = EquipamientoNE.GetCantAnomaliasEquipo(this.idEquipo, oGrupo.Revision.IdObjeto);
                    }
                    // intId becomes the result row's id and is the key for photos, corrections and
                    // comments below. bNoDefectuoso and bTextoLibre steer the icon choice further
                    // down.
                    int intId = 0;
                    Object oResultado = null;
                    bool bConforme = false;
                    bool bNoDefectuoso = false;
                    bool bTextoLibre = false;
                    DataRow oDataRow = null;
                    if (modo_correctivos == false) {
                        // GetValorResultadoAtributo fills intId, oResultado, bConforme and
                        // oDataRow by ref, and returns whether a stored result exists for this
                        // attribute, revision and equipment.
                        bool bExisteValor = oResultadoRevisionNE.GetValorResultadoAtributo(oAtributoRevision, oGrupo.Revision, oGrupo.Equipamiento.IdObjeto, ref intId, ref oResultado, ref bConforme, ref oDataRow);

                        if (bExisteValor) {
                            // A stored, non-empty result counts only when bEquipoRevisado is
                            // MANUAL or SEMIAUTOMATICO. The result is cast to String here, so it
                            // must be text. Otherwise the path falls to the default-value branches
                            // below.
                            if (oResultado != null && (String)oResultado != "" && (bEquipoRevisado == (int)ESTADO_REVISION.MANUAL || bEquipoRevisado == (int)ESTADO_REVISION.SEMIAUTOMATICO)) {

                                    ValorPredefinidoAtrib recValorAtrib = null;
                                    recValorAtrib = getValoresAtributoRevisionValor(oAtributoRevision.IdObjeto, (string)oResultado); //resultado aqui es el valor del resultado asi que busca los predefinidos por el valor del resultado

                                    // When a predefined value matches the stored text, that
                                    // value's Conforme flag decides bConforme, whatever the ref
                                    // call returned.
                                    if (recValorAtrib != null) {
                                        if (System.Convert.ToBoolean(recValorAtrib.Conforme)) {
                                            bConforme = true;
                                        }
                                        else {
                                            bConforme = false;
                                        }
                                    }
                                    else { // Significa que el valor se rellenó manualmente
                                        TextView oTextView = (TextView)convertView.FindViewById(Resource.Id.tvValorRevision);
                                        oTextView.SetBackgroundColor(Color.White);
                                        ((ImageView)convertView.FindViewById(Resource.Id.imgResultadoAtributo)).SetImageBitmap(null);
                                        bNoDefectuoso = true;
                                    }
                            }

                            //Buscar o calcular el valor para rellenar el campo, pero no guardar el resultado aún.
                            else if (oAtributoRevision.TipoValores != 1 && oAtributoRevision.TipoValores != 2) {

                                // This branch is reached when a result row exists but its value is
                                // empty, or the revision state is not manual or semiautomatic, and
                                // TipoValores is neither 1 nor 2.
                                System.Collections.Generic.List<ValorPredefinidoAtrib> lst = getValoresAtributoRevision(oAtributoRevision.IdObjeto);
                                if (lst.Count > 0) {
                                    // The predefined value marked Defecto = 1 becomes the shown
                                    // result. If none is marked, an empty result is shown.
                                    ValorPredefinidoAtrib oValActual = lst.Where(va => va.Defecto.Equals((byte)1)).FirstOrDefault();
                                    if (oValActual != null) {
                                        oResultado = oValActual.Valor;
                                    }
                                    else {
                                        oResultado = "";
                                    }

                                    // The flag starts at 1, so if
                                    // GetValorPorDefectoResultadoRevision does not change it, a
                                    // default value counts as conforming. If the call throws, the
                                    // default text stays empty and only a console message is
                                    // written.
                                    byte bytValorPorDefecto = 1;
                                    string strValorPorDefecto = "";

                                    //Si es una revisión nueva, busca los atrib_tipo del plan para guardar el valor por defecto establecido
                                    try {
                                        strValorPorDefecto = oResultadoRevisionNE.GetValorPorDefectoResultadoRevision(intId, ref bytValorPorDefecto);
                                    }
                                    catch (System.Exception) {
                                        Datos.Consola.WriteLine("Error al obtener el valor por defecto del atributo de revision " + oAtributoRevision.Descripcion);
                                    }

                                    // A plan default overrides the predefined one. For example, a
                                    // default returned with flag 0 makes bConforme false and
                                    // raises intCantAnomalias from 0 to 1, which later gives the
                                    // red warning.
                                    if (strValorPorDefecto != "") {
                                        oResultado = strValorPorDefecto;
                                        bConforme = System.Convert.ToBoolean(bytValorPorDefecto);
                                        if (!bConforme) {
                                            ++intCantAnomalias;
                                        }
                                    }
                                    else // Si no existe valor por defecto
                                    {
                                        // With no predefined value marked as default either, the
                                        // empty value is taken as conforming.
                                        if (oValActual == null || oValActual.Conforme == 1) {
                                            bConforme = true;
                                        }
                                        else {
                                            bConforme = false;
                                            ++intCantAnomalias;
                                        }
                                    }
                                }
                                else { // Lst.count == 0 ( no existe ningún valor en los campos predefinidos, solo tiene comentario)
                                    // With no predefined values the text is cleared, the
                                    // background turned white and the result image removed.
                                    // bNoDefectuoso then sends the icon choice to its own block.
                                    TextView oTextView = (TextView)convertView.FindViewById(Resource.Id.tvValorRevision);
                                    oTextView.SetText("", TextView.BufferType.Normal);
                                    oTextView.SetBackgroundColor(Color.White);
                                    ((ImageView)convertView.FindViewById(Resource.Id.imgResultadoAtributo)).SetImageBitmap(null);
                                    bNoDefectuoso = true;
                                }
                            }
                            else {
                                // This covers TipoValores 1 or 2. The view is cleared here, but
                                // the common step below writes oResultado into it again.
                                TextView oTextView = (TextView)convertView.FindViewById(Resource.Id.tvValorRevision);
                                oTextView.SetText("", TextView.BufferType.Normal);
                                oTextView.SetBackgroundColor(Color.White);
                                ((ImageView)convertView.FindViewById(Resource.Id.imgResultadoAtributo)).SetImageBitmap(null);
                                // TipoValores 1 sets bTextoLibre, which skips both icon blocks
                                // below. TipoValores 2 sets bNoDefectuoso.
                                if (oAtributoRevision.TipoValores == 1) {
                                    bTextoLibre = true;
                                }
                                else {
                                    bNoDefectuoso = true;
                                }
                                //Buscar el valor por defecto del atrib_tipo del plan y esatblecerlo
                                byte bytValorPorDefecto = 1;
                                // The plan default is looked up exactly as in the predefined-value
                                // branch. The same error handling and anomaly counting apply.
                                string strValorPorDefecto = "";

                                //Si es una revisión nueva, busca los atrib_tipo del plan para guardar el valor por defecto establecido
                                try {
                                    strValorPorDefecto = oResultadoRevisionNE.GetValorPorDefectoResultadoRevision(intId, ref bytValorPorDefecto);
                                }
                                catch (System.Exception) {
                                    Datos.Consola.WriteLine("Error al obtener el valor por defecto del atributo de revision " + oAtributoRevision.Descripcion);
                                }

                                if (strValorPorDefecto != "") {
                                    oResultado = strValorPorDefecto;
                                    bConforme = System.Convert.ToBoolean(bytValorPorDefecto);
                                    if (!bConforme) {
                                        ++intCantAnomalias;
                                    }
                                }
                                else { //No existe valor por defecto, se dara por bueno
                                    // With no default at all, the result is taken as conforming,
                                    // so a later icon shows it as correct.
                                    bConforme = true;
                                }
                            }
                        }
                        else { // No existe ningún valor guardado para el resultado de ese atributo de revision
                            // For any TipoValores except 0, a missing result clears the text and
                            // counts as conforming. For 0, bConforme keeps whatever the ref call
                            // left in it.
                            if (oAtributoRevision.TipoValores != 0) {
                                TextView oTextView = (TextView)convertView.FindViewById(Resource.Id.tvValorRevision);
                                oTextView.SetText("", TextView.BufferType.Normal);
                                bConforme = true;
                            }
                        }



                        // When no row came back but an id did, the row is taken from
                        // oDicFilasResultado, or found by primary key in dtResultadoRevision and
                        // cached. A null from Find is cached as well.
                        if (oDataRow == null && intId != 0) {
                            if (oDicFilasResultado.ContainsKey(intId) == false) {
                                oDataRow = dtResultadoRevision.Rows.Find(intId);
                                oDicFilasResultado.Add(intId, oDataRow);
                            }
                            else {
                                oDataRow = oDicFilasResultado[intId];
                            }
                        }
                    }
                    else {
                        // In corrective mode the shown value is the anomaly value for this
                        // equipment, attribute and revision code. intId stays 0 and oDataRow stays
                        // null.
                        oResultado = oAccionCorrectivaNE.GetValorAnomalia(oGrupo.Equipamiento.IdObjeto, oAtributoRevision.IdObjeto, codigo_revision);
                    }
                    // The description spans up to 20 lines and carries the attribute in its Tag.
                    TextView txtDescripcion = (TextView)convertView.FindViewById(Resource.Id.tvDescRevision);
                    txtDescripcion.Focusable = false;
                    txtDescripcion.FocusableInTouchMode = false;
                    txtDescripcion.Clickable = false;
                    txtDescripcion.SetSingleLine(false);
                    txtDescripcion.SetMaxLines(20);
                    txtDescripcion.Tag = oAtributoRevision;
                    string strCodigo = "";
                    if (oAtributoRevision.Codigo != null) {
                        strCodigo = oAtributoRevision.Codigo;
                    }
                    // A code is prefixed with a dash. For example, code "A1" and description
                    // "Frenos" show "A1 - Frenos"; without a code only the description is shown.
                    if (strCodigo != "") {
                        txtDescripcion.SetText(strCodigo + " - " + oAtributoRevision.Descripcion.ToString(), TextView.BufferType.Normal);
                    }
                    else {
                        txtDescripcion.SetText(oAtributoRevision.Descripcion.ToString(), TextView.BufferType.Normal);
                    }
                    // The value is clickable and long-clickable but not focusable; its click
                    // handlers are attached further down in normal mode.
                    TextView txtValor = (TextView)convertView.FindViewById(Resource.Id.tvValorRevision);
                    txtValor.Focusable = false;
                    txtValor.FocusableInTouchMode = false;
                    txtValor.Clickable = true;
                    txtValor.LongClickable = true;
                    txtValor.Touch -= (sender, e) => { };
                    // A null result is shown as empty text. This common step overwrites any text
                    // the branches above cleared.
                    if (oResultado == null) {
                        oResultado = "";
                    }
                    txtValor.SetText(oResultado.ToString(), TextView.BufferType.Normal);


                    // The map is created on first use. Remove on a missing key simply returns
                    // false, so Remove then Add always leaves the latest view for this attribute
                    // id.
                    if (oDicTextViewValorRevision == null) {
                        oDicTextViewValorRevision = new Dictionary<Int32, TextView>();
                    }
                    oDicTextViewValorRevision.Remove(oAtributoRevision.IdObjeto);
                    oDicTextViewValorRevision.Add(oAtributoRevision.IdObjeto, txtValor);

                    // With neither flag set, a conforming result gets the green mark and dark
                    // green text. A non-conforming one gets the red warning only when
                    // intCantAnomalias is above 0; with 0 it still shows green.
                    ImageView imgResultado = (ImageView)convertView.FindViewById(Resource.Id.imgResultadoAtributo);
                    Resources oRes = _activity.BaseContext.Resources;

                    if (!bNoDefectuoso && !bTextoLibre) {
                        if (bConforme == true) {
                            imgResultado.SetImageBitmap(BitmapFactory.DecodeResource(oRes, Resource.Drawable.okgreenbutton));
                            txtValor.SetTextColor(Color.DarkGreen);

                        }
                        else {
                            if (intCantAnomalias > 0) {
                                imgResultado.SetImageBitmap(BitmapFactory.DecodeResource(oRes, Resource.Drawable.warningredbutton));
                                txtValor.SetTextColor(Color.Red);

                            }
                            else {
                                imgResultado.SetImageBitmap(BitmapFactory.DecodeResource(oRes, Resource.Drawable.okgreenbutton));
                                txtValor.SetTextColor(Color.DarkGreen);
                            }
                        }
                    }

                    // Without ValorMinPasa and ValorMaxPasa, bConforme alone picks the plain ok
                    // mark or the warning. With limits, a non-empty result picks the warning or
                    // the green mark, and an empty one gets the plain ok mark.
                    if (bNoDefectuoso) {
                        if (String.IsNullOrEmpty(oAtributoRevision.ValorMinPasa) && String.IsNullOrEmpty(oAtributoRevision.ValorMaxPasa)) {
                            if (bConforme == true) {
                                imgResultado.SetImageBitmap(BitmapFactory.DecodeResource(oRes, Resource.Drawable.okbutton));
                            }
                            else {
                                imgResultado.SetImageBitmap(BitmapFactory.DecodeResource(oRes, Resource.Drawable.warningredbutton));
                            }
                        }
                        else if (oResultado != "") {
                            if (bConforme == false) {
                                imgResultado.SetImageBitmap(BitmapFactory.DecodeResource(oRes, Resource.Drawable.warningredbutton));
                            }
                            else {
                                imgResultado.SetImageBitmap(BitmapFactory.DecodeResource(oRes, Resource.Drawable.okgreenbutton));
                            }
                        }
                        else {
                            imgResultado.SetImageBitmap(BitmapFactory.DecodeResource(oRes, Resource.Drawable.okbutton));
                        }
                    }
                    // Corrective mode always ends with the red warning and red text, replacing
                    // whatever was chosen above.
                    if (modo_correctivos) {
                        imgResultado.SetImageBitmap(BitmapFactory.DecodeResource(oRes, Resource.Drawable.warningredbutton));
                        txtValor.SetTextColor(Color.Red);

                    }

                    // The attribute keeps its result image in Tag and its result id in Aux. The
                    // image is also registered by attribute id, latest view first, as with the
                    // value views.
                    oAtributoRevision.Tag = imgResultado;
                    if (imgResultado != null)
                    {
                        imgResultado.Focusable = false;
                        imgResultado.FocusableInTouchMode = false;
                        imgResultado.Clickable = true;

                        oAtributoRevision.Aux = intId;

                        oDicImageViewValorRevision.Remove(oAtributoRevision.IdObjeto);
                        oDicImageViewValorRevision.Add(oAtributoRevision.IdObjeto, imgResultado);
                    }

                    // Photos and correction checks are counted by result id only in normal mode.
                    // Deleted correction rows are dropped before their field is read, because
                    // reading a field of a deleted DataRow throws.
                    int intFotosRealizadas = 0;
                    int intCheckCorreccionRealizada = 0;
                    if (modo_correctivos == false) {
                        intFotosRealizadas = dtCapturaRevision.AsEnumerable().Where(x => x.Field<int>("IdObjResultadoRevision") == intId).Count();
                        intCheckCorreccionRealizada = dtResultadoRevisionCorreccion.AsEnumerable().Where(x => x.RowState != DataRowState.Deleted).Where(x => x.Field<int>("IdObjResultadoRevision") == intId).Count();
                    }
                    // The photo count is shown as plain text. In corrective mode it is 0 and later
                    // hidden.
                    TextView txtFotoRevisado = (TextView)convertView.FindViewById(Resource.Id.tvFotosRealizadas);
                    txtFotoRevisado.SetText(intFotosRealizadas.ToString(), TextView.BufferType.Normal);
                    txtFotoRevisado.Focusable = false;
                    txtFotoRevisado.FocusableInTouchMode = false;
                    txtFotoRevisado.Clickable = false;
                    ImageView oImgFotos = (ImageView)convertView.FindViewById(Resource.Id.imgFotoRevision);
                    if (modo_correctivos) {
                        oImgFotos.Visibility = ViewStates.Invisible;
                    }
                    oImgFotos.Focusable = false;
                    oImgFotos.FocusableInTouchMode = false;
                    oImgFotos.Clickable = true;
                    ImageView oImgComentario = (ImageView)convertView.FindViewById(Resource.Id.imgComentario);


                    // The icon for copying the previous comment is removed from the layout (Gone)
                    // in corrective mode.
                    ImageView oImgComentarioCopiarRevAnterior = (ImageView)convertView.FindViewById(Resource.Id.imgComentarioCopiarRevAnterior);

                    if (modo_correctivos) {
                        oImgComentarioCopiarRevAnterior.Visibility = ViewStates.Gone;
                    }

                    // With a result row, a non-null and non-empty Observacion turns on the comment
                    // icon. A non-empty previous observation for this result id shows the copy
                    // icon; otherwise that icon is removed and its image cleared.
                    if (oDataRow != null) {
                        if (oDataRow["Observacion"] != System.DBNull.Value) {

                            if (oDataRow.Field<string>("Observacion") != "") {
                                oImgComentario.SetImageBitmap(BitmapFactory.DecodeResource(oRes, Resource.Drawable.comment));
                            }

                        }

                        if (oResultadoRevisionNE.GetObservacionAnteriorResultadoRevision(intId) != "") {
                            oImgComentarioCopiarRevAnterior.SetImageBitmap(BitmapFactory.DecodeResource(oRes, Resource.Drawable.reciclebutton_mas));
                        }
                        else {
                            oImgComentarioCopiarRevAnterior.Visibility = ViewStates.Gone;
                            oImgComentarioCopiarRevAnterior.SetImageBitmap(null);
                        }
                    }

                    ImageView oImgAnomaliaResString = (ImageView)convertView.FindViewById(Resource.Id.imgRevisado);

                    if (oDataRow != null) {
                        // Aux2 keeps the resolved-state image on the attribute. resuelto 0 shows
                        // the ok mark or the warning by bConforme, any other value shows the green
                        // mark, and DBNull leaves the layout's image.
                        oAtributoRevision.Aux2 = oImgAnomaliaResString;
                        if (oDataRow["resuelto"] != System.DBNull.Value) {
                            if (oDataRow.Field<byte>("resuelto") == 0) {
                                if (bConforme == true) {
                                    oImgAnomaliaResString.SetImageBitmap(BitmapFactory.DecodeResource(oRes, Resource.Drawable.okbutton));
                                }
                                else {
                                    oImgAnomaliaResString.SetImageBitmap(BitmapFactory.DecodeResource(oRes, Resource.Drawable.warningredbutton));
                                }
                            }
                            else {
                                oImgAnomaliaResString.SetImageBitmap(BitmapFactory.DecodeResource(oRes, Resource.Drawable.okgreenbutton));
                            }
                        }
                    }

                    // The correction check is on when at least one non-deleted correction row
                    // exists for this result.
                    CheckedTextView txtCheckCorreccion = (CheckedTextView)convertView.FindViewById(Resource.Id.chkbRevisado);
                    if (intCheckCorreccionRealizada > 0) {
                        txtCheckCorreccion.Checked = true;
                    }
                    else {
                        txtCheckCorreccion.Checked = false;
                    }
                    txtCheckCorreccion.Tag = oAtributoRevision;
                    // The check is keyed by Aux, which is intId. In corrective mode every row uses
                    // key 0, so only the last one built remains registered.
                    oDicCheckCorreccion.Remove((int)oAtributoRevision.Aux);
                    oDicCheckCorreccion.Add((int)oAtributoRevision.Aux, txtCheckCorreccion);
                    // Clicking the check hands the check view to ModificarChequeoCorreccion, which
                    // reaches the attribute through the check's Tag.
                    txtCheckCorreccion.Click += delegate (object sender, EventArgs e) {
                        ModificarChequeoCorreccion((View)sender);
                    };

                    // Corrective mode hides the check, the photo count, the comment icon and the
                    // resolved image.
                    if (modo_correctivos) {
                        txtCheckCorreccion.Visibility = ViewStates.Gone;
                        txtFotoRevisado.Visibility = ViewStates.Gone;
                        oImgComentario.Visibility = ViewStates.Gone;
                        oImgAnomaliaResString.Visibility = ViewStates.Gone;
                    }

                    // Editor handlers are attached only when the view is first built in normal
                    // mode.
                    if (useEditor && !modo_correctivos) {
                        txtValor.Tag = oAtributoRevision;
                        // The click records txtValor under the attribute id at position 0, then
                        // opens the result editor. The value passed is oResultado as captured when
                        // the row was bound, not the text shown at click time.
                        txtValor.Click += delegate (object sender, EventArgs e) {
                            if (_actividadActual != null) {


                                View itemParent = (View)sender;
                                Int32 intPosicion = 0;
                                if (itemParent != null) {
                                    AtributoRevision oAtributo = (AtributoRevision)itemParent.Tag;
                                    if (oAtributo.IdObjeto != -1) {
                                        if (!oDicTextViewValorEndidoRapidoRevision.ContainsKey(oAtributo.IdObjeto)) {
                                            Dictionary<int, TextView> oDic = new Dictionary<int, TextView>();
                                            oDicTextViewValorEndidoRapidoRevision.Add(oAtributo.IdObjeto, oDic);
                                        }
                                        oDicTextViewValorEndidoRapidoRevision[oAtributo.IdObjeto][intPosicion] = txtValor;

                                        // The result's text becomes a ValorPredefinidoAtrib through
                                        // the conversion defined on that type from a string.
                                        _actividadActual.inicializarEditorResultadoAtributoRevision(oAtributo, _actividadActual, intPosicion, (ValorPredefinidoAtrib)oResultado.ToString(), oAtributoRevision.IdGrupoDetalleView);
                                    }
                                }

                            }

                        };

                        // The long click opens the previous-revision history for this attribute
                        // and passes the text shown at the moment of the click.
                        txtValor.LongClick += (sender, e) => {

                            if (_actividadActual != null) {

                                View itemParent = (View)sender;

                                if (itemParent != null) {
                                    AtributoRevision oAtributo = (AtributoRevision)itemParent.Tag;
                                    if (oAtributo.IdObjeto != -1) {
                                        ResultadoRevision.ShowDialogHistoricoAtributoRevisionResultado(_actividadActual.GetString(Resource.String.revision_anterior_title), (ValorPredefinidoAtrib)(txtValor.Text), _actividadActual._oBaseDatosInstituto.GetIdObjInstituto(), _actividadActual, _actividadActual._oBaseDatos, false, oGrupo.Equipamiento, oAtributo, (ValorPredefinidoAtrib)oAtributo.Aux);
                                    }
                                }
                            }
                        };


                        // The result image reaches the attribute in two hops: the image's Tag is
                        // txtValor, and txtValor's Tag is the attribute. The click handler relies
                        // on this chain.
                        imgResultado.Tag = txtValor;
                        imgResultado.Touch -= Global.TouchIconHighLight;
                        imgResultado.Touch += Global.TouchIconHighLight;

                        // The text view from the Tag is kept in _oTextViewTemp and oOptionTrue
                        // before the editor opens.
                        imgResultado.Click += delegate (object sender, EventArgs e) {
                            Java.Lang.Object itemParent = (Java.Lang.Object)(View)sender;
                            Int32 intPosicion = 0;

                            ImageView oImgResultado = (ImageView)sender;
                            if (oImgResultado != null) {
                                Object oTag = oImgResultado.Tag;
                                if (oTag != null) {
                                    _actividadActual._oTextViewTemp = (TextView)oTag;
                                    oOptionTrue = (View)oTag;
                                }
                            }

                            String strCampoValor = "resultado/valor";
                            String strCampoObservacion = "resultado/observacion";
                            String strValorExterno = "";
                            String strValorExternoComentario = "";

                            // modo_correctivos is read when the image is clicked, not when it is
                            // bound. The current text becomes the proposed value only outside
                            // corrective mode.
                            if (!modo_correctivos) {
                                strValorExterno = _actividadActual._oTextViewTemp.Text;
                            }

                            // The comment comes from the active result's additional description
                            // for this attribute. When there is no equipment, or in corrective
                            // mode, it comes from the correction row's observation column, if that
                            // column exists and is not DBNull.
                            if (oGrupo.Equipamiento != null && !modo_correctivos) {
                                strValorExternoComentario = _actividadActual._oResultadoRevisionActivo.GetDescripcionAdicionalByIdResultadoRevision(oGrupo.Equipamiento, oAtributoRevision.IdObjeto).ToString();
                            }
                            else {

                                if (Datos.Consola.ExistColumnInDataRow(_actividadActual._oResultadoRevisionActivo.dtRowCorreccion, Constantes.DB_FIELD_RESULTADO_REVISION_OBSERVACION)) {
                                    if (_actividadActual._oResultadoRevisionActivo.dtRowCorreccion[Constantes.DB_FIELD_RESULTADO_REVISION_OBSERVACION] != DBNull.Value) {
                                        strValorExternoComentario = (string)_actividadActual._oResultadoRevisionActivo.dtRowCorreccion[Constantes.DB_FIELD_RESULTADO_REVISION_OBSERVACION];
                                    }
                                }
                            }
                            // The attribute passed is the one read through oOptionTrue's Tag; it
                            // is the same one bound to this row.
                            _actividadActual.inicializarEditorResultadoAtributoRevisionProposal((AtributoRevision)oOptionTrue.Tag, _actividadActual, intPosicion, strValorExterno, strValorExternoComentario, oGrupo.Equipamiento, oAtributoRevision.IdObjeto, _actividadActual._dtAtributoRevisionTecnico);
                        };


                    }

                    // Photo-count views are appended per attribute id, never replaced. Each new
                    // build of a row for the same id adds one more view to the list.
                    if (!oDicTextViewFotoRevision.ContainsKey(oAtributoRevision.IdObjeto)) {
                        List<TextView> oLstTextView = new System.Collections.Generic.List<TextView>();
                        oLstTextView.Add(txtFotoRevisado);
                        oDicTextViewFotoRevision.Add(oAtributoRevision.IdObjeto, oLstTextView);
                    }
                    else {
                        oDicTextViewFotoRevision[oAtributoRevision.IdObjeto].Add(txtFotoRevisado);
                    }

                    if (useEditor) {
                        oImgFotos.Tag = oAtributoRevision;

                        oImgFotos.Touch -= Global.TouchIcon;
                        oImgFotos.Touch += Global.TouchIcon;

                        // The photo icon is enabled only when bEditable is set at bind time.
                        oImgFotos.Enabled = bEditable;
                        oImgFotos.Click += delegate (object sender, EventArgs e) {
                            if (_actividadActual != null) {


                                View itemParent = (View)sender;

                                // The caption defaults to "Foto". With an attribute it becomes the
                                // new-photo title, the attribute id and the active result's id;
                                // for example, ids 42 and 7 give "<title> - 42 Rev: 7".
                                String strCaption = "Foto";
                                AtributoRevision oAtributo = (AtributoRevision)itemParent.Tag;

                                if (oAtributo != null) {
                                    strCaption = _activity.GetString(Resource.String.nueva_foto_title) + " - " + oAtributo.IdObjeto.ToString() + " Rev: " + _oResultadoRevisionActivo.IdObjeto.ToString();
                                }
                                FormularioCaptura.LaunchActionCapturarFoto(_activity, oAtributo, oGrupo.Equipamiento, strCaption, sAccion, sCampo, _actividadActual._oRevisionPlan, oAtributoRevision.IdGrupoDetalleView);

                            }
                        };

                        oImgComentario.Touch -= Global.TouchIcon;
                        oImgComentario.Touch += Global.TouchIcon;
                        // The result id is stored in the comment icon's Tag. Android wraps the int
                        // in a Java.Lang.Integer, so the click casts it back through that type.
                        oImgComentario.Tag = intId;

                        oImgComentario.Click += delegate (object sender, EventArgs e) {
                            if (_actividadActual != null) {
                            View itemParent = (View)sender;

                            Int32 IdObjResultadoRevision = ((Int32)(Java.Lang.Integer)itemParent.Tag);
                            String strCampo = "resultado";

                            // The comment editor opens only for a non-zero id, that is, only when
                            // a result row exists. This icon is not disabled by bEditable, unlike
                            // the photo and copy icons.
                            if (IdObjResultadoRevision != 0) {
                                FormularioCaptura.LaunchActionCapturarValorResultadoEditText(_activity, IdObjResultadoRevision, strCampo, _activity.GetString(Resource.String.nuevo_comentario_title), _oResultadoRevisionActivo.IdObjeto, oAtributoRevision, oGrupo.IdObjeto);
                            }
                            }

                        };

                        oImgComentarioCopiarRevAnterior.Touch -= Global.TouchIcon;
                        oImgComentarioCopiarRevAnterior.Touch += Global.TouchIcon;


                        // The copy icon follows bEditable and carries the result id. Its click
                        // proposes the previous observation for that id.
                        oImgComentarioCopiarRevAnterior.Enabled = bEditable;

                        oImgComentarioCopiarRevAnterior.Tag = intId;
                        oImgComentarioCopiarRevAnterior.Click += delegate (object sender, EventArgs e) { 
                                if (_actividadActual != null) {
                            View itemParent = (View)sender;
                            Int32 IdObjResultadoRevision = (Int32)(Java.Lang.Integer)itemParent.Tag;
                            _actividadActual.ProposeObservacionAnteriorResultadoRevision(IdObjResultadoRevision);
                                }
                        };

                    }
                }
                else {
                    // Outside corrective mode the set spinner is filled; in corrective mode the
                    // whole row is removed (Gone).
                    if (groupPosition == 1) {
                        Spinner cmbConjuntos = (Spinner)convertView.FindViewById(Resource.Id.spinnerConjunto);
                        if (!modo_correctivos) {
                            // All sets of the revision plan's centre are loaded, sorted by code
                            // and then by description.
                            var oListConjuntos = oGrupoEquipamientoNE.GetAll("IdObjCentro=" + oRevisionPlan.IdObjCentro, "codigo asc, descripcion asc");

                            // The combo gets a leading no-selection entry from
                            // no_seleccion_conjunto, which is why position 0 means no set.
                            Global.CargarComboListaItems<GrupoEquipamiento>("Conjunto", cmbConjuntos, oListConjuntos, "Descripcion", false, true, Resource.String.no_seleccion_conjunto);
                            cmbConjuntos.SetSelection(0);
                            // The selection handler is attached only when the row is editable and
                            // equipment editing is allowed. Position 0 clears
                            // oConjuntoSeleccionado, and any other position stores the chosen set.
                            if (bEditable && TecnicoNE.SePermiteEdicionEquipos()) {
                                cmbConjuntos.ItemSelected += (sender, e) => {
                                    if (e.Position == 0) {
                                        oConjuntoSeleccionado = null;
                                    }
                                    else {
                                        oConjuntoSeleccionado = ((GrupoEquipamiento)(object)e.Parent.GetItemAtPosition(e.Position));
                                    }
                                };
                            }

                            GrupoEquipamiento oGrupoEquipamiento = null;

                            try {
                                Int32 IdObjConjunto = 0;
                                // The equipment's set id is unboxed as Int32. A null or a
                                // differently typed value throws here and is swallowed, which
                                // leaves the spinner on the no-selection entry.
                                IdObjConjunto = (Int32)oGrupo.Equipamiento.GetValor("IdObjGrupoEquipamiento");
                                if (IdObjConjunto != 0) {
                                    oGrupoEquipamiento = oGrupoEquipamientoNE.GetByID(IdObjConjunto.ToString());
                                }
                                if (oGrupoEquipamiento != null) {
                                    oConjuntoSeleccionado = oGrupoEquipamiento;

                                    // A non-zero id that resolves to a set becomes
                                    // oConjuntoSeleccionado and is selected in the combo by
                                    // IdObjeto.
                                    UIHelper.SeleccionarItemCombo<GrupoEquipamiento>(cmbConjuntos, oGrupoEquipamiento.IdObjeto.ToString(), oListConjuntos, "IdObjeto", 1);
                                }
                            }
                            catch (System.Exception) {
                            }

                            // The spinner's enabled state follows the same two conditions that
                            // decide whether the selection handler is attached.
                            cmbConjuntos.Enabled = bEditable && TecnicoNE.SePermiteEdicionEquipos();
                        }
                        else {
                            convertView.Visibility = ViewStates.Gone;
                        }
                    }
                    if (groupPosition == 2) {
                        // The button's Tag holds its state. 3 means the equipment is in pickup and
                        // the pickup is completed ("Ver recogida"). 2 means it is in pickup but
                        // not completed, and the button is visible. 1 means it is not in pickup,
                        // and the button is removed.
                        FlatButton btnRecoger = ((FlatButton)convertView.FindViewById(Resource.Id.btnRecoger));
                        DataRow drRecogida = null;
                        // The lookup also returns the pickup row through out. The click handler
                        // captures that row as it was when the view was built.
                        bool bEstaEnRecogida = oRecogidaNE.EstaEquipoEnRecogidaRevision(codigo_revision, oGrupo.Equipamiento.IdObjeto, oTipoEquipamientoPadre.IdObjeto, oRevisionPlan.IdObjCentro, out drRecogida);
                        bool bEstaEnRecogidaCompletado = oRecogidaNE.EstaEquipoEnRecogidaRevisionCompletado(codigo_revision, oGrupo.Equipamiento.IdObjeto, oTipoEquipamientoPadre.IdObjeto, oRevisionPlan.IdObjCentro);
                        String strEnRecogida = "";
                        if (bEstaEnRecogida) {
                            if (bEstaEnRecogidaCompletado) {
                                strEnRecogida = "El Equipamiento requiere Trabajos de Taller pero ya ha sido recogido";
                                ((TextView)btnRecoger).Text = "Ver recogida";
                                btnRecoger.Tag = 3;
                            }
                            else {
                                strEnRecogida = "Debe recoger este Equipamiento porque requiere Trabajos de Taller";
                                btnRecoger.Tag = 2;
                                btnRecoger.Visibility = ViewStates.Visible;
                            }
                        }
                        else {
                            strEnRecogida = "El Equipamiento No requiere Trabajos de Taller";
                            btnRecoger.Tag = 1;
                            btnRecoger.Visibility = ViewStates.Gone;
                        }

                        btnRecoger.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                        // bEditable controls the button for states 1 and 2 only. In state 3 the
                        // "Ver recogida" button keeps its existing enabled state.
                        if (btnRecoger.Tag != null && (int)btnRecoger.Tag != 3) {
                            btnRecoger.Enabled = bEditable;
                            btnRecoger.Clickable = bEditable;
                        }

                        // The handler is attached only if the button has none, so a rebound button
                        // never opens two activities.
                        if (!btnRecoger.HasOnClickListeners) {
                            btnRecoger.Click += delegate (object sender, EventArgs e) {
                                FlatButton btnTemp = (FlatButton)sender;
                                int intTemp = 0;
                                if (btnTemp != null) {
                                    if (btnTemp.Tag != null) {
                                        intTemp = (int)btnTemp.Tag;
                                    }
                                }
                                // The state is read from the Tag at click time. 2 opens pickup
                                // capture, 3 opens workshop equipment selection, and 1 or a
                                // missing Tag does nothing.
                                if (intTemp == 2) {
                                    // Each extra's key is the numeric resource id of the string as
                                    // text, not the string's content. The started activity must
                                    // read the extras with the same keys.
                                    Intent ALLALIO_CapturaRecogidaActivity = new Intent(_activity, typeof(CapturaRecogida));
                                    //Round Plan Id
                                    ALLALIO_CapturaRecogidaActivity.PutExtra(Resource.String.key_xml_activity_current_round_plan_id_title.ToString(), codigo_revision);
                                    //Round Branch Id
                                    ALLALIO_CapturaRecogidaActivity.PutExtra(Resource.String.key_xml_activity_current_round_branch_id_title.ToString(), oRevisionPlan.IdObjCentro);
                                    //Round Ext Id
                                    ALLALIO_CapturaRecogidaActivity.PutExtra(Resource.String.key_xml_activity_current_round_ext_id_title.ToString(), oRevisionPlan.ext_id);
                                    //Equipment Id
                                    ALLALIO_CapturaRecogidaActivity.PutExtra(Resource.String.key_xml_activity_current_equipment_id_title.ToString(), oGrupo.Equipamiento.IdObjeto);
                                    //Equipment Type Id
                                    ALLALIO_CapturaRecogidaActivity.PutExtra(Resource.String.key_xml_activity_current_equipment_type_id_title.ToString(), oTipoEquipamientoPadre.IdObjeto);
                                    //Recogida Row
                                    Datos.Base.StoreStrongObject("CR", drRecogida);
                                    // The pickup row is not put in the Intent; it is stored with
                                    // Datos.Base.StoreStrongObject under the key "CR" before the
                                    // activity starts.
                                    _activity.StartActivity(ALLALIO_CapturaRecogidaActivity);
                                }
                                else if (intTemp == 3) {
                                    // The workshop path sends the same extras and stores the same
                                    // pickup row as the capture path.
                                    Intent ALLALIO_SeleccionarEqTallerActivity = new Intent(_activity, typeof(SeleccionarEquipamientoTaller));
                                    //Round Plan Id
                                    ALLALIO_SeleccionarEqTallerActivity.PutExtra(Resource.String.key_xml_activity_current_round_plan_id_title.ToString(), codigo_revision);
                                    //Round Branch Id
                                    ALLALIO_SeleccionarEqTallerActivity.PutExtra(Resource.String.key_xml_activity_current_round_branch_id_title.ToString(), oRevisionPlan.IdObjCentro);
                                    //Round Ext Id
                                    ALLALIO_SeleccionarEqTallerActivity.PutExtra(Resource.String.key_xml_activity_current_round_ext_id_title.ToString(), oRevisionPlan.ext_id);
                                    //Equipment Id
                                    ALLALIO_SeleccionarEqTallerActivity.PutExtra(Resource.String.key_xml_activity_current_equipment_id_title.ToString(), oGrupo.Equipamiento.IdObjeto);
                                    //Equipment Type Id
                                    ALLALIO_SeleccionarEqTallerActivity.PutExtra(Resource.String.key_xml_activity_current_equipment_type_id_title.ToString(), oTipoEquipamientoPadre.IdObjeto);
                                    //Recogida Row
                                    Datos.Base.StoreStrongObject("CR", drRecogida);
                                    _activity.StartActivity(ALLALIO_SeleccionarEqTallerActivity);
                                }
                            };
                        }
                        ((TextView)convertView.FindViewById(Resource.Id.tvRecogidaText)).Text = strEnRecogida;
                    }
                }
            }
            else {
                // A cached view is returned exactly as it was first built: no values, icons or
                // handlers are refreshed here.
                convertView = _dictView[dictKey];
                useEditor = false;
            }

            return convertView;
        }
        catch (System.Exception) {
            // Any exception returns convertView: the incoming one if the failure came before
            // inflation, otherwise the new or cached view as far as it had been bound.
            return convertView;
        }

    }
    }
}
