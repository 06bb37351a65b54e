/*
 * Shows a dropdown of predefined values for one attribute. OnCreate reads the attribute id from a
 * TextView in the layout, asks ValorPredefinidoAtribNE for the values matching that id, and
 * CargarCombo fills the Spinner with each value's text. Consola is pointed at this activity on
 * create and resume, so setup errors are reported through it.
 */
using Android.App;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using Negocio;
using Entidades;

using Exception = System.Exception;

namespace aaaaaaaaaaaaaa
{
    [Activity(Label = "Mantenimiento de Equipos")]
    public class PopUpCombo : Activity
    {

        /// <summary>
        /// Business object that queries the predefined values shown in the spinner.
        /// </summary>
        ValorPredefinidoAtribNE oValorPredefinidoAtribNE = new ValorPredefinidoAtribNE();

        Button btnAceptar;
        Button btnCancelar;

        protected override void OnResume()
        {
            // Registers this activity again on resume so Consola messages target the visible
            // screen.
            Consola.SetContext(this);
            base.OnResume();
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            try
            {
                System.GC.Collect(System.GC.MaxGeneration, GCCollectionMode.Forced);
                // Passing true makes the call wait for the forced collection to finish before it
                // returns.
                System.GC.GetTotalMemory(true);
            }
            catch (Exception e)
            {
                Consola.MostrarError(e.Message, e.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>
        /// Density is the display's scale factor over the baseline; for example, 2.0 on a screen
        /// twice the baseline density.
        /// </summary>
        public float getDensity()
        {
            Display display = WindowManager.DefaultDisplay;
            DisplayMetrics outMetrics = new DisplayMetrics();
            display.GetMetrics(outMetrics);
            float density = outMetrics.Density;
            return density;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            try
            {
                // The layout must be set first, or the FindViewById calls below return null.
                SetContentView(Resource.Layout.layout_combo);

                Consola.SetContext(this);

                // Convert.ToInt32 throws on non-numeric text; the catch below then reports it.
                int idAtributo = Convert.ToInt32(this.FindViewById<TextView>(Resource.Id.lvIdAtributo).Text);

                screen scr = new screen();
                Spinner spnCatalogo = (Spinner)FindViewById(Resource.Id.dropdown_catalogo_combo);

                scr.AjustarCombo(spnCatalogo);


                btnAceptar = FindViewById<Button>(Resource.Id.btn_aceptar0);
                btnAceptar.Click += delegate
                {
                };

                btnCancelar = (Button)FindViewById(Resource.Id.btn_cancelar0);
                btnCancelar.Click += delegate
                {
                    if (this.IsFinishing)
                    {
                        base.OnDestroy();
                    }

                    this.Finish();
                   
                };
                
               
                // The filter is built as text; an id of 7 gives "IdObjAtributoRevision=7".
                List<ValorPredefinidoAtrib> listaValor = oValorPredefinidoAtribNE.GetAll("IdObjAtributoRevision=" + idAtributo + "", "", 0);

                //Cargar el combo
                CargarCombo(listaValor);
            }
            catch (Exception ex)
            {
                // TargetSite gives the name of the method where the exception was thrown.
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
        }

        //Cargar combo
        private void CargarCombo(List<ValorPredefinidoAtrib> pListaValores)
        {
            try
            {
                Spinner spCatalog = FindViewById<Spinner>(Resource.Id.dropdown_catalogo_combo);
                var adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem);
                
                // Items are added in list order; an empty list leaves the spinner with no entries.
                foreach (ValorPredefinidoAtrib valPred in pListaValores)
                {
                    adapter.Add(valPred.Valor);
                }

                // Open-list rows use their own layout, separate from the closed spinner's item
                // layout.
                adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                spCatalog.Adapter = adapter;
            }
            catch (Exception ex)
            {
                // Passes the failure up to OnCreate's handler.
                throw ex;
            }
        }



    }
}
