using System;
using System.Collections.Generic;
using System.Data;
using Android.App;
using Android.Views;
using Android.Widget;
using Datos;
using Entidades;

namespace aaaaaaaaaaaaaa
{
    /// <summary>Members of the adapter that GetChildView and GetGroupView use.</summary>
    internal partial class DetalleRevisionEquipoListViewAdapter
    {
        /// <summary>The screen showing the list, which opens the editors of its rows.</summary>
        private DetalleRevisionEquipo _actividadActual
        {
            get { return _activity as DetalleRevisionEquipo; }
        }

        /// <summary>The value fields of the rows, by attribute id and position in the row.</summary>
        private Dictionary<int, Dictionary<int, object>> oDicTextViewValorEndidoRapido = new Dictionary<int, Dictionary<int, object>>();
        private Dictionary<int, Dictionary<int, TextView>> oDicTextViewValorEndidoRapidoRevision = new Dictionary<int, Dictionary<int, TextView>>();

        /// <summary>The revision whose results the list shows.</summary>
        internal Revision _oResultadoRevisionActivo
        {
            get { return _dictGroup[0].Revision; }
        }

        private string sAccion;
        private string sCampo;
        private View oOptionTrue;

        /// <summary>The equipment with the configuration of its type, as last rebuilt after a change of set.</summary>
        public DataSet DataSource { get; set; }

        /// <summary>The equipment's row in the revision.</summary>
        private DataRow oRow
        {
            get { return GestorArchivos.ArchivoDatRevision.Ds.Tables["Equipamiento"].Rows.Find(idEquipo); }
        }

        /// <summary>The characteristic chosen by default.</summary>
        private long id
        {
            get { return ActividadDetalleRevisionEquipoListView.CaracteristicaSeleccionadaPorDefecto; }
        }

        /// <summary>The correction check of a result: adds or removes its corrections. A review
        /// that is not editable (a closed or pre-closed revision) takes none.</summary>
        private void ModificarChequeoCorreccion(View pVista)
        {
            if (bEditable)
            {
                AtributoRevision oAtributo = (AtributoRevision)pVista.Tag;
                AgregarQuitarCorrecciones((int)oAtributo.Aux, oAtributo);
            }
        }

        void lgGrupoCaracteristica_ChildClick(object sender, ExpandableListView.ChildClickEventArgs e)
        {
            // No action is defined for a characteristic chosen in this list.
        }

        /// <summary>
        /// Opens the dialog of the attribute's result: its predefined values (a change is saved at
        /// once, CargarComboDialogValoresPredefinidos) or, when it has none, a text saved with OK.
        /// The value field is pValor, else the one its value tap registered at pPosicion. A review
        /// that is not editable (a closed or pre-closed revision) opens none.
        /// </summary>
        internal void EditarResultadoAtributoRevision(AtributoRevision pAtributo, int pPosicion, TextView pValor = null)
        {
            if (bEditable)
            {
                idAtributoRevision = pAtributo.IdObjeto;
                idResultadoRevision = (int)pAtributo.Aux;
                TextView txtValor = pValor ?? oDicTextViewValorEndidoRapidoRevision[pAtributo.IdObjeto][pPosicion];
                List<ValorPredefinidoAtrib> oLista = getValoresAtributoRevision(pAtributo.IdObjeto);
                Dialog dialog = new TelratorDialog(_activity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                dialog.SetTitle(pAtributo.Descripcion);
                dialog.SetContentView(Resource.Layout.dialogValorAtributo);
                Spinner spValores = dialog.FindViewById<Spinner>(Resource.Id.dialogValorAtributo_spinnerValoresAtributo);
                EditText edValor = dialog.FindViewById<EditText>(Resource.Id.dialogValorAtributo_txtvalorAtributo);
                edValor.Text = txtValor.Text;
                (oLista.Count > 0 ? (View)edValor : spValores).Visibility = ViewStates.Gone;
                CargarComboDialogValoresPredefinidos(spValores, oLista, txtValor, dialog);
                dialog.FindViewById<Button>(Resource.Id.oK_BTN).Click += (sender, e) => GuardarAtributoRevision(oLista, dialog, idAtributoRevision, idResultadoRevision, txtValor);
                dialog.FindViewById<Button>(Resource.Id.nO_BTN).Click += (sender, e) => dialog.Dismiss();
                dialog.Show();
            }
        }
    }
}
