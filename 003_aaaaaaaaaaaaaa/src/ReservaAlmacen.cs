using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Entidades;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The warehouse reservation, opened from its icon in Trabajos, as Trabajos.ReservarAlmacen's
    /// dialog (dialog_reservar_equipo) makes it: the technician picks an inventory centre, one of its
    /// systems or equipment types and the destination warehouse, then ticks the equipment to reserve
    /// in ListadoEquiposSustitucion; its answer (request 2005) closes the screen.
    /// </summary>
    [Activity(Label = "Reserva de almacén")]
    public class ReservaAlmacen : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.dialog_reservar_equipo);
            Consola.SetContext(this);

            TipoEquipamientoNE oTipoEquipamientoNE = new TipoEquipamientoNE();
            ConfTipoEqNE oConfTipoEqNE = new ConfTipoEqNE();
            List<Centro> oListInventarios = new CentroNE().GetInventariosSustitucion();
            List<Almacen> oListAlmacen = new AlmacenNE().GetAll("", "descripcion asc");
            List<TipoEquipamiento> oListSistemas = new List<TipoEquipamiento>();

            Spinner cmbCentro = FindViewById<Spinner>(Resource.Id.cmbCentro);
            Spinner cmbSistema = FindViewById<Spinner>(Resource.Id.cmbSistema);
            Spinner cmbAlmacen = FindViewById<Spinner>(Resource.Id.cmbAlmacen);
            Global.CargarComboListaItems("Centro", cmbCentro, oListInventarios, "Descripcion");
            Global.CargarComboListaItems("Almacen", cmbAlmacen, oListAlmacen, "Descripcion");
            cmbSistema.Enabled = false;

            // The systems depend on the inventory centre, as in the dialog.
            cmbCentro.ItemSelected += (s, e) =>
            {
                if (e.Id <= 0)
                    return;
                oListSistemas = oTipoEquipamientoNE.GetTiposEquiposCentroZona(oListInventarios[(int)e.Id - 1].IdObjeto);
                if (oListSistemas.Count > 0)
                {
                    cmbSistema.Enabled = true;
                    Global.CargarComboListaItems("Sistema / Tipo de Equipamiento", cmbSistema, oListSistemas, "Descripcion");
                }
                else
                    Consola.MostrarMensaje("El inventario seleccionado no tiene sistemas o tipos de equipamientos registrados");
            };

            FindViewById<Button>(Resource.Id.btnAceptarReservarEquipo).Click += (a, b) =>
            {
                if (cmbSistema.SelectedItemPosition <= 0)
                {
                    Consola.MostrarMensaje("Seleccione un sistema o tipo de equipamiento");
                    return;
                }
                if (cmbAlmacen.SelectedItemPosition <= 0)
                {
                    Consola.MostrarMensaje("Seleccione  el almacen de destíno del técnico");
                    return;
                }
                Centro oCentro = oListInventarios[cmbCentro.SelectedItemPosition - 1];
                TipoEquipamiento oTipoEquipamiento = oListSistemas[cmbSistema.SelectedItemPosition - 1];
                List<ConfTipoEq> oConfiguraciones = oConfTipoEqNE.GetAll(oTipoEquipamiento, true);

                Intent oListadoEquiposSustitucion = new Intent(this, typeof(ListadoEquiposSustitucion));
                oListadoEquiposSustitucion.PutExtra("Filtro", "ExcluirRevision=0 AND Activo=1 AND IdObjCentro=" + oCentro.IdObjeto + " And IdObjTipoEquipamiento=" + oTipoEquipamiento.IdObjeto);
                oListadoEquiposSustitucion.PutExtra("Orden", oConfTipoEqNE.GetAtributoPorDefecto(oTipoEquipamiento).NombreAtributo + " ASC");
                oListadoEquiposSustitucion.PutExtra("Titulo", "Seleccione uno o mas equipos para reservar");
                oListadoEquiposSustitucion.PutExtra("TituloBarra", oTipoEquipamiento.Descripcion);
                oListadoEquiposSustitucion.PutExtra("idTipoEquipamiento", oTipoEquipamiento.IdObjeto);
                oListadoEquiposSustitucion.PutExtra("IdCentro", oCentro.IdObjeto);
                oListadoEquiposSustitucion.PutExtra("IdAlmacen_Destino", oListAlmacen[cmbAlmacen.SelectedItemPosition - 1].IdObjeto);
                oListadoEquiposSustitucion.PutExtra("disponible", 1);
                oListadoEquiposSustitucion.PutExtra("MensajeConfirmacion", "Esta seguro que quiere reservar los equipos seleccionados");
                oListadoEquiposSustitucion.PutStringArrayListExtra("Columnas", oConfiguraciones.Select(c => c.NombreAtributo).ToList());
                oListadoEquiposSustitucion.PutStringArrayListExtra("ColumnasAlias", oConfiguraciones.Select(c => c.Alias != "" ? c.Alias : c.NombreAtributo).ToList());
                oListadoEquiposSustitucion.PutExtra("AccionReturn", "seleccionar_equipos_almacen");
                StartActivityForResult(oListadoEquiposSustitucion, 2005);
            };

            FindViewById<Button>(Resource.Id.btnCancelarReservarEquipo).Click += (a, b) => Finish();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == 2005 && resultCode == Result.Ok)
                Finish();
        }
    }
}
