#region Using
using System;
using System.Data;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

using Entidades;
using Negocio;

using Android.App;
using Android.Widget;
using Android.Graphics;
using Android.Views;
using Android.Content;
using FlatUI;
#endregion
namespace aaaaaaaaaaaaaa
{
    public partial class FichasCorrectivo
    {
        public void clickBajaEquipo(object sender, EventArgs ev)
        {

            int idEquipamiento;
            Android.App.Dialog dialogConfirmacion;
            bool bResultadoGuardar;
            string mensaje_eliminar;

            try
            {
                if (oEquiposAdapter.Count > 0)
                {
                    idEquipamiento = oEquiposAdapter.getSelectedId();

                    if (idEquipamiento != 0)
                    {
                        // Decommission is offered only once per equipment within this corrective
                        // action, and only when the technician may edit equipment.
                        bool oTieneBajaEquipo = this.oAccionCorrectivaNE.TieneBajaEquipo(this.IDPrincipal, idEquipamiento);

                        if (!oTieneBajaEquipo)
                        {

                            TecnicoNE oTecnicoNE = new TecnicoNE();
                            if (TecnicoNE.SePermiteEdicionEquipos())
                            {
                                dialogConfirmacion = new TelratorDialog(oActivity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                                dialogConfirmacion.SetTitle("Eliminar");
                                dialogConfirmacion.SetCancelable(true);
                                dialogConfirmacion.SetContentView(Resource.Layout.FichaConfirmacion);

                                bResultadoGuardar = false;
                                mensaje_eliminar = "";

                                Button btnAceptar = (Button)dialogConfirmacion.FindViewById(Resource.Id.bt_dialogFDPibe_aceptar);
                                btnAceptar.Click += delegate
                                {
                                    string mensaje = "";

                                    #region "Dar baja equipo"
                                    #region "Registro Intervencion"

                                    //No se carga la intervencion pq al dar de baja equipo no debe ir en el REPORTE DE IDA
                                    string CodRevPlanif = Global.ReturnScalar("select CodigoRevision from AccionCorrectiva WHERE IdObjeto=" + this.IDPrincipal, mensaje);


                                    //Estado 3 = Dado de baja
                                    //Accion 3 = CON CAMBIO
                                    string codigo_proyecto = "0";
                                    // Fixed project, fixed-asset and branch codes are sent with
                                    // the decommission record.
                                    string codigo_activo_fijo = "000000000000";
                                    string codigo_sucursal = "0";
                                    //Se hardcodeo el codigo_sap porque si el centro es manuel=1, daba error al cargar en la BBDD

                                    RevisionEquipoNE oRevisionEquipoNE = new RevisionEquipoNE();

                                    // codigoSap keeps 1 only when it is not assigned by the parse;
                                    // a failed TryParse sets it to 0, and that 0 is what gets
                                    // sent.
                                    int codigoSap = 1;
                                    bool isSetCodigoSap = int.TryParse(Global.ReturnScalar("SELECT isnull(Codigo,'1') SAP from Opciones WHERE Tabla='CAMBIO_COD_SAP_CENTRO_MANUEL'", mensaje), out codigoSap);

                                    // Records the status change as state 3 with action "3" and the
                                    // note "Dado de baja desde Android"; the error and action
                                    // codes of the returned record are copied onto the equipment.
                                    Entidades.RevisionEquipo rEquipo = oRevisionEquipoNE.GuardarPresentar(idEquipamiento, Global.oTecnico.IdObjeto, Global.oTecnico.Email, 3, "Dado de baja desde Android", codigo_proyecto, "3",
                                    codigo_activo_fijo, codigoSap.ToString(), "", CodRevPlanif, 0, 0, 0, "", "", 0, 0, " ", codigo_sucursal);

                                    oRevisionEquipoNE.GuardarCambiosLocales();
                                    // Resets the active entity after the revision save, before a
                                    // different business object is used.
                                    Global.FijarEntidad(Global.SistemaActivo);

                                    #endregion
                                    #region "Actualizar Equipo"
                                    //actualizo campos del equipo
                                    Negocio.EquipamientoNE oEquipamientoNE = new Negocio.EquipamientoNE();
                                    Entidades.Equipamiento oEquipamiento = (Entidades.Equipamiento)oEquipamientoNE.GetByID(idEquipamiento.ToString(), true);
                                    // Activo 0 plus ExcluirRevision 1 is the pair that
                                    // clickModificarEquipo checks to block edits, and type state 3
                                    // marks the equipment as decommissioned.
                                    oEquipamiento.Activo = 0;
                                    oEquipamiento.ExcluirRevision = 1;
                                    oEquipamiento.CodigoError = rEquipo.CodigoError;
                                    oEquipamiento.CodigoAccion = rEquipo.CodigoAccion;
                                    oEquipamiento.IdObjTipoEstado = 3;
                                    oEquipamientoNE.Guardar(oEquipamiento, Global.oTecnico.IdObjeto);
                                    // bResultadoGuardar and mensaje are set here, but no code in
                                    // this file reads them after the dialog closes.
                                    if (oEquipamientoNE.GuardarCambiosLocales())
                                    {
                                        mensaje += "\r\n" + "Equipo dado de baja satisfactoriamente.";
                                        bResultadoGuardar = true;
                                    }
                                    else
                                    {
                                        mensaje += "\r\n" + "No se pudo dar de baja el equipo.";
                                        bResultadoGuardar = false;
                                    }
                                    dialogConfirmacion.Dismiss();

                                    #endregion
                                    #endregion


                                };

                                Button btnCancelar = (Button)dialogConfirmacion.FindViewById(Resource.Id.bt_dialogFDPibe_cancelar);
                                btnCancelar.Click += delegate
                                {
                                    dialogConfirmacion.Dismiss();
                                };
                                dialogConfirmacion.Show();
                            }
                            else
                            {
                                Consola.MostrarMensaje("No se encuentra activado el acceso a esta función para el usuario actual", "Telrator", 0, true, false, false, false);
                            }
                        }
                        else
                        {
                            Consola.MostrarMensaje("El equipo seleccionado ya se encuentra dado de baja", "Telrator", 0, true, false, false, false);
                        }
                    }
                    else
                    {
                        Consola.MostrarMensaje("Seleccione el equipo a dar de baja", "", 0, true, false, false, false);
                    }
                }
                else
                {
                    Consola.MostrarMensaje("Seleccione el equipo a dar de baja", "", 0, true, false, false, false);
                }
            }
            catch (Exception e)
            {
                Consola.MostrarError(e.Message, e.Message, "");
            }
        }
    }
}
