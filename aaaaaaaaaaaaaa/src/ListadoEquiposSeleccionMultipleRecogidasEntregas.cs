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
    /// Picks one or more equipment (entities T read with the extras Filtro and Orden, shown in the
    /// columns Columnas titled ColumnasAlias) for a pickup or delivery. The accept button asks
    /// MensajeConfirmacion and returns the checked ids as IdsSeleccionados (Result.Ok) to the
    /// screen that opened it, which adds them to the job.
    /// </summary>
    public class ListadoEquiposSeleccionMultipleRecogidasEntregas<T> : Activity
    {
        private readonly HashSet<int> oSeleccionados = new HashSet<int>();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Consola.SetContext(this);
            Title = Intent.GetStringExtra("TituloBarra");

            var oAdapter = new GeneralListViewAdapter<T>(this, this, Intent.GetStringArrayListExtra("Columnas") ?? new List<string>(),
                Intent.GetStringExtra("Filtro") ?? "", Intent.GetStringExtra("Orden") ?? "", Intent.GetStringExtra("Titulo"), null, true,
                Intent.GetStringArrayListExtra("ColumnasAlias") ?? new List<string>());
            oAdapter.Editable = false;
            oAdapter.TextoCheck = "Seleccionar";
            GeneralListViewAdapter<T>.ClearChecks();
            oAdapter.CheckEvent += (s, e) =>
            {
                int id = (int)((ListadoEventArgs)e).Parameter;
                if (((CheckedTextView)s).Checked) oSeleccionados.Add(id); else oSeleccionados.Remove(id);
            };

            var oContenido = new LinearLayout(this) { Orientation = Orientation.Vertical };
            oContenido.AddView(new TextView(this) { Text = Intent.GetStringExtra("Titulo") });
            oContenido.AddView(new ListView(this) { Id = Resource.Id.lstListado, Adapter = oAdapter });
            var btnAceptar = new Button(this) { Text = "Aceptar" };
            btnAceptar.Click += (s, e) => Confirmar();
            oContenido.AddView(btnAceptar);
            SetContentView(oContenido);
        }

        private void Confirmar()
        {
            if (oSeleccionados.Count == 0)
            {
                Toast.MakeText(this, "No se ha seleccionado ningún equipo", ToastLength.Short).Show();
                return;
            }
            new AlertDialog.Builder(this)
                .SetMessage(Intent.GetStringExtra("MensajeConfirmacion") ?? "")
                .SetPositiveButton("Si", delegate
                {
                    Intent oResultado = new Intent();
                    oResultado.PutExtra("IdsSeleccionados", oSeleccionados.ToArray());
                    SetResult(Result.Ok, oResultado);
                    Finish();
                })
                .SetNegativeButton("No", delegate { })
                .Show();
        }
    }
}
