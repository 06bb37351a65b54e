using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The equipment (T) the caller filters (Filtro, Orden, Columnas, ColumnasAlias, Titulo), to
    /// tick one or more. Confirming asks MensajeConfirmacion and returns, with the intent's action
    /// set to AccionReturn, the ticked ids ("ids") and the caller's IdCentro, IdAlmacen
    /// (IdAlmacen_Destino) and IdTipoEquipamiento.
    /// </summary>
    public class ListadoEquiposSeleccionMultiple<T> : Activity
    {
        readonly HashSet<int> oSeleccionados = new HashSet<int>();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Consola.SetContext(this);
            Title = Intent.GetStringExtra("TituloBarra") ?? Intent.GetStringExtra("Titulo");

            GeneralListViewAdapter<T>.ClearChecks();
            GeneralListViewAdapter<T> oAdapter = new GeneralListViewAdapter<T>(this, this, Intent.GetStringArrayListExtra("Columnas") ?? new List<string>(), Intent.GetStringExtra("Filtro"),
                Intent.GetStringExtra("Orden"), Intent.GetStringExtra("Titulo"), null, true, Intent.GetStringArrayListExtra("ColumnasAlias") ?? new List<string>());
            oAdapter.CheckEvent += (sender, e) =>
            {
                int id = (int)((ListadoEventArgs)e).Parameter;
                if (((CheckedTextView)sender).Checked)
                    oSeleccionados.Add(id);
                else
                    oSeleccionados.Remove(id);
            };

            LinearLayout pantalla = new LinearLayout(this) { Orientation = Orientation.Vertical };
            pantalla.AddView(new TextView(this) { Text = Intent.GetStringExtra("Titulo") });
            pantalla.AddView(new ListView(this) { Id = Resource.Id.lstListado, Adapter = oAdapter });
            Button btnConfirmar = new Button(this) { Text = "Confirmar" };
            btnConfirmar.Click += Confirmar;
            pantalla.AddView(btnConfirmar);
            SetContentView(pantalla);
        }

        void Confirmar(object sender, EventArgs e)
        {
            if (oSeleccionados.Count == 0)
            {
                Consola.MostrarMensaje("Seleccione uno o mas equipos", "Telrator", 0, true);
                return;
            }
            new AlertDialog.Builder(this)
                .SetMessage(Intent.GetStringExtra("MensajeConfirmacion"))
                .SetPositiveButton("Si", delegate { Devolver(); })
                .SetNegativeButton("No", delegate { })
                .Show();
        }

        void Devolver()
        {
            Intent oResultado = new Intent(Intent.GetStringExtra("AccionReturn"));
            oResultado.PutStringArrayListExtra("ids", oSeleccionados.Select(id => id.ToString()).ToList());
            oResultado.PutExtra("IdCentro", Intent.GetIntExtra("IdCentro", 0));
            oResultado.PutExtra("IdAlmacen", Intent.GetIntExtra("IdAlmacen_Destino", 0));
            oResultado.PutExtra("IdTipoEquipamiento", Intent.GetIntExtra("idTipoEquipamiento", 0));
            SetResult(Result.Ok, oResultado);
            Finish();
        }
    }
}
