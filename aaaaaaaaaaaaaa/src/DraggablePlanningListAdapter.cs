/*
 * Feeds an Android ListView with jobs, each a Trabajo wrapping a planned revision object or a
 * DataRow from the AccionCorrectiva, Aviso, Recogida or Entrega tables. GetView maps each item to
 * a type number, inflates and caches one row per position, and hands off to a per-type Cargar
 * method. That method fills the texts, picks a state background and wires tap handlers that raise
 * events or open the revision screen. SwapItems swaps two entries, clears the caches and calls
 * ReplanificarTrabajos, which rechains times in list order and saves. A static click flag shared
 * by all handlers drops taps while one is being handled.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using Datos;
using Entidades;
using Newtonsoft.Json;
using Negocio;
using Plugin.FirebaseCrashlytics;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace aaaaaaaaaaaaaa
{
    public partial class DraggablePlanningListAdapter : BaseAdapter, IDraggableListAdapter
    {
        /// <summary>
        /// Delegado para manejar el evento clic en cada item de la lista (recogida)
        /// </summary>
        public delegate void RecogidaClickEventHandler(object sender, RecogidaClickEventArgs e);
        /// <summary>
        /// Evento clic en cada item de la lista (recogida)
        /// </summary>
        public event RecogidaClickEventHandler RecogidaClickEvent;
        /// <summary>
        /// Carries the Recogida entity that ClickEntrarRecogida loads by id; Objeto is typed as
        /// object, so a subscriber casts it back to Entidades.Recogida.
        /// </summary>
        public class RecogidaClickEventArgs : EventArgs
        {
            private object _objeto;

            public RecogidaClickEventArgs(object o)
            {
                this._objeto = o;
            }

            public object Objeto
            {
                get { return this._objeto; }
            }
        }

        /// <summary>
        /// Raised by ClickEntrarEntrega with the entity returned by EntregaNE.GetByID for the
        /// tapped row; the sender is the tapped ImageView.
        /// </summary>
        public delegate void EntregaClickEventHandler(object sender, EntregaClickEventArgs e);

        // Declare the event.
        public event EntregaClickEventHandler EntregaClickEvent;

        /// <summary>
        /// Same shape as RecogidaClickEventArgs; Objeto holds the Entidades.Entrega loaded for the
        /// tapped row.
        /// </summary>
        public class EntregaClickEventArgs : EventArgs
        {
            private object _objeto;

            public EntregaClickEventArgs(object o)
            {
                this._objeto = o;
            }

            public object Objeto
            {
                get { return this._objeto; }
            }
        }

        /// <summary>
        /// Backing list for the adapter. The constructor replaces it with the caller's list, so
        /// caller and adapter share one instance and a reorder done here is seen by both. GetView
        /// and ReplanificarTrabajos cast each element to Trabajo, so every element has to be one.
        /// </summary>
        private List<object> oListTrabajos = new List<object>();
        private Dictionary<int, GrupoFecha> _dictGroup;
        /// <summary>
        /// Row cache holding one ViewHolder per list position, keyed by position.ToString().
        /// GetView inflates a row only when its position is missing here, so a position is built
        /// once and then refilled in place until Clear empties the cache.
        /// </summary>
        private Dictionary<string, ViewHolder> _dictHolder;
        /// <summary>
        /// Inflated row per position, under the same keys as _dictHolder. GetView adds to both in
        /// the same step and reads both on a cache hit, so the two have to stay in step.
        /// </summary>
        private Dictionary<string, View> _dictView;
        /// <summary>
        /// Host activity, used for layout inflation, drawable resources, dialogs, toasts and
        /// starting the revision screen; the constructor sets context to the same instance.
        /// </summary>
        private Activity _activity;
        private Activity context;

        /// <summary>
        /// Index of the row being dragged; GetView makes that row invisible. int.MinValue, set in
        /// the constructor, matches no position because positions start at 0. SwapItems moves the
        /// value to the index where the dragged item lands.
        /// </summary>
        public int mMobileCellPosition { get; set; }

        /// <summary>
        /// Override table from revision IdObjeto to a state 0–3. When a revision has an entry,
        /// CargarItemRevision applies it instead of computing progress, and it also skips the
        /// Sistemas and Zonas lookups for that revision.
        /// </summary>
        Dictionary<int, int> dicEstadoRevision = new Dictionary<int, int>();
        /// <summary>
        /// Revision IdObjeto to equipment count; an entry replaces TotalEquipos on the revision
        /// before it is shown, whether or not the revision has a state override.
        /// </summary>
        Dictionary<int, int> dicCantEquiposRevisiones = new Dictionary<int, int>();

        ZonaDetalleRevisionNE oZonaDetalle = new ZonaDetalleRevisionNE();
        RevisionPlanificadaTecnicoNE oRevisionPlanificadaNE = new RevisionPlanificadaTecnicoNE();

        /// <summary>
        /// Zone-detail rows loaded in the constructor and handed to GetCantidadEstadoZonaRevision
        /// on each revision render that computes progress.
        /// </summary>
        IEnumerable<DataRow> filasZonaDetalleRevision;

        /// <summary>
        /// Static caches keyed by revision Codigo, shared by all adapter instances for the life of
        /// the process. The first render of a revision stores the text from
        /// RevisionPlanificadaTecnicoNE, and later renders reuse it without asking again, even from
        /// a new adapter.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> oDicZonasRevision =
            new System.Collections.Generic.Dictionary<string, string>();

        /// <summary>
        /// Same scheme as oDicZonasRevision, holding the systems text per revision Codigo.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, string> oDicSistemasRevision =
            new System.Collections.Generic.Dictionary<string, string>();

        /// <summary>
        /// Planner settings loaded in the constructor; ReplanificarTrabajos reads the start hour
        /// and default duration from here. If loading failed the field stays null, and
        /// ReplanificarTrabajos then throws at its first line and returns false.
        /// </summary>
        ConfigApp oConfig;

        /// <summary>
        /// Revisions DataTable loaded once in the constructor. CargarItemRevision writes the
        /// computed EstadoAvance back into it through Rows.Find, which looks a row up by primary
        /// key value and needs the table to have a primary key.
        /// </summary>
        DataTable oDtRevisiones;

        /// <summary>
        /// Combined with the two DataProvider sync flags in CargarItemRevision: while any of the
        /// three is true, the ExisteEquiposRevisadosRevision check is skipped and the zone count
        /// alone decides progress.
        /// </summary>
        bool _sincronizando_automatica = false;

        /// <summary>
        /// Shares the caller's list, creates the position caches, then preloads the zone-detail
        /// rows, the revisions table and the config. Field initializers such as oConfigNE run
        /// before this body, so they already exist here even though they are declared further down.
        /// If any load throws, the catch leaves the later fields null and construction still
        /// completes.
        /// </summary>
        public DraggablePlanningListAdapter(Activity context, List<object> pListaTrabajos)
        {
            this.context = context;
            this._activity = context;
                       
            try
            {
                this.oListTrabajos = pListaTrabajos;
                this._dictHolder = new Dictionary<string, ViewHolder>();
                this._dictView = new Dictionary<string, View>();
              

                filasZonaDetalleRevision = oZonaDetalle.GetRegistrosEstado();
                oDtRevisiones = oRevisionPlanificadaNE.GetDataTable();

                oConfig = oConfigNE.Get();
            }
            catch (Exception ex)
            {
            }
            // Set after the try, so even a failed load leaves no row hidden.
            mMobileCellPosition = int.MinValue;
        }

        /// <summary>
        /// Static, so one flag covers every row and every adapter instance. A handler sets it while
        /// it works and ignores taps that arrive while it is set; each handler clears it again in
        /// its finally block.
        /// </summary>
        static bool click = false;
        /// <summary>
        /// Empties the per-position caches so the next GetView inflates every row again. This is
        /// needed after items move, because a cached row keeps the layout chosen for the type first
        /// seen at its position, along with the click handlers attached when it was built.
        /// </summary>
        public void Clear()
        {
            if (_dictView != null)
            {
                _dictView.Clear();

            }

            if (_dictGroup != null)
            {
                _dictGroup.Clear();

            }

            if (_dictHolder != null)
            {
                _dictHolder.Clear();

            }
        }

        Negocio.ZonaNE oZonaNE = new Negocio.ZonaNE();
        Negocio.CentroNE oCentroNE = new Negocio.CentroNE();
        Negocio.SeveridadNE oSeveridadNE = new Negocio.SeveridadNE();
        Negocio.AccionCorrectivaNE oAccionCorrectivaNE = new Negocio.AccionCorrectivaNE();
        Negocio.TipoEquipamientoNE oTipoEquipamientoNE = new Negocio.TipoEquipamientoNE();
        Negocio.AvisoNE oAvisoNE = new Negocio.AvisoNE();
        Negocio.RecogidaNE oRecogidaNE = new Negocio.RecogidaNE();
        Negocio.EntregaNE oEntregaNE = new Negocio.EntregaNE();
        Negocio.ConfigNE oConfigNE = new Negocio.ConfigNE();
        Negocio.ClienteNE oClienteNE = new Negocio.ClienteNE();
        /// <summary>
        /// Returns the element cast to Java.Lang.Object. An index outside the list, or an element
        /// that cannot be cast, ends in the catch and returns null.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            try
            {
                return (Java.Lang.Object)oListTrabajos[position];
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// The id is the position itself, so an item's id changes when SwapItems moves it.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// The setter only swaps the reference; the position caches keep the rows built for the old
        /// list until Clear runs.
        /// </summary>
        public List<object> ListaTrabajos
        {
            get { return oListTrabajos; }
            set { oListTrabajos = value; }
        }

        /// <summary>
        /// Notifies the ListView first, then redraws the ListView remembered from the last GetView.
        /// Before any GetView has run there is no such view, so after notifying the method just
        /// logs and returns. Errors from the redraw calls are caught and go no further.
        /// </summary>
        public void ActualizarLista()
        {
            try
            {
                NotifyDataSetChanged();


                if (oListView == null)
                {
                    Consola.WriteLine("La lista es nula");
                    return;
                }
                else
                {
                    try
                    {
                        oListView.RefreshDrawableState();
                    }
                    catch (Exception ex)
                    { }
                }

                if (oListView != null)
                    oListView.Invalidate();
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// ListView captured from GetView's parent argument; the cast there assumes the adapter is
        /// attached to a ListView.
        /// </summary>
        ListView oListView;

        /// <summary>
        /// Builds or reuses the row for a position. The item's type picks both layout and Cargar
        /// method: a revision object gives 1; an AccionCorrectiva row gives 2 when tipoOrdenTrabajo
        /// is 1 and 3 otherwise; Aviso gives 4, Recogida 5 and Entrega 6; anything else stays 0.
        /// The convertView the ListView passes in is replaced either by a fresh inflation or by the
        /// cached row for the position.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            try
            {
                oListView = (ListView)parent;

                ViewHolder holder = null;

                Trabajo oTrabajo = (Trabajo)oListTrabajos[position];

                int tipo = 0;
                // Exact type comparison, so a subclass of either type fails both checks and leaves
                // tipo at 0.
                if (oTrabajo.Item.GetType() == typeof(RevisionPlanificadaTecnico))
                    tipo = 1;

                if (oTrabajo.Item.GetType() == typeof(DataRow))
                {
                    DataRow oActividad = (DataRow)oTrabajo.Item;

                    // Example: an AccionCorrectiva row with tipoOrdenTrabajo 1 becomes type 2
                    // (corrective layout); with 2 or any other value it becomes type 3
                    // (installation layout). A DBNull in that column makes Field<int> throw, which
                    // ends in the outer catch.
                    if (oActividad.Table.TableName == "AccionCorrectiva")
                    {
                        if ((int)oActividad.Field<int>("tipoOrdenTrabajo") == 1)
                            tipo = 2;
                        else
                            tipo = 3;
                    }
                    if (oActividad.Table.TableName == "Aviso")
                        tipo = 4;
                    if (oActividad.Table.TableName == "Recogida")
                        tipo = 5;
                    if (oActividad.Table.TableName == "Entrega")
                        tipo = 6;

                }

                // True only when the row is inflated in this call. The Cargar methods attach click
                // and touch handlers only in that case, so refilling a cached row does not add
                // another subscription.
                bool creacion_vista = false;
                // Cache miss: inflate the layout for the type and bind its views into a new
                // holder. With type 0 no branch inflates, so convertView stays as passed in, and a
                // null one makes the FindViewById below throw into the catch.
                if (!_dictHolder.ContainsKey(position.ToString()))
                {
                    holder = new ViewHolder(this);

                    if (tipo == 1)
                    {
                        convertView = _activity.LayoutInflater.Inflate(Resource.Layout.lv_plan_revision, null);

                        holder.txtCliente = (TextView)convertView.FindViewById(Resource.Id.cliente);
                        holder.txtPeriodicidad = (TextView)convertView.FindViewById(Resource.Id.periodicidad);
                        holder.txtSistemas = (TextView)convertView.FindViewById(Resource.Id.sistemas);
                        holder.txtCodigo = (TextView)convertView.FindViewById(Resource.Id.codigo);
                    }
                    if (tipo == 2)
                    {
                        convertView = _activity.LayoutInflater.Inflate(Resource.Layout.lv_plan_correctivo, null);

                        holder.txtCliente = (TextView)convertView.FindViewById(Resource.Id.cliente);
                        holder.txtUrgencia = (TextView)convertView.FindViewById(Resource.Id.urgencia);
                        holder.txtDescripcion = (TextView)convertView.FindViewById(Resource.Id.descripcion);
                        holder.txtCodigo = (TextView)convertView.FindViewById(Resource.Id.codigo);
                    }
                    if (tipo == 3)
                    {
                        convertView = _activity.LayoutInflater.Inflate(Resource.Layout.lv_plan_instalacion, null);

                        holder.txtCliente = (TextView)convertView.FindViewById(Resource.Id.cliente);
                        holder.txtUrgencia = (TextView)convertView.FindViewById(Resource.Id.urgencia);
                        holder.txtDescripcion = (TextView)convertView.FindViewById(Resource.Id.descripcion);
                        holder.txtCodigo = (TextView)convertView.FindViewById(Resource.Id.codigo);
                    }
                    if (tipo == 4)
                    {
                        convertView = _activity.LayoutInflater.Inflate(Resource.Layout.lv_plan_aviso, null);

                        holder.txtFechaPrevista = (TextView)convertView.FindViewById(Resource.Id.fecha);
                        holder.txtFamilia = (TextView)convertView.FindViewById(Resource.Id.titFamilia);
                        holder.txtCliente = (TextView)convertView.FindViewById(Resource.Id.cliente);                        
                        holder.txtDescripcion = (TextView)convertView.FindViewById(Resource.Id.descripcion);
                        holder.txtCodigo = (TextView)convertView.FindViewById(Resource.Id.codigo);
                    }
                    if (tipo == 5)
                    {
                        convertView = _activity.LayoutInflater.Inflate(Resource.Layout.lv_plan_recogida, null);

                        holder.txtCliente = (TextView)convertView.FindViewById(Resource.Id.cliente);
                        holder.txtUrgencia = (TextView)convertView.FindViewById(Resource.Id.urgencia);
                        holder.txtCodigo = (TextView)convertView.FindViewById(Resource.Id.codigo);
                        holder.txtDescripcion = (TextView)convertView.FindViewById(Resource.Id.descripcion);
                    
                    }
                    if (tipo == 6)
                    {
                        // Deliveries reuse the pickup layout; CargarItemRecogidaEntrega writes the
                        // label that tells the two apart.
                        convertView = _activity.LayoutInflater.Inflate(Resource.Layout.lv_plan_recogida, null);

                        holder.txtCliente = (TextView)convertView.FindViewById(Resource.Id.cliente);
                        holder.txtUrgencia = (TextView)convertView.FindViewById(Resource.Id.urgencia);
                        holder.txtDescripcion = (TextView)convertView.FindViewById(Resource.Id.descripcion);
                        holder.txtCodigo = (TextView)convertView.FindViewById(Resource.Id.codigo);
                    }

                    holder.imgEntrar = (ImageView)convertView.FindViewById(Resource.Id.entrar);


                    // For Aviso the date field was already bound to the fecha view above, so it is
                    // not replaced here.
                    if (tipo != 4)
                        holder.txtFechaPrevista = (TextView)convertView.FindViewById(Resource.Id.fechaPrevista);

                    holder.txtCentro = (TextView)convertView.FindViewById(Resource.Id.centro);
                    holder.txtDireccionCentro = (TextView)convertView.FindViewById(Resource.Id.direccion);
                    holder.txtTotalEquipos = (TextView)convertView.FindViewById(Resource.Id.totalEquipos);
                    holder.txtZonas = (TextView)convertView.FindViewById(Resource.Id.zona);

                    // The tag set here is replaced by the type number below; only a newly built
                    // revision row gets the holder back, from CargarItemRevision.
                    convertView.Tag = holder;

                    // Remove before Add so Add cannot throw on an existing key; Remove on a
                    // missing key just returns false.
                    _dictHolder.Remove(position.ToString());
                    _dictHolder.Add(position.ToString(), holder);
                    _dictView.Remove(position.ToString());
                    _dictView.Add(position.ToString(), convertView);

                    creacion_vista = true;

                    // The minimum height is in pixels. The white background sits behind the state
                    // drawable that the Cargar methods put on the maincontainer view.
                    convertView.SetMinimumHeight(150);
                    convertView.SetBackgroundColor(Color.White);
                }
                else
                {
                    // Cache hit: the view and holder built earlier for this position are refilled
                    // in place.
                    convertView = _dictView[position.ToString()];
                    holder = _dictHolder[position.ToString()];
                }

                // From here the tag holds the type number, except on a freshly built revision row,
                // where CargarItemRevision puts the holder back.
                convertView.Tag = tipo;

                // Each case casts the item to the type the classification found and passes
                // creacion_vista on. Corrective and installation share one method, told apart by
                // variant 1 or 2, and so do pickup and delivery.
                switch (tipo)
                {
                    case 1:

                        RevisionPlanificadaTecnico oRevisionPlanificada = (RevisionPlanificadaTecnico)oTrabajo.Item;

                        CargarItemRevision(oRevisionPlanificada, holder, convertView, creacion_vista);

                        break;
                    case 2:

                        DataRow oCorrectivoItem = (System.Data.DataRow)oTrabajo.Item;

                        CargarItemCorrectivoInstalacion(oCorrectivoItem, holder, convertView, 1, creacion_vista);


                        break;
                    case 3:

                        DataRow oInstalacionItem = (System.Data.DataRow)oTrabajo.Item;

                        CargarItemCorrectivoInstalacion(oInstalacionItem, holder, convertView, 2, creacion_vista);
                        break;
                    case 4:

                        DataRow oAvisoItem = (System.Data.DataRow)oTrabajo.Item;

                        CargarItemAviso(oAvisoItem, holder, convertView, creacion_vista);
                        break;
                    case 5:
                        DataRow oRecogidaItem = (System.Data.DataRow)oTrabajo.Item;

                        CargarItemRecogidaEntrega(oRecogidaItem, holder, convertView, 1, creacion_vista);
                        break;
                    case 6:

                        DataRow oEntregaItem = (System.Data.DataRow)oTrabajo.Item;

                        CargarItemRecogidaEntrega(oEntregaItem, holder, convertView, 2, creacion_vista);
                        break;
                }

                // The dragged row keeps its space in the layout because it is Invisible rather
                // than Gone. Every other row is made visible again, which undoes the hiding once
                // the drag position moves.
                if (mMobileCellPosition == position)
                    convertView.Visibility = ViewStates.Invisible;
                else
                    convertView.Visibility = ViewStates.Visible;

                // Clears any vertical offset on the row so it draws at its own slot.
                convertView.TranslationY = 0;

                return convertView;
            }
            catch (Exception ex)
            {
                // On any failure the method returns whatever convertView holds at that point: the
                // passed-in view, a freshly inflated and partly bound row, or the cached one.
                return convertView;
            }
        }

        public override int Count
        {
            get
            {
                return oListTrabajos.Count;
            }
        }

        /// <summary>
        /// Planificar Trabajos
        /// </summary>
        /// <returns>Retorna true si logra reorganizar la lista</returns>
        public bool ReplanificarTrabajos()
        {
            // Rewrites Fecha and FechaFin so jobs follow one another without overlap in list
            // order, then lines pickups up with their revision and saves. It works on the same
            // Trabajo objects the list holds, so every change shows immediately. An exception part
            // way leaves the earlier changes in place, skips the save and returns false.
            try
            {
                // The start hour is added to jobs that have no duration, and the default minutes
                // become their duration.
                int pHoraInicio = oConfig.horaInicioPlanificador;
                double pMinutosDefectoPlanificador = oConfig.MinutosDefectoPlanificador;

                // An empty list skips all passes and still returns true.
                if (oListTrabajos.Count > 0)
                {
                    List<Trabajo> oListaTrabajoAux = new List<Trabajo>();
                  
                    //validamos que la fecha en los trabajos fechafin solo allan alsido ingresdos como tiempo
                    foreach (Trabajo item in oListTrabajos)
                    {
                        TimeSpan hora = item.FechaFin.TimeOfDay;

                        item.FechaFin = item.Fecha.Date.Add(hora);
                        oListaTrabajoAux.Add(item);
                    }

                    // consultamos los trabajos con fecha no definida y les asignamos la hora de defauld
                    foreach (Trabajo item in oListaTrabajoAux)
                    {
                        // Pass 2 gives jobs with zero duration a default slot. AddHours adds to
                        // the time already in Fecha: with start hour 8 and 60 default minutes, D
                        // 00:00–D 00:00 becomes D 08:00–D 09:00, while D 10:00–D 10:00 becomes D
                        // 18:00–D 19:00.
                        if ((item.FechaFin - item.Fecha).TotalMinutes == 0)
                        {
                            item.Fecha = item.Fecha.AddHours(pHoraInicio);
                            item.FechaFin = item.Fecha.AddMinutes(pMinutosDefectoPlanificador);
                        }
                    }


                    // Earliest start after the first two passes; it becomes the first job's start.
                    // Min would throw on an empty sequence, which the Count check above rules out.
                    var minFecha = oListaTrabajoAux.AsEnumerable().Select(t => t.Fecha).Min();

                    // Aqui procesamos cada item para organizarlos de manera no solapada


                    Trabajo anterior = null;

                    // Pass 3 chains jobs in list order, which is the on-screen order set by
                    // dragging. The first job moves to minFecha and keeps its length; each later
                    // job starts at the previous job's end and keeps its own length. Example with
                    // minFecha 08:00 and lengths of 60, 30 and 45 minutes: 08:00–09:00,
                    // 09:00–09:30, 09:30–10:15.
                    foreach (Trabajo item in oListaTrabajoAux)
                    {
                        // Marks each revision by setting Tag to true on its
                        // Datos.Base<RevisionPlanificadaTecnico> base. The check compares type
                        // names only, not full types.
                        if (item.Item.GetType().Name == typeof(RevisionPlanificadaTecnico).Name)
                            ((Datos.Base<RevisionPlanificadaTecnico>)((RevisionPlanificadaTecnico)item.Item)).Tag = true;

                        if (anterior == null)
                        {
                            var minutos = (item.FechaFin - item.Fecha).TotalMinutes;

                            item.Fecha = minFecha;

                            if (minutos != 0)
                                item.FechaFin = minFecha.AddMinutes(minutos);
                            else
                                item.FechaFin = minFecha;

                        }
                        else
                        {
                            DateTime fechaInicio = item.Fecha;
                            double minutos = 0;

                            // When the previous end's short date text equals either literal
                            // checked here, the job keeps its own Fecha and minutos stays 0, so
                            // the job gets zero length.
                            if (anterior.FechaFin.ToShortDateString2() != "01/01/0001" && anterior.FechaFin.ToShortDateString2() != "01/01/1900")
                            {
                                fechaInicio = anterior.FechaFin;
                                minutos = (item.FechaFin - item.Fecha).TotalMinutes;
                            }

                            item.Fecha = fechaInicio;
                            item.FechaFin = fechaInicio.AddMinutes(minutos);

                        }

                        // The next job chains from this job's new end.
                        anterior = item;
                    }



                    // TODAS las recogidas tendran la misma fecha de la revisión que le está asociada                                    
                    // Por eso estarán DEBAJO de todas las revisiones que tienen asociada

                    foreach (Trabajo item in oListaTrabajoAux)
                    {
                        if (item.Item.GetType().Name == typeof(DataRow).Name)
                        {
                            DataRow oActividad = (DataRow)item.Item;

                            if (oActividad.Table.TableName == "Recogida")
                            {
                                if (oActividad["codigorevision"] != DBNull.Value)
                                {
                                    string codigorevision = (string)oActividad["codigorevision"];

                                    if (codigorevision != "")
                                    {
                                        // The first job with that code wins, and no match leaves
                                        // the pickup at its chained slot. A job with a null Codigo
                                        // reached before the match makes Equals throw, which ends
                                        // in the catch.
                                        var AcMatching = oListaTrabajoAux.AsEnumerable().Where(t => t.Codigo.Equals(codigorevision)).FirstOrDefault();

                                        if (AcMatching != null)
                                        {
                                            item.Fecha = AcMatching.Fecha;
                                            item.FechaFin = AcMatching.FechaFin;
                                        }
                                    }
                                }
                            }
                        }

                    }


                    // Saved once, after all four passes.
                    Global.GuardarCambiosLocalesGeneralDirecto(false);


                }

                return true;

            }
            catch (Exception ex)
            {
                return false;
            }


        }

        /// <summary>
        /// Swaps two entries, marks the moved item's new index as hidden, drops the position caches
        /// and rechains the times, then notifies the ListView. Example: SwapItems(2, 3) puts the
        /// item from 3 at 2, puts the dragged item at 3 and hides row 3. An index out of range
        /// throws on a read before either slot is written, so the list stays unchanged. The result
        /// of ReplanificarTrabajos is not checked; the list is notified either way.
        /// </summary>
        public void SwapItems(int indexOne, int indexTwo)
        {
            try
            {
                object itemAuxiliar = oListTrabajos[indexOne];
                oListTrabajos[indexOne] = oListTrabajos[indexTwo];
                oListTrabajos[indexTwo] = itemAuxiliar;

                mMobileCellPosition = indexTwo;

                Clear();

                ReplanificarTrabajos();

                NotifyDataSetChanged();
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Fills a revision row. State comes from dicEstadoRevision when the revision has an entry
        /// there. Otherwise progress is computed and written to both the object and the revisions
        /// table, and the systems and zones texts come from the static caches. The background
        /// follows the resulting PreCerrado, Cerrado and EstadoAvance. On first build the entry
        /// icon gets a tap handler that opens the revision, asking about automatic tracking first
        /// when Global.PreguntarSeguimiento() returns true.
        /// </summary>
        public void CargarItemRevision(RevisionPlanificadaTecnico oTrabajo, ViewHolder holder, View convertView, bool creacion_vista = false)
        {
            try
            {
                if (this.dicEstadoRevision.ContainsKey(oTrabajo.IdObjeto))
                {

                    int estado = dicEstadoRevision[oTrabajo.IdObjeto];
                    // Any value other than 0–3 leaves the flags as they are. States 1 to 3 each
                    // set a single flag and clear none of the others.
                    switch (estado)
                    {
                        case 0: //ESTADO SIN CAMBIOS
                            oTrabajo.PreCerrado = 0;
                            oTrabajo.Cerrado = 0;
                            break;
                        case 1: // ESTADO PRECERRADO
                            oTrabajo.PreCerrado = 1;
                            break;
                        case 2: // ESTADO CERRADO
                            oTrabajo.Cerrado = 1;
                            break;
                        case 3: // ESTADO GUARDADO
                            oTrabajo.EstadoAvance = 1; // ESTADO AVANCE EN +
                            break;
                    }
                }
                else
                {
                    // Progress is computed only while EstadoAvance is 0; once it is 1 it is not
                    // recomputed here.
                    if (oTrabajo.EstadoAvance == 0)
                    {
                        // A zone-detail count above 0 starts progress at 1, otherwise at 0. When
                        // no sync is running, ExisteEquiposRevisadosRevision can flip it: a result
                        // of 2 forces 0 and a result of 1 forces 1. Example: count 3 with result 2
                        // gives 0, and count 0 with result 1 gives 1; during a sync the count
                        // alone decides.
                        var cant = this.oZonaDetalle.GetCantidadEstadoZonaRevision(oTrabajo, this.filasZonaDetalleRevision);

                        int avance_revision = 0;

                        if (cant > 0)
                        {
                            avance_revision = 1;
                            if (!DataProvider.Sincronizando && !DataProvider.SincronizandoGeneral && !_sincronizando_automatica && Negocio.Global.ExisteEquiposRevisadosRevision(oTrabajo) == 2)
                                avance_revision = 0;

                        }
                        else
                        {
                            avance_revision = 0;
                            if (!DataProvider.Sincronizando && !DataProvider.SincronizandoGeneral && !_sincronizando_automatica && Negocio.Global.ExisteEquiposRevisadosRevision(oTrabajo) == 1)
                                avance_revision = 1;
                        }

                        oTrabajo.EstadoAvance = avance_revision;

                        // Keeps the revisions table in step with the object. With no table, or no
                        // row found for IdObjeto, only the object changes.
                        if(oDtRevisiones!=null)
                        {
                            DataRow dR = oDtRevisiones.Rows.Find(oTrabajo.IdObjeto);
                            if(dR!=null)
                                dR["EstadoAvance"] = oTrabajo.EstadoAvance;
                        }

                    }


                    // Looked up once per Codigo and read from the static cache after that. Add
                    // follows the ContainsKey check, so on a single thread it cannot hit a
                    // duplicate key.
                    if (oDicSistemasRevision.ContainsKey(oTrabajo.Codigo))
                        oTrabajo.Sistemas = oDicSistemasRevision[oTrabajo.Codigo];
                    else
                    {
                        oTrabajo.Sistemas = oRevisionPlanificadaNE.GetSistemasRevision(oTrabajo);
                        oDicSistemasRevision.Add(oTrabajo.Codigo, oTrabajo.Sistemas);
                    }

                    if (oDicZonasRevision.ContainsKey(oTrabajo.Codigo))
                        oTrabajo.Zonas = oDicZonasRevision[oTrabajo.Codigo];
                    else
                    {
                        oTrabajo.Zonas = oRevisionPlanificadaNE.GetZonasRevision(oTrabajo);
                        oDicZonasRevision.Add(oTrabajo.Codigo, oTrabajo.Zonas);
                    }
                }

                if (this.dicCantEquiposRevisiones.ContainsKey(oTrabajo.IdObjeto))
                {
                    int cant_equipos = this.dicCantEquiposRevisiones[oTrabajo.IdObjeto];

                    oTrabajo.TotalEquipos = cant_equipos;
                    
                }

                // maincontainer selección de color por estado de la revision
                var maincontainer = convertView.FindViewById<LinearLayout>(Resource.Id.maincontainer);
                // Priority: PreCerrado 1 sets the pre-closed look, and Cerrado 1 then overrides
                // it. Only with both at 0 does the row show as in progress (EstadoAvance 1 or a
                // real start set) or as default. Other flag values leave the background unchanged.
                if (maincontainer != null)
                {
                    if (oTrabajo.PreCerrado == 1)
                    {
                        maincontainer.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.main_container_precerrada));
                    }
                    if (oTrabajo.Cerrado == 1)
                    {
                        maincontainer.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.main_container_cerrada));
                    }

                    if (oTrabajo.Cerrado == 0 && oTrabajo.PreCerrado == 0)
                        if (oTrabajo.EstadoAvance == 1 || oTrabajo.FechaRealInicio != DateTime.MinValue )
                            maincontainer.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.main_container_en_progreso));
                        else
                            maincontainer.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.main_container));
                }

                // The tag is refreshed on every render. The tap handler reads the revision from
                // the tag at tap time, so a cached row opens the revision it currently shows.
                holder.imgEntrar.Tag = oTrabajo;
                var imgEntrar = holder.imgEntrar;
                if (imgEntrar != null)
                {
                    imgEntrar.Tag = oTrabajo;
                }

                if (creacion_vista)
                {
                    // Made non-focusable so the icon does not take focus from the list row, while
                    // it still receives clicks.
                    holder.imgEntrar.Focusable = false;
                    holder.imgEntrar.FocusableInTouchMode = false;
                    holder.imgEntrar.Clickable = true;

                    if (holder.imgEntrar != null)
                    {
                        holder.imgEntrar.Tag = oTrabajo;
                        holder.imgEntrar.Touch += Global.TouchIconHighLight;

                        holder.imgEntrar.Click += (sender, args) =>
                        {
                            try
                            {

                                // Shared guard: a second tap anywhere in the list is dropped while
                                // this one runs, and the icon stops taking clicks until finally
                                // re-enables it.
                                if (!click)
                                {
                                    click = true;
                                    holder.imgEntrar.Clickable = false;

                                    RevisionPlanificadaTecnico oRevisionPlanificada = (RevisionPlanificadaTecnico) holder.imgEntrar.Tag;

                                    if (oRevisionPlanificada != null)
                                    {
                                        // When the app still asks about tracking, a dialog offers
                                        // two buttons. Both store that the question is no longer
                                        // asked and then open the revision: btnGuardarCambios
                                        // turns automatic tracking on, btnTemporizador turns it
                                        // off. The dialog is cancelable, so closing it without a
                                        // button opens nothing. Show returns at once, so the click
                                        // guard is released before the user answers.
                                        if (Global.PreguntarSeguimiento())
                                        {
                                            Android.App.Dialog dialogConfirmacion = new TelratorDialog(_activity, (int)TelratorDialog.TipoDialogo.Cualquiera);
                                            dialogConfirmacion.SetTitle("Seguimiento de Actividad");
                                            dialogConfirmacion.SetCancelable(true);
                                            dialogConfirmacion.SetContentView(Resource.Layout.dialog_opciones_corto);

                                            TextView txtInfo = dialogConfirmacion.FindViewById<TextView>(Resource.Id.txtInfo);
                                            
                                            txtInfo.Text = "¿Quiere activar el seguimiento de actividad automático?";

                                            var btnGuardarCambios0 = dialogConfirmacion.FindViewById<Android.Widget.Button>(Resource.Id.btnGuardarCambios);

                                            btnGuardarCambios0.Click += (senderGuardar, argsGuardar) =>
                                            {
                                                try
                                                {
                                                    // Written both to the config file as a byte (0 or 1)
                                                    // and to the DataProvider flag, so the stored value
                                                    // and the in-memory flag agree.
                                                    GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", (byte)0);
                                                    DataProvider.PreguntarSeguimiento = false;

                                                    // 1 - true , 0 - false
                                                    GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", (byte)1);
                                                    DataProvider.SeguimientoAutomatico = true;

                                                    dialogConfirmacion.Dismiss();

                                                    EntrarARevision(oRevisionPlanificada);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");
                                                }
                                            };

                                            var btnTemporal = (Android.Widget.Button)dialogConfirmacion.FindViewById(Resource.Id.btnTemporizador);

                                            btnTemporal.Click += (senderTemporal, argsTemporal) =>
                                            {
                                                try
                                                {
                                                    GestorArchivos.GuardarArchivoConfigValor("preguntar_seguimiento", (byte)0);
                                                    DataProvider.PreguntarSeguimiento = false;

                                                    GestorArchivos.GuardarArchivoConfigValor("seguimiento_automatico", (byte)0);
                                                    DataProvider.SeguimientoAutomatico = false;

                                                    dialogConfirmacion.Dismiss();
                                                    EntrarARevision(oRevisionPlanificada);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");

                                                }

                                                // Dismissed again after the try, so the dialog also
                                                // closes when opening the revision throws.
                                                dialogConfirmacion.Dismiss();

                                            };

                                            dialogConfirmacion.Show();
                                        }
                                        else
                                        {
                                            try
                                            {
                                                // With no question pending, the revision opens
                                                // directly; a failure is shown through
                                                // Consola.MostrarError.
                                                EntrarARevision(oRevisionPlanificada);
                                            }
                                            catch (Exception ex)
                                            {
                                                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString() + " en " + ex.Source.ToString(), "");

                                            }
                                        }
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
                                // Runs on every exit path, so an exception cannot leave the icon
                                // disabled or the shared guard set.
                                holder.imgEntrar.Clickable = true;
                                click = false;
                            }
                        };
                    }

                    convertView.Tag = holder;

                }

                holder.txtCodigo.Text = "Revision " + System.Environment.NewLine + oTrabajo.Codigo;

                // The client is loaded on demand and stored on the centre object, so later renders
                // of the same centre skip the lookup. If the client is still null, the client text
                // keeps whatever it held.
                if (oTrabajo.Centro.Cliente == null)
                {
                    oTrabajo.Centro.Cliente = oClienteNE.GetByID(oTrabajo.Centro.IdObjCliente);
                }

                if (oTrabajo.Centro.Cliente != null)
                    holder.txtCliente.Text = oTrabajo.Centro.Cliente.IdObjeto + " - " + oTrabajo.Centro.Cliente.RazonSocial;

                // The address is computed and set but hidden below, along with the zone, equipment
                // total and periodicity fields. The periodicity title is made Invisible, which
                // keeps its space, while the others are Gone.
                string direccionCompleta = CentroNE.GetDireccionCompleta(oTrabajo.Centro);

                holder.txtCentro.Text = oTrabajo.Centro.Codigo + " - " + oTrabajo.Centro.Descripcion;

                holder.txtDireccionCentro.Text = direccionCompleta;
                holder.txtDireccionCentro.Visibility = ViewStates.Gone;


                convertView.FindViewById<TextView>(Resource.Id.titDireccion).Visibility = ViewStates.Gone;
                convertView.FindViewById<TextView>(Resource.Id.direccion).Visibility = ViewStates.Gone;


                var titrequiereTaller = convertView.FindViewById<TextView>(Resource.Id.titrequiereTaller);
                if (titrequiereTaller != null)
                    titrequiereTaller.Visibility = ViewStates.Gone;

                convertView.FindViewById<TextView>(Resource.Id.titeZonas).Visibility = ViewStates.Gone;
                convertView.FindViewById<TextView>(Resource.Id.titTotalEquipos).Visibility = ViewStates.Gone;

                convertView.FindViewById<TextView>(Resource.Id.titPeriodicidad).Visibility = ViewStates.Invisible;

                byte RequiereTaller = oTrabajo.RequiereTaller;

                string sTexto = "";
                // A revision that needs the workshop adds " - EN TALLER" to the periodicity text
                // built below.
                if (RequiereTaller == 1)
                {
                    sTexto = " - EN TALLER";

                    var imgEstadoTaller = (ImageView)convertView.FindViewById(Resource.Id.imgEstadoTaller);
                    holder.imgEstadoTaller = imgEstadoTaller;

                    if (RequiereTaller == 1)
                    {
                        if (holder.imgEstadoTaller != null)
                        {

                            holder.imgEstadoTaller.Visibility = ViewStates.Visible;

                            if (oTrabajo.PreCerrado == 1)
                            {
                                holder.imgEstadoTaller.Visibility = ViewStates.Visible;
                                holder.imgEstadoTaller.SetColorFilter(Color.White, PorterDuff.Mode.Multiply);

                            }
                            else
                            {
                                holder.imgEstadoTaller.Visibility = ViewStates.Visible;
                                holder.imgEstadoTaller.SetColorFilter(Color.DarkGray, PorterDuff.Mode.Multiply);

                            }
                        }
                    }
                    else
                    {
                        if (holder.imgEstadoTaller != null)
                            holder.imgEstadoTaller.Visibility = ViewStates.Gone;
                    }


                }



                if (holder.imgEstadoTaller != null)
                    holder.imgEstadoTaller.Visibility = ViewStates.Gone;

                holder.txtPeriodicidad.Text = oTrabajo.Periodicidad.Descripcion + sTexto;
                holder.txtPeriodicidad.Visibility = ViewStates.Gone;

                holder.txtSistemas.Text = "";
                holder.txtSistemas.Visibility = ViewStates.Gone;

                holder.txtZonas.Text = "";
                holder.txtZonas.Visibility = ViewStates.Gone;

                holder.txtTotalEquipos.Text = oTrabajo.TotalEquipos.ToString();
                holder.txtTotalEquipos.Visibility = ViewStates.Gone;
                
                // The date is formatted with quoted slashes, so the separator is '/' whatever the
                // culture; the hour comes from FechaPlanificada. The whole row three parents up is
                // then hidden. If any step throws, including when that parent is not a
                // LinearLayout, the catch writes only the date of FechaPrevista converted to UTC.
                try
                {
                    string fecha = String.Format("{0:dd'/'MM'/'yyyy}", oTrabajo.FechaPrevista);

                    string hora = oTrabajo.FechaPlanificada.ToDateTimeString();
                    holder.txtFechaPrevista.Text = fecha + " - " + hora;

                    // OCULTAMOS LAS HORAS Y DIAS-HORAS PERDIDOS

                    var fila = holder.txtFechaPrevista.Parent.Parent.Parent as LinearLayout;
                    fila.Visibility = ViewStates.Gone;
                }
                catch (Exception ex)
                {
                    holder.txtFechaPrevista.Text = Entidades.DateTimeExtensions.ToShortDateString2(oTrabajo.FechaPrevista.ToUniversalTime());


                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Calls ControlActividad.RegistrarTrabajandoAutomatico with the revision code, then opens
        /// DetalleRevision with the revision id, the code and Recargada set to "0". The flags reuse
        /// an instance already on top and clear the activities above an existing one instead of
        /// stacking another. Request code 1000 is the value the host activity's result callback
        /// receives. Exceptions go back to the caller, and the click handlers show them.
        /// </summary>
        public void EntrarARevision(RevisionPlanificadaTecnico pRevisionPlanificada)
        {
            try
            {
                ControlActividad.RegistrarTrabajandoAutomatico(_activity, pRevisionPlanificada.Codigo);

                Intent intent = new Intent(_activity.BaseContext, new DetalleRevision().Class);
                intent.PutExtra("IdRevision", pRevisionPlanificada.IdObjeto);
                intent.PutExtra("CodigoRevision", pRevisionPlanificada.Codigo);
                intent.PutExtra("Recargada", "0");

                intent.AddFlags(ActivityFlags.SingleTop);
                intent.AddFlags(ActivityFlags.BroughtToFront);
                intent.AddFlags(ActivityFlags.ClearTop);
                _activity.StartActivityForResult(intent, 1000);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Maps each row's entry icon to the DataRow it was built for; the corrective, aviso,
        /// pickup and delivery handlers read it at tap time. It is written only when a row is
        /// built, where Remove then Add replaces an older entry, and Clear does not empty it.
        /// </summary>
        Dictionary<ImageView, DataRow> dicItemsImg = new Dictionary<ImageView, DataRow>();

        public delegate void CorrectivoClickEventHandler(object sender, CorrectivoClickEventArgs e);

        // Declare the event.
        public event CorrectivoClickEventHandler CorrectivoClickEvent;

        /// <summary>
        /// Tipo is 1 for a corrective and 2 for an installation, matching pCorrectivoInstalacion.
        /// </summary>
        public class CorrectivoClickEventArgs : EventArgs
        {
            private object _objeto;
            private int _tipo;

            public CorrectivoClickEventArgs(object o, int tipo)
            {
                this._objeto = o;
                _tipo = tipo;
            }

            public object Objeto
            {
                get { return this._objeto; }
            }

            public int Tipo
            {
                get { return this._tipo; }
            }
        }

        /// <summary>
        /// Fills a corrective (variant 1) or installation (variant 2) row from an AccionCorrectiva
        /// DataRow. The centre is loaded by id, and severity and zone are loaded only for non-zero
        /// ids. The background follows IdObjEstadoCorrectivo. On first build, a tap on the icon
        /// raises CorrectivoClickEvent with the entity reloaded by id. Errors are logged locally
        /// and to Firebase Crashlytics, and the finally block hides the date panel even then.
        /// </summary>
        public void CargarItemCorrectivoInstalacion(DataRow oCorrectivoItem, ViewHolder holder, View convertView, int pCorrectivoInstalacion, bool creacion_vista = false)
        {
            try
            {
                // Field<int> throws on DBNull in IdObjCentro, IdObjNivelUrgencia or
                // IdObjZona_Centro, which ends in the catch before any text is written.
                Entidades.Centro oCentro = oCentroNE.GetByID(oCorrectivoItem.Field<int>("IdObjCentro").ToString());
                Severidad oSeveridad = null;
                if (oCorrectivoItem.Field<int>("IdObjNivelUrgencia") != 0)
                {
                    oSeveridad = oSeveridadNE.GetByID(oCorrectivoItem.Field<int>("IdObjNivelUrgencia").ToString());
                }

                Entidades.Zona oZona = null;
                if (oCorrectivoItem.Field<int>("IdObjZona_Centro") != 0)
                    oZona = oZonaNE.GetByID(oCorrectivoItem.Field<int>("IdObjZona_Centro").ToString());


                var imgEntrar = holder.imgEntrar;
                if (imgEntrar != null)
                    imgEntrar.Tag = oCorrectivoItem.Field<int>("IdObjeto");

                if (creacion_vista)
                {
                    imgEntrar.Focusable = false;
                    imgEntrar.FocusableInTouchMode = false;
                    imgEntrar.Clickable = true;

                    if (imgEntrar != null)
                    {
                        // Remove then Add replaces any earlier row mapped to this icon.
                        dicItemsImg.Remove(imgEntrar);
                        dicItemsImg.Add(imgEntrar, oCorrectivoItem);
                        imgEntrar.Touch += Global.TouchIconHighLight;

                        imgEntrar.Click += (sender, args) =>
                        {
                            try
                            {
                                if (!click)
                                {
                                    click = true;
                                    imgEntrar.Clickable = false;

                                    // The row comes from dicItemsImg, not from the tag. The event
                                    // carries the AccionCorrectiva entity fetched by IdObjeto
                                    // together with the variant; with no subscribers nothing is
                                    // raised.
                                    DataRow item = dicItemsImg[imgEntrar];

                                    if (item != null)
                                    {
                                        int id = item.Field<int>("IdObjeto");
                                        CorrectivoClickEventArgs e = new CorrectivoClickEventArgs(oAccionCorrectivaNE.GetByID(id.ToString()), pCorrectivoInstalacion);

                                        if (CorrectivoClickEvent != null)
                                            CorrectivoClickEvent(imgEntrar, e);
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
                                imgEntrar.Clickable = true;
                                click = false;
                            }
                        };
                    }
                }

                if (pCorrectivoInstalacion == 1)
                {
                    holder.txtCodigo.Text = "Correctivo " + System.Environment.NewLine + oCorrectivoItem.Field<string>("Codigo");
                    
                }
                else
                {
                    holder.txtCodigo.Text = "Instalación " + System.Environment.NewLine + oCorrectivoItem.Field<string>("Codigo");
                }

                // Unlike the Aviso path, neither the centre nor its client is null-checked here. A
                // missing one throws into the catch, and the remaining fields keep whatever they
                // held before.
                holder.txtCliente.Text = oCentro.Cliente.IdObjeto + " - " + oCentro.Cliente.RazonSocial;
                string direccionCompleta = CentroNE.GetDireccionCompleta(oCentro);

                holder.txtCentro.Text = oCentro.Codigo + " - " + oCentro.Descripcion;
                holder.txtDireccionCentro.Text = direccionCompleta;

                if (oSeveridad != null)
                {
                    holder.txtUrgencia.Text = oSeveridad.Descripcion;
                } else
                    holder.txtUrgencia.Text = "";


                holder.txtDescripcion.Text = oCorrectivoItem.Field<string>("Descripcion");

                var maincontainer2 = convertView.FindViewById<LinearLayout>(Resource.Id.maincontainer);

                if (maincontainer2 != null)
                {
                    // State 1 or any unknown value gives the default look; 2 gives in progress, 3
                    // pre-closed and 4 closed.
                    switch (oCorrectivoItem.Field<int>("IdObjEstadoCorrectivo"))
                    {
                        case 1:
                            maincontainer2.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.main_container));
                            break;
                        case 2:
                            maincontainer2.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.main_container_en_progreso));
                            break;
                        case 3:
                            maincontainer2.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.main_container_precerrada));
                            break;
                        case 4:
                            maincontainer2.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.main_container_cerrada));                            
                            break;
                        default:
                            maincontainer2.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.main_container));
                            break;
                    }
                }


                // Zone and equipment total are filled only for correctives, and both are hidden
                // below for either variant.
                if (pCorrectivoInstalacion == 1)
                {
                    if (holder.txtZonas != null)
                    {
                        if (oZona != null)
                            holder.txtZonas.Text = oZona.Descripcion;
                        else
                            holder.txtZonas.Text = "";
                    }


                    if (holder.txtTotalEquipos != null)
                        if (oCorrectivoItem["TotalEquipos"] != DBNull.Value)
                            holder.txtTotalEquipos.Text = oCorrectivoItem.Field<int>("TotalEquipos").ToString();
                }



                // A missing date or DateTime.MinValue clears the field; any other value is
                // formatted.
                if (oCorrectivoItem["FechaPrevista"] != DBNull.Value && oCorrectivoItem["FechaPrevista"] != null)
                {
                    if (((DateTime)oCorrectivoItem["FechaPrevista"]) != DateTime.MinValue)

                        holder.txtFechaPrevista.Text = oCorrectivoItem.Field<DateTime>("FechaPrevista").ToDateTimeString();
                    else
                        holder.txtFechaPrevista.Text = "";
                }
                else
                    holder.txtFechaPrevista.Text = "";

                if (holder.txtZonas != null)
                    holder.txtZonas.Visibility = ViewStates.Gone;

                holder.txtTotalEquipos.Visibility = ViewStates.Gone;

                convertView.FindViewById<TextView>(Resource.Id.titDireccion).Visibility = ViewStates.Gone;
                convertView.FindViewById<TextView>(Resource.Id.direccion).Visibility = ViewStates.Gone;
                convertView.FindViewById<TextView>(Resource.Id.titeZonas).Visibility = ViewStates.Gone;
                convertView.FindViewById<TextView>(Resource.Id.titTotalEquipos).Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                // Logged both to the local log and to Firebase Crashlytics.
                Datos.Log.RegisterException(ex);

                Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(ex);
            }
            finally
            {
                // Kept in its own try so a failed lookup here cannot escape the finally block.
                try
                {
                    var bkgFecha = convertView.FindViewById<LinearLayout>(Resource.Id.fechaPrevista);

                    bkgFecha.Visibility = ViewStates.Gone;
                }
                catch (Exception)
                {
                }
            }
        }

        public delegate void AvisoClickEventHandler(object sender, AvisoClickEventArgs e);

        // Declare the event.
        public event AvisoClickEventHandler AvisoClickEvent;

        public class AvisoClickEventArgs : EventArgs
        {
            private object _objeto;

            public AvisoClickEventArgs(object o)
            {
                this._objeto = o;
            }

            public object Objeto
            {
                get { return this._objeto; }
            }
        }

        /// <summary>
        /// Fills an Aviso row. Unlike the corrective path, a missing centre or client leaves those
        /// fields unwritten instead of throwing. The date field shows fechaUltimaModificacion and
        /// the family field shows the equipment type's description. The background follows
        /// IdObjEstadoAviso, which also has a planned look for state 5. On first build, a tap on
        /// the icon raises AvisoClickEvent with the Aviso reloaded by id.
        /// </summary>
        public void CargarItemAviso(DataRow oAvisoItem, ViewHolder holder, View convertView, bool creacion_vista = false)
        {
            try
            {
                Entidades.Centro oCentro = oCentroNE.GetByID(oAvisoItem.Field<int>("IdObjCentro").ToString());

                if (creacion_vista)
                {
                    holder.imgEntrar.Focusable = false;
                    holder.imgEntrar.FocusableInTouchMode = false;
                    holder.imgEntrar.Clickable = true;

                    if (holder.imgEntrar != null)
                    {
                        dicItemsImg.Remove(holder.imgEntrar);
                        dicItemsImg.Add(holder.imgEntrar, oAvisoItem);
                        holder.imgEntrar.Touch += Global.TouchIconHighLight;

                        holder.imgEntrar.Click += (sender, args) =>
                        {
                            try
                            {
                                if (!click)
                                {
                                    click = true;
                                    holder.imgEntrar.Clickable = false;

                                    // Looked up by icon at tap time, so the row is the one mapped
                                    // when this view was built.
                                    DataRow item = dicItemsImg[holder.imgEntrar];

                                    if (item != null)
                                    {
                                        int id = item.Field<int>("IdObjeto");
                                        AvisoClickEventArgs e = new AvisoClickEventArgs(oAvisoNE.GetByID(id.ToString()));

                                        if (AvisoClickEvent != null)
                                            AvisoClickEvent(holder.imgEntrar, e);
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
                                holder.imgEntrar.Clickable = true;
                                click = false;
                            }
                        };
                    }
                }

                var holderImgEntrar = holder.imgEntrar;

                if (holderImgEntrar != null)
                    holderImgEntrar.Tag = oAvisoItem.Field<int>("IdObjeto");

                holder.txtCodigo.Text = "Aviso " + System.Environment.NewLine + oAvisoItem.Field<string>("Codigo");

                holder.txtDescripcion.Text = oAvisoItem.Field<string>("Descripcion");
                if (oCentro != null)
                {
                    if (oCentro.Cliente != null)
                        holder.txtCliente.Text = oCentro.Cliente.IdObjeto + " - " + oCentro.Cliente.RazonSocial;

                    string direccionCompleta = CentroNE.GetDireccionCompleta(oCentro);

                    holder.txtCentro.Text = oCentro.Codigo + " - " + oCentro.Descripcion;

                    holder.txtDireccionCentro.Text = direccionCompleta;

                }

                LinearLayout maincontainer = convertView.FindViewById<LinearLayout>(Resource.Id.maincontainer);

                if (maincontainer != null)
                {
                    // State 1 or unknown values give the default look; 2 gives in progress, 3
                    // pre-closed, 4 closed and 5 planned.
                    switch (oAvisoItem.Field<int>("IdObjEstadoAviso"))
                    {
                        case 1:
                            maincontainer.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.main_container));
                            break;
                        case 2:
                            maincontainer.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.main_container_en_progreso));
                            break;
                        case 3:
                            maincontainer.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.main_container_precerrada));
                            break;
                        case 5:
                            maincontainer.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.main_container_planificado));
                            break;
                        case 4:
                            maincontainer.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.main_container_cerrada));
                            break;
                        default:
                            maincontainer.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.main_container));
                            break;
                    }
                }




                if (oAvisoItem["fechaUltimaModificacion"] != DBNull.Value)
                    holder.txtFechaPrevista.Text = oAvisoItem.Field<DateTime>("fechaUltimaModificacion").ToDateTimeString();
                else
                    holder.txtFechaPrevista.Text = "";

                // A DBNull or 0 type id leaves txtFamilia as it was.
                if (oAvisoItem["IdObjTipoEquipamiento"] != DBNull.Value)
                {
                    int IdObjTipoEquipamiento = oAvisoItem.Field<int>("IdObjTipoEquipamiento");

                    if (IdObjTipoEquipamiento != 0)
                    {
                        TipoEquipamiento oEquipamiento = oTipoEquipamientoNE.GetByID(IdObjTipoEquipamiento.ToString(), true);

                        holder.txtFamilia.Text = oEquipamiento.Descripcion;
                    }
                }
            }
            catch (Exception ex)
            {
                Datos.Log.RegisterException(ex);
                Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(ex);
            }
        }

        /// <summary>
        /// Named handler for pickup icons, attached by CargarItemRecogidaEntrega. It reads the id
        /// from the icon's tag to find the row in the Recogida table, then takes from dicItemsImg
        /// the id of the entity it loads, and raises RecogidaClickEvent. A tag with no matching row
        /// gives a null dr, and reading its Table throws into the catch, which shows the message;
        /// finally re-enables the icon and releases the guard.
        /// </summary>
        public void ClickEntrarRecogida(object sender, EventArgs ev)
        {

            ImageView imageView = null;

            try
            {
                if (!click)
                {
                    imageView = (ImageView)sender;

                    imageView.Clickable = false;

                    // The tag holds the IdObjeto written on every render, so it tracks the row
                    // currently shown.
                    int id = (int)imageView.Tag;
                    DataRow dr = oRecogidaNE.GetDataTable().Rows.Find(id);

                    click = true;

                    DataRow item = dicItemsImg[imageView];

                    if (item != null)
                    {
                        int id_recogida = item.Field<int>("IdObjeto");

                        // The event is raised only when the found row belongs to the Recogida
                        // table; otherwise a console line is written.
                        if (dr.Table.TableName == "Recogida")
                        {

                            Entidades.Recogida oRecogida = oRecogidaNE.GetByID(id_recogida.ToString());
                            RecogidaClickEventArgs e = null;

                            e = new RecogidaClickEventArgs(oRecogida);

                            if (RecogidaClickEvent != null)
                                RecogidaClickEvent(imageView, e);
                        }
                        else
                        {
                            Datos.Consola.WriteLine("El tipo de documento no es una recogida");
                        }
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
                if (imageView != null) imageView.Clickable = true;
                click = false;
            }
        }

        /// <summary>
        /// Delivery twin of ClickEntrarRecogida, with the same guard and lookups, working against
        /// the Entrega table and raising EntregaClickEvent.
        /// </summary>
        public void ClickEntrarEntrega(object sender, EventArgs ev)
        {
            ImageView imageView = null;

            try
            {
                if (!click)
                {
                    imageView = (ImageView)sender;

                    imageView.Clickable = false;

                    int id = (int)imageView.Tag;
                    DataRow dr = oEntregaNE.GetDataTable().Rows.Find(id);

                    click = true;

                    DataRow item = dicItemsImg[imageView];

                    if (item != null)
                    {
                        int id_entrega = item.Field<int>("IdObjeto");

                        if (dr.Table.TableName == "Entrega")
                        {
                            Entidades.Entrega oEntrega = oEntregaNE.GetByID(id_entrega.ToString());
                            EntregaClickEventArgs e = null;

                            e = new EntregaClickEventArgs(oEntrega);

                            if (EntregaClickEvent != null)
                                EntregaClickEvent(imageView, e);
                        }
                        else
                        {
                            Datos.Consola.WriteLine("El tipo de documento no es una entrega");
                        }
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
                if (imageView != null) imageView.Clickable = true;
                click = false;
            }
        }

        /// <summary>
        /// Fills a pickup (variant 1) or delivery (variant 2) row. A delivery also gets the
        /// workshop name appended to the address, a workshop-state icon tinted by
        /// idObjEstadoTaller, and a warning icon when its complete-equipment count differs from the
        /// linked workshop value; a pickup hides the state icon. The background follows the
        /// variant's state column, and the equipment total is complete plus own equipment, set and
        /// then hidden.
        /// </summary>
        public void CargarItemRecogidaEntrega(DataRow oRecogidaEntregaItem, ViewHolder holder, View convertView, int pRecogidaEntrega, bool creacion_vista = false)
        {
            try
            {
                Entidades.Centro oCentro = oCentroNE.GetByID(oRecogidaEntregaItem.Field<int>("IdObjCentro").ToString());

                ImageView imgEntrar = holder.imgEntrar;
                // GetView does not bind this view, so it is looked up here on each render.
                holder.imgVerificaTaller = (ImageView)convertView.FindViewById(Resource.Id.imgEquiposMal);

                if (imgEntrar != null)
                    imgEntrar.Tag = oRecogidaEntregaItem.Field<int>("IdObjeto");

                if (creacion_vista)
                {
                    imgEntrar.Focusable = false;
                    imgEntrar.FocusableInTouchMode = false;
                    imgEntrar.Clickable = true;

                    if (imgEntrar != null)
                    {
                        dicItemsImg.Remove(imgEntrar);
                        dicItemsImg.Add(imgEntrar, oRecogidaEntregaItem);

                        // Attached only while the icon has no listener yet. The -= before += keeps
                        // at most one subscription of the named handler, and the touch handler is
                        // added only inside this block.
                        if (!imgEntrar.HasOnClickListeners)
                        {
                            if (pRecogidaEntrega == 1)
                            {
                                imgEntrar.Click -= ClickEntrarRecogida;
                                imgEntrar.Click += ClickEntrarRecogida;
                            }
                            else
                            {
                                imgEntrar.Click -= ClickEntrarEntrega;
                                imgEntrar.Click += ClickEntrarEntrega;
                            }

                            imgEntrar.Touch += Global.TouchIconHighLight;
                        }
                    }
                }

                if (pRecogidaEntrega == 1)
                {
                    holder.txtCodigo.Text = "Recogida " + System.Environment.NewLine + oRecogidaEntregaItem.Field<string>("Codigo");
                }
                else
                {
                    holder.txtCodigo.Text = "Entrega " + System.Environment.NewLine + oRecogidaEntregaItem.Field<string>("Codigo");
                }

                holder.txtCliente.Text = oCentro.Cliente.IdObjeto + " - " + oCentro.Cliente.RazonSocial;

                string direccionCompleta = CentroNE.GetDireccionCompleta(oCentro);

                // Deliveries append the workshop name, when there is one, on a new line below the
                // centre address.
                if (pRecogidaEntrega != 1)
                {
                    string taller = oEntregaNE.GetTaller(oRecogidaEntregaItem.Field<int>("IdObjeto"));

                    if (taller != null && taller != "")
                        direccionCompleta = direccionCompleta + System.Environment.NewLine + taller;
                }



                holder.txtCentro.Text = oCentro.Codigo + " - " + oCentro.Descripcion;
                holder.txtDireccionCentro.Text = direccionCompleta;

                if (pRecogidaEntrega != 1)
                {
                    var imgEstadoTaller = (ImageView)convertView.FindViewById(Resource.Id.imgEstadoTaller);

                    if (imgEstadoTaller != null)
                    {

                        // Tints the icon by multiplying a colour over the image: 1 dark gray, 2
                        // gold, 3 royal blue, 4 dark green. Other values leave the icon as it was,
                        // and a DBNull makes the int cast throw into the catch.
                        switch ((int)oRecogidaEntregaItem["idObjEstadoTaller"])
                        {
                            case 1:

                                imgEstadoTaller.Visibility = ViewStates.Visible;

                                imgEstadoTaller.SetColorFilter(Color.DarkGray, PorterDuff.Mode.Multiply);
                                break;
                            case 2:

                                imgEstadoTaller.Visibility = ViewStates.Visible;

                                imgEstadoTaller.SetColorFilter(Color.Gold, PorterDuff.Mode.Multiply);
                                break;
                            case 3:

                                imgEstadoTaller.Visibility = ViewStates.Visible;

                                imgEstadoTaller.SetColorFilter(Color.RoyalBlue, PorterDuff.Mode.Multiply);
                                break;
                            case 4:

                                imgEstadoTaller.Visibility = ViewStates.Visible;

                                imgEstadoTaller.SetColorFilter(Color.DarkGreen, PorterDuff.Mode.Multiply);
                                break;
                        }
                    }
                }
                else
                {
                    var imgEstadoTaller = (ImageView)convertView.FindViewById(Resource.Id.imgEstadoTaller);

                    if (imgEstadoTaller != null)
                        imgEstadoTaller.Visibility = ViewStates.Gone;
                }

                holder.txtDescripcion.Text = oRecogidaEntregaItem.Field<string>("Descripcion");

                LinearLayout maincontainer = convertView.FindViewById<LinearLayout>(Resource.Id.maincontainer);

                if (maincontainer != null)
                {
                    int estado = 0;
                    // Each variant has its own state column; the mapping is 1 or unknown for
                    // default, 2 in progress, 3 pre-closed and 4 closed.
                    if (pRecogidaEntrega == 1)
                    {
                        estado = oRecogidaEntregaItem.Field<int>("IdObjEstadoRecogida");
                    }
                    else
                    {
                        estado = oRecogidaEntregaItem.Field<int>("IdObjEstadoEntrega");
                    }

                    switch (estado)
                    {
                        case 1:
                            maincontainer.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.main_container));
                            break;
                        case 2:
                            maincontainer.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.main_container_en_progreso));
                            break;
                        case 3:
                            maincontainer.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.main_container_precerrada));
                            break;
                        case 4:
                            maincontainer.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.main_container_cerrada));
                            break;
                        default:
                            maincontainer.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.main_container));
                            break;
                    }
                }

                object oTotalEquipos = oRecogidaEntregaItem["TotalEquipos"];

                int totalEquipos = 0;

                int equiposCompletosTaller = 0;

                int cantidad_equipos_completos = 0;
                int totalEquiposTaller = 0;

                // Pickups and deliveries each ask their own business object for the complete and
                // own equipment counts of this row's IdObjeto.
                if (pRecogidaEntrega == 1)
                {
                    cantidad_equipos_completos = this.oRecogidaNE.GetCantidadEquipamientos(oRecogidaEntregaItem.Field<int>("IdObjeto"));

                    totalEquiposTaller = this.oRecogidaNE.GetCantidadEquipamientosPropios(oRecogidaEntregaItem.Field<int>("IdObjeto"));
                }
                else
                {
                    cantidad_equipos_completos = this.oEntregaNE.GetCantidadEquipamientos(oRecogidaEntregaItem.Field<int>("IdObjeto"));
                    totalEquiposTaller = this.oEntregaNE.GetCantidadEquipamientosPropios(oRecogidaEntregaItem.Field<int>("IdObjeto"));

                    // Delivery check: a complete count that differs from EquiposCompletosTaller
                    // shows the warning icon, and tapping it shows a short toast.
                    // HasOnClickListeners keeps the toast handler to a single subscription. A
                    // DBNull in that column throws, and the inner catch skips the check.
                    try
                    {
                        equiposCompletosTaller = oRecogidaEntregaItem.Field<int>("EquiposCompletosTaller");

                        if(cantidad_equipos_completos != equiposCompletosTaller)
                        {
                            holder.imgVerificaTaller.Visibility = ViewStates.Visible;
                            if (pRecogidaEntrega != 1 && !holder.imgVerificaTaller.HasOnClickListeners)
                            {
                                holder.imgVerificaTaller.Click += (object sender, EventArgs args) =>
                                {
                                    try
                                    {
                                        var mensaje = "La cantidad de equipos completos en el trabajo de taller viculado es diferente de los que estan en el registro de entrega";

                                        Android.Widget.Toast.MakeText(this._activity, mensaje, ToastLength.Short).Show();
                                    }
                                    catch (Exception ex) { }

                                };

                            }

                        }
                    }
                    catch (Exception ex) { }


                }

                // Example: 3 complete plus 2 own gives a total of 5.
                totalEquipos = cantidad_equipos_completos + (totalEquiposTaller);

                holder.txtTotalEquipos.Text = totalEquipos.ToString();

               
                if (oRecogidaEntregaItem["FechaPrevista"] != DBNull.Value && oRecogidaEntregaItem["FechaPrevista"] != null)
                {


                    if (((DateTime)oRecogidaEntregaItem["FechaPrevista"]) != DateTime.MinValue)
                        holder.txtFechaPrevista.Text = oRecogidaEntregaItem.Field<DateTime>("FechaPrevista").ToDateTimeString();
                    else
                        holder.txtFechaPrevista.Text = "";
                }
                else
                    holder.txtFechaPrevista.Text = "";

                convertView.FindViewById<TextView>(Resource.Id.titDireccion).Visibility = ViewStates.Gone;
                convertView.FindViewById<TextView>(Resource.Id.direccion).Visibility = ViewStates.Gone;


                // Re-reads the totalEquipos view into the holder, then hides it together with its
                // title, the address and the date panel.
                holder.txtTotalEquipos = (TextView)convertView.FindViewById(Resource.Id.totalEquipos);

               holder.txtTotalEquipos.Visibility = ViewStates.Gone;

                convertView.FindViewById<TextView>(Resource.Id.titTotalEquipos).Visibility = ViewStates.Gone;

                var bkgFecha = convertView.FindViewById<LinearLayout>(Resource.Id.fechaPrevista);

                // A failed lookup here throws into the catch, which logs it.
                bkgFecha.Visibility = ViewStates.Gone;
            }
            catch (Exception ex)
            {
                Datos.Log.RegisterException(ex);

                Plugin.FirebaseCrashlytics.CrossFirebaseCrashlytics.Current.RecordException(ex);
            }
        }

        /// <summary>
        /// Holds the child views of one inflated row, and derives from Java.Lang.Object so it can
        /// be stored in View.Tag. Which fields are set depends on the row type: periodicity and
        /// systems only for revisions, urgency for corrective, installation, pickup and delivery
        /// rows, and family only for Aviso. Fields belonging to other types stay null.
        /// </summary>
        public class ViewHolder : Java.Lang.Object
        {
            private readonly DraggablePlanningListAdapter outerInstance;
            internal ImageView imgEntrar;
            internal TextView txtCodigo;
            internal TextView txtCliente;
            internal TextView txtCentro;
            internal TextView txtPeriodicidad;
            internal TextView txtFechaPrevista;
            internal TextView txtSistemas;
            internal TextView txtZonas;
            internal TextView txtTotalEquipos;
            internal TextView txtDireccionCentro;
            internal TextView txtDescripcion;
            internal TextView txtUrgencia;
            internal TextView txtFamilia;
            internal ImageView imgVerificaTaller;
            internal ImageView imgEstadoTaller;

            public ViewHolder(DraggablePlanningListAdapter outerInstance)
            {
                this.outerInstance = outerInstance;
            }
        }
    }
}
