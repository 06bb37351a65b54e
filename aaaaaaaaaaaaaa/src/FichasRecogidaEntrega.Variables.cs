/*
 * Holds the shared state and working methods of a form for one pickup or delivery. tipoTrabajo
 * decides whether the pickup or the delivery repositories answer each query made with IDPrincipal.
 * Most selections, signatures and flags are static, so every instance shares them until Limpiar
 * resets them. CargarComboLista records each combo's items in oDicListas, so that
 * SpCombo_ItemSelected can map a picked position back to its entity, compare it with the stored
 * selection and raise SelectItemComboEvent. CargarFichaEquiposPropios builds the own-equipment
 * rows on a background thread and hands the finished adapter to the UI thread. The signature touch
 * handlers, the tracking registration and the removal helpers work on the same pickup or delivery.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Entidades;
using Negocio;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Object = Java.Lang.Object;
using String = Java.Lang.String;
using System.Data;
using SignaturePad;
using Android.Graphics;
using System.Threading;
using System.Threading.Tasks;
using Permission = Android.Content.PM.Permission;
using PointF = System.Drawing.PointF;
using System.Linq.Expressions;
using FlatUI;
using Datos;
using Plugin.Media.Abstractions;
using Plugin.FirebaseCrashlytics;
using Xamarin.Essentials;
using Android.Views.InputMethods;
using StringBuilder = System.Text.StringBuilder;
using AndroidX.Core.Content;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


#pragma warning disable CS1998
namespace aaaaaaaaaaaaaa
{
    public partial class FichasRecogidaEntrega
    {
        /// <summary>
        /// Search text matched against the activity's equipment names when the own-equipment list
        /// loads. It is read once when the background work starts, so later edits only apply on the
        /// next load. An empty string keeps every name.
        /// </summary>
        public static string txtBuscadorNumSerieOIdentificador = "";
        /// <summary>
        /// Set in the constructor by casting the given Activity, so constructing with any other
        /// activity type throws InvalidCastException. It is used for UI-thread calls, for finding
        /// list views and for starting child activities.
        /// </summary>
        public MainTabsRecogidasEntregas oActivity;
        /// <summary>
        /// Answers delivery queries whenever tipoTrabajo is not Recogida; pickup queries go through
        /// oRecogidaNE instead.
        /// </summary>
        EntregaNE oEntregaNE = new EntregaNE();
        TipoEquipamientoNE oTipoEquipamientoNE = new TipoEquipamientoNE();
        /// <summary>
        /// Items behind each combo filled by CargarComboLista, keyed by the spinner's Id as a
        /// string. These lists hold no blank entry, while the adapter has one at position 0, so
        /// adapter position p maps to list index p - 1.
        /// </summary>
        Dictionary<string, List<IBase>> oDicListas = new Dictionary<string, List<IBase>>();
        /// <summary>
        /// Own-equipment rows built for the list, keyed by their IdObjeto. The background load
        /// clears and refills it, and the UI step then keeps the rows whose key matches a filtered
        /// name.
        /// </summary>
        Dictionary<int, DataRow> oDicGeneralPropio = new Dictionary<int, DataRow>();
        /// <summary>
        /// Reset to false on every own-equipment load.
        /// </summary>
        bool bHayCambiosFichaEquipos = false;
        #region Variables

        /// <summary>
        /// Static, so each new instance's constructor overwrites the value for all instances.
        /// </summary>
        static int IDLayout = 0;

        /// <summary>
        /// Current selections of the combo boxes. SpCombo_ItemSelected compares a new pick with
        /// these by IdObjeto to decide whether anything changed, and its blank-pick branch and
        /// Limpiar set them back to null.
        /// </summary>
        static Entidades.Cliente oCliente = null;
        static Entidades.Centro oCentro = null;
        static Entidades.Almacen oAlmacen = null;
        static TipoEquipamiento oTipoEquipamiento = null;
        static Tecnico oTecnico = null;
        static EstadoCorrectivo oEstadoRecogidaEntrega = null;
        static GrupoTecnico oGrupoTecnico = null;

        public static List<Entidades.Cliente> oListCliente = null;
        public static List<Entidades.Centro> oListCentro = null;
        public static List<Entidades.Almacen> oListAlmacen = null;
        public static List<TipoEquipamiento> oListTipoEquipamiento = null;

        public static string _imageUri = "";
        public static int _idequipo = 0;

        /// <summary>
        /// Set to true when a combo pick differs from the stored selection or when the warehouse is
        /// cleared; Limpiar resets it.
        /// </summary>
        public static bool bSeModificoGeneral = false;

        /// <summary>
        /// Signature points from the last saved dialog. While a field is null, the matching touch
        /// handler opens the dialog. Once a save returns points, further touches are ignored until
        /// Limpiar clears the field.
        /// </summary>
        public static PointF[] oPointsTecnico = null;
        public static PointF[] oPointsCliente = null;

        /// <summary>
        /// Encoded signature images. They are loaded from the header row's firma and firmacliente
        /// columns, replaced on save, and decoded with BitmapFactory for display.
        /// </summary>
        public static byte[] firma_cliente = null;
        public static byte[] firma_tecnico = null;

        public static bool bCerrando = false;

        /// <summary>
        /// While true, the background own-equipment load returns before it touches the list view.
        /// </summary>
        public static bool bAgregandoEquipos = false;

        static private bool bGuardando = false;

        /// <summary>
        /// Chooses pickup or delivery throughout. Every branch compares against Recogida, so any
        /// other value takes the delivery path. Starts as Recogida.
        /// </summary>
        public static int tipoTrabajo = (int)HTrabajoRecogenEntregan.Recogida;

        static Dictionary<int, CancellationTokenSource> oDicSource = new Dictionary<int, CancellationTokenSource>();

        public static string strAtributoBusqueda = "";
        public static ConfTipoEq oCampoBusqueda = null;

        /// <summary>
        /// Set to true each time the own-equipment list loads.
        /// </summary>
        public static bool busqueda_equipo_propio = false;

        /// <summary>
        /// Any centre pick clears this first. It is set only when a newly picked centre, different
        /// from the stored one, has RequierePresupuesto equal to 1.
        /// </summary>
        private static bool requierePresupuesto = false;

        /// <summary>
        /// Set by the constructor. When true, it forces the equipment buttons off and keeps the
        /// signature dialogs from showing.
        /// </summary>
        private static bool bBloqueado = false;

        private static int IdObjCentroAnterior = 0;

        #endregion

        /// <summary>
        /// Raised by SpCombo_ItemSelected, with the spinner as sender and the picked entity in the
        /// arguments, only when the pick is judged a change.
        /// </summary>
        public event SelectItemComboHandler SelectItemComboEvent;

        /// <summary>
        /// Static, so only the latest lookup from either branch is kept. It is shown for an empty
        /// list and hidden otherwise.
        /// </summary>
        static TextView txtNoData;

        /// <summary>
        /// Stores the view and ids for later calls. IDLayout and bBloqueado are static, so the
        /// newest instance's values apply to every instance. comboCentro_Click is subscribed here,
        /// so each combo change raised by this instance reaches it.
        /// </summary>
        public FichasRecogidaEntrega(View pView, Activity pActivity, int pIdLayout, int pIDPrincipal, bool pBloqueado)
        {
            oView = pView;
            oActivity = (MainTabsRecogidasEntregas)pActivity;
            IDLayout = pIdLayout;
            IDPrincipal = pIDPrincipal;
            bBloqueado = pBloqueado;
            SelectItemComboEvent += comboCentro_Click;
        }

        /// <summary>Clears what the last pickup or delivery left in the shared (static) state, before a card opens.</summary>
        public static void Limpiar()
        {
            oCliente = null;
            oCentro = null;
            oAlmacen = null;
            oTipoEquipamiento = null;
            oTecnico = null;
            oEstadoRecogidaEntrega = null;
            oGrupoTecnico = null;
            _imageUri = "";
            _idequipo = 0;
            bSeModificoGeneral = false;
            oPointsTecnico = null;
            oPointsCliente = null;
            firma_cliente = null;
            firma_tecnico = null;
            requierePresupuesto = false;
            IdObjCentroAnterior = 0;
        }

        /// <summary>Starts a new background task of this form: tokenTask is its cancellation.</summary>
        private void IniciarTarea()
        {
            tokenTask = new CancellationTokenSource().Token;
        }

        /// <summary>The background task of this form has ended: its cancellation is cleared.</summary>
        private void TerminarTarea()
        {
            tokenTask = CancellationToken.None;
        }

        private void SeleccionarItemCombo<T>(Spinner pCombo, string pId, List<T> pLista, string pCampoComparacion = "IdObjeto")
        {
            UIHelper.SeleccionarItemCombo(pCombo, pId, pLista, pCampoComparacion);
        }

        #region Métodos

        /// <summary>
        /// Loads the header row of the current pickup or delivery and wires the equipment buttons.
        /// When the row exists, it also builds the own-equipment list off the UI thread. Columns
        /// come from the configured fields of the header's equipment type, and the finished adapter
        /// is set on lstMateriales through RunOnUiThread. OldView null means a fresh open, which
        /// clears the list's checks; passing a view keeps them. A null header row stops the work
        /// after the buttons.
        /// </summary>
        public void CargarFichaEquiposPropios(View OldView = null)
        {
            try
            {

                DataRow oRecogidaEntrega = null;

                if (tipoTrabajo == (int)HTrabajoRecogenEntregan.Recogida)
                {
                    oRecogidaEntrega = oRecogidaNE.GetRecogida(this.IDPrincipal);
                }
                else
                {
                    oRecogidaEntrega = oEntregaNE.GetEntrega(this.IDPrincipal);
                }

                busqueda_equipo_propio = true;
                bHayCambiosFichaEquipos = false;

                // Each button is unsubscribed before it is subscribed, so repeated loads leave
                // exactly one handler per click.
                FlatButton btnAgregar = (FlatButton)oView.FindViewById(Resource.Id.btnAgregarEquipoPropio);
                if (btnAgregar != null)
                {
                    btnAgregar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                    btnAgregar.Click -= ClickAgregarEquiposPropios;
                    btnAgregar.Click += ClickAgregarEquiposPropios;
                }

                FlatButton btnBarecode = (FlatButton)oView.FindViewById(Resource.Id.btnAgregarBarecodeEquipoPropio);
                if (btnBarecode != null)
                {
                    btnBarecode.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                    btnBarecode.Click -= ClickAgregarEquiposCodigoBarras;
                    btnBarecode.Click += ClickAgregarEquiposCodigoBarras;
                }

                FlatButton btnBarecode2 = (FlatButton)oView.FindViewById(Resource.Id.btnAgregarBarecodeEquipoPropio2);
                if (btnBarecode2 != null)
                {
                    btnBarecode2.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                    btnBarecode2.Click -= ClickAgregarEquiposCodigoBarras2;
                    btnBarecode2.Click += ClickAgregarEquiposCodigoBarras2;
                }

                FlatButton btnQuitar = (FlatButton)oView.FindViewById(Resource.Id.btnQuitarEquipoPropio);
                if (btnQuitar != null)
                {
                    btnQuitar.Theme = FlatUI.FlatUI.GetTheme(Global.Theme);
                    btnQuitar.Click -= clickQuitarEquipoPropio;
                    btnQuitar.Click += clickQuitarEquipoPropio;
                }

                if (oRecogidaEntrega != null)
                {
                    string filtro = "IdObjeto <> " + oRecogidaEntrega["IdObjeto"].ToString();
                    // Registers that work is going on for this card, identified by its Codigo
                    // column.
                    ControlActividad.RegistrarTrabajandoAutomatico(this.oActivity, (string)oRecogidaEntrega["Codigo"]);

                    int estado = 0;

                    if (tipoTrabajo == (int)HTrabajoRecogenEntregan.Recogida)
                    {
                        estado = (int)oRecogidaEntrega.Field<int>("IdObjEstadoRecogida");
                    }
                    else
                    {
                        estado = (int)oRecogidaEntrega.Field<int>("IdObjEstadoEntrega");
                    }

                    // Completed states (Completado or CompletadoOFI) make the card read-only; any
                    // other state leaves it editable. Example: a pickup in CompletadoOFI gives
                    // bEditable false and disables all four buttons.
                    bool bAgregar = false;
                    switch (estado)
                    {
                        case (int)CorrectivoEstados.Completado:
                        case (int)CorrectivoEstados.CompletadoOFI:
                            bAgregar = true;
                            break;
                    }

                    bEditable = !Convert.ToBoolean(bAgregar);
                    bool bHabilitar = bEditable;

                    // A blocked form overrides the state: nothing is editable, whatever estado
                    // holds.
                    if (bBloqueado.Equals(true))
                    {
                        bEditable = false;
                        bHabilitar = false;
                    }


                    // All four buttons follow bHabilitar, so a blocked or completed card has them
                    // all off.
                    btnAgregar.Enabled = (bHabilitar);
                    btnBarecode.Enabled = (bHabilitar);
                    btnQuitar.Enabled = (bHabilitar);
                    btnBarecode2.Enabled = (bHabilitar);

                    List<DataRow> oListEquipos = new List<DataRow>();

                    // Own equipment of the header, looked up by its IdObjeto in the repository of
                    // the current job type.
                    if (tipoTrabajo == (int)HTrabajoRecogenEntregan.Recogida)
                    {
                        oListEquipos = oRecogidaNE.GetEquipamientosPropios((int)oRecogidaEntrega.Field<int>("IdObjeto"));
                    }
                    else
                    {
                        oListEquipos = oEntregaNE.GetEquipamientosPropios((int)oRecogidaEntrega.Field<int>("IdObjeto"));
                    }

                    List<string> oColumnas = new List<string>();
                    List<string> oColumnasAlias = new List<string>();
                    Dictionary<int, TipoEquipamiento> oTiposEq = new Dictionary<int, TipoEquipamiento>();

                    // The header's equipment type drives the columns. When that type is heritable,
                    // a TipoEquipamiento column comes first, and its visible, non-general child
                    // types are gathered by id for the value lookup.
                    oTipoEquipamiento = oTipoEquipamientoNE.GetByID(oRecogidaEntrega.Field<int>("IdObjTipoEquipamiento").ToString(), true);

                    if (oTipoEquipamiento.SistemaHeredable == 1)
                    {
                        oColumnas.Add("TipoEquipamiento");
                        oColumnasAlias.Add("Tipo de Equipamiento");

                        var oListTiposHijo = oTipoEquipamientoNE.GetAll("esGeneral=0 AND  esVisibleAppAndroid=1 AND IdObjTipoEquipamiento_Padre=" + oTipoEquipamiento.IdObjeto, "sistema asc, orden asc");
                        foreach (var oTipHijo in oListTiposHijo)
                        {
                            // Guards against a child type listed twice, which would make Add
                            // throw.
                            if (!oTiposEq.ContainsKey(oTipHijo.IdObjeto))
                                oTiposEq.Add(oTipHijo.IdObjeto, oTipHijo);
                        }
                    }

                    TipoEquipamiento oTipoEquipamientoPadreReal = null;
                    List<ConfTipoEq> oListConfiguracionCampos = null;

                    //Aqui verificaríamos el tipo de equipo para es caso A soy padre, B ellos son el padre.
                    //Caso A - Busco la configuración que me corresponde y ya esta
                    //Caso B - Busco la configuracion del equipo padre - Asi obtenemos la configuracion
                    if (oTipoEquipamiento.IdObjTipoEquipamiento_Padre != 0)
                    {
                        oTipoEquipamientoPadreReal = oTipoEquipamientoNE.GetByID(oTipoEquipamiento.IdObjTipoEquipamiento_Padre.ToString(), true);

                        // Caso B donde no nos dejan usar la misma configuración que el padre marcado para dicho equipo
                        if (oTipoEquipamientoPadreReal.SistemaHeredable == 1)
                        {
                            oListConfiguracionCampos = oConfTipoEqNE.GetAll(oTipoEquipamientoPadreReal, true);
                        }
                        else // Lo habitual es que si que pueda usar la ficha de campos configurable de el padre
                        {
                            oListConfiguracionCampos = oConfTipoEqNE.GetAll(oTipoEquipamiento, true);
                        }
                    }
                    else
                    {
                        oListConfiguracionCampos = oConfTipoEqNE.GetAll(oTipoEquipamiento, true);
                    }

                    // Columns and aliases are built in the same order, so index i of each list
                    // describes the same field. Example: a heritable type with fields Serie (alias
                    // "Nº serie") and Marca (empty alias) gives the columns TipoEquipamiento,
                    // Serie, Marca and the aliases Tipo de Equipamiento, Nº serie, Marca.
                    foreach (ConfTipoEq oParam in oListConfiguracionCampos)
                    {
                        oColumnas.Add(oParam.NombreAtributo);
                    }

                    foreach (ConfTipoEq c in oListConfiguracionCampos)
                    {
                        if (c.Alias != "")
                        {
                            oColumnasAlias.Add(c.Alias);
                        }
                        else
                        {
                            oColumnasAlias.Add(c.NombreAtributo);
                        }
                    }

                    TextView txtTitulo = (TextView)oView.FindViewById(Resource.Id.txtListEquiposPorPlaticos);
                    if (txtTitulo != null) txtTitulo.SetText("Equipos propios", TextView.BufferType.Normal);

                    // Checks survive a refresh that passes the old view; only a fresh open clears
                    // them.
                    if (OldView == null)
                    {
                        GeneralListViewAdapter<DataRow>.ClearChecks();
                    }
                    // The progress bar is shown here and closed from the UI-thread blocks below.
                    UIHelper.CrearProgressBar("Telrator", "Cargando equipos, por favor espere...", 0, false, false, "Ocultar", false);

                    // The delegate is async, so this thread only runs until the first await. The
                    // rest continues on a thread-pool thread, which is why every view change below
                    // goes through RunOnUiThread.
                    Thread oThread = new Thread(async delegate ()
                    {
                        await Task.Delay(100);

                        // The search text is copied once, so all the filtering below uses a single
                        // value even if the field changes meanwhile.
                        string BuscadorEquipamiento = txtBuscadorNumSerieOIdentificador;

                        oDicGeneralPropio.Clear();

                        foreach (DataRow oServicioEquipo in oListEquipos)
                        {
                            // Each row is built in its own try. A row that fails, or whose
                            // IdObjeto is already a key (Add throws), is reported and skipped
                            // while the rest still load.
                            try
                            {
                                DataRow oEquipamientoPropio = oConfTipoEqNE.GetValorAtributosEquipamientoCliente(oServicioEquipo, oTiposEq, oColumnas);

                                if (oEquipamientoPropio != null)
                                {
                                    oDicGeneralPropio.Add((int)oEquipamientoPropio.Field<int>("IdObjeto"), oEquipamientoPropio);
                                }
                            }
                            catch (Exception ex)
                            {
                                Consola.MostrarMensaje(ex.Message, "Telrator (FichasRecogidaEntrega) (Send)", 0, true, true, false, true);
                            }

                        }

                        // Prepares the activity's name arrays; oListArrayName then decides between
                        // the empty view and the filled list.
                        oActivity.FormarArraysComun();

                        if (oActivity.oListArrayName.Count <= 0)
                        {
                            // An add in progress stops this load before it touches the UI.
                            if (bAgregandoEquipos) return;

                            oActivity.RunOnUiThread(() =>
                            {
                                UIHelper.FinalizarProgressBar();

                                txtNoData = (TextView)FichasRecogidaEntrega.oView.FindViewById(Resource.Id.txtNoDataEquipos);
                                if (txtNoData != null) txtNoData.Visibility = ViewStates.Visible;

                                ListView listview;
                                listview = (ListView)oActivity.FindViewById(Resource.Id.lstMateriales);
                                // An adapter with no rows replaces the old one, so earlier
                                // equipment does not stay listed; Tag 0 records the empty count.
                                GeneralListViewAdapter<DataRow> listadapter = new GeneralListViewAdapter<DataRow>(oActivity, null);
                                listview.Tag = 0;
                                listview.Adapter = listadapter;
                                oEquiposAdapter = listadapter;
                            });
                        }
                        else
                        {
                            if (bAgregandoEquipos) return;

                            List<string> oListFiltradaResult = new List<string>();

                            // The filter is a case-insensitive substring test. Example: searching
                            // "ab" keeps "12 - XAB1" and drops "13 - CD". With an empty search
                            // every name is kept.
                            if (BuscadorEquipamiento.Length > 0)
                            {

                                List<string> oListHelpBusqueda = oActivity.oListArrayName.ToList();

                                foreach (string dataRow in oListHelpBusqueda)
                                {
                                    try
                                    {
                                        if (dataRow != null)
                                        {
                                            if (dataRow.ToString().ToLower().Contains(BuscadorEquipamiento.ToLower()))
                                            {
                                                oListFiltradaResult.Add(dataRow.ToString());
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            else
                            {
                                oListFiltradaResult = oActivity.oListArrayName.ToList();
                            }

                            oActivity.RunOnUiThread(() =>
                            {
                                UIHelper.FinalizarProgressBar();

                                txtNoData = (TextView)FichasRecogidaEntrega.oView.FindViewById(Resource.Id.txtNoDataEquipos);
                                if (txtNoData != null) txtNoData.Visibility = ViewStates.Gone;

                                TextView txtTitulo = (TextView)FichasRecogidaEntrega.oView.FindViewById(Resource.Id.txtListEquiposPorPlaticos);
                                if (txtTitulo != null)
                                {
                                    // The title shows how many names passed the filter, for
                                    // example "Equipos propios(3)".
                                    txtTitulo.SetText("Equipos propios(" + oListFiltradaResult.Count() + ")", TextView.BufferType.Normal);
                                }

                                ListView oListGeneral;
                                oListGeneral = (ListView)oActivity.FindViewById(Resource.Id.lstMateriales);
                                // The own rows whose names passed the filter, through the adapter the remove acts on;
                                // tapping a row selects it.
                                List<DataRow> oListPropios = oDicGeneralPropio.Where(p => oListFiltradaResult.Any(n => n.StartsWith(p.Key + " - "))).Select(p => p.Value).ToList();
                                // oColumnas and oColumnasAlias go in as aligned lists, and editing
                                // is turned off right after.
                                GeneralListViewAdapter<DataRow> oListadapterGeneral = new GeneralListViewAdapter<DataRow>(oActivity, oActivity, oColumnas, "", "", "Equipos propios", oListPropios, false, oColumnasAlias);
                                oListadapterGeneral.Editable = false;
                                // Tag holds the filtered count, matching the 0 set on the empty
                                // path.
                                oListGeneral.Tag = oListFiltradaResult.Count();
                                oListGeneral.Adapter = oListadapterGeneral;
                                // Remove-then-add keeps a single ItemClick handler across reloads.
                                oListGeneral.ItemClick -= LstEquipos_ItemClick;
                                oListGeneral.ItemClick += LstEquipos_ItemClick;
                                oEquiposAdapter = oListadapterGeneral;

                            });
                        }

                    });
                    oThread.Start();
                }
            }
            catch (Exception ex)
            {
                Consola.WriteLine(ex.Message);
            }

        }

        /// <summary>
        /// Opens DetalleRevisionEquipo for one equipment item, passing the system type it belongs
        /// to and its own type. The system type is the parent of the item's type when that type has
        /// one, otherwise the type itself. The result comes back to the activity under request code
        /// 1030. Any error is shown as a message instead of propagating.
        /// </summary>
        public void SeleccionarAnomaliasEquipo(int idEquipo)
        {
            try
            {
                TipoEquipamiento oTipoEquipamientoPadreReal = null;

                DataRow oRecogidaEntrega = null;

                if (tipoTrabajo == (int)HTrabajoRecogenEntregan.Recogida)
                {
                    oRecogidaEntrega = oRecogidaNE.GetRecogida(IDPrincipal);
                }
                else
                {
                    oRecogidaEntrega = oEntregaNE.GetEntrega(IDPrincipal);
                }

                // The item is always read through oRecogidaNE, for pickups and deliveries alike.
                var oEquipo = oRecogidaNE.GetEquipamiento(idEquipo);

                int idTipoEquipamientoPadre = (int)oEquipo.Field<int>("IdObjTipoEquipamiento");

                TipoEquipamiento oTipoEquipamientoSistema = oTipoEquipamientoNE.GetByID(idTipoEquipamientoPadre.ToString(), true);

                //Aqui verificaríamos el tipo de equipo para es caso A soy padre, B ellos son el padre.
                //Caso A - Busco la configuración que me corresponde y ya esta
                //Caso B - Busco la configuracion del equipo padre - Asi obtenemos la configuracion
                if (oTipoEquipamientoSistema.IdObjTipoEquipamiento_Padre != 0)
                {
                    oTipoEquipamientoPadreReal = oTipoEquipamientoNE.GetByID(oTipoEquipamientoSistema.IdObjTipoEquipamiento_Padre.ToString(), true);
                }

                var oIntent = new Intent(this.oActivity.BaseContext, typeof(DetalleRevisionEquipo));
                oIntent.PutExtra("IdEquipo", idEquipo);

                if (oTipoEquipamientoPadreReal != null)
                {
                    // Valor descripcion tipo equipamiento sistema
                    oIntent.PutExtra("TipoEquipamientoSistema", oTipoEquipamientoPadreReal.Descripcion);
                    // Valor id tipo equipamiento sistema
                    oIntent.PutExtra("idTipoEquipamientoSistema", oTipoEquipamientoPadreReal.IdObjeto);
                }
                else
                {
                    oIntent.PutExtra("TipoEquipamientoSistema", oTipoEquipamientoSistema.Descripcion);
                    oIntent.PutExtra("idTipoEquipamientoSistema", oTipoEquipamientoSistema.IdObjeto);
                }

                // Valor Id tipo equipamiento del hijo
                oIntent.PutExtra("idTipoEquipamientoHijo", idTipoEquipamientoPadre);
                oIntent.PutExtra("ModoCorrectivos", 1);
                oIntent.PutExtra("idAccionCorrectiva", IDPrincipal);
                // SingleTop with ClearTop reuses an existing DetalleRevisionEquipo in the task and
                // closes the activities above it, instead of stacking a second copy.
                oIntent.AddFlags(ActivityFlags.SingleTop);
                oIntent.AddFlags(ActivityFlags.ClearTop);
                ((Activity)oActivity).StartActivityForResult(oIntent, 1030);
            }
            catch (Exception ex)
            {
                Consola.MostrarMensaje(ex.Message, "Telrator");
            }
        }

        /// <summary>
        /// Fills a spinner from DataRows, one entry per row in list order, taking the text from
        /// column pPropiedadMostrar. Unlike CargarComboLista, there is no blank first entry, so a
        /// selected position is used directly as the list index. Errors are rethrown to the caller.
        /// </summary>
        private void CargarCombo(string pTipoItems, Spinner pCombo, List<DataRow> pListaItems, string pPropiedadMostrar)
        {
            try
            {
                var spinner = pCombo;
                var adapter = new ArrayAdapter<string>(this.oActivity.BaseContext, Android.Resource.Layout.SimpleSpinnerItem);

                for (var i = 0; i < pListaItems.Count; i++)
                {
                    var row = pListaItems[i];
                    adapter.Insert(row.Field<string>(pPropiedadMostrar), i);
                }

                adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                spinner.Adapter = adapter;
                spinner.Prompt = "Seleccione " + pTipoItems;

                // The position maps straight to the list: position 2 reads pListaItems[2].
                spinner.ItemSelected += ((sender, e) =>
                {
                    long Id = Convert.ToInt64(pListaItems[(int)e.Id].Field<int>("IdObjeto"));

                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Opens the technician signature dialog, once per touch (on its down event). The dialog
        /// only opens while no points have been captured in this session, so after a save further
        /// touches do nothing.
        /// </summary>
        private void MSignature_Touch(object sender, View.TouchEventArgs e)
        {
            if (oPointsTecnico == null && e.Event.Action == MotionEventActions.Down)
            {
                DataRow oRecogidaEntrega = null;

                if (tipoTrabajo == (int)HTrabajoRecogenEntregan.Recogida)
                {
                    oRecogidaEntrega = oRecogidaNE.GetRecogida(IDPrincipal);
                }
                else
                {
                    oRecogidaEntrega = oEntregaNE.GetEntrega(IDPrincipal);
                }


                // A stored signature in the header row's firma column becomes the dialog's
                // starting image. DBNull leaves the previous bytes in firma_tecnico.
                if (oRecogidaEntrega["firma"] != DBNull.Value)
                {
                    firma_tecnico = (byte[])oRecogidaEntrega["firma"];
                }

                if (firma_tecnico == null)
                {
                    oPointsTecnico = null;
                }

                // The dialog starts from the current points and image, so a stored signature is
                // shown for editing.
                TelratorFirmaDialog myDialog = new TelratorFirmaDialog(this.oActivity, oPointsTecnico, firma_tecnico);

                myDialog.SetTitle("Introduzca la firma");



                myDialog.TituloFirma = "Firma de Técnico";

                myDialog.SetCancelable(true);
                myDialog.SetContentView(Resource.Layout.DialogSignPad);
                myDialog.NoCerrarDialogoAnterior = true;

                // On save, both the image and the points are kept. When points are present, the
                // decoded image is shown in ImgVistasFirma, the pad is hidden, and the pad is
                // reset to a single point at the origin. Any failure while decoding or updating is
                // swallowed, so the update silently stops.
                myDialog.GuardarFirmaEvent += ((sender2, ev) =>
                {
                    try
                    {
                        firma_tecnico = ev.Firma;
                        oPointsTecnico = ev.Points;

                        if (oPointsTecnico != null)
                        {
                            ImageView img = (ImageView)FichasRecogidaEntrega.oView.FindViewById(Resource.Id.ImgVistasFirma);
                            Bitmap bitmap = BitmapFactory.DecodeByteArray(firma_tecnico, 0, firma_tecnico.Length);
                            img.SetImageBitmap(bitmap);
                            img.Visibility = ViewStates.Visible;
                            FichasRecogidaEntrega.mSignature.Visibility = ViewStates.Gone;
                            List<PointF> oListsPoints = new List<PointF>();
                            oListsPoints.Add(new PointF(0, 0));
                            FichasRecogidaEntrega.mSignature.LoadPoints(oListsPoints.ToArray());
                        }
                    }
                    catch (Exception)
                    {
                    }
                });

                // On a blocked form the dialog is built but never shown. Since the points stay
                // null, each later touch builds it again.
                if (!bBloqueado)
                    myDialog.Show();
            }
        }

        /// <summary>
        /// Client counterpart of MSignature_Touch. It keeps the same single-open rule on
        /// oPointsCliente but reads the firmacliente column and updates ImgVistasFirmaCliente and
        /// mSignatureCliente. On a blocked form the dialog is prepared and not shown.
        /// </summary>
        private void MSignatureCliente_Touch(object sender, View.TouchEventArgs e)
        {
            if (oPointsCliente == null && e.Event.Action == MotionEventActions.Down)
            {

                DataRow oRecogidaEntrega = null;

                if (tipoTrabajo == (int)HTrabajoRecogenEntregan.Recogida)
                {
                    oRecogidaEntrega = oRecogidaNE.GetRecogida(IDPrincipal);
                }
                else
                {
                    oRecogidaEntrega = oEntregaNE.GetEntrega(IDPrincipal);
                }


                if (oRecogidaEntrega["firmacliente"] != DBNull.Value)
                {
                    firma_cliente = (byte[])oRecogidaEntrega["firmacliente"];
                }

                if (firma_cliente == null)
                {
                    oPointsCliente = null;
                }

                TelratorFirmaDialog myDialog = new TelratorFirmaDialog(this.oActivity, oPointsCliente, firma_cliente);

                myDialog.SetTitle("Introduzca la firma");

                myDialog.TituloFirma = "Firma de Cliente";

                myDialog.SetCancelable(true);
                myDialog.SetContentView(Resource.Layout.DialogSignPad);
                myDialog.NoCerrarDialogoAnterior = true;

                myDialog.GuardarFirmaEvent += ((sender2, ev) =>
                {
                    try
                    {
                        firma_cliente = ev.Firma;
                        oPointsCliente = ev.Points;

                        if (oPointsCliente != null)
                        {
                            ImageView img = (ImageView)FichasRecogidaEntrega.oView.FindViewById(Resource.Id.ImgVistasFirmaCliente);
                            Bitmap bitmap = BitmapFactory.DecodeByteArray(firma_cliente, 0, firma_cliente.Length);
                            img.SetImageBitmap(bitmap);
                            img.Visibility = ViewStates.Visible;
                            FichasRecogidaEntrega.mSignatureCliente.Visibility = ViewStates.Gone;
                            List<PointF> oListsPoints = new List<PointF>();
                            oListsPoints.Add(new PointF(0, 0));
                            FichasRecogidaEntrega.mSignatureCliente.LoadPoints(oListsPoints.ToArray());
                        }
                    }
                    catch (Exception)
                    {
                    }
                });

                if (!bBloqueado)
                    myDialog.Show();
            }
        }

        /// <summary>
        /// Fills a spinner from entities and registers them in oDicListas under the spinner's Id,
        /// replacing any earlier list, so SpCombo_ItemSelected can map positions back. Each entry's
        /// text comes from the item's pPropiedadMostrar property. With disabled true, the spinner
        /// is turned off and uses the plain item layout. Errors are rethrown.
        /// </summary>
        public void CargarComboLista<T>(string pTipoItems, Android.Widget.Spinner pCombo, List<T> pListaItems, string pPropiedadMostrar, bool disabled = false)
        {
            try
            {
                var aux = pListaItems.ConvertAll(x => x as IBase);
                if (oDicListas.ContainsKey(pCombo.Id.ToString())) oDicListas.Remove(pCombo.Id.ToString());
                oDicListas.Add(pCombo.Id.ToString(), aux);
                var spinner = pCombo;
                var listTemp = aux.AsEnumerable().Select(oItem => oItem.GetPropertyValue(pPropiedadMostrar).ToString()).ToList();
                var adapter = new ArrayAdapter<string>(this.oActivity.BaseContext, Resource.Layout.support_simple_spinner_dropdown_item, listTemp);

                if (!disabled)
                {
                    adapter = new ArrayAdapter<string>(this.oActivity.BaseContext, Resource.Layout.support_simple_spinner_dropdown_item, listTemp);
                    pCombo.Enabled = true;
                }                    
                else
                {
                    adapter = new ArrayAdapter<string>(this.oActivity.BaseContext, Android.Resource.Layout.SimpleSpinnerItem, listTemp);
                    pCombo.Enabled = false;
                }

                // The blank first entry means no selection and shifts every item by one: list
                // index 0 appears at position 1.
                adapter.Insert("", 0);
                adapter.SetDropDownViewResource(Resource.Layout.spinner_dropdown_item);
                spinner.Adapter = adapter;
                spinner.Prompt = "Seleccione " + pTipoItems;

                // The Tag holds the item type name (such as Cliente, Centro or Almacen) that the
                // blank-pick branch of SpCombo_ItemSelected switches on. An empty list leaves any
                // earlier Tag in place.
                if (pListaItems.Count > 0) spinner.Tag = pListaItems[0].GetType().Name;

                // Remove-then-add, so refilling the same spinner keeps one handler.
                spinner.ItemSelected -= SpCombo_ItemSelected;
                spinner.ItemSelected += SpCombo_ItemSelected;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Handles a pick in any spinner filled by CargarComboLista. A real item is compared with
        /// the stored selection of its type, and only a change sets bSeModificoGeneral and raises
        /// SelectItemComboEvent; this method does not store the pick itself. The blank entry
        /// instead resets state according to the spinner's Tag. Errors are shown through
        /// Consola.MostrarError.
        /// </summary>
        private void SpCombo_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            try
            {

                Spinner spCombo = (Spinner)sender;

                // Indexing throws KeyNotFoundException for a spinner not registered by
                // CargarComboLista; the outer catch reports it.
                var opListCombo = oDicListas[spCombo.Id.ToString()];

                if (opListCombo.Count > 0)
                {
                    bool bCambio = false;

                    // Position 0 is the blank entry. Example: position 3 picks opListCombo[2], and
                    // a position above the list count is ignored.
                    if (e.Id > 0)
                    {
                        if (e.Id <= opListCombo.Count)
                        {
                            // A pick counts as a change unless a type check below finds the same
                            // IdObjeto already stored.
                            bool modificado = true;

                            var dataTemp = opListCombo[(int)e.Id - 1];
                            if (dataTemp is Entidades.Cliente)
                            {
                                Entidades.Cliente oCliente = (Entidades.Cliente)dataTemp;

                                if (FichasRecogidaEntrega.oCliente != null)
                                {
                                    if (oCliente.IdObjeto == FichasRecogidaEntrega.oCliente.IdObjeto)
                                    {
                                        modificado = false;
                                    }
                                }
                            }

                            // The block and budget checks run only when a different centre was
                            // already stored. With no stored centre, the pick is a change and no
                            // message appears.
                            if (dataTemp is Entidades.Centro)
                            {
                                Entidades.Centro oCentro = (Entidades.Centro)dataTemp;
                                requierePresupuesto = false;
                                if (FichasRecogidaEntrega.oCentro != null)
                                {
                                    if (oCentro.IdObjeto == FichasRecogidaEntrega.oCentro.IdObjeto)
                                    {
                                        modificado = false;
                                    }
                                    else
                                    {

                                        string mensaje = "";
                                        string msgCliente = "- El cliente esta bloqueado";
                                        int tipoBloqueo = 0;
                                        // The centre's client is fetched by IdObjCliente when none
                                        // is attached, so that its block type can be read.
                                        if (oCentro.Cliente == null)
                                        {
                                            oCentro.Cliente = oClienteNE.GetByID(oCentro.IdObjCliente.ToString());
                                        }

                                        int TipoBloqueoCliente = oCentro.Cliente.IdObjTipoBloqueo;
                                        if (TipoBloqueoCliente != 0)
                                        {
                                            tipoBloqueo = TipoBloqueoCliente;
                                        }

                                        // A centre block overrides the client block in both type
                                        // and wording. Example: client type 3 with centre type 0
                                        // reports the client with type 3's description, while
                                        // centre type 5 reports the centre with type 5's
                                        // description.
                                        int TipoBloqueoCentro = oCentro.IdObjTipoBloqueo;
                                        if (TipoBloqueoCentro != 0)
                                        {
                                            msgCliente = "- El centro esta bloqueado";
                                            tipoBloqueo = TipoBloqueoCentro;
                                        }


                                        TipoBloqueoNE oTipoBloqueoNE = new TipoBloqueoNE();
                                        if (tipoBloqueo!=0)
                                        {
                                            TipoBloqueo oTipoBloqueo = oTipoBloqueoNE.GetByID(tipoBloqueo.ToString());
                                            // If no block description is found, no block message
                                            // is built, though the budget note can still appear.
                                            if (oTipoBloqueo!=null)
                                            {
                                                mensaje = msgCliente + " por el siguiente motivo " + System.Environment.NewLine + oTipoBloqueo.Descripcion;
                                            }
                                        }

                                        // When both a block and a budget requirement apply, the
                                        // two notes are separated by a blank line;
                                        // requierePresupuesto is set either way.
                                        if (oCentro.RequierePresupuesto == 1)
                                        {
                                            if (mensaje != "")
                                            {
                                                mensaje += System.Environment.NewLine + System.Environment.NewLine + "- El centro seleccionado requiere un presupuesto previo";
                                            }
                                            else
                                            {
                                                mensaje = "- El centro seleccionado requiere un presupuesto previo";
                                            }

                                            requierePresupuesto = true;
                                        }

                                        if (mensaje != "")
                                        {
                                            Consola.MostrarMensaje(mensaje);
                                        }
                                    }

                                }
                            }

                            if (dataTemp is TipoEquipamiento)
                            {
                                TipoEquipamiento oTipoEquipamiento = (TipoEquipamiento)dataTemp;

                                if (FichasRecogidaEntrega.oTipoEquipamiento != null)
                                {
                                    if (oTipoEquipamiento.IdObjeto == FichasRecogidaEntrega.oTipoEquipamiento.IdObjeto)
                                    {
                                        modificado = false;
                                    }
                                }

                            }

                            // With no stored technician, the pick always counts as a change.
                            if (dataTemp is Tecnico)
                            {
                                Tecnico oTecnico = (Tecnico)dataTemp;

                                if (FichasRecogidaEntrega.oTecnico != null)
                                {
                                    if (oTecnico.IdObjeto == FichasRecogidaEntrega.oTecnico.IdObjeto)
                                    {
                                        modificado = false;
                                    }
                                }
                                else
                                {
                                    modificado = true;
                                }
                            }

                            // With no stored warehouse, the picked one is non-null (it passed the
                            // type test), so the check below marks a change.
                            if (dataTemp is Entidades.Almacen)
                            {
                                Entidades.Almacen oAlmacen = (Entidades.Almacen)dataTemp;

                                if (FichasRecogidaEntrega.oAlmacen != null)
                                {
                                    if (oAlmacen.IdObjeto == FichasRecogidaEntrega.oAlmacen.IdObjeto)
                                    {
                                        modificado = false;
                                    }
                                }
                                else
                                {
                                    if ((oAlmacen == null && FichasRecogidaEntrega.oAlmacen != null) || (oAlmacen != null && FichasRecogidaEntrega.oAlmacen == null))
                                    {
                                        modificado = true;
                                    }
                                    else
                                    {
                                        modificado = false;
                                    }
                                }
                            }

                            // The event goes out with the spinner as sender, so handlers such as
                            // comboCentro_Click receive the combo that changed.
                            if (modificado)
                            {
                                bSeModificoGeneral = true;

                                SelectItemComboEventArgs ev = new SelectItemComboEventArgs(dataTemp);
                                if (SelectItemComboEvent != null)
                                {
                                    SelectItemComboEvent(spCombo, ev);
                                }
                            }
                        }

                    }
                    else //No se ha seleccionado nada, se restablece todo como en un inicio.
                    {
                        // Android usually reports position 0 once after a new adapter is set, so
                        // this branch can run during loading as well as on a deliberate blank
                        // pick. The Tag set by CargarComboLista chooses what to reset, and any
                        // other tag does nothing.
                        Spinner combo = (Spinner)sender;
                        if (combo.Tag != null)
                        {
                            string TipoItem = combo.Tag.ToString();

                            switch (TipoItem)
                            {
                                // Clearing the client also clears the centre and equipment type:
                                // both dependent combos are disabled and emptied.
                                case "Cliente":

                                    cmbCentro.Enabled = false;
                                    cmbTipoEquipamiento.Enabled = false;

                                    oTipoEquipamiento = null;
                                    oCentro = null;
                                    oCliente = null;

                                    var adD = new ArrayAdapter<string>(this.oActivity.BaseContext, Resource.Layout.support_simple_spinner_dropdown_item);
                                    cmbCentro.Adapter = adD;
                                    var adapterCentro = new ArrayAdapter<string>(this.oActivity.BaseContext, Resource.Layout.support_simple_spinner_dropdown_item);
                                    cmbTipoEquipamiento.Adapter = adapterCentro;
                                    break;

                                // Clearing the centre empties only the equipment type combo; the
                                // client stays.
                                case "Centro":

                                    cmbTipoEquipamiento.Enabled = false;

                                    oTipoEquipamiento = null;
                                    oCentro = null;

                                    var adapterCentro2 = new ArrayAdapter<string>(this.oActivity.BaseContext, Resource.Layout.support_simple_spinner_dropdown_item);
                                    cmbTipoEquipamiento.Adapter = adapterCentro2;
                                    break;

                                // Clearing the warehouse also writes 0 to the header row's
                                // IdObjAlmacen and saves locally at once, so the change persists
                                // without a separate save.
                                case "Almacen":
                                    oAlmacen = null;
                                    bSeModificoGeneral = true;
                                    DataRow oRecogidaEntrega = null;

                                    if (tipoTrabajo == (int)HTrabajoRecogenEntregan.Recogida)
                                    {
                                        oRecogidaEntrega = oRecogidaNE.GetRecogida(IDPrincipal);
                                    }
                                    else
                                    {
                                        oRecogidaEntrega = oEntregaNE.GetEntrega(IDPrincipal);
                                    }

                                    if (oRecogidaEntrega != null)
                                    {
                                        oRecogidaEntrega.SetField<int>("IdObjAlmacen", 0);
                                        Global.GuardarCambiosLocalesGeneralDirecto();
                                    }

                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name + " en " + ex.Source.ToString());
            }
        }

        /// <summary>
        /// Removes one client equipment item from a pickup through oRecogidaNE.QuitarEquipo. It
        /// returns true on success; errors propagate, so false is never returned.
        /// </summary>
        private bool EliminarEquipamientoRecogida(int idRecogida, int idEquipamiento)
        {
            try
            {
                oRecogidaNE.QuitarEquipo(idRecogida, idEquipamiento);

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Delivery counterpart: removes the item through oEntregaNE.QuitarEquipo and returns true
        /// or throws.
        /// </summary>
        private bool EliminarEquipamientoEntrega(int idEntrega, int idEquipamiento)
        {
            try
            {
                oEntregaNE.QuitarEquipo(idEntrega, idEquipamiento);

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Removes an own equipment item from a pickup through QuitarEquipoPropio; returns true or
        /// throws.
        /// </summary>
        private bool EliminarEquipamientoRecogidaPropio(int idRecogida, int idEquipamiento)
        {
            try
            {
                oRecogidaNE.QuitarEquipoPropio(idRecogida, idEquipamiento);

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Delivery counterpart for own equipment; returns true or throws.
        /// </summary>
        private bool EliminarEquipamientoEntregaPropio(int idEntrega, int idEquipamiento)
        {
            try
            {
                oEntregaNE.QuitarEquipoPropio(idEntrega, idEquipamiento);

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Writes tracking records for the completed lines of the current card. Client equipment
        /// goes to the job's destination: the warehouse for a pickup, the centre for a delivery. It
        /// is skipped when tracking already places it there. Own equipment goes the opposite way,
        /// with no such check. Only lines whose completed flag is 1 are saved. Errors are logged
        /// and not rethrown, so a failure silently ends the remaining work.
        /// </summary>
        public void RegistrarTrackingEquipos(int IdCentro, int IdAlmacen, int IdTipoEquipamientoDocumento, List<DataRow> pListEquipos, List<DataRow> pListaEquiposPropios)
        {
            try
            {

                int IdTipoEquipamiento = 0;
                TrackingEquipamientoNE oTrackingEquipamientoNE = new TrackingEquipamientoNE();

                EquipamientoGeneralNE oEquipamientoGeneralNE = new EquipamientoGeneralNE();

                DataTable oDataTableEquipos = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];

                DataTable oDataTableTracking = oTrackingEquipamientoNE.GetDataTable();
                foreach (DataRow oEquipo in pListEquipos)
                {
                    IdTipoEquipamiento = oEquipo.Field<int>("IdObjTipoEquipamiento");

                    bool bRegistrarTraking = false;

                    if (tipoTrabajo == (int)HTrabajoRecogenEntregan.Recogida)
                    {
                        // A true result means the item is already recorded at the destination, so
                        // no record is written for it.
                        bRegistrarTraking = oTrackingEquipamientoNE.EstaEnAlmacen(oEquipo.Field<int>("IdObjeto"), IdAlmacen);
                    }
                    else
                    {
                        bRegistrarTraking = oTrackingEquipamientoNE.EstaEnCentro(oEquipo.Field<int>("IdObjeto"), IdCentro);
                    }

                    if (!bRegistrarTraking)
                    {
                        Entidades.TrackingEquipamiento oTrack = new Entidades.TrackingEquipamiento();
                        // Each record carries the current date, the technician id from
                        // DataProvider and EnTaller 0.
                        oTrack.FechaRegistro = DateTime.Now.ToDMY();

                        if (tipoTrabajo == (int)HTrabajoRecogenEntregan.Recogida)
                        {
                            oTrack.IdObjAlmacen = IdAlmacen;
                            oTrack.IdObjCentro = 0;
                        }
                        else
                        {
                            oTrack.IdObjAlmacen = 0;
                            oTrack.IdObjCentro = IdCentro;
                        }
                        oTrack.IdObjTecnico = DataProvider.IdObjTecnico;
                        oTrack.IdObjTipoEquipamiento = IdTipoEquipamiento;
                        oTrack.EnTaller = 0;
                        oTrack.IdObjEquipamiento = Convert.ToInt32(oEquipo.Field<int>("IdObjeto"));

                        byte completado = 0;

                        if (tipoTrabajo == (int)HTrabajoRecogenEntregan.Recogida)
                        {
                            completado = oRecogidaNE.GetCompletado(IDPrincipal, oEquipo.Field<int>("IdObjeto"));
                        }
                        else
                        {
                            completado = oEntregaNE.GetCompletado(IDPrincipal, oEquipo.Field<int>("IdObjeto"));
                        }

                        // Lines that are not completed are skipped. Example: for three items with
                        // flags 1, 0 and 1, two records are saved.
                        if (completado == 1)
                        {
                            oTrackingEquipamientoNE.Guardar(ref oTrack, false, true);
                        }
                    }

                }

                foreach (DataRow oEquipo in pListaEquiposPropios)
                {
                    IdTipoEquipamiento = oEquipo.Field<int>("IdObjTipoEquipamiento");


                    Entidades.TrackingEquipamiento oTrack = new Entidades.TrackingEquipamiento();
                    oTrack.FechaRegistro = DateTime.Now.ToDMY();
                    // The directions are the reverse of the loop above: a pickup records own
                    // equipment at the centre, a delivery records it at the warehouse.
                    if (tipoTrabajo == (int)HTrabajoRecogenEntregan.Recogida)
                    {
                        oTrack.IdObjAlmacen = 0;
                        oTrack.IdObjCentro = IdCentro;
                    }
                    else
                    {
                        oTrack.IdObjAlmacen = IdAlmacen;
                        oTrack.IdObjCentro = 0;
                    }

                    oTrack.IdObjTecnico = DataProvider.IdObjTecnico;
                    oTrack.IdObjTipoEquipamiento = IdTipoEquipamiento;
                    oTrack.EnTaller = 0;
                    oTrack.IdObjEquipamiento = Convert.ToInt32(oEquipo.Field<int>("IdObjeto"));

                    byte completado = 0;

                    if (tipoTrabajo == (int)HTrabajoRecogenEntregan.Recogida)
                    {
                        completado = oRecogidaNE.GetCompletadoPropio(IDPrincipal, oEquipo.Field<int>("IdObjeto"));
                    }
                    else
                    {
                        completado = oEntregaNE.GetCompletadoPropio(IDPrincipal, oEquipo.Field<int>("IdObjeto"));
                    }
                    if (completado == 1)
                    {
                        oTrackingEquipamientoNE.Guardar(ref oTrack, false, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.RegisterException(ex);
            }
        }

        /// <summary>
        /// Returns true when the card has as many own equipment items as client items, for the
        /// current job type. Example: 3 and 3 give true, 3 and 2 give false, and an empty card (0
        /// and 0) also gives true. Errors are rethrown.
        /// </summary>
        public bool VerificarEquiposPropiosCliente()
        {
            try
            {

                int cantidadEqPropios = 0;
                int cantidadEq = 0;

                if (tipoTrabajo == (int)HTrabajoRecogenEntregan.Recogida)
                {
                    cantidadEq = oRecogidaNE.GetCantidadEquipamientos(IDPrincipal);
                    cantidadEqPropios = oRecogidaNE.GetCantidadEquipamientosPropios(IDPrincipal);
                }
                else
                {
                    cantidadEq = oEntregaNE.GetCantidadEquipamientos(IDPrincipal);
                    cantidadEqPropios = oEntregaNE.GetCantidadEquipamientosPropios(IDPrincipal);
                }


                return cantidadEq == cantidadEqPropios;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Created with one free slot and a maximum of one, so at most one caller holds it at a
        /// time. It is static and shared by all instances.
        /// </summary>
        static readonly SemaphoreSlim _semaphoreSlimSincronizarGuardarrecogida = new SemaphoreSlim(1, 1);


        #endregion

    }
}
#pragma warning restore CS1998
