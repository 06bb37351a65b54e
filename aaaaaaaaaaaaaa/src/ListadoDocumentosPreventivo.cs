using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Sincronizacion;
using System.Collections.Generic;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The documents the server links to a revision (extra CodigoRevision): type and code, date and client.</summary>
    [Activity(Label = "Documentos", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ListadoDocumentosPreventivo : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            List<Entidades.DocumentoVinculado> oListDocs = SyncroServiceCliente.GetListadoDocumentosVinculados(100, Intent.GetStringExtra("CodigoRevision"), 0);
            ListView lista = new ListView(this);
            lista.Adapter = new AdaptadorDocumentos(this, oListDocs);
            SetContentView(lista);
            if (oListDocs.Count == 0)
                Toast.MakeText(this, "La revision no tiene documentos", ToastLength.Long).Show();
        }

        class AdaptadorDocumentos : BaseAdapter<Entidades.DocumentoVinculado>
        {
            readonly Activity _activity;
            readonly List<Entidades.DocumentoVinculado> _docs;
            public AdaptadorDocumentos(Activity activity, List<Entidades.DocumentoVinculado> docs) { _activity = activity; _docs = docs; }
            public override int Count
            {
                get { return _docs.Count; }
            }

            public override Entidades.DocumentoVinculado this[int position]
            {
                get { return _docs[position]; }
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View vista = convertView ?? _activity.LayoutInflater.Inflate(Android.Resource.Layout.SimpleListItem2, null);
                vista.FindViewById<TextView>(Android.Resource.Id.Text1).Text = _docs[position].Tipo + " " + _docs[position].Codigo;
                vista.FindViewById<TextView>(Android.Resource.Id.Text2).Text = _docs[position].Fecha.ToShortDateString() + " " + _docs[position].Cliente_Proveedor;
                return vista;
            }
        }
    }
}
