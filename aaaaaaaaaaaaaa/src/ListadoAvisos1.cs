/*
 * Android activity that adds no behaviour of its own to the generic listing base, fixed to Aviso
 * items.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Entidades;
using Negocio;
using Android.Graphics;

namespace aaaaaaaaaaaaaa
{
    [Activity]
    class ListadoAvisos1 : ListadoAvisos<Aviso>
    {
        /// <summary>
        /// Android creates activities through a public parameterless constructor; this one adds no
        /// setup.
        /// </summary>
        public ListadoAvisos1()
        {
        }
    }
}
