/*
 * Binds a list of notice rows (DataRow) to list items and opens a notice screen when an item's
 * icon is tapped. Each item shows code, description, client, centre, address, external reference,
 * urgency, equipment type, last-modified date and a state colour. GetView reuses inflated rows
 * through a ViewHolder stored in the view's Tag, and it looks up the related centre, urgency and
 * equipment records through the ...NE lookup objects as it binds. The tap handler finds the tapped
 * icon's row in dicItemsImg, which each bind refreshes, fetches the entity, calls EntrarAviso to
 * start the tabbed activity and then raises AvisoClickEvent. ActualizarLista redraws the ListView
 * captured by the last GetView call.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System.Data;
using Android.Net;
using Android.Telephony;
using Datos;
using Negocio;
using Entidades;
using FlatUI;
using Android.Locations;

namespace aaaaaaaaaaaaaa
{
    public class AvisosListViewAdapter : BaseAdapter
    {
        internal Context _context;
        LayoutInflater li;
        Android.App.Activity _activity;
        private List<DataRow> _listAvisos;
        /// <summary>
        /// Static, so one instance serves every adapter, and EntrarAviso reads the current
        /// configuration from it on each call.
        /// </summary>
        private static ConfigNE oConfigNE = new ConfigNE();
        ListView oListView;
        Color[] colors = { Color.Aqua, Color.AntiqueWhite };
        public Dictionary<int, int> oDicEventosRevisiones = new Dictionary<int, int>();
        Dictionary<int, int> dicEstadoAviso = new Dictionary<int, int>();
        /// <summary>
        /// Maps each item icon to the row it currently shows. The keys are the recycled ImageView
        /// instances, so there is at most one entry per inflated item view. The click handler reads
        /// this map at tap time rather than capturing a row when the view is created.
        /// </summary>
        Dictionary<ImageView, DataRow> dicItemsImg = new Dictionary<ImageView, DataRow>();
        AvisoNE oAvisoNE = new AvisoNE();
        CentroNE oCentroNE = new CentroNE();
        TipoEquipamientoNE oTipoEquipamientoNE = new TipoEquipamientoNE();
        SeveridadNE oNivelUrgenciaNE = new SeveridadNE();
        /// <summary>
        /// Re-entry guard for the icon click handler. It is checked on entry and set while a tap is
        /// handled, then reset in finally even when opening the notice throws.
        /// </summary>
        bool click = false;

        public List<DataRow> ListaAvisos
        {
            get { return _listAvisos; }
            set { _listAvisos = value; }
        }

        public Dictionary<int, int> EstadosAvisos
        {
            get { return dicEstadoAviso; }
            set { dicEstadoAviso = value; }
        }

        /// <summary>
        /// Caches an item's child views so a recycled row skips the FindViewById calls; it derives
        /// from Java.Lang.Object because View.Tag only stores Java objects.
        /// </summary>
        class ViewHolder : Java.Lang.Object
        {
            public ImageView imgEntrarAviso;
            public TextView txtCodigoAviso;
            public TextView txtCliente;
            public TextView txtCentro;
            public TextView txtFamilia;
            public TextView txtFechaRegistro;
            public TextView txtDescripcion;
            public TextView txtDireccionCentro;
            public TextView txtReferenciaExterna;
            public TextView txtUrgencia;
        }

        /// <summary>
        /// Objeto holds whatever GetByID returned for the tapped row's id.
        /// </summary>
        public class AvisoClickEventArgs : EventArgs
        {
            private object _objeto;
            public AvisoClickEventArgs(object o) { _objeto = o; }

            public object Objeto
            {
                get { return _objeto; }
            }
        }

        public delegate void AvisoClickEventHandler(object sender, AvisoClickEventArgs e);
        /// <summary>
        /// Raised after EntrarAviso has tried to start the notice screen, with the tapped ImageView
        /// as sender.
        /// </summary>
        public event AvisoClickEventHandler AvisoClickEvent;

        /// <summary>
        /// Stores the caller's list instance, not a copy, so later changes to it, including
        /// LimpiarLista, are shared both ways. Exceptions are swallowed, leaving whatever fields
        /// were assigned before the failure.
        /// </summary>
        public AvisosListViewAdapter(Context context, Android.App.Activity activity, List<DataRow> items)
        {
            try
            {
                _context = context;
                _activity = activity;
                _listAvisos = items;
                li = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Starts the tabbed notice activity for pAviso, passing content type 1, the notice id, and
        /// layout and icon resources for its buttons. The activity is started only when GetAviso
        /// returns a row for the id, so a null pAviso builds the intent but never launches it.
        /// Errors are shown to the user through Consola.MostrarMensaje instead of propagating.
        /// </summary>
        public void EntrarAviso(Entidades.Aviso pAviso)
        {
            try
            {
                Intent intent = new Intent();
                intent = new Intent(_activity.BaseContext, typeof(MainTabsAvisos));
                intent.PutExtra("intTipoContenido", 1);
                if (pAviso == null)
                {
                    intent.PutExtra("intIDContenido", 0);
                }
                else
                {
                    intent.PutExtra("intIDContenido", pAviso.IdObjeto);
                }
                intent.PutExtra("strLblCodigoContenido", "Aviso:");
                intent.PutExtra("intIdLayoutBotonUno", Resource.Layout.botonesaviso7);
                intent.PutExtra("intIdLayoutBotonDos", Resource.Layout.botonesaviso);

                ConfigApp _TmpConfig = oConfigNE.Get();

                int tienePortalWeb = 0;
                int generadoDesdeWeb = 0;

                DataRow tmpAvisoPortal = null;
                if (pAviso != null)
                {
                    tmpAvisoPortal = oAvisoNE.GetAviso(pAviso.IdObjeto);
                    // generadoDesdeWeb becomes 1 only for a non-null, non-zero IdObjUsuarioWeb.
                    // The DBNull check has to come first because Field<int> throws on a null
                    // column.
                    if (tmpAvisoPortal != null && tmpAvisoPortal["IdObjUsuarioWeb"] != DBNull.Value && tmpAvisoPortal.Field<int>("IdObjUsuarioWeb") != 0)
                    {
                        generadoDesdeWeb = 1;
                    }
                }

                if (tmpAvisoPortal != null)
                {
                    if (_TmpConfig != null)
                    {
                        // Without a configuration, tienePortalWeb stays 0 and the third button is
                        // left out.
                        tienePortalWeb = _TmpConfig.tienePortalWeb;
                    }
                    // This unbraced if governs only the third-button extra; the fourth and fifth
                    // layouts are added whenever a row exists. For example, tienePortalWeb 1 with
                    // IdObjUsuarioWeb 7 adds botonesaviso5, while IdObjUsuarioWeb 0 leaves it out.
                    if (tienePortalWeb == 1 && generadoDesdeWeb == 1)
                        intent.PutExtra("intIdLayoutBotonTres", Resource.Layout.botonesaviso5);
                    intent.PutExtra("intIdLayoutBotonCuatro", Resource.Layout.botonesaviso11);
                    intent.PutExtra("intIdLayoutBotonCinco", Resource.Layout.botonesaviso8);

                    intent.PutExtra("BotonUnoImg", Resource.Drawable.tareas);
                    intent.PutExtra("BotonDosImg", Android.Resource.Drawable.IcMenuCompose);
                    intent.PutExtra("BotonTresImg", Android.Resource.Drawable.IcMenuAgenda);
                    intent.PutExtra("BotonCuatroImg", Resource.Drawable.documentos);
                    intent.PutExtra("BotonCincoImg", Resource.Drawable.fotos);



                    // ReorderToFront brings an already running instance of the activity to the
                    // front instead of stacking another one.
                    intent.AddFlags(ActivityFlags.ReorderToFront);


                    _activity.StartActivity(intent);

                }

            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message, "Telrator");
            }
        }

        /// <summary>
        /// Binds the row at position into a recycled or newly inflated item view. A new view gets
        /// its holder, icon settings and click handler once, and the row content is rewritten on
        /// each bind. If anything throws, the current view or a freshly inflated empty one is
        /// returned, so the list still gets a view. When no row exists for position, convertView is
        /// returned unchanged.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder;
            
            try
            {
                
                // Keeps the hosting ListView for ActualizarLista; it is only known once a view has
                // been requested.
                oListView = (ListView)parent;
                holder = null;
                
                DataRow dataRowAvisoActual = GetItemDataRow(position);
                if (dataRowAvisoActual != null)
                {
                    
                    Entidades.Centro oCentro = oCentroNE.GetByID(dataRowAvisoActual.Field<int>("IdObjCentro").ToString());

                    if (convertView == null)
                    {
                        convertView = li.Inflate(Resource.Layout.itemAvisoConEstado, null);
                        holder = new ViewHolder();

                        holder.txtCodigoAviso = (TextView)convertView.FindViewById(Resource.Id.txtCodigoAviso);
                        holder.txtFechaRegistro = (TextView)convertView.FindViewById(Resource.Id.txtFechaRegistroAviso);
                        holder.txtCliente = (TextView)convertView.FindViewById(Resource.Id.txtCliente);
                        holder.txtCentro = (TextView)convertView.FindViewById(Resource.Id.txtCentro);
                        holder.txtFamilia = (TextView)convertView.FindViewById(Resource.Id.txtFamilia);
                        holder.imgEntrarAviso = (ImageView)convertView.FindViewById(Resource.Id.imgEntrarAviso);
                        holder.txtDescripcion = (TextView)convertView.FindViewById(Resource.Id.txtDescripcion);
                        holder.txtDireccionCentro = (TextView)convertView.FindViewById(Resource.Id.txtDirCentro);
                        holder.txtReferenciaExterna = (TextView)convertView.FindViewById(Resource.Id.txtReferenciaExterna);
                        holder.txtUrgencia = (TextView)convertView.FindViewById(Resource.Id.txtUrgencia);

                        // A focusable child would stop the ListView row itself from receiving item
                        // clicks, while Clickable lets the icon take its own taps.
                        holder.imgEntrarAviso.Focusable = false;
                        holder.imgEntrarAviso.FocusableInTouchMode = false;
                        holder.imgEntrarAviso.Clickable = true;

                        if (holder.imgEntrarAviso != null)
                        {
                            // Remove comes before Add because Dictionary.Add throws on an existing
                            // key; Remove on a missing key just returns false.
                            dicItemsImg.Remove(holder.imgEntrarAviso);
                            dicItemsImg.Add(holder.imgEntrarAviso, dataRowAvisoActual);
                            holder.imgEntrarAviso.Touch += Global.TouchIconHighLight;
                            // Attached only when the view is inflated, so the handler stays
                            // through later rebinds and reads the row from dicItemsImg at tap
                            // time. For example, a view first bound to row 0 and later recycled
                            // for row 12 opens row 12.
                            holder.imgEntrarAviso.Click += delegate
                            {
                                try
                                {
                                    if (!click)
                                    {
                                        click = true;
                                        DataRow oRowAvisoActual = dicItemsImg[holder.imgEntrarAviso];
                                        if (oRowAvisoActual != null)
                                        {
                                            int intIdAviso = oRowAvisoActual.Field<int>("IdObjeto");
                                            Entidades.Aviso Aviso = oAvisoNE.GetByID(intIdAviso.ToString());
                                            EntrarAviso(Aviso);
                                            AvisoClickEventArgs args = new AvisoClickEventArgs(Aviso);
                                            if (AvisoClickEvent != null) AvisoClickEvent(holder.imgEntrarAviso, args);
                                        }
                                        click = false;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Consola.MostrarMensaje(ex.Message, "Telrator");
                                }
                                finally
                                {
                                    click = false;
                                }
                            }; 
                        }

                        convertView.Tag = holder;
                    }
                    else
                    {
                        holder = (ViewHolder)convertView.Tag;
                    }

                    // Repoints the icon at this call's row for both new and recycled views.
                    // Without it, a recycled icon would open the row it showed before.
                    dicItemsImg.Remove(holder.imgEntrarAviso);
                    dicItemsImg.Add(holder.imgEntrarAviso, dataRowAvisoActual);

                    // seteo de los elementos dentro del layout
                    ImageView imgView = holder.imgEntrarAviso;
                    if (imgView != null)
                    {
                        imgView.Tag = dataRowAvisoActual.Field<int>("IdObjeto");
                    }

                    holder.txtCodigoAviso.Text = dataRowAvisoActual.Field<System.String>("Codigo");
                    holder.txtDescripcion.Text = dataRowAvisoActual.Field<System.String>("Descripcion");

                    if (oCentro != null)
                    {
                        if (oCentro.Cliente != null)
                        {
                            // For example, client id 42 with RazonSocial X shows "42 - X".
                            holder.txtCliente.Text = oCentro.Cliente.IdObjeto + " - " + oCentro.Cliente.RazonSocial;
                        }
                        string tmpDirCentro = CentroNE.GetDireccionCompleta(oCentro);
                        holder.txtCentro.Text = oCentro.Codigo + " - " + oCentro.Descripcion;
                        holder.txtDireccionCentro.Text = tmpDirCentro;
                    }

                    // Cleared before the null check so a recycled view does not keep the previous
                    // row's reference. The read below uses different letter case, which DataRow
                    // resolves because column-name lookup is case-insensitive.
                    holder.txtReferenciaExterna.Text = "";
                    if (dataRowAvisoActual["ReferenciaExterna"] != DBNull.Value && holder.txtReferenciaExterna != null)
                    {
                        holder.txtReferenciaExterna.Text = (String)dataRowAvisoActual["referenciaExterna"];
                    }

                    holder.txtUrgencia.Text = "";
                    // A null or zero urgency id, or a lookup that finds nothing, leaves the field
                    // empty.
                    if (dataRowAvisoActual["IdObjNivelUrgencia"] != DBNull.Value && holder.txtUrgencia != null)
                    {
                        int IdObjNivelSeveridad = (Int32)dataRowAvisoActual["IdObjNivelUrgencia"];
                        if (IdObjNivelSeveridad != 0)
                        {
                            Severidad oNivelUrgencia = oNivelUrgenciaNE.GetByID(IdObjNivelSeveridad.ToString());
                            if (oNivelUrgencia != null)
                            {
                                holder.txtUrgencia.Text = oNivelUrgencia.Descripcion;
                            }
                        }
                    }


                    LinearLayout layout;
                    layout = (LinearLayout)convertView.FindViewById(Resource.Id.layoutCargando);
                    if (layout != null)
                    {
                        // The background colour follows IdObjEstadoAviso, and any value outside 1
                        // to 5 gets the open-state colour. Field<Int32> throws on a null state;
                        // the outer catch then returns the partly bound view.
                        switch (dataRowAvisoActual.Field<Int32>("IdObjEstadoAviso"))
                        {
                            case 1: //Estado Abierto
                                layout.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Color.avisoAbierto));
                                break;
                            case 2://Estado Cancelado
                                layout.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Color.avisoCancelado));
                                break;
                            case 3:// estado pendiente finalizar
                                layout.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Color.avisoPendienteFinalizar));
                                break;
                            case 4://estado realizado
                                layout.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Color.avisoRealizado));
                                break;
                            case 5://estado realizado con pendiente
                                layout.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Color.avisoRealizadoPendiente));
                                break;
                            default:
                                layout.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Color.avisoAbierto));
                                break;
                        }
                    }


                    // A null date shows an empty field; otherwise the value is formatted with the
                    // ToDateTimeString extension.
                    if (dataRowAvisoActual["fechaUltimaModificacion"] != DBNull.Value)
                    {
                        holder.txtFechaRegistro.Text = ((DateTime)dataRowAvisoActual["fechaUltimaModificacion"]).ToDateTimeString();
                    }
                    else
                    {
                        holder.txtFechaRegistro.Text = "";
                    }

                    // The equipment type text is written only for a non-null, non-zero id.
                    if (dataRowAvisoActual["IdObjTipoEquipamiento"] != DBNull.Value)
                    {
                        int IdTipoEquipoCentro = (Int32)dataRowAvisoActual["IdObjTipoEquipamiento"];
                        if (IdTipoEquipoCentro != 0)
                        {
                            Entidades.TipoEquipamiento oTipoEquipo = oTipoEquipamientoNE.GetByID(IdTipoEquipoCentro.ToString(), true);
                            holder.txtFamilia.Text = oTipoEquipo.Descripcion;
                        }
                    }
                }
                return convertView;

            }
            catch (Exception e)
            {
                if (convertView != null)
                {
                    return convertView;
                }
                else
                {
                    convertView = li.Inflate(Resource.Layout.itemAvisoConEstado, null);
                    return convertView;
                }
            }
        }

        /// <summary>
        /// Returns the index of the row at position using IndexOf, which finds the first matching
        /// row. For a valid position this equals the position unless the same row instance also
        /// occurs earlier. An out-of-range position yields a null row, so IndexOf returns -1 unless
        /// the list holds null.
        /// </summary>
        public override long GetItemId(int position)
        {
            try
            {
                DataRow oDataRowAviso = null;
                oDataRowAviso = GetItemDataRow(position);


                return _listAvisos.IndexOf(oDataRowAviso);
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        public override int Count
        {
            get { return _listAvisos.Count; }
        } // Dice cuantos cuadros de avisos generará

        public override Java.Lang.Object GetItem(int position)
        {
            int count = _listAvisos.Count;

            return null;
        }


        /// <summary>
        /// Returns null for an empty list, and also for an out-of-range position, whose indexer
        /// exception is caught. For example, with 3 rows, position 5 returns null.
        /// </summary>
        public DataRow GetItemDataRow(int position)
        {
            try
            {
                if (_listAvisos.Count > 0)
                {
                    return _listAvisos[position];
                }
                else
                {
                    return null;
                }


            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Tells the adapter its data changed, then asks the captured ListView to refresh and
        /// redraw. If GetView has not run yet, oListView is null, so after the notify only a log
        /// line is written. All exceptions are swallowed.
        /// </summary>
        public void ActualizarLista()
        {
            try
            {
                NotifyDataSetChanged();
                if (oListView == null)
                {
                    Datos.Consola.WriteLine("La lista es nula");
                }
                else
                {
                    try
                    {
                        oListView.RefreshDrawableState();
                    }
                    catch (Exception ex)
                    {

                    }
                }
                if (oListView != null)
                {
                    oListView.Invalidate();
                }

                do
                {

                } while (!AreAllItemsEnabled());
            }
            catch (Exception ex)
            {

            }
        }

        public void LimpiarDiccionarios()
        {
            // Clears only the state map; the icon map and the row list are left as they are.
            dicEstadoAviso.Clear();
        }

        /// <summary>
        /// Empties the list instance shared with the caller. Count reads this list directly, so
        /// call ActualizarLista afterwards for the ListView to drop the old rows.
        /// </summary>
        public void LimpiarLista()
        {
            _listAvisos.Clear();
        }
    }
}
