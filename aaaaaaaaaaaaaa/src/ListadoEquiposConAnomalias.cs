using System.Collections.Generic;
using System.Data;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// Picks equipment to add to a corrective action (idAccionCorrectiva): the equipment of the type,
    /// centre and zone given, only the ones with open anomalies of the revision CodigoRevision when
    /// ConAnomalias is 1. Accept adds the checked ones to the action and closes with Ok.
    /// </summary>
    [Activity(Label = "Equipos")]
    public class ListadoEquiposConAnomalias : Activity
    {
        private readonly AccionCorrectivaNE oAccionCorrectivaNE = new AccionCorrectivaNE();
        private readonly HashSet<int> oSeleccionados = new HashSet<int>();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            int idTipoEquipamiento = Intent.GetIntExtra("idTipoEquipamiento", 0);
            int idCentro = Intent.GetIntExtra("idCentro", 0);
            int idZona = Intent.GetIntExtra("idZona", 0);
            int idAccionCorrectiva = Intent.GetIntExtra("idAccionCorrectiva", 0);
            string strCodigoRevision = Intent.GetStringExtra("CodigoRevision") ?? "";
            IList<string> oColumnas = Intent.GetStringArrayListExtra("Columnas");

            List<DataRow> oEquipos = Intent.GetIntExtra("ConAnomalias", 0) == 1
                ? oAccionCorrectivaNE.GetEquipamientosConAnomalias(idTipoEquipamiento, idCentro, idZona, strCodigoRevision)
                : oAccionCorrectivaNE.GetEquipamientosGeneral(idTipoEquipamiento, idCentro, idZona);
            GeneralListViewAdapter<DataRow>.ClearChecks();
            var oAdapter = new GeneralListViewAdapter<DataRow>(this, this, oColumnas, "", "", "", oEquipos, true, Intent.GetStringArrayListExtra("ColumnasAlias"));
            oAdapter.Editable = false;
            oAdapter.CheckEvent += (sender, e) =>
            {
                int id = (int)((ListadoEventArgs)e).Parameter;
                if (((CheckedTextView)sender).Checked) oSeleccionados.Add(id); else oSeleccionados.Remove(id);
            };

            var oPantalla = new LinearLayout(this) { Orientation = Orientation.Vertical };
            oPantalla.AddView(new TextView(this) { Text = Intent.GetStringExtra("Titulo") });
            var oCabecera = new LinearLayout(this) { Id = Resource.Id.fixed_header };
            oPantalla.AddView(oCabecera);
            oPantalla.AddView(new ListView(this) { Id = Resource.Id.lstListado, Adapter = oAdapter });
            var btnAceptar = new Button(this) { Id = Resource.Id.btnAceptar, Text = "Aceptar" };
            oPantalla.AddView(btnAceptar);
            SetContentView(oPantalla);
            oAdapter.CreateFixedHeader(oColumnas.Count, oPantalla, Resource.Id.fixed_header);

            btnAceptar.Click += (a, b) =>
            {
                foreach (DataRow oEquipo in oEquipos.Where(e => oSeleccionados.Contains(e.Field<int>("IdObjeto"))))
                    oAccionCorrectivaNE.AgregarEquipo(idAccionCorrectiva, oEquipo, "", strCodigoRevision);
                SetResult(Result.Ok);
                Finish();
            };
        }
    }
}
