/*
 * Drives an ExpandableListView that shows one piece of equipment during a revision. Group 0 holds
 * the non-revisable characteristics laid out three per row, group 3 holds the revisable
 * attributes, and every other group shows the equipment itself. The constructor loads everything
 * through the Negocio business objects. In normal mode that means the result, capture and
 * correction tables plus all attributes of the revision. In corrective mode it means only
 * attributes with anomalies and a reloaded equipment row. It then fills dictionaries of predefined
 * values per attribute. Check clicks are stored in oDicCheckItems and announced through
 * CheckEvent. Picked dates arrive in UpdateCampoEdicion and photo counts in UpdateCantFotos, each
 * acting on fields that must be set beforehand.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Widget;
using Android.Util;
using Java.Lang;
using Datos;
using System.Linq;
using Android.Graphics;
using Entidades;
using System.Data;
using BaseNegocio;
using Android.Graphics.Drawables;
using Android.Views;
using Java.IO;
using Android.Provider;
using Android.OS;
using Plugin.Media;
using AndroidX.Core.Content;
using Android.Net;
using Android.Views.InputMethods;
using System.Globalization;

namespace aaaaaaaaaaaaaa
{
    internal partial class DetalleRevisionEquipoListViewAdapter : BaseExpandableListAdapter
    {
        #region Delegados para los eventos

        public int intSacandoFoto;
        /// <summary>
        /// Raised from the click handler built in CrearCheck, with a ListadoEventArgs carrying the
        /// attribute id. The checked state is already stored in oDicCheckItems when it fires.
        /// </summary>
        public event CheckClickEventHandler CheckEvent;
        public event SetCheckEventHandler SetCheckEvent;
        public event SetPicturePathEventHandler SetPicturePathEvent;
        public event SetUltimoAtributoEventHandler SetUltimoAtributoEvent;

        #endregion

        #region Miembros

        /// <summary>
        /// Holds the same Activity as _activity. It is used for system services such as the
        /// LayoutInflater and for the PackageManager query.
        /// </summary>
        private Context _context;
        private Activity _activity;
        /// <summary>
        /// UpdateCantFotos only invalidates and refocuses this list when the field is not null.
        /// </summary>
        private ExpandableListView oListView;
        /// <summary>
        /// UpdateCampoEdicion writes the formatted date here whenever oCampoEditado is not null.
        /// The two fields must be set as a pair.
        /// </summary>
        private TextView txtAtributoNoRevisableEditado;
        /// <summary>
        /// UpdateCampoEdicion writes the formatted date here whenever oAtributoRevisionEditado is
        /// not null. It then saves it with idResultadoRevision.
        /// </summary>
        private TextView txtAtributoRevisableEditado;
        private ConfTipoEq oCampoEditado;
        private AtributoRevision oAtributoRevisionEditado;
        private LayoutInflater li;
        /// <summary>
        /// Maps an attribute id to its last toggled check state. Attributes never clicked have no
        /// entry, so they appear in neither GetCheckedItems nor GetUnCheckedItems.
        /// </summary>
        private Dictionary<int, bool> oDicCheckItems = new Dictionary<int, bool>();
        /// <summary>
        /// Keyed by group id. The constructor reads keys 0 and 3 directly, so both must be present
        /// or the constructor stops at its catch and shows the error message.
        /// </summary>
        private Dictionary<int, GrupoEquipo> _dictGroup;
        private Dictionary<string, View> _dictView;
        private Dictionary<int, View> _dictViewGrupos;
        private int idEquipo;
        private int idAtributoRevision;
        private int idResultadoRevision;
        private int idRevision;
        private int intIdTipoEquipo;
        /// <summary>
        /// Group keys in the dictionary's enumeration order. Methods that index this list by
        /// position assume that position 0 is the non-revisable group and position 3 is the
        /// revisable group.
        /// </summary>
        private List<int> _lstGroupID;
        private bool click;

        /// <summary>
        /// Row count for group 0. It stays 1 until the constructor replaces it with the number of
        /// non-revisable items divided by three, rounded up.
        /// </summary>
        private int intCantFilasNoRevisable = 1;
        private Negocio.AccionCorrectivaNE oAccionCorrectivaNE = new Negocio.AccionCorrectivaNE();
        private Negocio.TipoEquipamientoNE oTipoEquipamientoNE = new Negocio.TipoEquipamientoNE();
        private Negocio.AtributoRevisionNE oAtributoRevisionNE = new Negocio.AtributoRevisionNE();
        private Negocio.ConfTipoEqNE oConfTipoEqNE = new Negocio.ConfTipoEqNE();
        private Negocio.ResultadoRevisionNE oResultadoRevisionNE = new Negocio.ResultadoRevisionNE();
        private Negocio.CapturaRevisionNE oCapturaRevisionNE = new Negocio.CapturaRevisionNE();
        private Negocio.ValorPredefinidoAtribNE oValorPredefinidoAtribNE = new Negocio.ValorPredefinidoAtribNE();
        private Negocio.EquipamientoNE oEquipamientoNE = new Negocio.EquipamientoNE();
        private Negocio.AccionValorPredefinidoAtribNE oAccionValorPredefinidoAtribNE = new Negocio.AccionValorPredefinidoAtribNE(null);
        private Negocio.ConfValorNE oConfValoresNE = new Negocio.ConfValorNE();

        Negocio.ZonaDetalleAnomaliaNE oZonaDetalleAnomaliaNE = new Negocio.ZonaDetalleAnomaliaNE();
        private Negocio.GrupoEquipamientoNE oGrupoEquipamientoNE = new Negocio.GrupoEquipamientoNE();

        /// <summary>
        /// Predefined values keyed by attribute id concatenated with the value text. For example,
        /// id 12 with value "OK" gives "12OK". The first row for each key wins.
        /// </summary>
        private Dictionary<string, ValorPredefinidoAtrib> oDicValoresPredefinidos = new Dictionary<string, ValorPredefinidoAtrib>();
        /// <summary>
        /// Per attribute id, its predefined values in query order with duplicates dropped. Filled
        /// by cargarDiccionarioValoresPredefinidos.
        /// </summary>
        private Dictionary<int, List<ValorPredefinidoAtrib>> oDicListValoresPredefinidos = new Dictionary<int, List<ValorPredefinidoAtrib>>();
        /// <summary>
        /// Per attribute id, the first predefined value flagged Defecto == 1. Its Valor is blanked
        /// when the attribute has TipoValores 1.
        /// </summary>
        private Dictionary<int, ValorPredefinidoAtrib> oDicValoresPredefinidosDefecto = new Dictionary<int, ValorPredefinidoAtrib>();
        private Dictionary<int, AtributoRevision> oDicAtributosRevision = new Dictionary<int, AtributoRevision>();
        private Dictionary<int, TextView> oDicTextViewValorRevision = new Dictionary<int, TextView>();
        private Dictionary<int, ImageView> oDicImageViewValorRevision = new Dictionary<int, ImageView>();
        /// <summary>
        /// One attribute can have several photo-count TextViews. UpdateCantFotos writes the same
        /// count into every one of them.
        /// </summary>
        private Dictionary<int, List<TextView>> oDicTextViewFotoRevision = new Dictionary<int, List<TextView>>();
        private Dictionary<int, DataRow> oDicFilasResultado = new Dictionary<int, DataRow>();
        private List<AtributoRevision> oListAtributoRevision = new List<AtributoRevision>();
        
        /// <summary>
        /// These three tables are loaded only outside corrective mode and stay null in corrective
        /// mode.
        /// </summary>
        private DataTable dtResultadoRevision;
        private DataTable dtCapturaRevision;
        private DataTable dtResultadoRevisionCorreccion;
        private TipoEquipamiento oTipoEquipamiento;
        private TipoEquipamiento oTipoEquipamientoPadre;
        /// <summary>
        /// Starts as today's date and is returned by GetFechaEditada.
        /// </summary>
        private DateTime fechaseleccionada = DateTime.Today;
        private bool _editado;
        private bool _revisado;
        private bool _cambios_generales;
        private Zona oZona;
        private bool abriendo_dialog = false;
        private Dialog dialog_atributo;
        private RevisionPlanificadaTecnico oRevisionPlan;
        private int idTipoEquipamientoSistema;
        private ConfigApp oConfig;
        private long _IdZonaDetalle;
        private Negocio.ResultadoRevisionCorreccionNE oResultadoRevisionCorreccionNE = new Negocio.ResultadoRevisionCorreccionNE();
        /// <summary>
        /// Starts at 2 and is replaced in the constructor by the value from
        /// EquipamientoNE.EquipoRevisado.
        /// </summary>
        private byte bEquipoRevisado = 2;
        private bool bEditable = true;
        private bool SeSacaronFotos;
        private GrupoEquipamiento oConjuntoSeleccionado;
        private Negocio.RecogidaNE oRecogidaNE = new Negocio.RecogidaNE();
        private Negocio.RevisionPlanificadaTecnicoNE oRevisionPlanNE = new Negocio.RevisionPlanificadaTecnicoNE();
        /// <summary>
        /// Editors for non-revisable characteristics, keyed by id. GetEditorAtributoNoRevisable
        /// returns null for ids that are not registered here.
        /// </summary>
        private Dictionary<int, TextView> oDicTextViewEditoresCaracteristicas = new Dictionary<int, TextView>();

        /// <summary>
        /// Exposed through DiccionarioCorreccion. Its setter replaces the whole dictionary rather
        /// than merging into it.
        /// </summary>
        private Dictionary<int, CheckedTextView> oDicCheckCorreccion = new Dictionary<int, CheckedTextView>();

        private Negocio.ConfigNE oConfigNE = new Negocio.ConfigNE();

        /// <summary>
        /// The constructor assigns this only in corrective mode. The CodigoRevision property can
        /// overwrite it at any time.
        /// </summary>
        private string codigo_revision = "";

        #endregion

        #region Crear Adaptador
        /// <summary>
        /// Drops the references to the lookup dictionaries and business objects, forces a blocking
        /// full garbage collection, then calls Dispose(true). After this call any method that
        /// touches those dictionaries throws a NullReferenceException, so it belongs at the end of
        /// the adapter's use.
        /// </summary>
        public void Dispose()
        {
            try
            {
                oListAtributoRevision = null;
                oDicFilasResultado = null;
                oDicTextViewEditoresCaracteristicas = null;
                oDicValoresPredefinidos = null;
                oDicListValoresPredefinidos = null;
                oDicValoresPredefinidosDefecto = null;
                oDicAtributosRevision = null;
                oDicTextViewValorRevision = null;
                oDicImageViewValorRevision = null;
                oDicTextViewFotoRevision = null;
                oDicFilasResultado = null;
                oListAtributoRevision = null;
                oDicCheckItems = null;
                oAccionCorrectivaNE = null;
                oTipoEquipamientoNE = null;
                oAtributoRevisionNE = null;
                oConfTipoEqNE = null;
                oResultadoRevisionNE = null;
                oCapturaRevisionNE = null;
                oValorPredefinidoAtribNE = null;
                oEquipamientoNE = null;
                oAccionValorPredefinidoAtribNE = null;
                oConfValoresNE = null;
                oResultadoRevisionCorreccionNE = null;
                

                // GetTotalMemory(true) waits for collection once more before returning. Failures
                // in this block are ignored so that Dispose(true) still runs.
                try
                {
                    System.GC.Collect(System.GC.MaxGeneration, GCCollectionMode.Forced);
                    long total = System.GC.GetTotalMemory(true);
                }
                catch (System.Exception exce)
                {

                }

                Dispose(true);
            }
            catch (System.Exception ex)
            {
                // Any other failure is only logged to the console.
                Datos.Consola.WriteLine("Error al liberar memoria: " + ex.Message);
            }
        }
        /// <summary>
        /// The group dictionary must contain keys 0 and 3. Group 0 supplies the equipment and the
        /// revision, and group 3 receives the revisable attribute list. Nothing is rethrown: a
        /// failure shows its message and leaves the adapter partly initialised.
        /// </summary>
        public DetalleRevisionEquipoListViewAdapter(Activity activity, Dictionary<int, GrupoEquipo> dictGroup, bool correctivos = false, string pCodigoRevision = "", Zona pZona = null, int pIdTipoEquipamientoSistema = 0)
        {
            try
            {
                // The activity serves both as the Context and as the Activity.
                _context = activity;
                _dictGroup = dictGroup;
                _activity = activity;
                // Key order is captured once. Later changes to dictGroup are not reflected in
                // _lstGroupID.
                _lstGroupID = dictGroup.Keys.ToList();
                _dictView = new Dictionary<string, View>();
                _dictViewGrupos = new Dictionary<int, View>();
                modo_correctivos = correctivos;
                oZona = pZona;
                oConfig = oConfigNE.Get();
                _cambios_generales = false;

                try
                {
                    //Create a new folder for our pictures
                    if (IsThereAnAppToTakePictures())
                    {
                        CreateDirectoryForPictures();
                    }
                }
                catch (System.Exception ex)
                {

                }

                if (!modo_correctivos)
                {
                    
                    dtResultadoRevision = oResultadoRevisionNE.GetDataTable();
                    dtCapturaRevision = oCapturaRevisionNE.GetDataTable();
                    dtResultadoRevisionCorreccion = oResultadoRevisionCorreccionNE.GetDataTable();
                }

                // Group 0 carries the equipment and revision used for every id and filter in the
                // rest of the constructor.
                GrupoEquipo oGrupoEquipo = _dictGroup[0];
                Int32 intIdTipoEquipo = 0;
                if (!modo_correctivos)
                {
                    // In normal mode the type id comes from the equipment's IdObjTipoEquipamiento
                    // value. In corrective mode it comes from Equipamiento.Tag and the equipment
                    // row is reloaded. Either cast throws if the value is not a boxed int.
                    intIdTipoEquipo = (int)oGrupoEquipo.Equipamiento.GetValor("IdObjTipoEquipamiento");
                }
                else
                {
                    intIdTipoEquipo = (int)oGrupoEquipo.Equipamiento.Tag;
                    oGrupoEquipo.EquipamientoDataRow = oAccionCorrectivaNE.GetEquipamiento(oGrupoEquipo.Equipamiento.IdObjeto);
                }
                oTipoEquipamiento = oTipoEquipamientoNE.GetByID(intIdTipoEquipo.ToString(), true);
                // Zero means the type has no parent. In that case, or when the parent lookup
                // returns null, oTipoEquipamientoPadre falls back to the type itself.
                int igualPadreTipoEquipamiento = oTipoEquipamiento.IdObjTipoEquipamiento_Padre;
                if(igualPadreTipoEquipamiento != 0)
                {
                    oTipoEquipamientoPadre = oTipoEquipamientoNE.GetByID(igualPadreTipoEquipamiento.ToString(), true);
                }
                if (oTipoEquipamientoPadre == null)
                {
                    oTipoEquipamientoPadre = oTipoEquipamiento;
                }

                if (oGrupoEquipo != null)
                {
                    // With SistemaHeredable 0 the non-revisable list is read for the equipment's
                    // own type; otherwise it is read for the parent type id. In corrective mode
                    // the filter also requires mostrarenvistaresumida=1. The filters are built by
                    // concatenating integer ids.
                    if (oTipoEquipamientoPadre.SistemaHeredable == 0)
                    {
                        /*Se buscan los no revisables que no tengan conjunto asociado*/
                        if (!modo_correctivos)
                        {
                            oGrupoEquipo.ListNoRevisable = oConfTipoEqNE.GetAllSinConjunto("IdObjTipoEquipamiento=" + intIdTipoEquipo.ToString(), "", 0);
                        }
                        else
                        {
                            oGrupoEquipo.ListNoRevisable = oConfTipoEqNE.GetAllSinConjunto("mostrarenvistaresumida=1 and IdObjTipoEquipamiento=" + intIdTipoEquipo.ToString(), "", 0);
                        }

                    }
                    else
                    {
                        /*Si es heredable obtengo los no revisables del padre*/
                        
                        if (!modo_correctivos)
                        {
                            oGrupoEquipo.ListNoRevisable = oConfTipoEqNE.GetAllSinConjunto("IdObjTipoEquipamiento=" + igualPadreTipoEquipamiento.ToString(), "", 0);

                        }
                        else
                        {
                            oGrupoEquipo.ListNoRevisable = oConfTipoEqNE.GetAllSinConjunto("mostrarenvistaresumida=1 and IdObjTipoEquipamiento=" + igualPadreTipoEquipamiento.ToString(), "", 0);
                        }
                        

                    }



                    // Divides the item count by three and rounds up. For 7 items, 7/3d is 2.33 and
                    // the integer division gives 2; the leftover fraction raises it to 3. Six
                    // items give 2 rows, and zero items give 0 rows.
                    double numCarac = Convert.ToDouble((oGrupoEquipo.ListNoRevisable.Count / 3d));
                    int intCantFilas = Convert.ToInt32(oGrupoEquipo.ListNoRevisable.Count / 3);
                    if ((numCarac - intCantFilas) > 0)
                    {
                        intCantFilas++;
                    }
                    intCantFilasNoRevisable = intCantFilas;
                }

                GrupoEquipo oGrupoEquipoRevisables = _dictGroup[3];
                if (oGrupoEquipoRevisables != null)
                {
                    // Normal mode loads every attribute of this revision and equipment ordered by
                    // Orden. Corrective mode loads only attributes with anomalies for the given
                    // revision code and type.
                    if (!modo_correctivos)
                    {
                        oGrupoEquipoRevisables.ListRevisable = oAtributoRevisionNE.GetAllEquipoRevision(oGrupoEquipo.Revision.IdObjeto, oGrupoEquipo.Equipamiento.IdObjeto, "Orden ASC", true);
                    }
                    else
                    {
                        codigo_revision = pCodigoRevision;
                        oGrupoEquipoRevisables.ListRevisable = oAtributoRevisionNE.GetAtributosConConAnomalias(oGrupoEquipo.Equipamiento.IdObjeto, intIdTipoEquipo, codigo_revision);
                    }

                    // Shares the same list instance as group 3, so changes through either
                    // reference are seen by both.
                    oListAtributoRevision = oGrupoEquipoRevisables.ListRevisable;
                }


                idEquipo = oGrupoEquipo.Equipamiento.IdObjeto;
                idRevision = oGrupoEquipo.Revision.IdObjeto;
                this.intIdTipoEquipo = intIdTipoEquipo;
                //Cargando los valores predefinidos
                cargarDiccionarioValoresPredefinidos(intIdTipoEquipo, oGrupoEquipoRevisables.ListRevisable);
                li = (LayoutInflater)_context.GetSystemService(Context.LayoutInflaterService);
                bEquipoRevisado = oEquipamientoNE.EquipoRevisado(this.idRevision, this.idEquipo);
                // The planned revision is looked up by pCodigoRevision in both modes, not only in
                // corrective mode.
                oRevisionPlan = oRevisionPlanNE.GetByCodigo(pCodigoRevision, true);
                idTipoEquipamientoSistema = pIdTipoEquipamientoSistema;
            }
            catch (System.Exception excp)
            {
                Consola.MostrarMensaje(excp.Message, "Telrator");
            }
        }
        /// <summary>
        /// Gathers the ids of attributes not yet in oDicAtributosRevision and queries their
        /// predefined values sorted by attribute id. It then walks the sorted rows and closes one
        /// group each time the id changes. For example, rows for ids 5, 5 and 9 yield a list of two
        /// values for 5, then a list of one value for 9 stored after the loop. Errors are
        /// swallowed, which can leave the dictionaries partly filled.
        /// </summary>
        private void cargarDiccionarioValoresPredefinidos(Int32 intIdTipoEquipo, List<AtributoRevision> pListAtributoRevision)
        {
            var List = new List<ValorPredefinidoAtrib>();
            //Cargando los valores predefinidos
            try
            {
                List = new List<ValorPredefinidoAtrib>();
                var ListaAtributosDespliegue = pListAtributoRevision;
                var strWhere = "";
                foreach (AtributoRevision oAtribDespliegue in ListaAtributosDespliegue)
                {
                    var intIdObjAtributoRevision = oAtribDespliegue.IdObjeto;
                    // Skipping known ids keeps each attribute in the filter at most once. For ids
                    // 5 and 9 the filter becomes "(IdObjAtributoRevision=5 OR
                    // IdObjAtributoRevision=9)".
                    if (!oDicAtributosRevision.ContainsKey(intIdObjAtributoRevision))
                    {
                        oDicAtributosRevision.Add(intIdObjAtributoRevision, oAtribDespliegue);
                        if (strWhere == "")
                        {
                            strWhere = "(IdObjAtributoRevision=" + intIdObjAtributoRevision.ToString();
                        }
                        else
                        {
                            strWhere = strWhere + " OR IdObjAtributoRevision=" + intIdObjAtributoRevision.ToString();
                        }
                    }
                }
                if (strWhere != "") { strWhere = strWhere + ")"; }
                List = oValorPredefinidoAtribNE.GetAll(strWhere, " IdObjAtributoRevision ASC", 0);
                if (List.Count > 0)
                {
                    Int32 intIdObjAtributoRevisionAnterior = List[0].IdObjAtributoRevision;
                    List<ValorPredefinidoAtrib> oLista = new List<ValorPredefinidoAtrib>();
                    foreach (ValorPredefinidoAtrib iterador in List)
                    {
                        // When the id changes, the list gathered for the previous id is closed.
                        // Its first Defecto == 1 entry becomes the default and the list is stored.
                        // The ContainsKey check stops a second run from adding the same id twice.
                        if (iterador.IdObjAtributoRevision != intIdObjAtributoRevisionAnterior && !oDicListValoresPredefinidos.ContainsKey(intIdObjAtributoRevisionAnterior))
                        {
                            foreach (ValorPredefinidoAtrib oDefecto in oLista)
                            {
                                if (oDefecto.Defecto == 1)
                                {
                                    // For TipoValores 1 the default entry's Valor is emptied in
                                    // place. The same object sits in oDicValoresPredefinidos, so
                                    // it changes there too.
                                    if (oDicAtributosRevision[intIdObjAtributoRevisionAnterior].TipoValores == 1)
                                    {
                                        oDefecto.Valor = "";
                                    }
                                    oDicValoresPredefinidosDefecto.Add(intIdObjAtributoRevisionAnterior, oDefecto);
                                    break;
                                }
                            }
                            oDicListValoresPredefinidos.Add(intIdObjAtributoRevisionAnterior, oLista);
                            oLista = new List<ValorPredefinidoAtrib>();
                        }
                        // Deduplicates by id plus value text. A second "Bien" row for attribute 5
                        // is neither stored nor added to that attribute's list.
                        string strClave = iterador.IdObjAtributoRevision.ToString() + iterador.Valor.ToString();
                        if (!oDicValoresPredefinidos.ContainsKey(strClave))
                        {
                            oDicValoresPredefinidos.Add(strClave, iterador);
                            oLista.Add(iterador);
                        }
                        intIdObjAtributoRevisionAnterior = iterador.IdObjAtributoRevision;
                    }
                    // The last attribute's list is never followed by an id change, so it is closed
                    // here in the same way.
                    if (!oDicListValoresPredefinidos.ContainsKey(intIdObjAtributoRevisionAnterior))
                    {
                        foreach (ValorPredefinidoAtrib oDefecto in oLista)
                        {
                            if (oDefecto.Defecto == 1)
                            {
                                if (oDicAtributosRevision[intIdObjAtributoRevisionAnterior].TipoValores == 1)
                                {
                                    oDefecto.Valor = "";
                                }
                                oDicValoresPredefinidosDefecto.Add(intIdObjAtributoRevisionAnterior, oDefecto);
                                break;
                            }
                        }
                        oDicListValoresPredefinidos.Add(intIdObjAtributoRevisionAnterior, oLista);
                    }
                }
            }
            catch (System.Exception exc)
            {

            }
        }
        #endregion

        #region Miembros de BaseExpandableListAdapter

        /// <summary>
        /// Initially holds the value read in the constructor. Callers can overwrite it without
        /// touching storage.
        /// </summary>
        public byte EquipoRevisado
        {
            set { bEquipoRevisado = value; }
            get { return bEquipoRevisado; }
        }

        private ImageView _imgRevisarEquipo;

        public ImageView imgRevisarEquipo
        {
            get { return _imgRevisarEquipo; }
            set { _imgRevisarEquipo = value; }
        }

        /// <summary>
        /// Only stored by this code; the shown members never read it themselves.
        /// </summary>
        public bool SeleccionMultiple
        {
            get
            {
                return seleccion_multiple;
            }
            set
            {
                seleccion_multiple = value;
            }
        }

        bool seleccion_multiple;
        bool modo_correctivos;

        public string CodigoRevision
        {
            get
            {
                return codigo_revision;
            }
            set
            {
                codigo_revision = value;
            }
        }

        /// <summary>
        /// Changing this after construction does not reload data; the constructor has already
        /// chosen what to load by mode.
        /// </summary>
        public bool ModoCorrectivos
        {
            get
            {
                return modo_correctivos;
            }
            set
            {
                modo_correctivos = value;
            }
        }

        #region Sacando Fotos

        public int GetIdAtributoRevisionSeleccionado()
        {
            return intIdAtributoRevisionSeleccionado;
        }
        public void SetIdAtributoRevisionSeleccionado(int idAtributo)
        {
            intIdAtributoRevisionSeleccionado = idAtributo;
        }
        public string GetUriImage()
        {
            return _imageUri;
        }

        #endregion

        public DateTime GetFechaEditada()
        {
            return fechaseleccionada;
        }

        public bool GetEditado()
        {
            return _editado;
        }

        public bool GetRevisado()
        {
            return _revisado;
        }

        public bool GetCambiosGenerales()
        {
            return _cambios_generales;
        }

        public void SetRevisado(bool pRevisado)
        {
            _revisado = pRevisado;
        }

        public Dictionary<int, CheckedTextView> DiccionarioCorreccion
        {
            set { oDicCheckCorreccion = value; }
            get { return oDicCheckCorreccion; }
        }

        static Java.IO.File _dir;
        static Java.IO.File _file;

        public Java.IO.File ImageFile
        {
            set { _file = value; }
            get { return _file; }
        }

        public string ImageUri
        {
            set { _imageUri = value; }
            get { return _imageUri; }
        }

        public bool Editable
        {
            set
            {
                bEditable = value;
            }
            get
            {
                return bEditable;
            }
        }

        public long IdZonaDetalle
        {
            set { _IdZonaDetalle = value; }
            get { return _IdZonaDetalle; }
        }

        /// <summary>
        /// Range check for numeric attributes. Only TipoValores 2 with both limits present is
        /// checked; every other case passes, as does any exception. The limits and the value are
        /// reduced to digits and commas, and a leading minus lost in that reduction is put back.
        /// Commas then become dots for an invariant parse. For min "-5", max "10,5 V" and value
        /// "12", the limits become -5 and 10.5, and 12 fails.
        /// </summary>
        private bool VerificarMinMax(AtributoRevision oAtributoValor, string pValor)
        {
            bool boolVerificado = true;
            try
            {
                if (oAtributoValor.TipoValores == (byte)2)
                {
                    AtributoRevision rowAtributoRevision = oAtributoValor;
                    if (!string.IsNullOrEmpty(rowAtributoRevision.ValorMinPasa) && !string.IsNullOrEmpty(rowAtributoRevision.ValorMaxPasa))
                    {
                        string strPasaMin = GetSoloNumerosYComas(rowAtributoRevision.ValorMinPasa);
                        string strPasaMax = GetSoloNumerosYComas(rowAtributoRevision.ValorMaxPasa);
                        string strValor = GetSoloNumerosYComas(pValor.Trim());

                        if (rowAtributoRevision.ValorMinPasa.Trim().StartsWith("-") && !strPasaMin.Trim().StartsWith("-"))
                        {
                            strPasaMin = "-" + strPasaMin;
                        }
                        if (rowAtributoRevision.ValorMaxPasa.Trim().StartsWith("-") && !strPasaMax.Trim().StartsWith("-"))
                        {
                            strPasaMax = "-" + strPasaMax;
                        }
                        if (pValor.Trim().StartsWith("-") && !strValor.Trim().StartsWith("-"))
                        {
                            strValor = "-" + strValor;
                        }

                        // A value or limit with no digits at all skips the comparison and counts
                        // as passing.
                        if (!string.IsNullOrEmpty(strValor) && !string.IsNullOrEmpty(strPasaMin) && !string.IsNullOrEmpty(strPasaMax))
                        {
                            double doublePasaMin = 0;
                            double doublePasaMax = 0;
                            double doubleValor = 0;

                            //Si es número
                            if (double.TryParse(strPasaMin.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out doublePasaMin) && double.TryParse(strPasaMax.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out doublePasaMax) && double.TryParse(strValor.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out doubleValor))
                            {
                                if (doubleValor < doublePasaMin || doubleValor > doublePasaMax)
                                {
                                    boolVerificado = false;
                                }
                                else
                                {
                                    boolVerificado = true;
                                }
                            }
                            else
                            {
                                // Reached when the invariant parse fails, for example with
                                // "1,234,5". The fallback keeps digits only, so "1,2,3" becomes
                                // 123, parses with the current culture, and drops any minus sign.
                                // Anything still unparsable fails.
                                strPasaMin = GetSoloNumeros(rowAtributoRevision.ValorMinPasa);
                                strPasaMax = GetSoloNumeros(rowAtributoRevision.ValorMaxPasa);
                                strValor = GetSoloNumeros(pValor);

                                if (!string.IsNullOrEmpty(strValor) && !string.IsNullOrEmpty(strPasaMin) && !string.IsNullOrEmpty(strPasaMax))
                                {
                                    doublePasaMin = 0;
                                    doublePasaMax = 0;
                                    doubleValor = 0;

                                    //Si es número
                                    if (double.TryParse(strPasaMin, out doublePasaMin) && double.TryParse(strPasaMax, out doublePasaMax) && double.TryParse(strValor, out doubleValor))
                                    {
                                        if (doubleValor < doublePasaMin || doubleValor > doublePasaMax)
                                        {
                                            boolVerificado = false;
                                        }
                                        else
                                        {
                                            boolVerificado = true;
                                        }
                                    }
                                    else {
                                        boolVerificado = false;
                                    }
                                }
                                else
                                {
                                    boolVerificado = false;
                                }
                            }
                        }
                        else
                        {
                            boolVerificado = true;
                        }
                    }
                    else
                    {
                        boolVerificado = true;
                    }
                }
                else
                {
                    boolVerificado = true;
                }

                return boolVerificado;
            }
            catch (System.Exception exc)
            {
                return true;
            }
        }

        /// <summary>
        /// Reports whether an attribute should take numbers only. That holds when both limits parse
        /// after being reduced to digits and commas, or when GraficoPuntoTablaNE reports a point
        /// table for the attribute. The parse uses the current culture, so a comma in a limit is
        /// read by the device locale. Errors return false.
        /// </summary>
        public bool VerificarSoloNumerosAtributoRevision(AtributoRevision oAtributoValor)
        {
            Negocio.GraficoPuntoTablaNE oGraficoNE = new Negocio.GraficoPuntoTablaNE();
            bool boolSoloNumeros = false;
            try
            {
                if (!string.IsNullOrEmpty(oAtributoValor.ValorMinPasa) && !string.IsNullOrEmpty(oAtributoValor.ValorMaxPasa))
                {
                    string strPasaMin = GetSoloNumerosYComas(oAtributoValor.ValorMinPasa);
                    string strPasaMax = GetSoloNumerosYComas(oAtributoValor.ValorMaxPasa);

                    double doublePasaMin = 0;
                    double doublePasaMax = 0;

                    if (double.TryParse(strPasaMin,out doublePasaMin) && double.TryParse(strPasaMax,out doublePasaMax))
                    {
                        boolSoloNumeros = true;
                    }                       
                }
                if(oGraficoNE.ExistePuntoTablaAtributo(oAtributoValor))
                {
                    boolSoloNumeros = true;
                }              
                
                return boolSoloNumeros;
            }
            catch (System.Exception exc)
            {
                return false;
            }
        }

        /// <summary>
        /// Turns dots into commas and then keeps only the characters that parse on their own as a
        /// float, in effect the digits. Separators, signs and letters are dropped, so "-3.5 kg"
        /// gives "35". A null input throws inside, and the catch returns the input unchanged.
        /// </summary>
        private string GetSoloNumeros(string cadena)
        {
            try
            {
                string decionalSeparador = ",";
                string decionalSeparadorPunto = ".";
                string cadenaSoloNumeros = "";

                char[] caracteres = cadena.Replace(decionalSeparadorPunto,decionalSeparador).ToCharArray();

                foreach (char caracter in caracteres)
                {
                    float valorNumerico = 0;
                    if (float.TryParse(caracter.ToString(), out valorNumerico))
                    {
                        cadenaSoloNumeros = cadenaSoloNumeros + caracter.ToString();
                    }
                }

                return cadenaSoloNumeros;
            }
            catch (System.Exception ex)
            {
                return cadena;
            }
        }

        /// <summary>
        /// Same filter as GetSoloNumeros but it keeps commas too, so dots survive as commas. For
        /// example "-3.5 kg" gives "3,5". The minus is dropped, which VerificarMinMax compensates
        /// for.
        /// </summary>
        private string GetSoloNumerosYComas(string cadena)
        {
            try
            {
                string decionalSeparador = ",";
                string decionalSeparadorPunto = ".";
                string cadenaSoloNumeros = "";

                char[] caracteres = cadena.Replace(decionalSeparadorPunto, decionalSeparador).ToCharArray();

                foreach (char caracter in caracteres)
                {
                    float valorNumerico = 0;
                    if (float.TryParse(caracter.ToString(), out valorNumerico))
                    {
                        cadenaSoloNumeros = cadenaSoloNumeros + caracter.ToString();
                    }
                    else if (caracter.ToString().Equals(decionalSeparador))
                    {
                        cadenaSoloNumeros = cadenaSoloNumeros + caracter.ToString();
                    }
                }

                return cadenaSoloNumeros;
            }
            catch (System.Exception ex)
            {
                return cadena;
            }
        }

        /// <summary>
        /// Reads the group at position 3 of _lstGroupID; exceptions are rethrown to the caller.
        /// </summary>
        public List<AtributoRevision> GetAtributosRevisables()
        {
            List<AtributoRevision> listAtributo;
            try
            {
                GrupoEquipo grupoEquipo = _dictGroup[_lstGroupID[3]];
                listAtributo = grupoEquipo.ListRevisable;
                return listAtributo;
            }
            catch (System.Exception excption)
            {
                throw excption;
            }
        }

        /// <summary>
        /// Reads the group at position 0 of _lstGroupID.
        /// </summary>
        public List<ConfTipoEq> GetAtributosNoRevisables()
        {
            List<ConfTipoEq> listAtributo;
            try
            {
                GrupoEquipo grupoEquipo = _dictGroup[_lstGroupID[0]];
                listAtributo = grupoEquipo.ListNoRevisable;
                return listAtributo;
            }
            catch (System.Exception excption)
            {
                throw excption;
            }
        }

        /// <summary>
        /// Returns attributes in ListRevisable order whose stored check state is true. Attributes
        /// never clicked are left out.
        /// </summary>
        public List<AtributoRevision> GetCheckedItems()
        {
            try
            {
                GrupoEquipo grupoEquipo = _dictGroup[_lstGroupID[3]];
                List<AtributoRevision> listAtributo = new List<AtributoRevision>();
                foreach (AtributoRevision atributoRevision in grupoEquipo.ListRevisable)
                {
                    if (oDicCheckItems.ContainsKey(atributoRevision.IdObjeto))
                    {
                        if (oDicCheckItems[atributoRevision.IdObjeto])
                        {
                            listAtributo.Add(atributoRevision);
                        }
                    }
                }
                return listAtributo;
            }
            catch (System.Exception excption)
            {
                throw excption;
            }
        }

        /// <summary>
        /// The mirror of GetCheckedItems: it returns only attributes explicitly unchecked at least
        /// once.
        /// </summary>
        public List<AtributoRevision> GetUnCheckedItems()
        {
            try
            {
                GrupoEquipo grupoEquipo = _dictGroup[_lstGroupID[3]];
                List<AtributoRevision> listAtributo = new List<AtributoRevision>();
                foreach (AtributoRevision atributoRevision in grupoEquipo.ListRevisable)
                {
                    if (oDicCheckItems.ContainsKey(atributoRevision.IdObjeto))
                    {
                        if (!oDicCheckItems[atributoRevision.IdObjeto])
                        {
                            listAtributo.Add(atributoRevision);
                        }
                    }
                }
                return listAtributo;
            }
            catch (System.Exception excption)
            {
                throw excption;
            }
        }

        public TextView GetEditorAtributoNoRevisable(int idAtributoNoRevisable)
        {
            try
            {
                if (oDicTextViewEditoresCaracteristicas.ContainsKey(idAtributoNoRevisable))
                {
                    return oDicTextViewEditoresCaracteristicas[idAtributoNoRevisable];
                }
                else
                {
                    return null;
                }
            }
            catch (System.Exception excption)
            {
                throw excption;
            }
        }

        /// <summary>
        /// Creates a Telrator folder under the public Pictures directory. Mkdirs also creates any
        /// missing parent folders.
        /// </summary>
        private void CreateDirectoryForPictures()
        {
            // _dir and _file are static, so every adapter instance shares the same folder and
            // image file.
            _dir = new Java.IO.File(
            Android.OS.Environment.GetExternalStoragePublicDirectory(
                Android.OS.Environment.DirectoryPictures), "Telrator");
            if (!_dir.Exists())
            {
                _dir.Mkdirs();
            }
        }

        /// <summary>
        /// Asks the PackageManager for activities that can handle the image-capture intent with
        /// MatchDefaultOnly. Errors show a message and count as no camera app.
        /// </summary>
        private bool IsThereAnAppToTakePictures()
        {
            try
            {
                Intent intent = new Intent(MediaStore.ActionImageCapture);
                IList<ResolveInfo> availableActivities = _context.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
                return availableActivities != null && availableActivities.Count > 0;
            }
            catch (System.Exception ex)
            {
                Consola.MostrarMensaje(ex.Message, "Telrator");
                return false;
            }
        }

        /// <summary>
        /// Applies a picked date to whichever edit is pending; when both fields are set, both
        /// branches run. Convert.ToDateTime is tried first and StringExtensions.ToDateTime on the
        /// text is the fallback. Errors are swallowed.
        /// </summary>
        public void UpdateCampoEdicion(object value)
        {
            try
            {
                if (oCampoEditado != null)
                {
                    //Campo no revisable
                    if (value != null)
                    {
                        try
                        {
                            /*Si la excepción evaluada aquí, es necesario darle formato al value */
                            txtAtributoNoRevisableEditado.SetText(DateTimeExtensions.ToShortDateString2(System.Convert.ToDateTime(value)), TextView.BufferType.Normal);
                        }
                        catch (System.Exception ex)
                        {
                            txtAtributoNoRevisableEditado.SetText(DateTimeExtensions.ToShortDateString2(Negocio.StringExtensions.ToDateTime(value.ToString())), TextView.BufferType.Normal);
                        }
                        // The non-revisable field stores the raw value text, not the formatted
                        // date that is displayed.
                        GuardarAtributoNoRevisable(value.ToString(), oCampoEditado);
                    }
                    else
                    {
                        txtAtributoNoRevisableEditado.SetText("", TextView.BufferType.Normal);
                        // A null date clears the display and stores "01/01/0001" for the
                        // non-revisable field.
                        GuardarAtributoNoRevisable("01/01/0001", oCampoEditado);
                    }
                }
                if (oAtributoRevisionEditado != null)
                {
                    //Campo revisable
                    if (value != null)
                    {
                        try
                        {
                            txtAtributoRevisableEditado.SetText(DateTimeExtensions.ToShortDateString2(System.Convert.ToDateTime(value)), TextView.BufferType.Normal);
                        }
                        catch (System.Exception ex)
                        {
                            txtAtributoRevisableEditado.SetText(DateTimeExtensions.ToShortDateString2(Negocio.StringExtensions.ToDateTime(value.ToString())), TextView.BufferType.Normal);
                        }
                    }
                    else
                    {
                        txtAtributoRevisableEditado.SetText("", TextView.BufferType.Normal);
                    }
                    // The revisable attribute is saved from the TextView text even when that text
                    // was just cleared.
                    GuardarAtributoRevision(null, null, oAtributoRevisionEditado.IdObjeto, idResultadoRevision, txtAtributoRevisableEditado);
                }
            }
            catch (System.Exception excp)
            {

            }
        }

        /// <summary>
        /// Counts the captures stored for this revision, equipment and the currently selected
        /// attribute. It writes that count into every TextView registered for the attribute, then
        /// invalidates the list. The selected attribute must be set through
        /// SetIdAtributoRevisionSeleccionado before the call.
        /// </summary>
        public void UpdateCantFotos()
        {
            try
            {
                int intCantidadFotos = 0;
                intCantidadFotos = oCapturaRevisionNE.GetCount("IdObjRevision=" + idRevision.ToString() + " AND IdObjEquipamiento=" + idEquipo.ToString() + " AND IdObjAtributoRevision=" + intIdAtributoRevisionSeleccionado.ToString());
                if (oDicTextViewFotoRevision.ContainsKey(intIdAtributoRevisionSeleccionado))
                {
                    foreach (TextView oCantTextView in oDicTextViewFotoRevision[intIdAtributoRevisionSeleccionado])
                    {
                        oCantTextView.SetText(intCantidadFotos.ToString(), TextView.BufferType.Normal);
                    }
                }
                if (oListView != null)
                {
                    
                    oListView.Invalidate();                    
                    oListView.RequestFocus();
                }
            }
            catch (System.Exception excp)
            {

            }
        }
        #endregion

        #region [Create Views]
        /// <summary>
        /// Builds a check row that fills the available width with weight 1 and draws the theme's
        /// checkMark drawable. Clicking it toggles the mark and stores the new state. The state is
        /// stored before CheckEvent is raised, so it is kept even if raising the event throws. The
        /// view's Tag must hold a boxed int attribute id, otherwise the click is swallowed without
        /// effect.
        /// </summary>
        private CheckedTextView CrearCheck(int widthcheck)
        {
            CheckedTextView oTextViewCheck;
            try
            {
                Random rnd = new Random(999);
                oTextViewCheck = new CheckedTextView(_activity.ApplicationContext);
                oTextViewCheck.Id = rnd.Next();
                oTextViewCheck.SetTextColor(Android.Graphics.Color.Black );
                oTextViewCheck.SetTextSize(Android.Util.ComplexUnitType.Dip, (float)16);
                oTextViewCheck.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.MatchParent, 1);
                oTextViewCheck.SetPadding(5, 0, 0, 0);
                oTextViewCheck.Gravity = Android.Views.GravityFlags.CenterVertical | Android.Views.GravityFlags.Left;
                
                int[] attr = new[] { Android.Resource.Attribute.CheckMark };
                // The attribute array must be recycled after the drawable is read, which happens
                // further down once the tint is set.
                var typedArr = _activity.Theme.ObtainStyledAttributes(attr);
                var itemCheckBox = typedArr.GetDrawable(0);
                
                oTextViewCheck.SetCheckMarkDrawable(itemCheckBox);

                int[][] states = new int[][] {
                     new int[] { Android.Resource.Attribute.StateEnabled}
                    , new int[] {-Android.Resource.Attribute.StateChecked}
                    , new int[] { Android.Resource.Attribute.StatePressed }
                };

                int[] colors = new int[] {
                (int)Android.Graphics.Color.Black, (int)Android.Graphics.Color.Black, (int)Android.Graphics.Color.Black
            };

                // If building or applying the tint fails, the check mark keeps its default
                // colours.
                try
                {
                    Android.Content.Res.ColorStateList colorStateList = new Android.Content.Res.ColorStateList(states, colors);
                    oTextViewCheck.CheckMarkTintList = colorStateList;
                }
                catch (System.Exception exTint)
                {

                }

                typedArr.Recycle();
                if (!oTextViewCheck.HasOnClickListeners)
                {
                    oTextViewCheck.Click += delegate (object sender, EventArgs e)
                    {
                        ListadoEventArgs eventArg;
                        try
                        {
                            int idAtributoRevision = (int)((Android.Views.View)sender).Tag;
                            if (oTextViewCheck.Checked)
                            {
                                oTextViewCheck.Checked = false;
                            }
                            else
                            {
                                oTextViewCheck.Checked = true;
                            }
                            // Removing before adding overwrites the state; a plain Add would throw
                            // on the second click of the same attribute.
                            oDicCheckItems.Remove(idAtributoRevision);
                            oDicCheckItems.Add(idAtributoRevision, oTextViewCheck.Checked);
                            eventArg = new ListadoEventArgs(idAtributoRevision);
                            CheckEvent(sender, eventArg);
                        }
                        catch (System.Exception excpt)
                        {
                        }
                    };
                }
                return oTextViewCheck;
            }
            catch (System.Exception exc)
            {
                throw exc;
            }
        }
        #endregion

        /// <summary>
        /// Group 3 returns the revisable attribute at childPosition. Every other group, including
        /// group 0, returns the equipment object. Groups are resolved through _lstGroupID by
        /// position.
        /// </summary>
        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            try
            {
                if (groupPosition == 0)
                {
                    return _dictGroup[_lstGroupID[groupPosition]].Equipamiento;
                }
                else if (groupPosition == 3)
                {
                    return _dictGroup[_lstGroupID[groupPosition]].ListRevisable[childPosition];
                }
                else
                {
                    return _dictGroup[_lstGroupID[groupPosition]].Equipamiento;
                }
            }
            catch (System.Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Child ids repeat across groups, since the id is just the position inside the group.
        /// </summary>
        public override long GetChildId(int groupPosition, int childPosition)
        {
            return (long)childPosition;
        }

        /// <summary>
        /// Group 0 reports the rounded-up row count, not the number of items. Group 3 reports its
        /// list size, looked up by key 3 directly rather than through _lstGroupID. Any other group
        /// has one row. Errors, such as a null list, give 0 so the group shows empty.
        /// </summary>
        public override int GetChildrenCount(int groupPosition)
        {
            try
            {
                if (groupPosition == 0 )
                {
                    return intCantFilasNoRevisable;
                }
                else if (groupPosition == 3)
                {
                    return _dictGroup[groupPosition].ListRevisable.Count;
                }
                else
                {
                    return 1;
                }
            }
            catch (System.Exception exc)
            {
                return 0;
            }
        }
    }
}
