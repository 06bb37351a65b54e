using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Android.App;
using Android.Widget;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The row picked in a search.</summary>
    public class SelectItemEventArgs : EventArgs
    {
        public SelectItemEventArgs(DataRow pFila) { Parameter = pFila; }
        public DataRow Parameter { get; }
    }

    /// <summary>
    /// Search as you type on a table of the local data: the rows whose shown fields (or alias
    /// field) contain the text (start with it, with UsarOperadorIzquierda), within the filter,
    /// ordered, at most pTop; they drop down under the text box and a tap raises SelectItemEvent.
    /// </summary>
    public partial class SearchAdapter
    {
        public delegate void SelectItemEventHandler(object sender, SelectItemEventArgs e);
        public Suscriptores SelectItemEvent { get; set; } = new Suscriptores();

        public bool UsarOperadorIzquierda { get; set; }
        public bool ForzarModoDesconectado { get; set; }
        public ProgressBar LoadingIndicator { get; set; }
        public Spinner Combo { get; set; }

        readonly Activity _activity;
        readonly AutoCompleteTextView _texto;
        string[] _campos, _camposBusqueda;
        readonly string _tabla, _filtro, _orden, _alias;
        readonly int _top;
        List<DataRow> _filas = new List<DataRow>();

        public SearchAdapter(Activity pActivity, AutoCompleteTextView pTexto, string pCampos, string pTabla, int pTop, string pFiltro, string pCampoOrden, string pDireccion, string pAlias = "", string pFiltroBase = "")
        {
            _activity = pActivity;
            _texto = pTexto;
            _alias = pAlias;
            Field = pCampos;
            _tabla = pTabla;
            _top = pTop;
            _filtro = string.Join(" AND ", new[] { pFiltroBase, pFiltro }.Where(f => !string.IsNullOrWhiteSpace(f)).Select(f => "(" + f + ")"));
            _orden = pCampoOrden + " " + pDireccion;
            pTexto.TextChanged += (s, e) => Buscar(pTexto.Text);
            pTexto.ItemClick += (s, e) =>
            {
                if (e.Position < _filas.Count)
                    Seleccionar(_filas[e.Position]);
            };
        }

        /// <summary>The fields shown and searched ("a + b"); a query's table prefix ("a.") is
        /// dropped, as the search runs on the local table.</summary>
        public string Field
        {
            get { return string.Join(" + ", _campos); }
            set
            {
                _campos = value.Split('+').Select(c => c.Trim()).Select(c => c.Substring(c.IndexOf('.') + 1)).ToArray();
                _camposBusqueda = string.IsNullOrEmpty(_alias) ? _campos : _campos.Append(_alias).ToArray();
            }
        }

        void Buscar(string pTexto)
        {
            DataTable dt = GestorArchivos.ArchivoDat.Ds?.Tables[_tabla];
            if (dt == null || string.IsNullOrWhiteSpace(pTexto))
                return;
            string valor = pTexto.Trim().Replace("'", "''").Replace("[", "[[]").Replace("%", "[%]").Replace("*", "[*]");
            string patron = UsarOperadorIzquierda ? valor + "%" : "%" + valor + "%";
            string busqueda = string.Join(" OR ", _camposBusqueda.Select(c => "Convert(" + c + ", 'System.String') LIKE '" + patron + "'"));
            string filtro = _filtro == "" ? busqueda : _filtro + " AND (" + busqueda + ")";
            if (LoadingIndicator != null) LoadingIndicator.Visibility = Android.Views.ViewStates.Visible;
            _filas = dt.Select(filtro, _orden).Take(_top).ToList();
            List<string> textos = _filas.Select(f => string.Join(" ", _campos.Select(c => f[c].ToString()))).ToList();
            _texto.Adapter = new ArrayAdapter<string>(_activity, Android.Resource.Layout.SimpleDropDownItem1Line, textos);
            if (LoadingIndicator != null) LoadingIndicator.Visibility = Android.Views.ViewStates.Gone;
        }
    }
}
