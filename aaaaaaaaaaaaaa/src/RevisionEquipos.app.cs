using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Views;

namespace aaaaaaaaaaaaaa
{
    public partial class RevisionEquipos
    {
        /// <summary>Lets the revision's equipment be edited or not, in the screen and in its list
        /// (NotificationHandler, when the job is reassigned; as DetalleRevision.HacerEditable).</summary>
        public void HacerEditable(bool pEditable)
        {
            bEditable = pEditable;
            if (oAdapter != null)
            {
                oAdapter.Editable = pEditable;
                oAdapter.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// The pickup of the equipment picked (pIdsEquipos) behind a progress bar: the revision's
        /// service and pickup are made, or the pickup the equipment already has is used
        /// (GenerarServicioTarea); then the pickup opens (GenerarRecogidaHandler).
        /// </summary>
        private void GenerarRecogidaEquipos(int[] pIdsEquipos)
        {
            if (pIdsEquipos == null || pIdsEquipos.Length == 0)
            {
                return;
            }
            GenerarRecogidaHandler estado = new GenerarRecogidaHandler { this_ = this, oServicioNE = new Negocio.ServicioNE(), oRecogidaNE = oRecogidaNE, oList = pIdsEquipos.Select(id => id.ToString()).ToList(), marcar_completos = true };
            estado.drRecogidaAux = oRecogidaNE.GetRecogidaRevision(oRevisionPlanificada.Codigo, pIdsEquipos);
            Global.FijarRotacion(this);
            UIHelper.CrearProgressBar("Telrator", "Generando recogida, por favor espere...", 0);
            GenerarServicioTarea tarea = new GenerarServicioTarea { estado = estado, mensaje_guardar = "" };
            Task.Factory.StartNew(tarea.GenerarServicio).ContinueWith(estado.OnTareaFinalizada);
        }

        /////////////////////////////////////////////////////////////////
        // CONTEXT MENU
        /////////////////////////////////////////////////////////////////

        /// <summary>The menus registered in OnCreate: the add icon's (add a new equipment, duplicate
        /// or edit the selected one) and the observations icon's (the technician's or the client's).</summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            try
            {
                base.OnCreateContextMenu(menu, v, menuInfo);
                if (v.Id == Resource.Id.btnListarObservaciones)
                {
                    menu.SetHeaderTitle("Observaciones");
                    menu.Add("Observaciones del técnico");
                    menu.Add("Observaciones del cliente");
                }
                else
                {
                    menu.SetHeaderTitle("Equipos");
                    menu.Add("Agregar equipo");
                    menu.Add("Duplicar equipo");
                    menu.Add("Editar equipo");
                }
            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message.ToString(), "TELRATOR", 0, true, false, false, false);
            }
        }

        public override bool OnContextItemSelected(IMenuItem item)
        {
            try
            {
                // Items are matched by their title text, as added in OnCreateContextMenu.
                switch (item.TitleFormatted.ToString())
                {
                    case "Observaciones del técnico":
                        AbrirListadoObservaciones(1, typeof(ListadoObservacionesTecnico), "Observaciones del técnico");
                        break;
                    case "Observaciones del cliente":
                        AbrirListadoObservaciones(2, typeof(ListadoObservacionesCliente2), "Observaciones del cliente");
                        break;
                    case "Agregar equipo":
                        AgregarEquipo(0);
                        break;
                    case "Duplicar equipo":
                    case "Editar equipo":
                        if (oAdapter == null || oAdapter.GetSeletectId() == 0)
                        {
                            Consola.MostrarMensaje("Seleccione un equipo", "", 0, true);
                        }
                        else if (item.TitleFormatted.ToString() == "Duplicar equipo")
                        {
                            AgregarEquipo(oAdapter.GetSeletectId());
                        }
                        else
                        {
                            EditarAgregarEquipo(item);
                        }
                        break;
                    default:
                        return base.OnContextItemSelected(item);
                }
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source, "");
            }
            return true;
        }

        /// <summary>
        /// The observations of the zone's revisions (those MostrarListado counts on the icon): a
        /// ListadoGeneral of kind pIdTipoListado (1 the technician's, 2 the client's); a new one
        /// goes to the selected equipment's revision, or to the zone's first.
        /// </summary>
        private void AbrirListadoObservaciones(int pIdTipoListado, Type pPantalla, string pTitulo)
        {
            List<int> oRevisiones = oAdapter == null ? new List<int>() : oAdapter.GetDicRevisiones().Values.Distinct().ToList();
            int idRevisionEquipo = oEquipamientoSelected != null ? oAdapter.GetIdRevisionEquipamiento(oEquipamientoSelected) : 0;
            if (idRevisionEquipo == 0 && oRevisiones.Count > 0)
            {
                idRevisionEquipo = oRevisiones[0];
            }
            string strFiltro = "IdObjRevision IN (" + (oRevisiones.Count > 0 ? string.Join(",", oRevisiones) : "0") + ")";

            List<string> oColumnas = new List<string> { "Fecha", "Descripcion" };
            List<string> oAlias = new List<string> { "Fecha", "Observación" };
            if (pIdTipoListado == 1)
            {
                // The technician's notes of an equipment belong to its review, not to the zone.
                strFiltro = "(IdObjEquipamiento is null OR IdObjEquipamiento = 0) AND " + strFiltro;
                oColumnas.Add("Tecnico");
                oAlias.Add("Técnico");
            }

            Intent intent = new Intent(this.BaseContext, pPantalla);
            intent.PutStringArrayListExtra("Columnas", oColumnas);
            intent.PutStringArrayListExtra("ColumnasAlias", oAlias);
            intent.PutExtra("IdTipoListado", pIdTipoListado);
            intent.PutExtra("IdRevision", oRevisionPlanificada.IdObjeto);
            intent.PutExtra("IdRevisionEquipo", idRevisionEquipo);
            intent.PutExtra("IdZonaDetalle", oZonaDetalleRevision.IdObjeto.ToString());
            if (oZona != null)
            {
                intent.PutExtra("IdZona", oZona.IdObjeto);
            }
            intent.PutExtra("IdObjTipoEquipamientoSistema", oTipoEquipamientoSistema.IdObjeto);
            intent.PutExtra("Filtro", strFiltro);
            intent.PutExtra("Orden", "IdObjeto Desc");
            intent.PutExtra("Titulo", pTitulo);
            ControlActividad.RegistrarTrabajandoAutomatico(this, oRevisionPlanificada.Codigo);
            StartActivityForResult(intent, 1030);
        }
    }
}
