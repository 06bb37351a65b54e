using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Negocio;
using Entidades;
using Android.Views.InputMethods;
using static Android.Views.View;
using Plugin.Media;
using Log = Datos.Log;
using Plugin.FirebaseCrashlytics;
using Plugin.Media.Abstractions;
using Data;

namespace aaaaaaaaaaaaaa
{
	internal partial class DetalleRevisionEquipoListViewAdapter : BaseExpandableListAdapter
    {
        private static int intIdAtributoRevisionSeleccionado = 0;

        /// <summary>
        /// Método que guarda valor de atributo de revisión
        /// </summary>
        /// <param name="idAtributo">Id del atributo de revisión</param>
        /// <param name="idResultadoRevision">Id del resultado revision que corresponde al atributo de revisión</param>
        /// <param name="txtValor">View del Textview de valor de la revisión</param>
        public bool GuardarAtributoRevision(List<ValorPredefinidoAtrib> oLista, Dialog dialog,int idAtributo,int idResultadoRevision,TextView txtValor)
        {
            try
            {
                // Background sync is switched off while the row is being edited and switched back
                // on in the finally block, so a sync pass never sees a half-updated result.
                SincroTimer.Activado = false;
                string valor;
                if (dialog != null)
                {
                    // Attributes with predefined values are edited through the dialog's spinner;
                    // attributes without them use the free-text field. With no dialog, the value
                    // is read from the list row itself.
                    if (oLista.Count > 0)
                    {
                        var iVal = dialog.FindViewById<Spinner>(Resource.Id.dialogValorAtributo_spinnerValoresAtributo);
                        valor = iVal.SelectedItem.ToString();
                    }
                    else
                    {
                        var iVal = dialog.FindViewById<EditText>(Resource.Id.dialogValorAtributo_txtvalorAtributo);
                        valor = iVal.Text;
                    }

                }
                else
                {
                    valor = txtValor.Text;
                }
                int idAtrib = idAtributo;
                // txtValor is required even when a dialog is given, because the conformity icons
                // are looked up in its parent row view.
                View viewGrupo = (View)txtValor.Parent;
                ImageView imgAtributoConforme = (ImageView)viewGrupo.FindViewById(Resource.Id.imgAtributoConforme);
                ImageView imgConformidadAtributoPrincipal =(ImageView) viewGrupo.FindViewById(Resource.Id.imgConformidadAtributoPrincipal);
                AtributoRevision oAtributo = oDicAtributosRevision[idAtrib];

                bool bConforme = true;

                // Removing before adding replaces the cached TextView for this attribute. Add
                // alone would throw on a key that is already present.
                oDicTextViewValorRevision.Remove(oAtributo.IdObjeto);
                oDicTextViewValorRevision.Add(oAtributo.IdObjeto, txtValor);

                ValorPredefinidoAtrib valorTemp = null;
                Resources res = _activity.BaseContext.Resources;

                //CAS-04811-F2K0H8
                valorTemp = getValoresAtributoRevisionValor(oAtributo.IdObjeto, valor);
                //Si el valor del atributo es una lista, buscar la conformidad en los valores del atributo de revisión.
                if (valorTemp != null)
                {
                    if (Convert.ToBoolean(valorTemp.Conforme))
                    {
                        txtValor.SetTextColor(Color.DarkGreen);
                        imgAtributoConforme.SetImageBitmap(BitmapFactory.DecodeResource(res, Resource.Drawable.bt4_ok));
                        bConforme = true;
                    }
                    else
                    {
                        txtValor.SetTextColor(Color.Red);
                        imgAtributoConforme.SetImageBitmap(BitmapFactory.DecodeResource(res, Resource.Drawable.no));
                        bConforme = false;
                    }
                }

                txtValor.SetText(valor, TextView.BufferType.Normal);

                int intIdResultadoRevisionActual = idResultadoRevision;
                // If no result row exists, nothing is persisted here beyond the save and timer
                // reset in the finally block.
                ResultadoRevision oResultado = oResultadoRevisionNE.GetByID2(intIdResultadoRevisionActual);
                bool bResultadoRevisionGenerado = false;

                byte marcarEquipoRev = 0;

                if (oResultado != null)
                {
                    Global.GenerarIDSincroModificacion(oResultado.GetDataRow());
                    int idRevision = (int)oResultado.GetValor("IdObjRevision");
                    
                    var txtObservacion = oResultado.GetValor("ValorRevision");

                    // The state returned here drives the switch below. 0 means the equipment has
                    // no considered attribute yet, 1 means at least one attribute is considered,
                    // and 2 means the equipment is partially revised.
                    marcarEquipoRev = oEquipamientoNE.EquipoRevisado(idRevision, idEquipo);

                    // When the equipment has not been considered yet, the stored value is ignored
                    // so the row is handled as a newly generated result.
                    if (marcarEquipoRev == 0) { txtObservacion = null; }

                    //CAS-04790-W3V8Z4 - Se actualiza valor por defecto a foto obligatoria al valorizar un item desde GUI equipo (Se reemplaza por
                    //valor por defecto existente, para atributos de revisión sólo si cumple condición actual
                    if (txtObservacion == null)
                    {
                        // A newly generated result always goes through the anomaly adjustment
                        // below, even when the entered value equals the previous one.
                        bResultadoRevisionGenerado = true;
                        List<ValorPredefinidoAtrib> lstValoresAtributoRevision = getValoresAtributoRevision(idAtributo);

                        if (lstValoresAtributoRevision.Count > 0)
                        {
                            // The starting comparison value is the predefined value flagged with
                            // Defecto 1.
                            txtObservacion = lstValoresAtributoRevision.Where(va => va.Defecto.Equals((byte)1)).FirstOrDefault()?.Valor;
                            var intIdRes = oResultado.IdObjeto;
                            string valordef = "";
                            byte bagnodef = 0;

                            try
                            {
                                valordef = oResultadoRevisionNE.GetValorPorDefectoResultadoRevision(intIdRes, ref bagnodef);
                            }
                            catch (Exception)
                            {
                                Datos.Consola.WriteLine("Error al obtener valor por defecto resultado revision al guardar atributo revision");
                            }

                            // A non-empty default stored for the result takes precedence over the
                            // list default.
                            if (valordef != "")
                            {
                                txtObservacion = valordef;
                            }
                        }
                        else
                        {
                            // An attribute without predefined values compares against an empty
                            // string.
                            txtObservacion = "";
                        }
                    }

                    string tipoav = (string)oResultado.GetValor("tipoaveria");
                    var fechaRevisionNulo = oResultado.GetValor("FechaRevision");
                    // A missing revision date, or one whose short date prints as 01/01/0001, is
                    // stored as DateTime.MinValue. If Convert fails, the value is parsed again
                    // from its string form.
                    if(fechaRevisionNulo != null)
                    { 
                        try
                        {
                            if (Convert.ToDateTime(fechaRevisionNulo).ToShortDateString2() == "01/01/0001")
                            {
                                oResultado.SetValor("FechaRevision", DateTime.MinValue);
                            }
                            
                        }
                        catch (Exception)
                        {
                            if (fechaRevisionNulo.ToString().ToDateTime().ToShortDateString2() == "01/01/0001")
                            {
                                oResultado.SetValor("FechaRevision", DateTime.MinValue);
                            }
                        }
                    }
                    else
                    {
                        oResultado.SetValor("FechaRevision", DateTime.MinValue);
                    }

                    //Modificar

                    oResultado.SetValor("ValorRevision", valor);

                    // Only case 0 touches rows other than the current one. Cases 1 and 2 change
                    // only the current result's tipoaveria.
                    switch (marcarEquipoRev)
                    {
                        case 0:
                            //Agregar marca tipo avería NULL para el atributo en el equipo actual, el cual tiene un valor por defecto, es decir, no fue considerado en la revisión
                            //Si es el primer atributo en considerar el equipo es necesario ya que las consultas considerarán que el equipo ha sido revisado parcialmente inicialmente,
                            //aunque ningún valor ha sido ingresado por el técnico, esta marca se actualizará al ingresar el primer atributo del equipo.
                            //CAS-04762-Z0S1R2-Tipo avería NULL se asigna a valor por defecto de foto, pero al tomarla cambia
                            var query = dtResultadoRevision.AsEnumerable()
                            .Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                            .Where(x => "NULL".Equals(x["tipoaveria"]) && x["ValorRevision"] == DBNull.Value)
                            .Where(re => re.Field<int>("IdObjEquipamiento").Equals(idEquipo))
                            .Where(re => re.Field<int>("IdObjRevision").Equals(idRevision));

                            // The current row keeps the NULL marker only while other rows of this
                            // equipment and revision still carry NULL with no value. Otherwise the
                            // marker is cleared.
                            if(query.Any())
                            {
                                oResultado.SetValor("tipoaveria", "NULL");
                            }
                            else if(!query.Any())
                            {
                                oResultado.SetValor("tipoaveria", "");
                            }


                                //Rescatar toda la revisión parcial para modificar tipo avería a vacío,ya que inicialmente todos los atributos tendrán asignado en este campo valor NULL
                                var rows2 = dtResultadoRevision.AsEnumerable()
                                .Where(dataRow => dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
                                .Where(x => x["ValorRevision"] != DBNull.Value || "NULL".Equals(x["tipoaveria"]))
                                .Where(re => re.Field<int>("IdObjEquipamiento").Equals(idEquipo))
                                .Where(re => re.Field<int>("IdObjRevision").Equals(idRevision))
                                .Where(re => !(re.Field<int>("IdObjAtributoRevision") == idAtributo));

                            // Every other row of this equipment and revision that has a value or a
                            // NULL marker is reset to empty tipoaveria and valorrevision, so the
                            // partial revision starts from the current attribute.
                            List<DataRow> oLstRevisionParcial = new List<DataRow>();

                            if(rows2 != null)
                            {
                                oLstRevisionParcial = rows2.ToList();
                            }
                                
                            foreach(var revPar in oLstRevisionParcial)
                            {
                                revPar.SetField<string>("tipoaveria", "");
                                revPar.SetField<string>("valorrevision", "");
                            }

                            break;

                        case 1:
                            //Equipo revisado ya posee al menos un atributo considerado, modificar tipo avería de este atributo a vacío.

                            oResultado.SetValor("tipoaveria", "");

                            break;

                        case 2:
                            //Equipo revisado parcialmente, modificar el resto de registros en que el técnico dejó tipo avería NULL a vacío, en tanto el atributo actual
                            //no sea NULL. Este procedimiento aplica cuando se guarda un valor para el atributo utilizando el botón dialog,
                            //no al utilizar el campo valor para realizar esta acción.
                            if (tipoav != "REVISAR")
                            {
                                oResultado.SetValor("tipoaveria", "");
                            }

                            break;
                    }
                   

                    try
                    {
                        // Any failure while reading the equipment's sync id is swallowed. The
                        // result is then saved without IdSincroEquipo being updated here.
                        var idequipo = oEquipamientoNE.GetByID(idEquipo.ToString());

                        var idsincro = idequipo.GetValor("id_sincro");

                        if (idsincro != null)
                        {
                            idsincro = idsincro.ToString();
                        }

                        if (idsincro != null)
                        {
                            oResultado.SetValor("IdSincroEquipo", idsincro.ToString());
                        }
                    }
                    catch (Exception)
                    {
                    }
                    oResultado.SetValor("IdObjTecnico", DataProvider.IdObjTecnico);

                    //CAS-04811-F2K0H8 para valores de atributo de revisión del tipo numérico, que poseen un mín o máximo
                    //en el maestro de atributos de revisión se debe verificar la conformidad de acuerdo a estos valores
                    if (oAtributo.TipoValores == 2)
                    {
                        bConforme = VerificarMinMax(oAtributo,valor);

                        // Without any limits, conformity falls back to the stored Aprobado flag.
                        // An empty value is always treated as conforming.
                        if(string.IsNullOrEmpty(oAtributo.ValorMinPasa) && string.IsNullOrEmpty(oAtributo.ValorMaxPasa))
                        {
                            if (Convert.ToByte(oResultado.GetValor("Aprobado")) == 1)
                            {
                                imgAtributoConforme.SetImageBitmap(BitmapFactory.DecodeResource(res, Resource.Drawable.forward));
                                bConforme = true;
                            }
                            else
                            {
                                imgAtributoConforme.SetImageBitmap(BitmapFactory.DecodeResource(res, Resource.Drawable.no));
                                bConforme = false;
                            }

                            if (valor == "")
                            {
                                imgAtributoConforme.SetImageBitmap(BitmapFactory.DecodeResource(res, Resource.Drawable.forward));
                                bConforme = true;
                            }
                        }
                        else if(valor != "") 
                        {
                            if (Convert.ToBoolean(bConforme))
                            {
                                imgAtributoConforme.SetImageBitmap(BitmapFactory.DecodeResource(res, Resource.Drawable.bt4_ok));
                                bConforme = true;
                            }
                            else
                            {
                                imgAtributoConforme.SetImageBitmap(BitmapFactory.DecodeResource(res, Resource.Drawable.no));
                                bConforme = false;
                            }
                        }
                        else
                        {
                            imgAtributoConforme.SetImageBitmap(BitmapFactory.DecodeResource(res, Resource.Drawable.forward));
                            bConforme = true;
                        }
                    }


                    //IMPORTANTE---> Si la aprobación del atributo del resultado de revisión
                    //es 1 (No corregida) y según el ingreso de valores es corregido, debe modifcarse,
                    //pero si estaba corregida y la modificación del valor hizo que la reavisión no
                    //sea conforme, tambien se modifica.
                    byte resuelto = Convert.ToByte(oResultado.GetValor("resuelto"));
                    // aprob holds the approval before this save and is compared with the new
                    // conformity to decide whether anomaly counts change.
                    byte aprob = Convert.ToByte(oResultado.GetValor("Aprobado"));

                    // Equipment not yet considered is treated as previously approved. A
                    // nonconforming value then adds an anomaly, and a conforming one does not
                    // subtract one that was never counted.
                    if(marcarEquipoRev == 0) { aprob = 1; }

                    //CAS-04811-F2K0H8
                    if (bConforme)
                    {
                        oResultado.SetValor("Aprobado", 1);
                        imgConformidadAtributoPrincipal.SetImageBitmap(BitmapFactory.DecodeResource(res, Resource.Drawable.forward));
                    }
                    else
                    {
                        oResultado.SetValor("Aprobado", 0);
                        imgConformidadAtributoPrincipal.SetImageBitmap(BitmapFactory.DecodeResource(res, Resource.Drawable.no));
                    }

                    string txtObsString = "";

                    if( txtObservacion != null)
                    {
                        txtObsString = txtObservacion.ToString();
                    }
                        

                    // Counts change only when the trimmed value differs from the previous one or
                    // the result is newly generated. This way re-saving the same value does not
                    // count an anomaly twice.
                    if (valor.Trim() != txtObsString.ToString().Trim() || bResultadoRevisionGenerado)
                    {
                        if (oAtributo.TipoValores == 0)
                        {
                            //El atributo tiene opciones a partir del parámetro del atributo, en este caso si el técnico
                            //ingresó valor pasa y anteriormente no lo habia hecho considerar un equipo más corregido,
                            //si se considera lo contrario se mantendrá sin modificación el equipo.

                            if (bConforme)
                            {
                               
                                // Going from not approved (0) to conforming removes one anomaly
                                // and resets resuelto to 0.
                                if (aprob == 0)
                                {
                                    //Si es conforme y antes no considero, se descuentan las anomalias
                                    //Descontar 1 a las anomalias del equipo..
                                    EquipamientoNE.DecrementarAnomalias(idEquipo,idRevision);
                                    oZonaDetalleAnomaliaNE.QuitarAnomalia(oResultado.IdObjeto, idEquipo);
                                    //CAS-04797-Y1K8P0-set resuelto = 0
                                    oResultado.SetValor("resuelto", 0);
                                }

                            }
                            else
                            {
                                // Going from approved (1) to nonconforming adds one anomaly, both
                                // on the equipment and in the zone detail.
                                if (aprob == 1)
                                {
                                    //Si no coniforme y antes considero pasa, se suman las anomalias
                                    //Sumar 1 a anomalias asociadas del tipo qm y no leido que son
                                    //obligatorios...
                                    EquipamientoNE.IncrementarAnomalias(idEquipo,idRevision);
                                    oZonaDetalleAnomaliaNE.AgregarAnomalia(oResultado, oZona, oTipoEquipamientoPadre, codigo_revision);

                                }
                            }

                        }

                        // Numeric attributes apply the same rule: 0 to conforming decrements, 1 to
                        // nonconforming increments, and an unchanged approval leaves the counts as
                        // they are.
                        if (oAtributo.TipoValores == 2) //Tipo atributo numérico
                        {
                            if (aprob == 0 && bConforme == true)
                            {
                                //Descontar 1 a las anomalias del equipo..
                                EquipamientoNE.DecrementarAnomalias(idEquipo,idRevision);
                                oZonaDetalleAnomaliaNE.QuitarAnomalia(oResultado.IdObjeto, idEquipo);
                                oResultado.SetValor("resuelto", 0);
                            }

                            if (aprob == 1 && bConforme == false)
                            {
                                EquipamientoNE.IncrementarAnomalias(idEquipo,idRevision);
                                oZonaDetalleAnomaliaNE.AgregarAnomalia(oResultado, oZona, oTipoEquipamientoPadre, codigo_revision);
                            }
                        }

                    }

                    //Agregar el Id sincro del equipo... En caso de que no se encuentre se
                    //creará en el grabar registro NE..

                    try
                    {
                        // The key is the plain concatenation of attribute, equipment and revision
                        // ids. For example 12, 34 and 5 give "12345", the same as 1, 234 and 5.
                        // The cached row is replaced only when the key is already present.
                        string key = oResultado.GetValor("IdObjAtributoRevision").ToString() +
                            oResultado.GetValor("IdObjEquipamiento").ToString() +
                            oResultado.GetValor("IdObjRevision").ToString();

                        if(DataService.oDicValoresRevisionEquipo.ContainsKey(key))
                        {
                            DataService.oDicValoresRevisionEquipo.Remove(key);
                            DataService.oDicValoresRevisionEquipo.Add(key, oResultado.GetDataRow());
                        }

                        var residuo = DataService.oListFilas;
                        

                    }
                    catch (Exception)
                    {
                    }

                   
                    //Si el equipo consideraba anteriormente revisión parcial, agregar la cantidad de items considerados.
                    //Luego de grabar se verifica si el equipo tiene todos los items considerados y actualiza la información.
                    if (marcarEquipoRev == 0)
                    {
                        // After the first considered attribute, the equipment is marked partially
                        // revised and its revise icon is tinted orange.
                        oEquipamientoNE.MarcarEquipoRevisadoParcial(idEquipo, idRevision,false);
                        marcarEquipoRev = 1;
                        try
                        {
                            if(_imgRevisarEquipo != null)
                                _imgRevisarEquipo.SetColorFilter(Color.DarkOrange, PorterDuff.Mode.Multiply);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // The real start date of the revision and the technician's working activity
                    // are recorded on every successful save.
                    oEquipamientoNE.EstablecerFechaInicioRealRevision(idRevision);

                    ControlActividad.RegistrarTrabajandoAutomatico(_activity, codigo_revision);

                    if (dialog != null)
                        dialog.Dismiss();
                    
                    _revisado = true;
                    return true;
                }
                else
                {
                    if (dialog != null)
                        dialog.Dismiss();
                    
                    return true;
                }
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Local changes are written even when an exception is thrown. Dismissing the
                // dialog again here covers the exception path.
                Global.GuardarCambiosLocalesGeneralDirecto();
                SincroTimer.Activado = true;
                if (dialog != null) dialog.Dismiss();
            }
        }

        public void ActualizarLista(bool pSoloTaller=false)
        {
            try
            {
                //CAS-04324-C7M8V2
                if (oZona != null) DataProvider.VerificarDataSourceRevision(oRevisionPlan, oZona.IdObjeto);

                // A workshop-only refresh drops only the cached views whose key starts with "g1"
                // and keeps the rest. The TextView and group caches are kept as well.
                if (pSoloTaller)
                {
                    List<string> keysRemove = new List<string>();

                    // Keys are collected first and removed afterwards, because removing from a
                    // Dictionary while enumerating its Keys throws.
                    foreach (string key in _dictView.Keys)
                    {
                        if (key.StartsWith("g1"))
                        {
                            keysRemove.Add(key);
                        }
                    }

                    foreach (string key in keysRemove)
                    {
                        _dictView.Remove(key);
                    }
                }
                else
                {
                    // A full refresh discards every cached view, including the value TextView,
                    // ImageView and group caches below, so all rows are rebuilt.
                    _dictView.Clear();
                }

                if (!pSoloTaller)
                {
                    oDicTextViewValorRevision.Clear();
                    oDicImageViewValorRevision.Clear();
                    //CAS-04685-H2S1B3 - Falla artesanal al copiar atributos entre atributos num y texto
                    _dictViewGrupos.Clear();
                }



                // The caches are cleared before notifying, so that GetView and GetGroupView build
                // fresh views instead of reusing stale ones.
                NotifyDataSetChanged();


                if (oListView != null)
                {
                    oListView.RefreshDrawableState();
                    oListView.Invalidate();
                }

            }
            catch (Exception ex)
            {
                // Errors during a refresh are logged and reported to Crashlytics, not rethrown, so
                // a failed refresh leaves the screen as it was.
                Log.RegisterException(ex);
                CrossFirebaseCrashlytics.Current.RecordException(ex);
            }
        }

        private static string _imageUri = "";

    }
}
