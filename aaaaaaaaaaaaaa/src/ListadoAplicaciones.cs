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
    /// the one picked is added to the revision as an empty zone, saved locally, and the screen closes with Ok and its IdZona.</summary>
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
            ListView lista = new ListView(this) { Id = Resource.Id.lstAplicaciones };
            lista.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, oZonas.Select(z => z.Descripcion).ToList());
            lista.ItemClick += (s, e) =>
            {
                long idZonaDetalle = 0;
                int idZona = oZonas[e.Position].IdObjeto;
                try
                {
                    oZonaDetalleRevisionNE.AgregarZonaVacia(oRevision, idZona, ref idZonaDetalle, codigo, false, true);
                }
                catch (System.Exception ex) when (ex.Message == "descargar_zonas")
                {
                    // As DetalleRevision's add-zone does: the revision's first zone is downloaded (its model
                    // gives the new zone's file), then the zone is added again.
                    DataRow drPrimera = oZonaDetalleRevisionNE.GetDataTable().AsEnumerable()
                        .Where(r => r.RowState != DataRowState.Deleted && codigo.Equals(r["CodigoRevision"]) && r.Field<int>("IdObjZona") > 0)
                        .OrderBy(r => r.Field<int>("IdObjZona")).First();
                    DataProvider.DescargarRevision(drPrimera.Field<int>("IdObjZona"), oRevision.FechaPrevista.ToUniversalTime().ToShortDateString2(), oRevision.IdObjCentro, drPrimera.Field<int>("IdObjPeriodicidad"), codigo);
                    oZonaDetalleRevisionNE.AgregarZonaVacia(oRevision, idZona, ref idZonaDetalle, codigo, true, true);
                }
                Global.GuardarCambiosLocalesGeneralDirecto(false);
                SetResult(Result.Ok, new Android.Content.Intent().PutExtra("IdZona", idZona));
                Finish();
            };
            SetContentView(lista);
            if (oZonas.Count == 0)
                Toast.MakeText(this, "El centro no tiene mas zonas que agregar", ToastLength.Long).Show();
        }
    }
}
