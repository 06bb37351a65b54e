/*
 * Runs two screens of an Android maintenance app for a planned equipment revision. FichasRevision
 * fills the header fields of a revision from its planned-technician record. It also manages the
 * materials used on that revision: it loads them into a one-column grid, lets the user select a
 * row, add a material through a dialog with a product spinner, and delete the selected one after
 * confirmation. After each change it runs the general update and refreshes the sync indicator. The
 * material list, its count, the rendered-row cache and the real revision id are static and shared
 * with the nested grid adapter, so the list must be set before any adapter is built, and
 * CargarFichaDatosRevision should run before a material is saved. PopUpComboAgregar is a separate
 * activity that fills a spinner with the predefined values of an attribute whose id it reads from
 * its own layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Entidades;
using Negocio;
using BaseNegocio;
using Android.Graphics;
using Android.Util;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// Works on the view and activity passed in, keyed by two ids: the intervention id, and the
    /// principal id used to look up the planned-technician revision record.
    /// </summary>
    public class FichasRevision
    {
        #region get/set
        private static Boolean bEditable;

        private Android.Widget.TabHost.TabSpec spec;
        private Centro oCentro;
        private DateTime dtFecha;

        private int intIdCentro;
        private int intIdPeriodicidad;
        private int intVolverAMain;
        private int intCantPestanas;
        private string strTitulo;
        private Boolean iniciado;
        private int intContador;
        private int intTabActual;
        #endregion

        #region Objetos
        private View oView;
        private Activity oActivity;
        private static List<TipoEquipamiento> oListTipoEquipamientos;
        private static List<TipoEquipamiento> oListTipoEquipamientosCompleta;
        private int IDPrincipal;
        private Negocio.ProgRevisionEqNE oProgRevisionEqNE = new Negocio.ProgRevisionEqNE();
        private Negocio.EquipamientoNE oEqNE = new Negocio.EquipamientoNE();
        private Negocio.TipoEquipamientoNE oTipoEquipamientoNE = new Negocio.TipoEquipamientoNE();
        private Dictionary<int, int> dicTipoEquipamientos = new Dictionary<int, int>();
        private Negocio.RevisionPlanificadaTecnicoNE oRevisionPlanificadaTecnicoNE = new Negocio.RevisionPlanificadaTecnicoNE();

        private Android.Content.Intent oEdicion;

        private screen oScreen;
        /// <summary>
        /// Static revision id set by CargarFichaDatosRevision from the planned record.
        /// GuardarMaterialRevision reads it to find the assistance report, so it keeps zero or an
        /// earlier form's value until the header has been loaded.
        /// </summary>
        private static int IDRevisionReal;

        #region RevisionControles
        GridView grdMaterialesRevision;
        /// <summary>
        /// Static so the nested adapter can read it. The adapter sizes its id array from this
        /// list's Count when it is built, so the list must be replaced before a new adapter is
        /// created.
        /// </summary>
        public static List<MaterialAsistencia> oListMateriales;
        private Negocio.RevisionNE oRevisionNE = new Negocio.RevisionNE();
        private static Negocio.ProductoNE oProductoNE = new Negocio.ProductoNE();
        private Negocio.CentroNE oCentroNE = new Negocio.CentroNE();
        /// <summary>
        /// Row count reported by the adapter's Count. It is set by hand on load, add and delete
        /// rather than read from the list.
        /// </summary>
        private static int intCantidadMateriales = 0;
        /// <summary>
        /// Material id of the selected grid row, taken from the adapter. Zero means no selection
        /// and blocks deletion.
        /// </summary>
        private long intIDMaterialRevision;
        /// <summary>
        /// Product id chosen in the add-material spinner, set by its ItemSelected handler and read
        /// when Aceptar is pressed.
        /// </summary>
        private int idProducto;

        private int IDIntervencion;
        private List<Producto> oListProductos;
        #endregion

        /// <summary>
        /// Cache of rendered grid rows keyed by position, exposed to callers through IAdapterMax.
        /// It is cleared whenever a new adapter is bound, so positions from the old list are not
        /// reused.
        /// </summary>
        private static Dictionary<int, ItemGrd> oListItemsMateriales = new Dictionary<int, ItemGrd>();

        private Android.App.Dialog dialogAgregarMaterial;
        #endregion

        public FichasRevision(View pView, Android.App.Activity pActivity, int pIDIntervencion, int pIDPrincipal) 
        {
            oView = pView;
            oActivity = pActivity;
            IDPrincipal = pIDPrincipal;
            IDIntervencion = pIDIntervencion;
            oScreen = new screen();

            // The cache is static, so clearing it here stops rows from a previous form instance
            // from appearing in this one.
            oListItemsMateriales.Clear();
        }

        /// <summary>
        /// Returns the display density truncated to an integer, so a density of 1.5 becomes 1 and
        /// 2.75 becomes 2.
        /// </summary>
        public int getDensity()
        {
            Display display = oActivity.WindowManager.DefaultDisplay;
            Android.Util.DisplayMetrics outMetrics = new Android.Util.DisplayMetrics();
            display.GetMetrics(outMetrics);
            return (int)outMetrics.Density;
        }

        /// <summary>
        /// Cargo los datos principales de la revision
        /// </summary>
        public void CargarFichaDatosRevision()
        {
            try
            {
            
                // The planned record is looked up by the principal id as a string. Its centre,
                // planned date, periodicity and code give the equipment-type text shown in the
                // type field.
                RevisionPlanificadaTecnico oRevisionPlanificadaTecnico = oRevisionPlanificadaTecnicoNE.GetByID(IDPrincipal.ToString());
                string strtiposEquipo = oRevisionNE.GetTiposEquipamientosRevision(oRevisionPlanificadaTecnico.IdObjCentro, oRevisionPlanificadaTecnico.FechaPrevista, oRevisionPlanificadaTecnico.IdObjPeriodicidad, oRevisionPlanificadaTecnico.Codigo);
                if (oRevisionPlanificadaTecnico != null)
                {
                    // Kept in the static field so later material saves use this revision.
                    IDRevisionReal = oRevisionPlanificadaTecnico.IdRevision;
                    TextView textBoxFecha = (TextView)oView.FindViewById(Resource.Id.textBoxFecha);
                    // The planned date is converted to UTC before formatting with the project's
                    // short date extension.
                    textBoxFecha.Text = Entidades.DateTimeExtensions.ToShortDateString2(oRevisionPlanificadaTecnico.FechaPrevista.ToUniversalTime());
                    oScreen.Ajustar(textBoxFecha, false);
                    TextView textBoxTipoOp = (TextView)oView.FindViewById(Resource.Id.textBoxTipoOp);
                    textBoxTipoOp.Text = strtiposEquipo;
                    oScreen.Ajustar(textBoxTipoOp, false);

                    TextView textBoxRevision = (TextView)oView.FindViewById(Resource.Id.textBoxHorasTecnico);
                    // The label is the periodicity description followed by " programada".
                    textBoxRevision.Text = oRevisionPlanificadaTecnico.Periodicidad.Descripcion + " programada";
                    oScreen.Ajustar(textBoxRevision, false);
                    TextView txtObsInformeTecnico = (TextView)oView.FindViewById(Resource.Id.textBoxObservaciones);
                    txtObsInformeTecnico.Text = oRevisionPlanificadaTecnico.ObservacionesInternas;
                    oScreen.Ajustar(txtObsInformeTecnico, false);
                }
            }
            catch (Exception e)
            {
                // Errors go to the console helper with the failing method's name and are not
                // rethrown, so a failed load leaves the fields as they were.
                Consola.MostrarError(e.Message, e.TargetSite.Name.ToString(), "");
            }
        }

        public void CargarFichaRevisionEquipos()
        {

        }

        /// <summary>
        /// Refreshes the activity-level sync indicators. It sets the last-sync text, then picks the
        /// sync button image and status text from the client's disconnected flag. The status
        /// TextView may be absent, hence the null checks.
        /// </summary>
        private void ActualizarFechaSincro()
        {
            TextView txtUltimaSincronizaVentana = (TextView)oActivity.FindViewById(Resource.Id.TextViewUltimaSincronizacion);
            txtUltimaSincronizaVentana.Text = "Ultima sincro: " + DataProvider.GetLastSincro();

            if (Sincronizacion.SyncroServiceCliente.Desconectado)
            {
                //desconectado
                ((ImageView)oActivity.FindViewById(Resource.Id.homeSyncro_Button)).SetImageResource(Resource.Drawable.noconectado1);
                TextView txtEstado = (TextView)oActivity.FindViewById(Resource.Id.comun_textVersion);
                if (txtEstado != null)
                    txtEstado.Text = "No conectado a central";
            }
            else
            {
                //conectado
                ((ImageView)oActivity.FindViewById(Resource.Id.homeSyncro_Button)).SetImageResource(Resource.Drawable.roja);
                TextView txtEstado = (TextView)oActivity.FindViewById(Resource.Id.comun_textVersion);
                if (txtEstado != null) txtEstado.Text = "Conectado a central";
            }
        }


        /// <summary>
        /// Wires the materials tab: it sizes the header rows, loads the materials for this
        /// intervention and revision, binds the grid adapter, and attaches the select, add and
        /// delete handlers.
        /// </summary>
        public void CargarFichaMaterialesRevision()
        {
            try
            {
                screen oScreen = new screen();

                TableRow lay2 = (TableRow)oView.FindViewById(Resource.Id.muestra1);
                oScreen.AjustarTabla(lay2, false, false);
                TableRow lay3 = (TableRow)oView.FindViewById(Resource.Id.ControlTitulo);
                oScreen.AjustarTabla(lay3, false, false);

                // The revision id here comes from the planned record fetched again, not from
                // IDRevisionReal.
                RevisionPlanificadaTecnico oRevisionPlanificadaTecnico = oRevisionPlanificadaTecnicoNE.GetByID(IDPrincipal.ToString());
                oListMateriales = oRevisionPlanificadaTecnicoNE.GetMaterialesRevision(IDIntervencion, oRevisionPlanificadaTecnico.IdRevision);
                // A null result becomes an empty list so the adapter can size its arrays. The
                // count is then reset to zero.
                if (oListMateriales != null)
                    intCantidadMateriales = oListMateriales.Count;
                else
                {
                    oListMateriales = new List<MaterialAsistencia>();
                    intCantidadMateriales = 0;
                }
                grdMaterialesRevision = oView.FindViewById<GridView>(Resource.Id.gridViewMateriales);
                // One column, so each grid item fills a full-width row.
                grdMaterialesRevision.SetNumColumns(1);
         
                // Bound after oListMateriales and intCantidadMateriales are set, because the
                // adapter reads both.
                grdMaterialesRevision.Adapter = new GridMaterialesRevisionAdapter(oActivity.BaseContext,oScreen);
                grdMaterialesRevision.ItemClick += (sender, args) =>
                {
                    try
                    {
                        GridMaterialesRevisionAdapter oAdapter = (GridMaterialesRevisionAdapter)grdMaterialesRevision.Adapter;
                        // The adapter returns the material IdObjeto it recorded for that position
                        // in GetView, which becomes the current selection.
                        intIDMaterialRevision = oAdapter.GetItemId(args.Position);
                        // Highlights the selected row through the shared helper.
                        Comun.PintarFila(intIDMaterialRevision, grdMaterialesRevision, oListMateriales.Count, 2);
                    }
                    catch (Exception E)
                    {
                        Consola.MostrarError(E.Message, E.TargetSite.Name.ToString(), "");
                    }

                };

                ImageView imgAgregarMaterialRevision = (ImageView)oView.FindViewById(Resource.Id.imageViewAddMateriales);
                imgAgregarMaterialRevision.Click += delegate
                {
                    try
                    {
                        // A fresh dialog is created on every click and stored in the field, so the
                        // Aceptar handler and CargarComboProducto both work on the dialog that is
                        // open.
                        dialogAgregarMaterial = new TelratorDialog(oView.Context,(int)TelratorDialog.TipoDialogo.Cualquiera);
                        dialogAgregarMaterial.SetTitle("Agregar Material");
                        dialogAgregarMaterial.SetContentView(Resource.Layout.Asistencia_DialogMaterial);
                        if (dialogAgregarMaterial != null)
                        {
                            Button btnAceptar = (Button)dialogAgregarMaterial.FindViewById(Resource.Id.Asignacion_buttonAceptar);
                            btnAceptar.Click += (sender, e) =>
                            {
                                try
                                {
                                    if (dialogAgregarMaterial != null)
                                    {
                                        // The quantity text is parsed with Convert.ToInt32. An
                                        // empty or non-numeric entry throws, the catch below
                                        // swallows it, and the dialog stays open.
                                        Int32 intcantidad = Convert.ToInt32(((TextView)dialogAgregarMaterial.FindViewById(Resource.Id.Asistencia_txtCantidadMaterial)).Text);
                                        if (GuardarMaterialRevision(idProducto, intcantidad))
                                        {
                                            // On success the row cache and selection are reset and
                                            // a new adapter is bound. The grid then shows the list
                                            // that GuardarMaterialRevision reloaded, and the
                                            // dialog closes.
                                            oListItemsMateriales.Clear();
                                            intIDMaterialRevision = 0;
                                            grdMaterialesRevision.Adapter = new GridMaterialesRevisionAdapter(oView.Context,oScreen);
                                            dialogAgregarMaterial.Dismiss();
                                        }
                                    }
                                }
                                catch (Exception e2)
                                {
                                }
                            };


                            Button btnCancelar = (Button)dialogAgregarMaterial.FindViewById(Resource.Id.Asignacion_buttonCancelar);
                            btnCancelar.Click += (x, y) =>
                            {
                                if (dialogAgregarMaterial != null)
                                {
                                    dialogAgregarMaterial.Dismiss();
                                }
                            };

                        }

                        // The spinner is filled after the buttons are wired and before Show. Its
                        // selection handler sets idProducto, which Aceptar uses.
                        CargarComboProducto();
                        dialogAgregarMaterial.Show();
                    }
                    catch (Exception E)
                    {
                        Consola.MostrarError(E.Message, E.TargetSite.Name.ToString(), "");
                    }
                };

                ImageView imbEliminaMaterial = (ImageView)oView.FindViewById(Resource.Id.imageViewDelMaterial);
                imbEliminaMaterial.Click += delegate
                {
                    try
                    {
                        // Deletion needs at least one material and a selected row; otherwise the
                        // click does nothing.
                        if (intCantidadMateriales > 0 && intIDMaterialRevision != 0)
                        {
                            Dialog dialogConfirmacion = new TelratorDialog(oView.Context,(int)TelratorDialog.TipoDialogo.Cualquiera);
                            dialogConfirmacion.SetTitle("Eliminar material");
                            dialogConfirmacion.SetCancelable(true);
                            dialogConfirmacion.SetContentView(Resource.Layout.Asistencia_DialogEliminarMaterial);
                            ((TextView)dialogConfirmacion.FindViewById(Resource.Id.AsistenciaElimMaterial_textViewMensaje)).Text = "¿Seguro quiere eliminar el material seleccionado?";

                            Button btnSi = ((Button)dialogConfirmacion.FindViewById(Resource.Id.Asignacion_buttonAceptar));
                            btnSi.Click += (y, z) =>
                            {
                                try
                                {
                                    GridMaterialesRevisionAdapter oAdapter = (GridMaterialesRevisionAdapter)grdMaterialesRevision.Adapter;
                                    // The selected id is narrowed from long to int for both the
                                    // delete and the list lookup.
                                    if (EliminarMaterialRevision(Convert.ToInt32(intIDMaterialRevision)))
                                    {
                                        // The list is updated in memory instead of reloaded: the
                                        // matching entry is removed, the count decremented, and a
                                        // new adapter built from the shorter list.
                                        int intPosicion = BuscarPosicionLista(Convert.ToInt32(intIDMaterialRevision));
                                        oListMateriales.RemoveAt(intPosicion);
                                        intCantidadMateriales--;
                                        oListItemsMateriales.Clear();
                                        intIDMaterialRevision = 0;
                                        grdMaterialesRevision.Adapter = new GridMaterialesRevisionAdapter(oView.Context,oScreen);
                                    }
                                    // The confirmation closes whether or not the delete returned
                                    // true.
                                    dialogConfirmacion.Dismiss();
                                }
                                catch (Exception a)
                                {
                                }
                            };

                            Button btnNo = ((Button)dialogConfirmacion.FindViewById(Resource.Id.Asignacion_buttonCancelar));
                            btnNo.Click += (o, p) =>
                            {
                                dialogConfirmacion.Dismiss();
                            };

                            dialogConfirmacion.Show();

                        }
                    }
                    catch (Exception E)
                    {
                        Consola.MostrarError(E.Message, E.TargetSite.Name.ToString(), "");
                    }
                };

                
            }
            catch (Exception E)
            {
                throw E;
            }
        }

        #region Metodos Material

        /// <summary>
        /// Loads every product and inserts its description at the same index, so spinner position i
        /// matches oListProductos[i]. Does nothing if no add dialog has been created yet.
        /// </summary>
        private void CargarComboProducto()
        {
            try
            {
                if (dialogAgregarMaterial != null)
                {
                    Negocio.ProductoNE oNE = new Negocio.ProductoNE();
                    oListProductos = oNE.GetAll();

                    Spinner spin = (Spinner)dialogAgregarMaterial.FindViewById(Resource.Id.Asistencia_CboProducto);
                    ArrayAdapter adapter = new ArrayAdapter<string>(dialogAgregarMaterial.Context, Android.Resource.Layout.SimpleSpinnerItem);
                    for (int i = 0; i < oListProductos.Count; i++)
                    {
                        Producto oProducto = null;
                        oProducto = oListProductos[i];
                        adapter.Insert(oProducto.Descripcion, i);
                    }

                    adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleDropDownItem1Line);
                    spin.Adapter = adapter;
                    spin.Prompt = "Seleccione producto";
                    spin.ItemSelected += (sender, e) =>
                    {
                        // ArrayAdapter reports an item's id as its position, so e.Id indexes back
                        // into the product list to get that product's IdObjeto.
                        idProducto = (int)Convert.ToInt64(oListProductos[(int)e.Id].IdObjeto);
                    };
                }
            }
            catch (Exception E)
            {
                throw E;
            }
        }

        /// <summary>
        /// Recibe los parametros y guarda el material 
        /// </summary>
        /// <param name="pIdProducto"></param>
        /// <param name="pCantidad"></param>
        /// <returns></returns> 
        private bool GuardarMaterialRevision(Int32 pIdProducto, Int32 pCantidad)
        {
            try
            {
                Double dblRetorno = 0;

                ProductoNE oProductoNE = new ProductoNE();
                InformeAsistenciaNE oInforme = new InformeAsistenciaNE();

                Producto oProducto = null;
                // The product is read for its catalogue, which is what the material stores in
                // place of the product id.
                oProducto = oProductoNE.GetByID(pIdProducto.ToString());

                // The report and the assistance are found by intervention id plus IDRevisionReal,
                // so the static id must already be set by CargarFichaDatosRevision.
                InformeAsistencia oInformeAsistencia = oInforme.GetInformeRevision(IDIntervencion, IDRevisionReal);
                AsistenciaRevision oAsistenciaRevision = oInforme.GetAsistenciaRevision(IDIntervencion, IDRevisionReal);
                if (oInformeAsistencia == null)
                {
                    // Si no tengo informe de asistencia lo creo
                    oInformeAsistencia = new InformeAsistencia();
                    // A new report gets fixed type, cause, kind and close values, is linked to the
                    // assistance record's IdObjeto, and is assigned to the current technician. It
                    // is saved by ref before its IdObjeto is read below.
                    oInformeAsistencia.IdTipoFallo = 1;
                    oInformeAsistencia.IdCausa = 1;
                    oInformeAsistencia.IdVincu = oAsistenciaRevision.IdObjeto;
                    oInformeAsistencia.Tipo = 1;
                    oInformeAsistencia.IdTecnicoResponsable = DataProvider.IdObjTecnico;
                    oInformeAsistencia.Cierra = 0;
                    oInforme.Guardar(ref oInformeAsistencia); //Guardo el informe
                }
                if (oInformeAsistencia != null)
                {
                    MaterialAsistenciaNE oNE = new MaterialAsistenciaNE();
                    MaterialAsistencia oMaterial = new MaterialAsistencia();

                    // The material links to the report by its IdObjeto and stores the product
                    // catalogue and the quantity.
                    oMaterial.IdObjInformeAsistencia = oInformeAsistencia.IdObjeto;
                    oMaterial.CatPadre = oProducto.Catalogo;
                    oMaterial.Ud = pCantidad;

                    oNE.Guardar(ref oMaterial);

                    string strTablasSincro = "";
                    string strMensaje = "";
                    // After saving, the general update runs. Success refreshes the sync labels
                    // through ActualizarFechaSincro; failure sets the disconnected icon and text
                    // directly.
                    if (DataProvider.UpdateGeneral(false, ref dblRetorno, ref strTablasSincro, ref strMensaje, null))
                    {
                        this.ActualizarFechaSincro();
                    }
                    else
                    {
                        ((ImageView)oActivity.FindViewById(Resource.Id.homeSyncro_Button)).SetImageResource(Resource.Drawable.noconectado1);
                        TextView txtEstado = (TextView)oActivity.FindViewById(Resource.Id.comun_textVersion);
                        if (txtEstado != null) txtEstado.Text = "No conectado a central";
                    }
                    // The list and count are reloaded from storage so the adapter the caller
                    // builds next includes the new material.
                    oListMateriales = oRevisionPlanificadaTecnicoNE.GetMaterialesRevision(IDIntervencion, IDRevisionReal);
                    if (oListMateriales != null)
                        intCantidadMateriales = oListMateriales.Count;
                    else
                        oListMateriales = new List<MaterialAsistencia>();
                    return true;
                }
                return false;
            }
            catch (Exception E)
            {
                throw E;
            }
        }

        /// <summary>
        /// Elimina el material
        /// </summary>
        /// <param name="pIdMaterialIncidencia"></param>
        /// <returns></returns>
        private Boolean EliminarMaterialRevision(int pIdMaterialIncidencia)
        {
            try
            {
                Double dblRetorno = 0;

                MaterialAsistenciaNE oMaterialNE = new MaterialAsistenciaNE();
                // The material is fetched by id. If it is not found, nothing is deleted and false
                // is returned, so the caller leaves the list untouched.
                MaterialAsistencia oMaterial = oMaterialNE.GetByID(pIdMaterialIncidencia.ToString());

                if (oMaterial != null)
                {
                    oMaterialNE.Eliminar(ref oMaterial);

                    string strTablasSincro = "";
                    string strMensaje = "";
                    // Same update and indicator handling as after a save.
                    if (DataProvider.UpdateGeneral(false, ref dblRetorno, ref strTablasSincro, ref strMensaje, null))
                    {
                        this.ActualizarFechaSincro();
                    }
                    else
                    {
                        ((ImageView)oActivity.FindViewById(Resource.Id.homeSyncro_Button)).SetImageResource(Resource.Drawable.noconectado1);
                        TextView txtEstado = (TextView)oActivity.FindViewById(Resource.Id.comun_textVersion);
                        if (txtEstado != null) txtEstado.Text = "No conectado a central";
                    }
                    return true;
                }
                return false;
            }
            catch (Exception E)
            {
                throw E;
            }
        }


        /// <summary>
        /// Grid adapter over the outer class's static material list. It inflates one row per
        /// position, remembers each row's material id for GetItemId, and registers the row's text
        /// views in the shared cache read through IAdapterMax.
        /// </summary>
        public class GridMaterialesRevisionAdapter : BaseAdapter, IAdapterMax
        {
            Context MyContext;
            /// <summary>
            /// Sized from the list count at construction, which is why each change to the list is
            /// followed by a new adapter.
            /// </summary>
            int[] strIdObjeto = new int[oListMateriales.Count];
            private screen oScreen;
            private Boolean bPisaItems;
            public GridMaterialesRevisionAdapter(Context _MyContext, screen pScreen)
            {
                MyContext = _MyContext;
                oScreen = pScreen;
                bPisaItems = true;
            }

            /// <summary>
            /// Returns zero for a position whose row has not been drawn yet, since array entries
            /// start at zero.
            /// </summary>
            public override long GetItemId(int position)
            {
                return strIdObjeto[position];
            }

            public override int Count
            {
                // Reads the shared static count, not this adapter's array length.
                get { return intCantidadMateriales; }
            }

            public override Java.Lang.Object GetItem(int position)
            {
                // Items are not exposed as Java objects; callers use GetItemId or the row cache
                // instead.
                return null;
            }

            #region IAdapter

            /// <summary>
            /// Returns the cached row for a position, or null if it has not been drawn since the
            /// cache was last cleared.
            /// </summary>
            ItemGrd IAdapterMax.GetItemGrd(int position)
            {
                if (oListItemsMateriales.ContainsKey(position))
                    return oListItemsMateriales[position];
                else
                    return null;
            }

            #endregion

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                View row = convertView;
                try
                {

                    // bPisaItems stays true only while the grid has asked for position 0 alone.
                    // The first call for any later position clears it for good.
                    if (position > 0 & bPisaItems)
                        bPisaItems = false;

                    // A new row is inflated on every call; convertView is only the fallback
                    // returned on error.
                    row = ((LayoutInflater)MyContext.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.item_grd_material_asistencia, null);

                    MaterialAsistencia oMaterialIntInternaIncidencia = null;

                    oMaterialIntInternaIncidencia = (MaterialAsistencia)(oListMateriales[position]);

                    if (oMaterialIntInternaIncidencia != null)
                    {
                        //Cargo control a mostrar
                        TextView lbl = (TextView)row.FindViewById(Resource.Id.item_grd_material_asistencia_lbldescripcion);

                        // The description comes from looking up the product by the material's
                        // catalogue. If none is found, the label keeps its layout text.
                        Producto oProducto = oProductoNE.GetByCatalogo(oMaterialIntInternaIncidencia.CatPadre);
                        if (oProducto != null)
                            lbl.Text = oProducto.Descripcion;

                        TextView cantidad = (TextView)row.FindViewById(Resource.Id.item_grd_material_asistencia_lblcantidad);
                        cantidad.Text = oMaterialIntInternaIncidencia.Ud.ToString();

                        oScreen.AjustarTexto(Config.getRowSizeText(), new TextView[] { lbl, cantidad });

                        ItemGrd oItem = new ItemGrd();
                        oItem.AddItems(position, new TextView[] { lbl, cantidad });


                        // While bPisaItems is true, an existing cache entry is replaced;
                        // afterwards the first entry is kept. For example, GetView(0) twice adds
                        // then replaces entry 0, but after GetView(1) a later GetView(0) leaves
                        // entry 0 as it was.
                        if (!oListItemsMateriales.ContainsKey(position))
                            oListItemsMateriales.Add(position, oItem);
                        else if (bPisaItems)
                        {
                            oListItemsMateriales.Remove(position);
                            oListItemsMateriales.Add(position, oItem);
                        }
                        // Recorded so a click on this position maps back to the material's
                        // IdObjeto.
                        strIdObjeto[position] = oMaterialIntInternaIncidencia.IdObjeto;
                    }
                    return row;
                }
                catch (Exception)
                {
                    // On any exception the partly built row is returned so the grid still gets a
                    // view.
                    return row;
                }
            }


        }

        #endregion

        /// <summary>
        /// Finds the index of the first material with the given IdObjeto by counting entries until
        /// one matches. If none matches, the loop runs out and the result equals the list count.
        /// </summary>
        private int BuscarPosicionLista(int pId)
        {
            try
            {
                int intPosicion = 0;

                foreach (MaterialAsistencia oMaterial in oListMateriales)
                {
                    if (oMaterial.IdObjeto == pId)
                        break;
                    intPosicion++;
                }
                return intPosicion;
            }
            catch (Exception E)
            {
                throw E;
            }
        }
    }

    /// <summary>
    /// Activity showing a spinner of predefined values for one revision attribute, with accept,
    /// cancel and add-value buttons.
    /// </summary>
    [Android.App.Activity(Label = "Mantenimiento de Equipos")]
    public class PopUpComboAgregar : Activity
    {
        #region controles
        Button btnAceptar;
        Button btnCancelar;
        Button btnOtro;
        #endregion

        #region Negocios
        private Negocio.ValorPredefinidoAtribNE oValorPredefinidoAtribNE = new Negocio.ValorPredefinidoAtribNE();
        #endregion

        protected override void OnResume()
        {
            Consola.SetContext(this);
            base.OnResume();
        }

        /// <summary>
        /// After the base teardown it forces a full garbage collection; any error is reported and
        /// not rethrown.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            try
            {
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                GC.GetTotalMemory(forceFullCollection: true);
            }
            catch (Exception E)
            {
                Consola.MostrarError(E.Message, E.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>
        /// Unlike FichasRevision.getDensity, this returns the density as a float without
        /// truncation.
        /// </summary>
        public float getDensity()
        {
            Display display = this.WindowManager.DefaultDisplay;
            DisplayMetrics outMetrics = new DisplayMetrics();
            display.GetMetrics(outMetrics);
            return outMetrics.Density;
        }

        protected override void OnCreate(Bundle bundle)
        {

            base.OnCreate(bundle);
            try
            {
                SetContentView(Resource.Layout.PopUpComboAgregar);
                Consola.SetContext(this);
                // The attribute id is read from a TextView in the layout and parsed as an int.
                // Non-numeric text throws and is reported by the catch below.
                Int32 IDAtrib = Convert.ToInt32(((TextView)FindViewById(Resource.Id.PopUpComboAgregar_textViewIDAtrib)).Text);

                screen oScreen = new screen();
                Spinner cmbSistema = (Spinner)FindViewById(Resource.Id.PopUpComboAgregar_cmbTipo);
                oScreen.AjustarCombo(cmbSistema);

                btnAceptar = (Button)FindViewById(Resource.Id.PopUpComboAgregar_buttonAceptar);
                btnAceptar.Click += (object sender, EventArgs e) =>
                {
                    return;
                };

                btnCancelar = (Button)FindViewById(Resource.Id.PopUpComboAgregar_buttonCancelar);
                btnCancelar.Click += (object sender, EventArgs e) =>
                 {
                     if (IsFinishing)
                     {
                         base.OnDestroy();
                     }
                     // Cancel closes the activity.
                     this.Finish();
                     return;
                 };

                btnOtro = (Button)FindViewById(Resource.Id.PopUpComboAgregar_buttonAgregar);
                btnOtro.Click += (object sender, EventArgs e) =>
                {
                    // Opens a cancelable input dialog with the popup_nuevo layout.
                    TelratorDialog oDialog = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
                    oDialog.SetTitle("Ingrese nuevo valor");
                    oDialog.SetCancelable(true);
                    oDialog.SetContentView(Resource.Layout.popup_nuevo);
                    oDialog.Show();
                    if (IsFinishing)
                    {
                        base.OnDestroy();
                    }
                    return;
                };
                //Cargo los valores predefinidos que tiene asignado el atributo
                List<ValorPredefinidoAtrib> oLista = oValorPredefinidoAtribNE.GetAll("IdObjAtributoRevision=" + IDAtrib.ToString());
                // The values were loaded with a filter made from the text "IdObjAtributoRevision="
                // plus the attribute id, so id 12 gives "IdObjAtributoRevision=12".
                CargarCombo(oLista);
            }
            catch (Exception E)
            {
                Consola.MostrarError(E.Message, E.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>
        /// Carga el combo de Sistema 
        /// </summary>
        /// <param name="pListaValores"></param>
        private void CargarCombo(List<ValorPredefinidoAtrib> pListaValores)
        {
            try
            {
                // Finds the same spinner sized in OnCreate and replaces its adapter.
                Spinner spin = FindViewById<Spinner>(Resource.Id.PopUpComboAgregar_cmbTipo);

                ArrayAdapter adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleSpinnerItem);
                foreach (ValorPredefinidoAtrib oElem in pListaValores.OrderBy(v => v.IdObjeto))
                {
                    // Values are appended in IdObjeto order, so the spinner order follows the
                    // ids.
                    adapter.Add(oElem.Valor);
                }

                adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleDropDownItem1Line);
                spin.Adapter = adapter;

            }
            catch (Exception E)
            {
                throw E;
            }
        }

    }
}
