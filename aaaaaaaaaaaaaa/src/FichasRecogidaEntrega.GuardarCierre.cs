#define ANDROID
#define Android
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using Datos;
using Entidades;
using Negocio;
using System.Data;


namespace aaaaaaaaaaaaaa
{
	public partial class FichasRecogidaEntrega
	{
	    TextView etObservTecnico, etObservCliente, dtNombreApellido, dtDniCliente, txtFechaCierre;
	    FlatUI.FlatButton btnGuardarCierre, btn_limpiar_firma, btn_limpiar_firma_cliente;
	    Button imgGuardarObservaciones;
		private async void OnClickGuardarCierre(View oldView)
		{
			// Read every widget value here, on the UI thread, because the body below runs on a
			// pool thread and must not touch views.
			string observaciontecnico = etObservTecnico.Text;
			byte[] firmatecnico = firma_tecnico ?? new byte[0];
			byte[] firmacliente = firma_cliente ?? new byte[0];
			string observacioncliente = etObservCliente.Text;
			string dnicliente = dtDniCliente.Text;
			string nombre_cliente = dtNombreApellido.Text;
			string fechacierre = txtFechaCierre.Text;

			string mensaje_guardar = "";

			// The job is not awaited; the continuation runs whether it succeeds or fails, and FinGuardarCierre
			// is posted back to the UI thread to touch views.
			Task.Run(async () =>
			{
				try
				{
					// The sync ID is generated before any field change so that all changes below
					// belong to this modification.
					Global.GenerarIDSincroModificacion(drRecogidaEntrega, false);

					drRecogidaEntrega.SetField("observaciontecnico", observaciontecnico);
					drRecogidaEntrega.SetField("observacioncliente", observacioncliente);
					drRecogidaEntrega.SetField("Firma", firmatecnico);
					drRecogidaEntrega.SetField("FirmaCliente", firmacliente);
					drRecogidaEntrega.SetField("dnicliente", dnicliente);
					drRecogidaEntrega.SetField("nombreapellidoscliente", nombre_cliente);
					// If the shown closing date cannot be parsed, today's date at midnight is
					// stored, so the close never fails on a bad date.
					try
					{
						drRecogidaEntrega.SetField("FechaCierre", StringExtensions.ToDateTimeTime(fechacierre));
					}
					catch
					{
						drRecogidaEntrega.SetField("FechaCierre", DateTime.Today);
					}
					if (oTecnico != null)
					{
						drRecogidaEntrega.SetField("IdObjTecnico", oTecnico.IdObjeto);
					}

					// tipoTrabajo 1 is a pickup and any other value a delivery; only the matching
					// state column is set to 3.
					if (tipoTrabajo == 1)
						drRecogidaEntrega.SetField("IdObjEstadoRecogida", 3);
					else
						drRecogidaEntrega.SetField("IdObjEstadoEntrega", 3);
					drRecogidaEntrega.SetField("cerrada", (Byte)1);
					//si está cerrada sigue "planificada" (para que puedan modificar los equipos y tamaños de las piscinas)
					drRecogidaEntrega.SetField("planificada", (Byte)1);


					if (tipoTrabajo == 1)
					{   //Recogida
						//1)Establecer fecha de entrega prevista
						drRecogidaEntrega.SetField("FechaEntregaPrevista", this.dFechaPrevistaEntrega);

						//2)Si es revisión o por renovacion, creo la entrega pendiente
						string codigorevision = "";
						// A DBNull review code stays as an empty string, which sends the flow to
						// the free-service branch below.
						if (drRecogidaEntrega["codigorevision"] != DBNull.Value)
						{
							codigorevision = (string)drRecogidaEntrega["codigorevision"];
						}
						int idCentro = (int)drRecogidaEntrega["IdObjCentro"];
						int idTipoEquipamiento = (int)drRecogidaEntrega["IdObjTipoEquipamiento"];
						TipoEquipamiento tipoEquipamiento = await this.oTipoEquipamientoNE.GetByIDAsync(idTipoEquipamiento.ToString());
						Centro oCentro = await this.oCentroNE.GetByIDAsync(idCentro.ToString());
						ServicioNE ServicioNE = new ServicioNE();
						// Equipment IDs are passed as strings because the service generators take
						// string lists.
						var equipamientos_recogidosIDS = this.oRecogidaNE.GetEquipamientosCompletos(this.IDPrincipal).AsEnumerable().Select(eq => eq.Field<int>("IdObjeto").ToString()).ToList();
						var equipamientos_propiosIDS = this.oRecogidaNE.GetEquipamientosPropiosCompletos(this.IDPrincipal).AsEnumerable().Select(eq => eq.Field<int>("IdObjeto").ToString()).ToList();


						// A review code makes the next pending review; without one, a free service
						// with the collected equipment is left at the customer.
						if (codigorevision != "")
						{ //es revisión, pongo la nueva revisión pendiente

							ServicioNE.GenerarServicioRevision(codigorevision, oCentro, tipoEquipamiento, equipamientos_recogidosIDS.ToList(), equipamientos_propiosIDS.ToList(), true, false, false, ref drRecogidaEntrega);
						}
						else
						{   //Servicio Libre: dejamos un servicio libre en Cliente, con los equipos indicados en estecentro y en pendiente
							ServicioNE.GenerarServicioLibre(oCentro, tipoEquipamiento, drRecogidaEntrega.Field<string>("Codigo"), drRecogidaEntrega.Field<string>("Descripcion"), equipamientos_recogidosIDS.ToList(), drRecogidaEntrega.Field<int>("IdObjAlmacen"), false, true, ref drRecogidaEntrega);
						}
					}

					if (tipoTrabajo == 1)
					{
						//4)Se establece la fecha de fin
						oRecogidaNE.EstablecerFechaFinReal(drRecogidaEntrega.Field<int>("IdObjeto"));

						//5)Se registra las nuevas localizaciones de los equipos
						//Si es recogida se registran las localizaciones de los equipos propios que han instalado en el cliente
						this.RegistrarTrackingEquipos(drRecogidaEntrega.Field<int>("IdObjCentro"),
						drRecogidaEntrega.Field<int>("IdObjAlmacen"),
						drRecogidaEntrega.Field<int>("IdObjTipoEquipamiento"),
						this.oRecogidaNE.GetEquipamientosCompletos(this.IDPrincipal),
						this.oRecogidaNE.GetEquipamientosPropiosCompletos(this.IDPrincipal));
					}
					else
					{
						//4)Se establece la fecha de fin
						oEntregaNE.EstablecerFechaFinReal(drRecogidaEntrega.Field<int>("IdObjeto"));

						//5)Se registra las nuevas localizaciones de los equipos
						this.RegistrarTrackingEquipos(drRecogidaEntrega.Field<int>("IdObjCentro"),
						drRecogidaEntrega.Field<int>("IdObjAlmacen"),
						drRecogidaEntrega.Field<int>("IdObjTipoEquipamiento"),
						this.oEntregaNE.GetEquipamientosCompletos(this.IDPrincipal),
						this.oEntregaNE.GetEquipamientosPropiosCompletos(this.IDPrincipal));

					}

					double valor = 0;
					string tabla = "", id = "";

					// Save locally first so the close survives if the server is unreachable or the
					// upload fails.
					Global.GuardarCambiosLocalesGeneralDirecto(false);

					//Intentar guardar en el WS
					DataProvider.ResstablecerConexion(true);
					// The upload is tried only after the connection check says the device is
					// online; offline, the local save is all there is.
					if (!DataProvider.Desconectado)
					{
						DataProvider.GuardarGeneral(ref valor, ref tabla, ref id);
						// Only a result of 100 marks the activity as saved; any other value leaves
						// intEstadoGuardado as it was.
						if (valor == 100)
						{
							this.oActivity.intEstadoGuardado = 1;
						}
					}

					//Actualizamos el estado de recogidares
					oEstadoRecogidaEntrega = this.oEstadoRecogidaEntregaNE.GetByID("3");
				}
				catch (Exception ex)
				{
					// A non-empty message is how FinGuardarCierre tells failure from success.
					mensaje_guardar = ex.Message;
				}
			}).ContinueWith(t => oActivity.RunOnUiThread(FinGuardarCierre));

			// Runs after both success and failure.
			void FinGuardarCierre()
			{
				if (imgGuardarObservaciones != null)
				{
					imgGuardarObservaciones.Enabled = false;
				}
				// The sync task and the progress state are released in every outcome, so the user
				// can save again after an error.
				Global.FinalizarTareaSincronizacion();
				bCerrando = false;

				//mostrar mensaje de error
				if (mensaje_guardar != "")
				{
					try
					{
						UIHelper.FinalizarProgressBar();
						Toast.MakeText(oActivity, mensaje_guardar, ToastLength.Short).Show();
					}
					catch (Exception e) { }
				}
				else
				{
					try
					{
						UIHelper.FinalizarProgressBar();

						if (tipoTrabajo == 1)
							Toast.MakeText(oActivity, "El cierre de la recogida se ha guardado correctamente", ToastLength.Short).Show();
						else
							Toast.MakeText(oActivity, "El cierre de la entrega se ha guardado correctamente", ToastLength.Short).Show();

						//Dejamos la firma deshabilitada
						mSignature.EnabledPad = false;
						mSignatureCliente.EnabledPad = false;
						dtDniCliente.Enabled = false;
						dtNombreApellido.Enabled = false;
						etObservCliente.Enabled = false;

						// Invisible rather than Gone keeps the layout from shifting.
						btnGuardarCierre.Visibility = ViewStates.Invisible;

						btn_limpiar_firma_cliente.Enabled = false;
						btn_limpiar_firma.Enabled = false;

						ControlActividad.RegistrarParadaAutomatico(oActivity);
					}
					catch (Exception e) { }
				}

				// The rotation lock is always released, even after an error.
				Global.QuitarFijacionRotacion(oActivity);
			}
		}

