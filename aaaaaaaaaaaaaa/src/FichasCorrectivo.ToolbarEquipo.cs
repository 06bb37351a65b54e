/*
 * Resets the failure fields of one item layout and then refills them through a chain of dependent
 * lookups. Each awaited query takes the ids picked in the steps before it, so type feeds class,
 * then severity, then transaction, then the subsystem text, the equipment list and finally the
 * failing element. Each picked item's name is copied into a description TextView of the same
 * layout. An empty result or a missing separator ends the chain early, leaving later fields blank.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using Entidades;
using Datos;
using Android.Graphics;
using Android.Graphics.Drawables;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using Android.Text;
using Android.Views.InputMethods;
using Newtonsoft.Json.Linq;

namespace aaaaaaaaaaaaaa
{
    public partial class FichasCorrectivo
    {
        /// <summary>
        /// oldView must be the RelativeLayout holding all these TextViews, or the casts throw
        /// InvalidCastException. As an async void method it returns to its caller at the first
        /// await, and the rest runs as each lookup completes.
        /// </summary>
        async void ToolbarEquipo_Click(Android.Views.View oldView)
        {
            Android.Widget.TextView txtDescripcionProblema = ((Android.Widget.TextView)((Android.Widget.RelativeLayout)oldView).FindViewById(Resource.Id.txtDescripcionProblema));
            // Clearing first means a chain that stops early shows blanks rather than values from
            // an earlier run.
            txtDescripcionProblema.Text = "";
            ((Android.Widget.TextView)((Android.Widget.RelativeLayout)oldView).FindViewById(Resource.Id.txtTipoFallo)).Text = "";
            ((Android.Widget.TextView)((Android.Widget.RelativeLayout)oldView).FindViewById(Resource.Id.txtClaseFallo)).Text = "";
            ((Android.Widget.TextView)((Android.Widget.RelativeLayout)oldView).FindViewById(Resource.Id.txtTipoTransaccion)).Text = "";
            ((Android.Widget.TextView)((Android.Widget.RelativeLayout)oldView).FindViewById(Resource.Id.txtSeveridad)).Text = "";
            ((Android.Widget.TextView)((Android.Widget.RelativeLayout)oldView).FindViewById(Resource.Id.txtSubSistema)).Text = "";
            ((Android.Widget.TextView)((Android.Widget.RelativeLayout)oldView).FindViewById(Resource.Id.txtEquipo)).Text = "";
            // The background follows the description text: the red drawable while empty, the blue
            // one once it has any text. The handler is attached after the clearing above, so that
            // clearing does not itself switch it to red.
            txtDescripcionProblema.TextChanged += (object sender, Android.Text.TextChangedEventArgs e) =>
            {
                 if (txtDescripcionProblema.Text == "") {
                    txtDescripcionProblema.SetBackgroundDrawable(oActivity.Resources.GetDrawable(Resource.Drawable.gradient_list_red_one));
                 } else {
                    txtDescripcionProblema.SetBackgroundDrawable(oActivity.Resources.GetDrawable(Resource.Drawable.gradient_list_blue_one));
                 }
            };
            // Year and week come from the shared classGlobalALLALIO.oFecha and go, with
            // FichaEnviar, into each clsFichasCorrectivo lookup below.
            int Anio = classGlobalALLALIO.oFecha.Anio;
            int Semana = classGlobalALLALIO.oFecha.Semana;
            var result = await clsFichasCorrectivo.fn_GetTipoFallo(FichaEnviar, Anio, Semana);
            // A Count of zero stops the whole chain; the same check follows each later lookup.
            if (result.Count <= 0) {
                return;
            }
            // The object LlenarComboTipoFallo returns is cast to TipoFallo, and its IdTipoFallo
            // then filters each later clsFichasCorrectivo query.
            TipoFallo oTipoFallo = (TipoFallo)LlenarComboTipoFallo(View, posicionLayout, result);
            Android.Widget.TextView txtDescripcionTipoFalla = ((Android.Widget.TextView)((Android.Widget.RelativeLayout)oldView).FindViewById(Resource.Id.txtDescripcionTipoFalla));
            txtDescripcionTipoFalla.Text = oTipoFallo.strNombre;
            int TipoFalla = Convert.ToInt32(oTipoFallo.IdTipoFallo);
            var resultClaseFallo = await clsFichasCorrectivo.fn_GetClaseFallo( FichaEnviar,  Anio,  Semana, TipoFalla);
            if (resultClaseFallo.Count <= 0) {
                return;
            }
            ClaseFallo oClaseFallo = (ClaseFallo)LlenarComboClaseFallo(View, posicionLayout, resultClaseFallo);
            int ClaseFalla = Convert.ToInt32(oClaseFallo.IdClaseFallo);
            // Severity needs both the type and the class chosen above, so these awaits must run in
            // this order.
            var resultSeveridad = await clsFichasCorrectivo.fn_GetSeveridad( FichaEnviar,  Anio,  Semana, TipoFalla,  ClaseFalla);
            if (resultSeveridad.Count <= 0) {
                return;
            }
            Severidad oSeveridad = (Severidad)LlenarComboSeveridad(View, posicionLayout, resultSeveridad);
            Android.Widget.TextView txtDescripcionSeveridad = ((Android.Widget.TextView)((Android.Widget.RelativeLayout)oldView).FindViewById(Resource.Id.txtDescripcionSeveridad));
            txtDescripcionSeveridad.Text = oSeveridad.strNombre;
            int IdSeveridad = Convert.ToInt32(oSeveridad.IdSeveridad);
            var resultTransaccion = await clsFichasCorrectivo.fn_GetTipoTransaccion( FichaEnviar,  Anio,  Semana, TipoFalla,  ClaseFalla, IdSeveridad);
            if (resultTransaccion.Count <= 0) {
                return;
            }
            TipoTransaccion oTipoTransaccion = (TipoTransaccion)LlenarComboTipoTrasacccion(View, posicionLayout, resultTransaccion);
            Android.Widget.TextView txtDescripcionTipoTransaccion = ((Android.Widget.TextView)((Android.Widget.RelativeLayout)oldView).FindViewById(Resource.Id.txtDescripcionTipoTransaccion));
            txtDescripcionTipoTransaccion.Text = oTipoTransaccion.strNombreTransaccion;
            int Transaccion = Convert.ToInt32(oTipoTransaccion.ID_TRANSACCION);
            // The subsystem and equipment steps use classScrollHizCorrectivo and key on the shared
            // classGlobalALLALIO.ID_FICHA instead of year and week.
            int FichaMaestra = classGlobalALLALIO.ID_FICHA;
            var resultSubsistema = await classScrollHizCorrectivo.fn_AddSubSistemaKeys( FichaMaestra,  FichaEnviar);
            string SubSistema = ((Android.Widget.TextView)((Android.Widget.RelativeLayout)oldView).FindViewById(Resource.Id.txtSubSistema)).Text;
            // SubSistema is read back from txtSubSistema after it was cleared above, so it is
            // expected to be refilled with text of the form "id | name" before this line. Only the
            // part before the first "|" is parsed. If there is no "|", the chain stops here and
            // the later fields stay blank.
            if (SubSistema.IndexOf("|") < 0) {
                return;
            }
            // For "7 | Motor" the text before the first "|" is "7 ", trimmed to "7", so FichaPadre
            // is 7; a non-numeric prefix makes Convert.ToInt32 throw FormatException.
            int FichaPadre = Convert.ToInt32(SubSistema.Substring(0, SubSistema.IndexOf("|")).Trim());
            // FichaPadre is passed as the second argument with a fixed 0 as the third, and
            // LlenarComboEquipo gets the same 0.
            var resultEquipo = await classScrollHizCorrectivo.fn_GetEquipo( FichaMaestra,  FichaPadre,  0);
            if (resultEquipo.Count <= 0) {
                return;
            }
            clsEquipo oEquipo = (clsEquipo)classScrollHizCorrectivo.LlenarComboEquipo(View, posicionLayout, 0, result: resultEquipo);
            string Equipo = ((Android.Widget.TextView)((Android.Widget.RelativeLayout)oldView).FindViewById(Resource.Id.txtEquipo)).Text;
            // This uses the same "id | name" rule as the subsystem field, read after
            // LlenarComboEquipo has run. For "15 | Pump" IdEquipo is 15; without a "|" the chain
            // stops here.
            if (Equipo.IndexOf("|") < 0) {
                return;
            }
            int IdEquipo = Convert.ToInt32(Equipo.Substring(0, Equipo.IndexOf("|")).Trim());
            int ID_FICHA_ENVIAR = FichaEnviar;
            // This last query is the only one that takes every id gathered so far, from type
            // through transaction plus the equipment id.
            var result1 = await clsFichasCorrectivo.fn_GetElementoFalla( ID_FICHA_ENVIAR,  Anio,  Semana, TipoFalla,  ClaseFalla,  IdSeveridad,  Transaccion ,  IdEquipo);
            if (result1.Count <= 0){
                return;
            }
            ElementoFalla oElementoFalla = (ElementoFalla)LlenarComboElementoFalla(View, posicionLayout, result1);
            Android.Widget.TextView txtDescripcionTipoFallaElemento = ((Android.Widget.TextView)((Android.Widget.RelativeLayout)oldView).FindViewById(Resource.Id.txtDescripcionTipoFallaElemento));
            txtDescripcionTipoFallaElemento.Text = oElementoFalla.strNombreElementoFalla;
            // For posicionLayout 2 the shared posicion becomes 3. This and hiding ToolbarEquipo
            // happen only when no step returned early.
            posicion = Convert.ToInt32(posicionLayout) + 1;
            ToolbarEquipo.Visibility = ViewStates.Gone;
        }
    }
}
