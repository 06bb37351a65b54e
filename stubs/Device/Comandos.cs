// Stands in for the phone's touch screen, keys, sensors and network: the device's commands (one a line):
//   tap <id|text>          tap a view, a dialog button, a dialog list item or an open menu's item
//   tap <list> <n> [id]    tap row n of a list, or the view id (or text) inside that row (g.c id: in an expandable list)
//   type <id> <text>       put text into a field (replacing what it had); a date (16/12/2026) into a
//                          DatePicker, a time (10:30) into a TimePicker
//   pick <id> <n>          choose row n of a list / item n of a spinner / suggestion n of an auto-complete field (g or g.c in an expandable list;
//                          "pick dialog <n>" a dialog's list item)
//   hold <id|text> [n]     long-press a view, or row n of a list
//   menu <id|title>        press an item of the options menu
//   enter <id>             press Enter in a field (its key listeners, then the keyboard's action key)
//   back                   the back key
//   sign [id|text]         draw a signature on a signature pad (that view, the pad its caption names, or
//                          the first it holds; with no id, the first pad the finger reaches)
//   scan <code>            the barcode scanner on the screen reads the code (else it waits for the next scan)
//   gps <lat> <lon>        the device is at this position (the location providers and their listeners)
//   push <title> | <body> | key=value ...
//                          a push message to the app's messaging service (no title and body: data only)
//   wifi on|off            switch the device's network (the app's connectivity checks and its calls to the server)
//   screen                 show the screen again
//   wait [seconds]         let the app run a while (default 2 s), then show the screen
//   quit                   switch the device off
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Device
{
    /// <summary>A command the device can't carry out (no such view, row...): not the app's fault.</summary>
    public class ComandoInvalido : Exception
    {
        public ComandoInvalido(string mensaje) : base(mensaje) { }
    }

    public static class Comandos
    {
        public const string Ayuda = "commands: tap <id|text> | tap <list> <n> [id] | type <id> <text|16/12/2026|10:30> | pick <id> <n> | hold <id|text> [n] | menu <id|title> | enter <id> | back"
            + " | sign [id|text] | scan <code> | gps <lat> <lon> | push <title> | <body> | key=value ... | wifi on|off | screen | wait [s] | quit";

        /// <summary>Runs a command on the UI thread; returns a note for the screen, or null.</summary>
        public static string Ejecutar(string linea)
        {
            string[] p = linea.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string verbo = p[0].ToLowerInvariant(), resto = p.Length > 1 ? p[1].Trim() : "";
            switch (verbo)
            {
                case "screen": return null;
                case "wait": Phone.Esperar((int)(1000 * (double.TryParse(resto, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double s) ? s : 2))); return null;
                case "help": case "?": return Ayuda;
                case "back": Phone.SubMenuAbierto = null; Phone.Atras(); return null;
                case "wifi": Phone.CambiarWifi(resto != "off"); return "(wifi " + (Phone.WifiConectado ? "on" : "off") + ")";
                case "tap": return Tocar(resto);
                case "hold": return Mantener(resto);
                case "type":
                    {
                        string[] q = resto.Split(' ', 2);
                        View v = Buscar(q[0]) ?? throw new ComandoInvalido("no view '" + q[0] + "' on the screen");
                        if (v is DatePicker || v is TimePicker) return Fijar(v, q.Length > 1 ? q[1].Trim() : "");
                        TextView t = v as TextView;
                        if (t == null) throw new ComandoInvalido(q[0] + " is not a text field");
                        if (!v.Enabled) return "(" + q[0] + " is disabled)";
                        v.RequestFocus();
                        t.Text = q.Length > 1 ? q[1] : "";
                        return null;
                    }
                case "enter":
                    {
                        TextView t = Buscar(resto) as TextView;
                        if (t == null) throw new ComandoInvalido("no text field '" + resto + "' on the screen");
                        // The field's key listeners hear Enter first; what they leave is the keyboard's action.
                        t.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Enter));
                        t.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Enter));
                        return null;
                    }
                case "pick": return Elegir(resto);
                case "sign": return Firmar(resto);
                case "gps":
                    {
                        string[] q = resto.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        var c = System.Globalization.CultureInfo.InvariantCulture;
                        if (q.Length != 2 || !double.TryParse(q[0], System.Globalization.NumberStyles.Float, c, out double lat) || !double.TryParse(q[1], System.Globalization.NumberStyles.Float, c, out double lon)
                            || Math.Abs(lat) > 90 || Math.Abs(lon) > 180)
                            throw new ComandoInvalido("gps <latitude> <longitude>, e.g. gps 43.2630 -2.9350");
                        Phone.Ubicar(lat, lon);
                        return null;
                    }
                case "push": return Empujar(resto);
                case "scan":
                    if (resto.Length == 0) throw new ComandoInvalido("scan <code>");
                    return Phone.Escanear(resto) ? null : "(no scan is waiting: the code is kept for the next scan)";
                case "menu": return Menu(resto);
                default: return "unknown command. " + Ayuda;
            }
        }

        static Dialog DialogoArriba => Phone.DialogosEnOrden().FirstOrDefault();

        /// <summary>The windows the finger can reach, in this order: the dialogs over the activity
        /// (the top one first), else the activity itself; then the dialogs left open over the
        /// activities below it, which the device shows.</summary>
        static IEnumerable<View> Raices()
        {
            var dialogos = Phone.DialogosEnOrden();
            IEnumerable<View> Vistas(Dialog d)
            {
                if (d.Contenido != null) yield return d.Contenido;
                AlertDialog ad = d as AlertDialog;
                if (ad != null) foreach (var b in ad.Botones.Values) yield return b;
            }
            foreach (var v in dialogos.Where(Phone.SobreActual).SelectMany(Vistas)) yield return v;
            if (!dialogos.Any(Phone.SobreActual))
            {
                if (Phone.Actual?.ActionBar.Barra != null && Phone.Actual.ActionBar.IsShowing) yield return Phone.Actual.ActionBar.Barra;
                if (Phone.Actual?.Contenido != null) yield return Phone.Actual.Contenido;
            }
            foreach (var v in dialogos.Where(d => !Phone.SobreActual(d)).SelectMany(Vistas)) yield return v;
        }

        static IEnumerable<View> Visibles(View v)
        {
            if (v == null || v.Visibility != ViewStates.Visible) yield break;
            yield return v;
            ViewGroup g = v as ViewGroup;
            ListView lv = v as ListView;
            if (g != null && !(v is AdapterView) && !(v is SignaturePad.SignaturePadView))
                foreach (var h in g.Hijos) foreach (var x in Visibles(h)) yield return x;
            if (lv != null) foreach (var h in lv.Cabeceras) foreach (var x in Visibles(h)) yield return x;
        }

        /// <summary>A visible view by id name, else by its exact text, else by a text containing it,
        /// else by its kind (e.g. DatePicker: a platform dialog's picker has no id of the app).</summary>
        public static View Buscar(string clave)
        {
            var todas = Raices().SelectMany(Visibles).ToList();
            return todas.FirstOrDefault(v => string.Equals(v.IdNombre, clave, StringComparison.OrdinalIgnoreCase))
                ?? todas.FirstOrDefault(v => { string t = Rotulo(v); return t != null && string.Equals(t.Trim(), clave, StringComparison.OrdinalIgnoreCase); })
                ?? todas.FirstOrDefault(v => { string t = Rotulo(v); return t != null && t.Length > 0 && t.Contains(clave, StringComparison.OrdinalIgnoreCase); })
                ?? todas.FirstOrDefault(v => string.Equals(v.GetType().Name, clave, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>push &lt;title&gt; | &lt;body&gt; | key=value ...: a message to the app's messaging
        /// service; with no title and no body it carries data only. After the second bar come the
        /// data keys, each key=value, separated by bars or spaces (a value runs on to the next key=).</summary>
        static string Empujar(string resto)
        {
            string[] p = resto.Split('|');
            var datos = new Dictionary<string, string>();
            string clave = null;
            foreach (string parte in p.Skip(2))
                foreach (string palabra in parte.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    var m = System.Text.RegularExpressions.Regex.Match(palabra, "^([A-Za-z_][\\w.-]*)=(.*)$");
                    if (m.Success) datos[clave = m.Groups[1].Value] = m.Groups[2].Value;
                    else if (clave != null) datos[clave] += " " + palabra;
                    else throw new ComandoInvalido("push <title> | <body> | key=value ...");
                }
            if (!Phone.Push(p[0].Trim(), p.Length > 1 ? p[1].Trim() : "", datos)) return "(the app has no messaging service)";
            return null;
        }

        /// <summary>type into a date picker (16/12/2026) or a time picker (10:30): the wheels turn to it.</summary>
        static string Fijar(View v, string valor)
        {
            var cultura = System.Globalization.CultureInfo.InvariantCulture;
            if (!v.Enabled) return "(" + (v.IdNombre ?? v.GetType().Name) + " is disabled)";
            DatePicker dp = v as DatePicker;
            if (dp != null)
            {
                if (!DateTime.TryParseExact(valor, new[] { "d/M/yyyy", "yyyy-MM-dd" }, cultura, System.Globalization.DateTimeStyles.None, out DateTime f))
                    throw new ComandoInvalido("a date such as 16/12/2026");
                dp.UpdateDate(f.Year, f.Month - 1, f.Day);
                return null;
            }
            if (!DateTime.TryParseExact(valor, new[] { "H:mm", "H:mm:ss" }, cultura, System.Globalization.DateTimeStyles.None, out DateTime h))
                throw new ComandoInvalido("a time such as 10:30");
            var tp = (TimePicker)v;
            tp.Hour = h.Hour;
            tp.Minute = h.Minute;
            return null;
        }

        /// <summary>The text a view shows: a text view's, a signature pad's caption.</summary>
        static string Rotulo(View v) => v is TextView ? ((TextView)v).Text : v is SignaturePad.SignaturePadView ? ((SignaturePad.SignaturePadView)v).Caption.Text : null;

        /// <summary>sign [id|text]: the finger signs on a pad (that view, the pad its caption names, or
        /// the first in it; with no id, the first pad the finger reaches, a dialog's before the screen's).
        /// The views inside a pad are not reachable (Visibles stops at a pad).</summary>
        static string Firmar(string clave)
        {
            SignaturePad.SignaturePadView pad;
            if (clave.Length == 0)
                pad = Raices().SelectMany(Visibles).OfType<SignaturePad.SignaturePadView>().FirstOrDefault()
                    ?? throw new ComandoInvalido("no signature pad on the screen");
            else
            {
                View v = Buscar(clave) ?? throw new ComandoInvalido("no view '" + clave + "' on the screen");
                pad = Visibles(v).OfType<SignaturePad.SignaturePadView>().FirstOrDefault()
                    ?? throw new ComandoInvalido("no signature pad at '" + clave + "'");
            }
            if (!pad.Enabled) return "(the pad is disabled)";
            int n = pad.Firmar();
            return n < 0 ? "(the app took the touch on the pad: nothing drawn)" : n == 0 ? "(the pad takes no strokes)" : null;
        }

        static string Tocar(string clave)
        {
            var sub = Phone.SubMenuAbierto;
            if (sub != null)
            {
                var i = sub.Visibles.FirstOrDefault(x => Coincide(x, clave));
                if (i != null) { Phone.ElegirMenu(i); return null; }
            }
            foreach (var ad in Phone.DialogosEnOrden().OfType<AlertDialog>().Where(x => x.Items != null))
            {
                int k = Array.FindIndex(ad.Items, x => string.Equals(x, clave, StringComparison.OrdinalIgnoreCase));
                if (k >= 0) { ad.ElegirItem(k); return null; }
            }
            // tap <list> <n> [id|text]: a row of a list, or a view inside that row (g.c: a child row of an expandable list).
            string[] q = clave.Split(' ', 3);
            ExpandableListView el = q.Length == 3 && q[1].Contains('.') ? Buscar(q[0]) as ExpandableListView : null;
            IExpandableListAdapter ea = el?.ExpandableListAdapter;
            if (ea != null)
            {
                string[] gc = q[1].Split('.');
                int g = Fila(gc[0], ea.GroupCount), c = Fila(gc[1], ea.GetChildrenCount(g));
                View hijo = Visibles(ea.GetChildView(g, c, c == ea.GetChildrenCount(g) - 1, null, el)).FirstOrDefault(x => string.Equals(x.IdNombre, q[2], StringComparison.OrdinalIgnoreCase))
                    ?? throw new ComandoInvalido("no view '" + q[2] + "' in row " + q[1]);
                return !hijo.Enabled ? "(" + q[2] + " is disabled)" : hijo.Tocar() ? null : "(nothing happens)";
            }
            AdapterView lista = q.Length >= 2 && int.TryParse(q[1], out _) ? Buscar(q[0]) as AdapterView : null;
            if (lista != null)
            {
                int n = Fila(q[1], lista.Count);
                View fila = lista.Fila(n);
                if (q.Length == 2)
                    return fila.HasOnClickListeners ? (fila.Tocar() ? null : "(nothing happens)")
                        : lista.PerformItemClick(fila, n, lista.GetItemIdAtPosition(n)) ? null : "(nothing happens)";
                View dentro = Visibles(fila).FirstOrDefault(x => string.Equals(x.IdNombre, q[2], StringComparison.OrdinalIgnoreCase))
                    ?? Visibles(fila).FirstOrDefault(x => x is TextView && string.Equals(((TextView)x).Text.Trim(), q[2], StringComparison.OrdinalIgnoreCase))
                    ?? throw new ComandoInvalido("no view '" + q[2] + "' in row " + n);
                if (!dentro.Enabled) return "(" + q[2] + " is disabled)";
                return dentro.Tocar() ? null : "(nothing happens)";
            }
            View v = Buscar(clave) ?? throw new ComandoInvalido("no view '" + clave + "' on the screen");
            if (!v.Enabled) return "(" + clave + " is disabled)";
            if (!v.Tocar()) return "(nothing happens)";
            return null;
        }

        static string Mantener(string resto)
        {
            string[] q = resto.Split(' ');
            View v = Buscar(q[0]) ?? throw new ComandoInvalido("no view '" + q[0] + "' on the screen");
            AdapterView av = v as AdapterView;
            if (av != null && q.Length > 1) return av.PerformItemLongClick(Fila(q[1], av.Count)) ? null : "(nothing happens)";
            return v.PerformLongClick() ? null : "(nothing happens)";
        }

        static int Fila(string s, int n)
        {
            if (!int.TryParse(s, out int i) || i < 0 || i >= n) throw new ComandoInvalido("no row " + s + " (" + n + " rows)");
            return i;
        }

        static string Elegir(string resto)
        {
            string[] q = resto.Split(' ');
            if (q.Length < 2) throw new ComandoInvalido("pick <id> <n>");
            if (q[0] == "dialog")
            {
                AlertDialog ad = DialogoArriba as AlertDialog;
                if (ad == null || ad.Items == null) throw new ComandoInvalido("no dialog list on the screen");
                ad.ElegirItem(Fila(q[1], ad.Items.Length));
                return null;
            }
            View v = Buscar(q[0]) ?? throw new ComandoInvalido("no view '" + q[0] + "' on the screen");
            if (!v.Enabled) return "(" + q[0] + " is disabled)";
            ExpandableListView ex = v as ExpandableListView;
            AbsSpinner sp = v as AbsSpinner;
            AdapterView av = v as AdapterView;
            AutoCompleteTextView ac = v as AutoCompleteTextView;
            if (ex != null)
            {
                string[] gc = q[1].Split('.');
                ex.Tocar(int.Parse(gc[0]), gc.Length > 1 ? int.Parse(gc[1]) : -1);
                return null;
            }
            if (sp != null)
            {
                sp.SetSelection(Fila(q[1], sp.Count));
                return null;
            }
            if (av != null)
            {
                int i = Fila(q[1], av.Count);
                AbsListView al = av as AbsListView;
                if (al != null && al.ChoiceMode != ChoiceMode.None) al.SetItemChecked(i, !(al.ChoiceMode == ChoiceMode.Multiple && al.IsItemChecked(i)));
                return av.PerformItemClick(av.Fila(i), i, av.GetItemIdAtPosition(i)) ? null : "(nothing happens)";
            }
            if (ac != null)
            {
                ac.ElegirSugerencia(Fila(q[1], ac.Adapter?.Count ?? 0));
                return null;
            }
            throw new ComandoInvalido(q[0] + " is not a list");
        }

        static bool Coincide(MenuItem i, string clave) =>
            string.Equals(i.IdNombre, clave, StringComparison.OrdinalIgnoreCase) || string.Equals(i.TitleFormatted, clave, StringComparison.OrdinalIgnoreCase);

        static string Menu(string clave)
        {
            var m = Phone.SubMenuAbierto ?? Phone.Actual?.MenuOpciones;
            if (m == null) throw new ComandoInvalido("no menu on this screen");
            var todos = m.Visibles.Concat(m.Visibles.Where(i => i.HasSubMenu).SelectMany(i => ((Android.Views.Menu)i.SubMenu).Visibles));
            var item = todos.FirstOrDefault(i => Coincide(i, clave)) ?? throw new ComandoInvalido("no menu item '" + clave + "'");
            if (!item.IsEnabled) return "(" + clave + " is disabled)";
            Phone.ElegirMenu(item);
            return null;
        }
    }
}
