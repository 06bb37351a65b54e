using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using BaseNegocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// A table list: one row per item (a DataRow or an entity), one cell per column, with an optional
    /// check (multiple selection), edit and delete buttons and up to three icons, each raising its
    /// event with the item's IdObjeto (edit and delete: an entity's list gives the entity itself). Without a given list the items are read from the store
    /// (BaseNE&lt;T&gt;) with Filtros and the order.
    /// </summary>
    public class GeneralListViewAdapter<T> : BaseAdapter<T>
    {
        public delegate void EditEventHandler(object sender, EventArgs e);
        public delegate void DeleteEventHandler(object sender, EventArgs e);
        public delegate void FieldClickEventHandler(object sender, FieldClickEventArgs e);
        public delegate void SetFieldValueEventHandler(object sender, EventArgs e);
        public delegate void IconClickEventHandler(object sender, EventArgs e);

        public event EditEventHandler EditEvent;
        public event DeleteEventHandler DeleteEvent;
        public event FieldClickEventHandler FieldClickEvent;
        public event SetFieldValueEventHandler SetFieldValueEvent;
        public event IconClickEventHandler IconClickEvent;
        public event EventHandler SetCheckEvent;
        public event EventHandler CheckEvent;
        public event EventHandler OnDrawRowEvent;

        /// <summary>Ids of the checked rows; they outlive the adapter until ClearChecks.</summary>
        private static readonly HashSet<int> oChecks = new HashSet<int>();

        private readonly Context oContext;
        private readonly Activity oActivity;
        private readonly IList<string> oColumnas;
        private readonly IList<string> oColumnasAlias;
        private readonly string strOrden;
        private readonly bool bListaPropia;
        private List<T> oItems;

        public string Filtros;
        public bool SeleccionMultiple;
        public bool Editable = true;
        public bool UsarRecicladoItems = true;
        public bool VistaPreviaImagen = true;
        public string TextoCheck = "";
        public float FontSize = 12;
        public float FontSizeCabecera = 12;
        public int FondoCabecera;
        public int AnchoColumnaImagen;
        public int AltoFila;
        public int MaxLines;
        public Color BackgroundColor = Color.White;
        public bool MostrarIcono1, MostrarIcono2, MostrarIcono3;
        public bool MostrarTextoIcono1, MostrarTextoIcono2, MostrarTextoIcono3;
        public Drawable Icono1, Icono2, Icono3;
        public int SelectedPosition { get; private set; } = -1;

        public GeneralListViewAdapter(Activity pActivity, List<T> pItems)
            : this(pActivity, pActivity, new List<string>(), "", "", "", pItems ?? new List<T>(), false, new List<string>())
        {
        }

        public GeneralListViewAdapter(Context pContext, Activity pActivity, IList<string> pColumnas, string pFiltro, string pOrden, string pTitulo, List<T> pItems, bool pSeleccionMultiple, IList<string> pColumnasAlias)
        {
            oContext = pContext;
            oActivity = pActivity;
            oColumnas = pColumnas;
            oColumnasAlias = pColumnasAlias;
            Filtros = pFiltro;
            strOrden = pOrden;
            SeleccionMultiple = pSeleccionMultiple;
            bListaPropia = pItems == null;
            oItems = pItems ?? Cargar();
        }

        private List<T> Cargar()
        {
            if (typeof(T) == typeof(DataRow))
                return new List<T>();
            var oNE = new BaseNE<T>();
            oNE.Iniciar();
            return oNE.GetAll(Filtros ?? "", strOrden ?? "");
        }

        public static void ClearChecks()
        {
            oChecks.Clear();
        }

        public override int Count
        {
            get { return oItems.Count; }
        }

        public override T this[int position]
        {
            get { return oItems[position]; }
        }

        public override long GetItemId(int position)
        {
            return GetId(oItems[position]);
        }

        public List<T> GetItems()
        {
            return oItems;
        }

        /// <summary>Shows the list again; a list read from the store is read again first.</summary>
        public void ActualizarLista()
        {
            if (bListaPropia)
                oItems = Cargar();
            NotifyDataSetChanged();
        }

        /// <summary>Shows the given items; null reads them again from the store (with Filtros).</summary>
        public void ActualizarListaItems(List<T> pItems = null)
        {
            oItems = pItems ?? Cargar();
            if (SelectedPosition >= oItems.Count)
                SelectedPosition = -1;
            NotifyDataSetChanged();
        }

        public void Clear()
        {
            oItems.Clear();
            SelectedPosition = -1;
            NotifyDataSetChanged();
        }

        public void SetSelectedItem(int position, bool pRefrescar = true)
        {
            SelectedPosition = position;
            if (pRefrescar)
                NotifyDataSetChanged();
        }

        /// <summary>The IdObjeto of the selected row, 0 when none is selected.</summary>
        public int getSelectedId()
        {
            if (SelectedPosition < 0 || SelectedPosition >= oItems.Count)
                return 0;
            return GetId(oItems[SelectedPosition]);
        }

        /// <summary>Writes the column titles (the aliases when given) into the view idContenedor of pView.</summary>
        public void CreateFixedHeader(int pCantidadColumnas, View pView, int idContenedor)
        {
            var oCabecera = (ViewGroup)pView.FindViewById(idContenedor);
            oCabecera.RemoveAllViews();
            if (FondoCabecera != 0)
                oCabecera.SetBackgroundResource(FondoCabecera);
            if (SeleccionMultiple)
                oCabecera.AddView(new TextView(oContext) { Text = TextoCheck, TextSize = FontSizeCabecera });
            for (int i = 0; i < pCantidadColumnas && i < oColumnas.Count; i++)
            {
                string strTitulo = (oColumnasAlias != null && i < oColumnasAlias.Count ? oColumnasAlias[i] : oColumnas[i]).TrimStart('<', '^');
                oCabecera.AddView(new TextView(oContext) { Text = strTitulo, TextSize = FontSizeCabecera });
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            T oItem = oItems[position];
            int id = GetId(oItem);
            var oFila = UsarRecicladoItems && convertView is LinearLayout ? (LinearLayout)convertView : new LinearLayout(oContext);
            oFila.RemoveAllViews();
            oFila.Orientation = Orientation.Horizontal;
            oFila.Selected = position == SelectedPosition;
            oFila.SetBackgroundColor(BackgroundColor);

            if (SeleccionMultiple)
            {
                var chk = new CheckedTextView(oContext) { Id = Resource.Id.chkListado, Text = TextoCheck, Clickable = true, Checked = oChecks.Contains(id) };
                SetCheckEvent?.Invoke(chk, new ListadoEventArgs(id));
                chk.Click += (s, e) =>
                {
                    chk.Toggle();
                    if (chk.Checked) oChecks.Add(id); else oChecks.Remove(id);
                    CheckEvent?.Invoke(chk, new ListadoEventArgs(id));
                };
                oFila.AddView(chk);
            }

            // A list of texts without columns shows each text.
            string strTexto = oItem as string;
            if (oColumnas.Count == 0 && strTexto != null)
                oFila.AddView(new TextView(oContext) { Text = strTexto, TextSize = FontSize });

            foreach (string strColumna in oColumnas)
            {
                var txt = new TextView(oContext) { TextSize = FontSize, Clickable = true };
                var args = new SetFieldValueEventArgs(id, strColumna);
                // The column's value first: a SetFieldValueEvent handler may write the cell itself.
                txt.Text = Convert.ToString(GetValor(oItem, strColumna, id));
                SetFieldValueEvent?.Invoke(txt, args);
                if (args.CurrentValue != null && args.CurrentValue.ToString() != "")
                    txt.Text = args.CurrentValue.ToString();
                if (MaxLines > 0) txt.SetMaxLines(MaxLines);
                // A cell nobody listens to passes the touch on to its row.
                txt.Click += (s, e) => { if (FieldClickEvent != null) FieldClickEvent(txt, new FieldClickEventArgs(strColumna, oItem)); else oFila.PerformClick(); };
                txt.LongClick += (s, e) => oFila.PerformLongClick();
                oFila.AddView(txt);
            }

            AgregarIcono(oFila, id, 1, MostrarIcono1, Icono1, MostrarTextoIcono1);
            AgregarIcono(oFila, id, 2, MostrarIcono2, Icono2, MostrarTextoIcono2);
            AgregarIcono(oFila, id, 3, MostrarIcono3, Icono3, MostrarTextoIcono3);

            if (Editable)
            {
                object oParametro = oItem is DataRow ? id : oItem;
                var btnEditar = new ImageButton(oContext) { Id = Resource.Id.btnEditarFila };
                btnEditar.Click += (s, e) => EditEvent?.Invoke(btnEditar, new ListadoEventArgs(oParametro));
                oFila.AddView(btnEditar);
                var btnEliminar = new ImageButton(oContext) { Id = Resource.Id.btnEliminarFila };
                btnEliminar.Click += (s, e) => DeleteEvent?.Invoke(btnEliminar, new ListadoEventArgs(oParametro));
                oFila.AddView(btnEliminar);
            }

            OnDrawRowEvent?.Invoke(oFila, new ListadoEventArgs(id));
            return oFila;
        }

        /// <summary>Icon N of a row; its text (txtIconoN) is asked for through SetFieldValueEvent.</summary>
        private void AgregarIcono(LinearLayout oFila, int id, int n, bool bMostrar, Drawable oIcono, bool bMostrarTexto)
        {
            if (!bMostrar)
                return;
            var img = new ImageView(oContext) { Clickable = true };
            if (oIcono != null)
                img.SetImageDrawable(oIcono);
            img.Click += (s, e) => IconClickEvent?.Invoke(img, new ListadoEventArgs(id));
            oFila.AddView(img);
            if (bMostrarTexto)
            {
                var txt = new TextView(oContext) { TextSize = FontSize };
                SetFieldValueEvent?.Invoke(txt, new SetFieldValueEventArgs(id, "txtIcono" + n));
                oFila.AddView(txt);
            }
        }

        private static int GetId(T oItem)
        {
            object valor = GetValor(oItem, "IdObjeto");
            return valor == null || valor == DBNull.Value ? 0 : Convert.ToInt32(valor);
        }

        /// <summary>The column of a DataRow, or the property of that name of an entity (any case), else the column of its row
        /// of the store, the row of IdObjeto pId (GetId passes none: that row is found by the id it asks for);
        /// a column "a + b" shows its fields joined, and a leading alignment mark ("^" a figure's column, "&lt;") names the field after it.</summary>
        private static object GetValor(T oItem, string strCampo, int? pId = null)
        {
            if (strCampo.Contains('+'))
                return string.Join(" ", strCampo.Split('+').Select(c => Convert.ToString(GetValor(oItem, c.Trim(), pId))));
            strCampo = strCampo.TrimStart('<', '^');
            DataRow dr = oItem as DataRow;
            if (dr != null)
                return dr.Table.Columns.Contains(strCampo) ? dr[strCampo] : null;
            var prop = typeof(T).GetProperties().FirstOrDefault(p => string.Equals(p.Name, strCampo, StringComparison.OrdinalIgnoreCase));
            if (prop != null)
                return prop.GetValue(oItem);
            // An entity that keeps its values in its row of the store (EquipamientoGeneral) is read from that row;
            // a column its table lacks is not looked for.
            DataTable dt = pId == null ? null : new BaseNE<T>().GetDataTable();
            if (dt == null || !dt.Columns.Contains(strCampo))
                return null;
            return dt.Select("IdObjeto=" + pId).FirstOrDefault()?[strCampo];
        }
    }
}