		/// <summary>
		/// Checks the close as the corrective's does: the technician's pad must be signed, and the
		/// client's too when the configuration makes it compulsory for pickups or deliveries. Then it
		/// fixes the rotation, opens the progress bar and waits for any running sync before
		/// OnClickGuardarCierre saves; that method's end releases all of it and bCerrando, which
		/// blocks a second tap meanwhile.
		/// </summary>
		private async void BtnGuardarCierre_Click(object sender, EventArgs e)
		{
			try
			{
				if(!bCerrando)
				{
					bCerrando = true;
					bool valido = true;
					if(mSignature.IsBlank)
					{
						valido = false;
						Toast.MakeText(oActivity, "La firma del técnico no puede estar vacia", ToastLength.Short).Show();
					}
					ConfigNE.eTipoDocumento tipoDocumento = tipoTrabajo == 1 ? ConfigNE.eTipoDocumento.Recogida : ConfigNE.eTipoDocumento.Entrega;
					if(ConfigNE.EsObligatoriaFirmaCliente(tipoDocumento) && mSignatureCliente.IsBlank)
					{
						valido = false;
						Toast.MakeText(oActivity, "La firma del cliente es obligatoria", ToastLength.Long).Show();
					}

					if(valido)
					{
						Global.FijarRotacion(oActivity);
						UIHelper.CrearProgressBar("Telrator", "Guardando cierre, por favor espere...", 0, false, false, "Ocultar");
						await Global.EsperarTareaSincronizacion();
						OnClickGuardarCierre(null);
					}
					else
					{
						bCerrando = false;
					}
				}
			}
			catch(Exception ex)
			{
				Toast.MakeText(oActivity, ex.Message, ToastLength.Short).Show();
			}
		}
	}
}
