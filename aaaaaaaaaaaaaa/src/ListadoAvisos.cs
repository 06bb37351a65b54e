using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The technician's notices (AvisoNE.GetAll: the last changed first), one row each
    /// through AvisosListViewAdapter, whose entry icon opens the notice in MainTabsAvisos. The list
    /// is read again each time the screen comes back to the front.
    /// </summary>
    public class ListadoAvisos<T> : Activity
    {
        private AvisoNE oAvisoNE = new AvisoNE();
        private AvisosListViewAdapter adapter;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Consola.SetContext(this);
            Title = "Avisos";
            adapter = new AvisosListViewAdapter(this, this, oAvisoNE.GetAll());
            var oContenido = new LinearLayout(this) { Orientation = Orientation.Vertical };
            oContenido.AddView(new ListView(this) { Id = Resource.Id.list, Adapter = adapter });
            SetContentView(oContenido);
        }

        protected override void OnResume()
        {
            base.OnResume();
            Consola.SetContext(this);
            adapter.ListaAvisos = oAvisoNE.GetAll();
            adapter.LimpiarDiccionarios();
            adapter.NotifyDataSetChanged();
        }
    }
}
