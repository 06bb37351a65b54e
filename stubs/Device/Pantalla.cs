// Stands in for the phone's screen, shown as text: the top activity (its title, visible views with
// their id name, text and state, list rows drawn by the adapter, pickers, signature pads, a web
// view's text, options menu), the open dialogs with their buttons (those over the top activity,
// then those left open over the activities below it), an open context menu, the toasts shown and
// the errors the app let through.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Device
{
    public static class Pantalla
    {
        public const int MaxFilas = 40;

        public static string Mostrar()
        {
            var s = new StringBuilder();
            Activity a = Phone.Actual;
            if (a == null) s.AppendLine("(no activity: the app is closed)");
            else
            {
                string titulo = a.Title ?? Phone.Texto(Etiqueta(a));
                s.AppendLine("== " + a.GetType().Name + (titulo != null && titulo != a.GetType().Name ? " \"" + titulo + "\"" : "") + " ==");
                if (a.ActionBar.IsShowing && a.ActionBar.Barra != null)
                {
                    // The action bar's custom view, above a rule.
                    Vistas(s, a.ActionBar.Barra, "  ");
                    s.AppendLine("  " + new string('-', 30));
                }
                Vistas(s, a.Contenido, "  ");
                if (a.MenuOpciones != null && a.MenuOpciones.HasVisibleItems)
                    s.AppendLine("  menu: " + string.Join(" | ", a.MenuOpciones.Visibles.Select(Opcion)));
            }
            // The dialogs over this activity, then those left open over the activities below it
            // (the finger reaches them too), as they stand while the app's tasks open and close dialogs.
            Dialog[] dialogos;
            lock (Phone.Dialogos) dialogos = Phone.Dialogos.ToArray();
            foreach (Dialog d in dialogos.Where(Phone.SobreActual))
                Dialogo(s, d, null);
            foreach (Dialog d in dialogos.Where(d => !Phone.SobreActual(d)))
                Dialogo(s, d, d.Context.GetType().Name);
            if (Phone.SubMenuAbierto != null)
            {
                s.AppendLine("-- menu" + (Phone.SubMenuAbierto.Cabecera != null ? " \"" + Phone.SubMenuAbierto.Cabecera + "\"" : "") + " --");
                foreach (var i in Phone.SubMenuAbierto.Visibles) s.AppendLine("  " + Opcion(i));
            }
            lock (Phone.Toasts)
            {
                foreach (string t in Phone.Toasts) s.AppendLine("toast: " + t);
                Phone.Toasts.Clear();
            }
            foreach (string e in Phone.Errores) s.AppendLine("! app error: " + e);
            Phone.Errores.Clear();
            return s.ToString().TrimEnd('\n');
        }

        static string Etiqueta(Activity a) =>
            a.GetType().GetCustomAttributes(typeof(ActivityAttribute), true).OfType<ActivityAttribute>().FirstOrDefault()?.Label;

        static string Opcion(MenuItem i) =>
            (i.IdNombre != null ? "[" + i.IdNombre + "] " : "") + i.TitleFormatted + (i.IsEnabled ? "" : " (disabled)") + (i.HasSubMenu ? " >" : "");

        static void Dialogo(StringBuilder s, Dialog d, string debajo)
        {
            var ad = d as AlertDialog;
            s.AppendLine("-- dialog" + (d.Titulo != null ? " \"" + d.Titulo + "\"" : "") + (d is ProgressDialog ? " (progress)" : "")
                + (debajo != null ? " (left open over " + debajo + ", below)" : "") + " --");
            if (ad?.Mensaje != null) s.AppendLine("  " + ad.Mensaje.Replace("\n", "\n  "));
            if (ad?.Items != null)
                for (int i = 0; i < ad.Items.Length; i++)
                    s.AppendLine("  [" + i + "] " + (ad.Marcados != null ? (ad.Marcados[i] ? "[x] " : "[ ] ") : ad.Elegido == i ? "(o) " : "") + ad.Items[i]);
            Vistas(s, d.Contenido, "  ");
            if (ad != null && ad.Botones.Count > 0)
                s.AppendLine("  buttons: " + string.Join(" ", ad.Botones.OrderBy(b => -b.Key).Select(b => "[" + b.Value.Text + "]")));
        }

        /// <summary>Visible views: leaves with an id or a text, and lists with their rows.</summary>
        public static void Vistas(StringBuilder s, View v, string sangria)
        {
            if (v == null || v.Visibility != ViewStates.Visible) return;
            AdapterView av = v as AdapterView;
            if (av != null) { Lista(s, av, sangria); return; }
            if (v is DatePicker || v is TimePicker)
            {
                // A picker: the date or time its wheels show.
                string valor = v is DatePicker ? ((DatePicker)v).DateTime.ToString("dd'/'MM'/'yyyy") : ((TimePicker)v).Hour.ToString("00") + ":" + ((TimePicker)v).Minute.ToString("00");
                s.AppendLine(sangria + (v.IdNombre ?? "").PadRight(24) + " " + v.GetType().Name + " " + valor + (v.Enabled ? "" : " (disabled)"));
                return;
            }
            var pad = v as SignaturePad.SignaturePadView;
            if (pad != null)
            {
                // A signature pad: its caption and whether anything is drawn on it.
                s.AppendLine(sangria + (v.IdNombre ?? "").PadRight(24) + " SignaturePadView" + (pad.Caption.Text.Length > 0 ? " \"" + pad.Caption.Text + "\"" : "")
                    + (pad.IsBlank ? " (blank)" : " (signed: " + pad.Trazos.Count + " strokes)") + (pad.Enabled && pad.EnabledPad ? "" : " (disabled)"));
                return;
            }
            var w = v as Android.Webkit.WebView;
            if (w != null)
            {
                // A page: the text it was given, line by line, or the URL it loads.
                s.AppendLine(sangria + (v.IdNombre ?? "").PadRight(24) + " WebView" + (w.Texto != null ? "" : w.Url != null ? " (url " + w.Url + ")" : " (blank)"));
                if (w.Texto != null) foreach (string l in w.Texto.Split('\n')) s.AppendLine(sangria + "  | " + l);
                return;
            }
            var g = v as ViewGroup;
            if (g != null)
            {
                foreach (var h in g.Hijos) Vistas(s, h, sangria);
                return;
            }
            string desc = Describir(v);
            if (desc != null) s.AppendLine(sangria + desc);
            // The suggestions an auto-complete field drops down ("pick <id> <n>" takes one).
            var ac = v as AutoCompleteTextView;
            if (ac != null && ac.Adapter != null)
                for (int i = 0; i < ac.Adapter.Count && i < MaxFilas; i++) s.AppendLine(sangria + "  [" + i + "] " + ac.Adapter.GetItem(i));
        }

        public static string Describir(View v)
        {
            string texto = Texto(v);
            if (v.IdNombre == null && string.IsNullOrEmpty(texto)) return null;
            var d = new StringBuilder();
            TextView t = v as TextView;
            ICheckable c = v as ICheckable;
            ImageView i = v as ImageView;
            d.Append(v.IdNombre != null ? v.IdNombre.PadRight(24) + " " : "".PadRight(25));
            d.Append(v.GetType().Name);
            if (!string.IsNullOrEmpty(texto)) d.Append(" \"" + texto.Replace("\n", "\\n") + "\"");
            else if (t != null && !string.IsNullOrEmpty(t.Hint)) d.Append(" (hint \"" + t.Hint + "\")");
            if (c != null) d.Append(c.Checked ? " [x]" : " [ ]");
            if (i != null && i.Imagen != null) d.Append(" (" + i.Imagen + ")");
            if (t != null && t.Error != null) d.Append(" (error: " + t.Error + ")");
            if (!v.Enabled) d.Append(" (disabled)");
            return d.ToString();
        }

        public static string Texto(View v)
        {
            TextView t = v as TextView;
            if (t != null) return t.Oculto ? new string('*', t.Text.Length) : t.Text;
            return null;
        }

        /// <summary>The views of a row that take a tap of their own ("tap list n id").</summary>
        static string Tocables(View fila)
        {
            var ids = new List<string>();
            void Juntar(View v)
            {
                if (v == null || v.Visibility != ViewStates.Visible) return;
                if (v.IdNombre != null && v.HasOnClickListeners) ids.Add(v.IdNombre);
                var g = v as ViewGroup;
                if (g != null && !(v is AdapterView)) foreach (var h in g.Hijos) Juntar(h);
            }
            Juntar(fila);
            return ids.Count == 0 ? "" : "  {" + string.Join(" ", ids.Distinct()) + "}";
        }

        /// <summary>A list drawn by the app's adapter; an exception in the adapter (a row's GetView)
        /// is the app's error on this command, as on a phone, and the rows drawn so far stay.</summary>
        static void Lista(StringBuilder s, AdapterView av, string sangria)
        {
            try { Filas(s, av, sangria); }
            catch (System.Exception ex)
            {
                Phone.Errores.Add(Telefono.Fallo(ex));
                s.AppendLine(sangria + "  (" + (av.IdNombre ?? av.GetType().Name) + ": the app's adapter failed to draw its rows)");
            }
        }

        static void Filas(StringBuilder s, AdapterView av, string sangria)
        {
            string nombre = av.IdNombre ?? "";
            Spinner sp = av as Spinner;
            if (sp != null)
            {
                string elegido = sp.SelectedItemPosition >= 0 && sp.SelectedItemPosition < sp.Count ? Phone.Textos(sp.Fila(sp.SelectedItemPosition)) : "";
                s.AppendLine(sangria + nombre.PadRight(24) + " Spinner \"" + elegido + "\" (" + (sp.SelectedItemPosition + 1) + "/" + sp.Count + ")" + (sp.Enabled ? "" : " (disabled)"));
                return;
            }
            ExpandableListView ex = av as ExpandableListView;
            if (ex != null && ex.ExpandableListAdapter != null)
            {
                var ea = ex.ExpandableListAdapter;
                s.AppendLine(sangria + nombre.PadRight(24) + " ExpandableListView, " + ea.GroupCount + " groups");
                for (int g = 0; g < ea.GroupCount && g < MaxFilas; g++)
                {
                    bool abierto = ex.IsGroupExpanded(g);
                    s.AppendLine(sangria + "  [" + g + "] " + (abierto ? "v " : "> ") + Phone.Textos(ea.GetGroupView(g, abierto, null, ex)));
                    if (abierto)
                        for (int c = 0; c < ea.GetChildrenCount(g); c++)
                            s.AppendLine(sangria + "    [" + g + "." + c + "] " + Phone.Textos(ea.GetChildView(g, c, c == ea.GetChildrenCount(g) - 1, null, ex)));
                }
                return;
            }
            int n = av.Count;
            s.AppendLine(sangria + nombre.PadRight(24) + " " + av.GetType().Name + ", " + n + " rows" + (av.Enabled ? "" : " (disabled)"));
            ListView lv = av as ListView;
            AbsListView al = av as AbsListView;
            if (lv != null) foreach (var h in lv.Cabeceras) Vistas(s, h, sangria + "  ");
            for (int i = 0; i < n && i < MaxFilas; i++)
            {
                string marca = al != null && al.ChoiceMode != ChoiceMode.None ? (al.IsItemChecked(i) ? "[x] " : "[ ] ") : "";
                View fila = av.Fila(i);
                s.AppendLine(sangria + "  [" + i + "] " + marca + Phone.Textos(fila) + Tocables(fila));
            }
            if (n > MaxFilas) s.AppendLine(sangria + "  ... " + (n - MaxFilas) + " more");
            if (n == 0 && av.EmptyView != null) Vistas(s, av.EmptyView, sangria + "  ");
        }
    }
}
