using System.Collections.Generic;
using System.Data;
using Android.App;
using Android.OS;
using Android.Widget;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The workshop list, opened from Trabajos and Revisiones: the open workshop jobs
    /// (TallerNE.GetAllDataRow), in the columns its openers pass (Columnas: Codigo and
    /// FechaRegistro, which the icon's opener leaves to the list).
    /// </summary>
    [Activity(Label = "Taller")]
    public class ListadoTaller : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Consola.SetContext(this);
            var oColumnas = Intent.GetStringArrayListExtra("Columnas") ?? new List<string> { "Codigo", "FechaRegistro" };
            var oAdapter = new GeneralListViewAdapter<DataRow>(this, this, oColumnas, "", "", Title, new TallerNE().GetAllDataRow(), false, oColumnas);
            oAdapter.Editable = false;
            SetContentView(new ListView(this) { Id = Resource.Id.lstListado, Adapter = oAdapter });
        }
    }
}
