using System.Collections.Generic;
using System.Data;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Entidades;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>Adding a zone to the revision (extra codigo_revision): the centre's zones the revision doesn't have yet;
    /// the one picked is added to the revision as an empty zone, saved locally, and the screen closes with Ok.</summary>
    [Activity(Label = "Nueva zona", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ListadoAplicaciones : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            string codigo = Intent.GetStringExtra("codigo_revision");
            RevisionPlanificadaTecnico oRevision = new RevisionPlanificadaTecnicoNE().GetByCodigo(codigo, true);
            ZonaDetalleRevisionNE oZonaDetalleRevisionNE = new ZonaDetalleRevisionNE();
            HashSet<int> enRevision = oZonaDetalleRevisionNE.GetDataTable().AsEnumerable()
                .Where(r => r.RowState != DataRowState.Deleted && codigo.Equals(r["CodigoRevision"])).Select(r => r.Field<int>("IdObjZona")).ToHashSet();
            List<Zona> oZonas = new ZonaNE().GetAll("IdObjCentro=" + oRevision.IdObjCentro, "descripcion ASC").Where(z => !enRevision.Contains(z.IdObjeto)).ToList();
            ListView lista = new ListView(this);
            lista.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, oZonas.Select(z => z.Descripcion).ToList());
            lista.ItemClick += (s, e) =>
            {
                long idZonaDetalle = 0;
                oZonaDetalleRevisionNE.AgregarZonaVacia(oRevision, oZonas[e.Position].IdObjeto, ref idZonaDetalle, codigo, false, true);
                Global.GuardarCambiosLocalesGeneralDirecto(false);
                SetResult(Result.Ok);
                Finish();
            };
            SetContentView(lista);
            if (oZonas.Count == 0)
                Toast.MakeText(this, "El centro no tiene mas zonas que agregar", ToastLength.Long).Show();
        }
    }
}
