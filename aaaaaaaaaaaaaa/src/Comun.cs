/*
 * Static helpers for Android screens: a notice dialog, filling a Spinner from a list of objects by
 * reflection, and highlighting one row of a GridView. PintarFila needs the grid's adapter to
 * implement IAdapterMax and return ItemGrd objects whose TextViews it recolours.
 */
using System.Collections.Generic;
using System;
using System.Data;
using System.Reflection;
using Android.Widget;
using Android.Content;
using Android.App;
using Android.Views.InputMethods;
using Android.Views;
using Android.Util;
using Android.Graphics;
using Android;
using Android.Content.PM;


namespace aaaaaaaaaaaaaa
{
    public class Comun
    {
        #region "Methodos"

        /// <summary>
        /// Shows a dialog titled "Aviso" with the given text; the Ok handler does nothing, so
        /// pressing it only dismisses the dialog.
        /// </summary>
        public static void mostrarMensaje(String pMensaje, Context pContext)
        {
            AlertDialog.Builder alertDialog = new AlertDialog.Builder(pContext);
            alertDialog.SetPositiveButton("Ok", (EventHandler<DialogClickEventArgs>)delegate (object sender, DialogClickEventArgs e)
            {
                return;
            });
            alertDialog.SetMessage(pMensaje.ToString());
            alertDialog.SetTitle("Aviso");
            alertDialog.Show();
        }

        /// <summary>
        /// Fills the spinner with the int IdObjeto value of each element, in list order, then
        /// selects the first entry. The property is looked up once on the first element's type, so
        /// every element must expose a readable int IdObjeto or GetValue or the cast throws. With
        /// an empty list only the prompt is set.
        /// </summary>
        public static void CargarCombo(Spinner sp, List<Object> pList, Context pActivity,string pTitulo, System.Delegate pDelegado)
            {
            try
            {                
                if (pList.Count>0)
                    {
                    PropertyInfo l_Propiedad = pList[0].GetType().GetProperty("IdObjeto");
                    ArrayAdapter dataAdapter = new ArrayAdapter<String>(pActivity, global::Android.Resource.Layout.SimpleSpinnerItem);
                    Object objeto = null;
                    for (int i = 0; i < pList.Count; i++)
                    {
                        objeto = pList[i];
                        // Inserting at index i keeps list order, e.g. ids 7 and 3 end up at
                        // positions 0 and 1.
                        dataAdapter.Insert((int)l_Propiedad.GetValue(objeto, null), i);
                    }
                    dataAdapter.SetDropDownViewResource(global::Android.Resource.Layout.SimpleSpinnerDropDownItem);
                    sp.Adapter = dataAdapter;
                    sp.SetSelection(0);

                    sp.ItemSelected += delegate (object sender, AdapterView.ItemSelectedEventArgs e)
                    {
                         return;
                    };
                    }
                sp.Prompt = pTitulo;
            }
            catch (Exception ex)
            {
                
                throw ex;
            }
        }
        //Función para pintar en el grid de azul el item seleccionado
        public static void PintarFila(long pId, GridView oGrid,int pRowsCount,int pColsCount)
        {
            try
            {
                // If the adapter does not implement IAdapterMax this cast throws and the error is
                // only reported through Consola.
                IAdapterMax GrdAdapter = (IAdapterMax)oGrid.Adapter;

                //Quitar el fondo azul
                for (int i = 0; i <= pRowsCount * pColsCount - 1; i++)//Utilizando el mde del Axapter se recorren todos los elementos de las filas
                {
                    ItemGrd Item;//Utilizando el mtd del Axapter se recogen todos los elementos de la fila
                    Item = GrdAdapter.GetItemGrd(i);
                    if (Item != null)
                    {
                        foreach (TextView text in Item.GetItems())
                        {
                            text.SetTextColor(Color.Black);
                            text.SetBackgroundColor(Color.White);
                            oGrid.RecomputeViewAttributes(text);
                        }
                    }
                }

                // This pass runs after every cell is reset, so a previously highlighted row goes
                // back to white; with 3 rows and 2 columns both passes visit positions 0 to 5.
                for (int i = 0; i <= pRowsCount * pColsCount - 1; i++)//Utilizando el mde del Axapter se recorren todos los elementos de las filas
                {
                    ItemGrd Item;//Utilizando el mtd del Axapter se recogen todos los elementos de la fila
                    Item = GrdAdapter.GetItemGrd(i);
                    if (Item != null)
                    {
                        // Every position whose item id matches is painted, so duplicate ids
                        // highlight several rows.
                        if ((int)oGrid.Adapter.GetItemId(i) == pId)
                        {
                            foreach (TextView text in Item.GetItems())
                            {
                                text.SetTextColor(Color.White);
                                text.SetBackgroundColor(Color.Blue);
                                oGrid.RecomputeViewAttributes(text);
                            }                            
                        }    
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged here, not rethrown.
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
        }

        #endregion
    }
}
