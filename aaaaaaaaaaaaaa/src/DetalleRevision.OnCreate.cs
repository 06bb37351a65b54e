/*
 * Builds the revision-detail screen for one job, which can be a planned revision, an
 * equipment-installation list or a corrective action. OnCreate reads the job identity and mode
 * flags from the launching Intent and loads or assembles the revision record. It then works out
 * `bEditable` from the closed, pre-closed, visibility, completion and client/centre block states,
 * and wires every toolbar icon; in the two equipment modes most icons are hidden. On a fresh start
 * the zone list is loaded on a background thread behind a progress bar and rotation lock, and a
 * reload restores the groups that were expanded. If an exception reaches the outer catch while the
 * technician id is empty, the shared repository is reloaded, and the activity or the whole process
 * is closed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Android.App;
using Android.Content;

using AndroidX.Core.App;
using System.Data;
using Java.IO;
using Negocio;
using aaaaaaaaaaaaaa;
using Android.OS;
using Entidades;
using Android.Widget;
using FlatUI;
using AndroidX.Core.Content;
using Java.Util;
using Android.Net;
using Android.Runtime;
using Android.Views;
using Datos;
using Android.Graphics;
using Xamarin.Essentials;
using System.Threading;
using static Xamarin.Essentials.Permissions;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// Actividad para el detalle de la revision.
    /// </summary>
    [Activity(Label = "Telrator", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustPan)]
    public partial class DetalleRevision : Activity, IDisposable
    {
        /// <summary>
        /// Releases the subscription made in OnCreate. Until it is removed, the static event holds
        /// a delegate bound to this instance, which keeps the destroyed activity reachable and lets
        /// it receive later unhandled-exception callbacks.
        /// </summary>
        protected override void OnDestroy()
        {
            AndroidEnvironment.UnhandledExceptionRaiser -= ExcepcionNoControlada;
            base.OnDestroy();
        }

        /// <summary>
        /// Evento que se ejecuta al realizar la creacion de la actividad.
        /// </summary>
        protected override async void OnCreate(Bundle bundle)
        {
            // Any exception from the setup below ends up in the outer catch. There, an empty
            // technician id is handled as a restart of the process.
            try
            {
                base.OnCreate(bundle);
                // The layout must be set before any FindViewById call below, or those lookups have
                // no views to find.
                SetContentView(Resource.Layout.detalle_revision);

                // Consola is given this activity before any of the Consola.MostrarMensaje calls
                // further down.
                Consola.SetContext(this);

                // A failure reading this configuration is swallowed, so oMasterMindConfig keeps
                // whatever value it had and the screen still loads.
                try
                {
                    NAVISION_MasterMind_ConfigNE oNAVISION_MasterMind_ConfigNE = new NAVISION_MasterMind_ConfigNE();
                    this.oMasterMindConfig = oNAVISION_MasterMind_ConfigNE.Get();

                }
                catch (Exception) { }


                // This static event is subscribed on every creation and unsubscribed in
                // OnDestroy.
                AndroidEnvironment.UnhandledExceptionRaiser += ExcepcionNoControlada;


                // The business-layer objects are recreated on every OnCreate, both on a fresh
                // start and on a restore. The configuration object made at 79 is the one read at
                // 339.
                oRevisionPlanificadaNE = new RevisionPlanificadaTecnicoNE();

                oZonaNE = new ZonaNE();
                oCentroNE = new CentroNE();
                oZonaDetalleRevisionNE = new ZonaDetalleRevisionNE();
                oTipoEquipamientoNE = new TipoEquipamientoNE();
                oEquipamientoNE = new EquipamientoNE();
                oResultadoRevisionNE = new ResultadoRevisionNE();
                oRevisionNE = new RevisionNE();
                oGrupoEquipamientoNE = new GrupoEquipamientoNE();
                oCapturaNE = new CapturaRevisionNE();
                oNAVISION_MasterMind_ConfigME = new NAVISION_MasterMind_ConfigNE();
                oNAVISION_MasterMind_PlanificacionNE = new NAVISION_MasterMind_PlanificacionNE();

                // Removing the handler before adding it leaves exactly one subscription of this
                // instance's handler on the shared event, even if this code runs more than once.
                ControlActividad.ActivityChangeEvent -= ActividadCambiada;
                ControlActividad.ActivityChangeEvent += ActividadCambiada;


                // A camera app must exist for the photo folder to be created. Otherwise _dir only
                // points at the path and nothing is created on disk.
                if (this.IsThereAnAppToTakePictures())
                {
                    this.CreateDirectoryForPictures();
                }
                else
                {
                    _dir = new File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "Telrator");
                }

                // IdRevision defaults to 0 when absent. CodigoRevision is the key used to load the
                // planned revision or the corrective action.
                intRevision = Intent.GetIntExtra("IdRevision", 0);
                codigo_revision = Intent.GetStringExtra("CodigoRevision");

                // The reload marker is read and then overwritten with "0" in this Intent, so later
                // reads of it no longer see a reload. A missing extra gives null, and null differs
                // from both "0" and "1". That case trace: group state is cleared at 117, the
                // "Recargando" progress path at 557 runs, and expanded groups are not restored at
                // 603.
                string recargada = Intent.GetStringExtra("Recargada");
                Intent.PutExtra("Recargada", "0");

                int zonaAbiertaId = Intent.GetIntExtra("IdZonaAbierta", 0);

                // With both flags false the screen works on a planned revision. If either is true,
                // it works on an equipment list built in memory from the centre.
                _bModoEquiposInstalacion = Intent.GetBooleanExtra("ModoEquiposInstalacion", false);
                _bModoEquiposCorrectivo = Intent.GetBooleanExtra("ModoEquiposCorrectivo", false);

                IdObjCentro = Intent.GetIntExtra("IdObjCentro", 0);
                IdObjZonaCorrectivo = Intent.GetIntExtra("IdObjZonaCorrectivo", 0);

                // The Bloqueado extra only sets the starting value. Every later step in this
                // method can only turn bEditable off, never back on.
                bBloqueadoInstalacionCorrectivo = Intent.GetBooleanExtra("Bloqueado", false);
                bEditable = !bBloqueadoInstalacionCorrectivo;

                // A null bundle means a fresh start rather than a restore from saved state. The
                // shared lists and the adapter are reset so that the load below rebuilds them.
                if (bundle == null)
                {
                    dictGroup.Clear();
                    // The static record of expanded groups survives only when Recargada is "1".
                    // That lets the reload at 603 reopen the same groups, and intCantSincCompletas
                    // is kept in that case too.
                    if (recargada != "1")
                    {
                        DetalleRevisionListViewAdapter.dicGruposExpandidos.Clear();
                        intCantSincCompletas = 0;
                    }
                    oAdapter = null;
                    lstDetalleRevision = null;
                    oRevision = null;
                    oListZonas = null;
                    oListZonasFinal.Clear();
                }
                else
                {
                    // On a restore, both captured signatures and their point lists are dropped, so
                    // signing has to start again.
                    firma_cliente = null;
                    firma_tecnico = null;

                    //aplico resize del dialog generado por el sistema al capturar firmas
                    if(dialogTextoFirmar != null)
                        UIHelper.SetFullScreenDialogWidthHeigth(dialogTextoFirmar);

                    oPointsFirmaCliente = null;
                    oPointsFirmaTecnico = null;

                }

                // Runs on both the fresh-start and the restore paths, before the revision record
                // is loaded.
                GestorArchivos.CloseZonaRevision(true);

                if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
                {
                    // Planned-revision mode loads the stored record by its code. Equipment modes
                    // skip this and build a record by hand.
                    oRevision = oRevisionPlanificadaNE.GetByCodigo(codigo_revision, true);
                }
                else
                {
                    // In equipment modes the same Intent code is used to look up a
                    // corrective-action row. The row may be null, and then the record keeps the
                    // Intent code.
                    drAccionCorrectiva = oAccionCorrectivaNE.GetByCodigo(codigo_revision);

                    oRevision = new RevisionPlanificadaTecnico();
                    oRevision.IdObjCentro = IdObjCentro;
                    oRevision.IdObjeto = intRevision;
                    // The centre is loaded by its id. Its own block type and its client's block
                    // type are then set to 0 in memory, so the block check at 209 never locks the
                    // screen in these modes.
                    oRevision.Centro = oCentroNE.GetByID(IdObjCentro.ToString());
                    oRevision.Centro.IdObjTipoBloqueo = 0;
                    oRevision.Centro.Cliente.IdObjTipoBloqueo = 0;
                    oRevision.Codigo = codigo_revision;
                    oRevision.Cerrado = 0;
                    oRevision.PreCerrado = 0;
                    oRevision.FechaPrevista = "01/01/1900 00:00".ToDateTimeTime();
                    oRevision.Visible = 1;

                    // When a corrective action is found, the code becomes "ACC_" followed by its
                    // object id; for example, id 57 gives "ACC_57". Its equipment type is kept in
                    // IdObjFamilia and later passed to the adapter.
                    if (drAccionCorrectiva != null)
                    {
                        oRevision.Codigo = "ACC_" + drAccionCorrectiva.Field<int>("IdObjeto");
                        IdObjFamilia = drAccionCorrectiva.Field<int>("IdObjTipoEquipamiento");
                        // A corrective state of 3 or more marks the record pre-closed. Through 177
                        // and 533 that makes the screen read-only and sets esta_precerrada.
                        if (drAccionCorrectiva.Field<int>("IdObjEstadoCorrectivo") >= 3)
                        {
                            oRevision.PreCerrado = 1;
                        }
                    }
                }



                if(oRevision != null)
                {
                    // Pre-closed, closed, or a Visible value of 0 or 2 makes the screen read-only.
                    // The records built by hand set Visible to 1 and Cerrado to 0, so in equipment
                    // modes only PreCerrado can trigger this.
                    if(oRevision.PreCerrado == 1 || oRevision.Cerrado == 1 || oRevision.Visible == 0 || oRevision.Visible == 2)
                    {
                        bEditable = false;
                    }

                }

                // A job already marked complete in the integration system is read-only.
                if (oRevision.CompletadoMasterMind == 1)
                {
                    bEditable = false;
                }

                string mensaje;

                // The centre's block takes priority over the client's, and the message names
                // whichever one won. Example: client 4 and centre 0 give type 4 with the client
                // message; client 4 and centre 7 give type 7 with the centre message.
                mensaje = "debido a que el cliente esta bloqueado";
                int IdTipoBloqueo = 0;
                int IdClienteTipoBloqueo = oRevision.Centro.Cliente.IdObjTipoBloqueo;
                if (IdClienteTipoBloqueo != 0)
                {
                    IdTipoBloqueo = IdClienteTipoBloqueo;
                }

                int IdCentroTipoBloqueo = oRevision.Centro.IdObjTipoBloqueo;
                if (IdCentroTipoBloqueo != 0)
                {
                    IdTipoBloqueo = IdCentroTipoBloqueo;
                    mensaje = "debido a que el centro esta bloqueado";
                }

                TipoBloqueoNE oTipoBloqueoNE = new TipoBloqueoNE();

                // A non-zero block id locks the screen only when a matching block-type record
                // exists. An id with no record leaves bEditable unchanged.
                if (IdTipoBloqueo != 0)
                {
                    TipoBloqueo oBloqueo = oTipoBloqueoNE.GetByID(IdTipoBloqueo.ToString());
                    if (oBloqueo != null)
                    {
                        bEditable = false;
                        bBloqueada = true;
                        // The block reason is shown on a fresh start only, not again when the
                        // activity is restored from saved state.
                        if (bundle == null)
                        {
                            Consola.MostrarMensaje("Este trabajo no puede modificarse " + mensaje + " por el siguiente motivo " + System.Environment.NewLine + oBloqueo.Descripcion, "");
                        }

                    }
                }





                ConfigNE oConfigNE = new ConfigNE();
                // The SyncroprivoLor value from this configuration decides whether the spreadsheet
                // and export icons appear.
                oConfig = oConfigNE.Get();

                if (_bModoEquiposCorrectivo)
                {
                    ImageView btnCambiarEstadoCorrectivo = (ImageView)FindViewById(Resource.Id.btnCambiarEstadoCorrectivo);
                    btnCambiarEstadoCorrectivo.Visibility = ViewStates.Visible;
                    // The HasOnClickListeners guard stops the handler from being attached twice to
                    // a view that already has a listener.
                    if (!btnCambiarEstadoCorrectivo.HasOnClickListeners)
                        btnCambiarEstadoCorrectivo.Click += BtnCambiarEstadoCorrectivo_Click;
                }

                ImageView btnExcel = (ImageView)FindViewById(Resource.Id.btnExcel);
                // Two touch handlers end up on this icon, TouchIcon here and TouchIconHighLight at
                // 260.
                btnExcel.Touch += new EventHandler<View.TouchEventArgs>(Global.TouchIcon);

                if (_bModoEquiposInstalacion || _bModoEquiposCorrectivo)
                {
                    btnExcel.Visibility = ViewStates.Gone;
                }
                else
                {
                    // The spreadsheet buttons appear only for commercial technicians with the
                    // privoLor sync setting at 1, and never in installation or corrective modes.
                    if (TecnicoNE.EsComercial() && oConfig.SyncroprivoLor == 1)
                    {
                        // The icon is shown only when the technician is commercial and
                        // SyncroprivoLor is exactly 1.
                        btnExcel.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        btnExcel.Visibility = ViewStates.Gone;
                    }
                }

                btnExcel.Touch += new EventHandler<View.TouchEventArgs>(Global.TouchIconHighLight);
                if (!btnExcel.HasOnClickListeners)
                    btnExcel.Click += BtnExcel_Click;

                ImageView excelDel = (ImageView)FindViewById(Resource.Id.btnExcelDel);
                excelDel.Touch += new EventHandler<View.TouchEventArgs>(Global.TouchIcon);

                if (_bModoEquiposInstalacion || _bModoEquiposCorrectivo)
                {
                    excelDel.Visibility = ViewStates.Gone;
                }
                else
                {
                    if (TecnicoNE.EsComercial() && oConfig.SyncroprivoLor == 1)
                    {
                        excelDel.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        excelDel.Visibility = ViewStates.Gone;
                    }
                }

                // The delete-spreadsheet icon follows editability. The spreadsheet icon above does
                // not, so it stays enabled on read-only jobs.
                excelDel.Enabled = bEditable;

                excelDel.Touch += new EventHandler<View.TouchEventArgs>(Global.TouchIconHighLight);
                if (!excelDel.HasOnClickListeners)
                    excelDel.Click += btnExcelDel_LinClick;


                imgFiltrarConjunto = (ImageView)FindViewById(Resource.Id.btnMostrarConjunto);
                imgFiltrarConjunto.Touch += new EventHandler<View.TouchEventArgs>(Global.TouchIcon);
                imgFiltrarConjunto.Focusable = true;
                imgFiltrarConjunto.Clickable = true;
                if (_bModoEquiposInstalacion || _bModoEquiposCorrectivo)
                {
                    imgFiltrarConjunto.Visibility = ViewStates.Gone;
                }
                // Registering the icon for a context menu is required for OpenContextMenu in
                // imgFiltrarConjunto_Click to show anything.
                RegisterForContextMenu(imgFiltrarConjunto);

                imgFiltrarConjunto.Click += imgFiltrarConjunto_Click;

                ImageView btnMostrarPublicidad = (ImageView)FindViewById(Resource.Id.btnMostrarPublicidad);
                btnMostrarPublicidad.Touch += new EventHandler<View.TouchEventArgs>(Global.TouchIcon);
                if (_bModoEquiposInstalacion || _bModoEquiposCorrectivo)
                {
                    btnMostrarPublicidad.Visibility = ViewStates.Gone;
                }
                btnMostrarPublicidad.Click += btnMostrarPublicidad_Click;

                imgAgregarZona = (ImageView)FindViewById(Resource.Id.imgAgregarZona);
                // Adding zones is blocked on read-only jobs. In equipment modes the icon is also
                // hidden.
                imgAgregarZona.Enabled = bEditable;
                imgAgregarZona.Touch += new EventHandler<View.TouchEventArgs>(Global.TouchIcon);

                if (_bModoEquiposInstalacion || _bModoEquiposCorrectivo)
                {
                    imgAgregarZona.Visibility = ViewStates.Gone;
                }

                imgAgregarZona.Click += btnAgregarZona_Click;


                imgFinalizarRevision = (ImageView)FindViewById(Resource.Id.imgFinalizarRevision);
                // This view is only looked up here. No handler or state is set on it in this
                // method.
                btnFinalizarPrecerrada = FindViewById(Resource.Id.btnFinalizarPrecerrada);

                imgFinalizarRevision.Enabled = bEditable;

                if (_bModoEquiposInstalacion || _bModoEquiposCorrectivo)
                {
                    imgFinalizarRevision.Visibility = ViewStates.Gone;
                }

                // The long-press handler uses remove-then-add so only one copy is attached. The
                // tap handler at 334 is simply added.
                imgFinalizarRevision.LongClick -= imgFinalizarRevision_longClick;
                imgFinalizarRevision.LongClick += imgFinalizarRevision_longClick;
                imgFinalizarRevision.Click += imgFinalizarRevision_Click;


                imgReAbrir = (ImageView)FindViewById(Resource.Id.imgReAbrir);

                NAVISION_MasterMind_Config oNAVISION_MasterMind_Config = this.oNAVISION_MasterMind_ConfigME.Get();

                if (_bModoEquiposInstalacion || _bModoEquiposCorrectivo)
                {
                    imgReAbrir.Visibility = ViewStates.Gone;
                }

                // Reopening is disabled when the integration configuration exists and the revision
                // carries an OrdenSAP other than empty or "0". For example, OrdenSAP "0" leaves
                // the icon enabled. This icon does not follow bEditable.
                if (oNAVISION_MasterMind_Config != null && !string.IsNullOrEmpty(oRevision.OrdenSAP) && oRevision.OrdenSAP != "0")
                {
                    imgReAbrir.Enabled = false;
                }

                imgReAbrir.LongClick -= imgReAbrir_longClick;
                imgReAbrir.LongClick += imgReAbrir_longClick;

                imgReAbrir.Click += btnReAbrir_Click;

                imgRevisionesAnteriores = (ImageView)FindViewById(Resource.Id.imgRevisionesAnteriores);
                imgRevisionesAnteriores.Enabled = bEditable;

                if (_bModoEquiposInstalacion || _bModoEquiposCorrectivo)
                {
                    imgRevisionesAnteriores.Visibility = ViewStates.Gone;
                }
                imgRevisionesAnteriores.Touch += new EventHandler<View.TouchEventArgs>(Global.TouchIcon);
                imgRevisionesAnteriores.Click += btnRevisionesAnteriores_Click;

                ImageView imgFotos = (ImageView)FindViewById(Resource.Id.imgFotos);
                imgFotos.Touch += new EventHandler<View.TouchEventArgs>(Global.TouchIcon);

                if (_bModoEquiposInstalacion || _bModoEquiposCorrectivo)
                {
                    imgFotos.Visibility = ViewStates.Gone;
                }

                imgFotos.Click += imgFotos_Click;




                imgSincronizarRevision = (ImageView)FindViewById(Resource.Id.imgEnviarRevision);

                if (_bModoEquiposInstalacion || _bModoEquiposCorrectivo)
                {
                    imgSincronizarRevision.Visibility = ViewStates.Gone;
                }

                // Long press is enabled explicitly, because this icon does its work through the
                // long-click handler attached next.
                imgSincronizarRevision.LongClickable = true;

                imgSincronizarRevision.LongClick -= imgSincronizarRevision_longClick;
                imgSincronizarRevision.LongClick += imgSincronizarRevision_longClick;

                imgSincronizarRevision.Click += imgSincronizarRevision_Click;




                // The accept-signature icon is the only signature control with no mode check, so
                // it stays visible in installation and corrective modes.
                ImageView imgAcoptarFirma = (ImageView)FindViewById(Resource.Id.imgAcoptarFirma);
                imgAcoptarFirma.Touch += new EventHandler<View.TouchEventArgs>(Global.TouchIcon);
                imgAcoptarFirma.Click += ImgAcoptarFirma_Click;




                ImageView imgLimpiarFirma = (ImageView)FindViewById(Resource.Id.imgLimpiarFirma);

                if (_bModoEquiposInstalacion || _bModoEquiposCorrectivo)
                {
                    imgLimpiarFirma.Visibility = ViewStates.Gone;
                }

                imgLimpiarFirma.Touch += new EventHandler<View.TouchEventArgs>(Global.TouchIcon);
                imgLimpiarFirma.Click += ImgLimpiarFirma_Click;

                ImageView btnPlanificarRevision = (ImageView)FindViewById(Resource.Id.btnPlanificarRevision);
                btnPlanificarRevision.Touch += new EventHandler<View.TouchEventArgs>(Global.TouchIcon);
                // The planning icon starts hidden, is shown for technicians allowed to re-plan,
                // and is then hidden again in equipment modes. The mode check has to come last so
                // that it wins.
                btnPlanificarRevision.Visibility = ViewStates.Gone;
                if (TecnicoNE.PuedeRePlanificar())
                {
                    btnPlanificarRevision.Visibility = ViewStates.Visible;

                }
                if (_bModoEquiposInstalacion || _bModoEquiposCorrectivo)
                {
                    btnPlanificarRevision.Visibility = ViewStates.Gone;
                }

                btnPlanificarRevision.Enabled = bEditable;

                btnPlanificarRevision.Touch += new EventHandler<View.TouchEventArgs>(Global.TouchIconHighLight);
                btnPlanificarRevision.Click += btnPlanificarRevision_Click;

                ImageView btnConfigurarOpciones = (ImageView)FindViewById(Resource.Id.btnConfigurarOpciones);
                btnConfigurarOpciones.Touch += new EventHandler<View.TouchEventArgs>(Global.TouchIcon);
                btnConfigurarOpciones.Focusable = true;
                btnConfigurarOpciones.Clickable = true;

                if (_bModoEquiposInstalacion || _bModoEquiposCorrectivo)
                {
                    btnConfigurarOpciones.Visibility = ViewStates.Gone;
                }

                btnConfigurarOpciones.Click += btnConfigurarOpciones_Click;

                ImageView btnMoverZona = (ImageView)FindViewById(Resource.Id.btnMoverZona);
                btnMoverZona.Touch += new EventHandler<View.TouchEventArgs>(Global.TouchIcon);

                if (_bModoEquiposInstalacion || _bModoEquiposCorrectivo)
                {
                    btnMoverZona.Visibility = ViewStates.Gone;
                }

                btnMoverZona.Click += btnMoverZona_Click;

                ImageView btnAccionExtra1 = (ImageView)FindViewById(Resource.Id.btnAccionExtra1);
                btnAccionExtra1.Touch += new EventHandler<View.TouchEventArgs>(Global.TouchIcon);

                if (_bModoEquiposInstalacion || _bModoEquiposCorrectivo)
                {
                    btnAccionExtra1.Visibility = ViewStates.Gone;
                }

                btnAccionExtra1.Click += btnAccionExtra1_Click;

                ImageView btnAccionExtra2 = (ImageView)FindViewById(Resource.Id.btnAccionExtra2);
                btnAccionExtra2.Touch += new EventHandler<View.TouchEventArgs>(Global.TouchIcon);

                if (_bModoEquiposInstalacion || _bModoEquiposCorrectivo)
                {
                    btnAccionExtra2.Visibility = ViewStates.Gone;
                }

                btnAccionExtra2.Click += btnAccionExtra2_Click;

                ImageView btnAccionExtra3 = (ImageView)FindViewById(Resource.Id.btnAccionExtra3);
                btnAccionExtra3.Enabled = bEditable;

                if (_bModoEquiposInstalacion || _bModoEquiposCorrectivo)
                {
                    btnAccionExtra3.Visibility = ViewStates.Gone;
                }

                btnAccionExtra3.Touch += new EventHandler<View.TouchEventArgs>(Global.TouchIcon);
                btnAccionExtra3.Click += btnAccionExtra3_Click;

                ImageView imgExportar = (ImageView)FindViewById(Resource.Id.imgExportar);

                // This rule hides the icon when SyncroprivoLor is 0, whereas the spreadsheet icons
                // appear only when it equals 1. A value such as 2 therefore shows export but hides
                // the spreadsheet icons.
                if (oConfig.SyncroprivoLor == 0 || !TecnicoNE.EsComercial())
                {
                    imgExportar.Visibility = ViewStates.Gone;
                }

                imgExportar.Touch += new EventHandler<View.TouchEventArgs>(Global.TouchIcon);

                if (_bModoEquiposInstalacion || _bModoEquiposCorrectivo)
                {
                    imgExportar.Visibility = ViewStates.Gone;
                }

                imgExportar.Click += imgExportar_Click;

                ImageView imgBuscarPresupuesto = (ImageView)FindViewById(Resource.Id.imgBuscarPresupuesto);
                // Searching budgets is disabled on read-only jobs.
                imgBuscarPresupuesto.Enabled = bEditable;



                if (_bModoEquiposInstalacion || _bModoEquiposCorrectivo)
                {
                    imgBuscarPresupuesto.Visibility = ViewStates.Gone;
                    imgBuscarPresupuesto.Touch += new EventHandler<View.TouchEventArgs>(Global.TouchIcon);
                }

                imgBuscarPresupuesto.Click += imgBuscarPresupuesto_Click;
                // These buttons are looked up without a cast and wired in every mode, with no
                // visibility or editability change made here.
                FindViewById(Resource.Id.btnPartesAsistencia).Click += btnPartesAsistencia_Click;
                FindViewById(Resource.Id.btnRegistroTiempos).Click += btnRegistroTiempos_Click;
                FindViewById(Resource.Id.btnNuevoPresupuesto).Click += btnNuevoPresupuesto_Click;
                FindViewById(Resource.Id.btnAnomalias).Click += btnAnomalias_Click;
                FindViewById(Resource.Id.btnObservacionCentro).Click += btnObservacionCentro_Click;
                FindViewById(Resource.Id.btnMaterialesGeneral).Click += BtnMaterialesGeneral_Click;
                FindViewById(Resource.Id.btnDescargarRevision).Click += btnDescargarRevision_Click;
                FindViewById(Resource.Id.btnEditarFecha).Click += btnEditarFecha_Click;
                FindViewById(Resource.Id.btnBuscarEquipo).Click += btnBuscarEquipo_Click;
                FindViewById(Resource.Id.btnAgregarEquiposCodigoBarras).Click += AgregarEquiposCodigoBarras_Click;
                FindViewById(Resource.Id.btnGastos).Click += btnGastos_Click;
                FindViewById(Resource.Id.btnDocumentos).Click += btnDocumentos_Click;
                FindViewById(Resource.Id.btnGenerarAlbaran).Click += btnGenerarAlbaran_Click;
                FindViewById(Resource.Id.btnConsultarPrecio).Click += ConsultarPrecio_Click;


                // These two flags copy the record's closed and pre-closed states into fields,
                // after every editability rule has been applied.
                if (oRevision.Cerrado == 1)
                {
                    cerrada = true;
                }

                if (oRevision.PreCerrado == 1)
                {
                    esta_precerrada = true;
                }

                // The action bar is configured after all icons are wired and the closed and
                // pre-closed flags are set.
                configureActionBar();

                if (bundle == null)
                {

                    // The shared photo flag on the adapter is reset on every fresh start.
                    DetalleRevisionListViewAdapter.bSacaFoto = false;
                    bool origen_no_cargado = false;

                    // Rotation is fixed while the load runs. The finally block at 649 releases it
                    // whether or not the load succeeds.
                    Global.FijarRotacion(this);

                    if (!_bModoEquiposInstalacion && !_bModoEquiposCorrectivo)
                    {
                        if (recargada == "0")
                        {
                            CrearProgressBar("Cargando revision...", "Cargando detalle de revision, por favor espere");
                        }
                        else
                        {
                           
                            // Before a reload shows its progress bar, any previous task is
                            // cancelled first.
                            CancelarTareaPrevia();
                            CrearProgressBar("Recargando revision...", "Cargando detalle de revision, por favor espere");
                        }

                    }
                    else
                    {
                        CrearProgressBar("Cargando datos...", "Cargando detalle de equipos, por favor espere");
                    }

                    // This local is not changed anywhere in the shown code after being set here.
                    // The thread reads it at 631.
                    bool bExisteZonaDescargada = false;

                    // The detail load runs on a separate thread so that OnCreate returns without
                    // waiting for it.
                    new System.Threading.Thread(new ThreadStart(delegate
                    {
                        try
                        {
                            lstDetalleRevision = FindViewById<ExpandableListView>(Resource.Id.lstDetalleRevision);
                            CargarDetallesRevision(recargada);
                            // oAdapter was set to null at 120 on this path, so these lines depend
                            // on CargarDetallesRevision assigning a new adapter.
                            oAdapter.Editable = bEditable;
                            oAdapter.IdObjFamilia = this.IdObjFamilia;

                            lstDetalleRevision = FindViewById<ExpandableListView>(Resource.Id.lstDetalleRevision);
                            lstDetalleRevision.SetAdapter(oAdapter);

                            lstDetalleRevision.ItemLongClick -= LstDetalleRevision_ItemLongClick;
                            lstDetalleRevision.ItemLongClick += LstDetalleRevision_ItemLongClick;

                            lstDetalleRevision.GroupExpand += delegate (object sender, ExpandableListView.GroupExpandEventArgs e)
                            {
                                try
                                {


                                    // Remove comes before Add because Dictionary.Add throws on a
                                    // key that is already present. The value stored for each
                                    // expanded position is 1.
                                    DetalleRevisionListViewAdapter.dicGruposExpandidos.Remove(e.GroupPosition);
                                    DetalleRevisionListViewAdapter.dicGruposExpandidos.Add(e.GroupPosition, 1);

                                }
                                catch (Exception)
                                {

                                }
                            };

                            // The first group is always expanded. Because the handler above is
                            // already attached, position 0 is also recorded as expanded.
                            lstDetalleRevision.ExpandGroup(0);


                            if (recargada == "1")
                            {
                                if (DetalleRevisionListViewAdapter.dicGruposExpandidos != null)
                                {
                                    // The keys are copied to a list first. ExpandGroup raises
                                    // GroupExpand, which removes and re-adds keys, and changing a
                                    // Dictionary while iterating its Keys throws
                                    // InvalidOperationException.
                                    List<int> listaCopiaExpandidos = new List<int>();

                                    foreach (int groupPosition in DetalleRevisionListViewAdapter.dicGruposExpandidos.Keys)
                                    {
                                        listaCopiaExpandidos.Add(groupPosition);
                                    }

                                    foreach (int groupPosition in listaCopiaExpandidos)
                                    {
                              
                                        lstDetalleRevision.ExpandGroup(groupPosition);

                                    }
                                }

                                // After restoring the groups, the list is refreshed and redrawn,
                                // and a completion message is shown, only on the reload path.
                                oAdapter.NotifyDataSetChanged();
                                lstDetalleRevision.RefreshDrawableState();
                                lstDetalleRevision.Invalidate();
                                Consola.MostrarMensaje("Proceso completado correctamente", "Telrator");

                            }

                            if (total_equipos_aux != 0)
                            {
                                if (bExisteZonaDescargada)
                                {
                                    if (oRevision.TotalEquipos != total_equipos_aux)
                                    {
                                        ImageView btnPendSincroniza = (ImageView)FindViewById(Resource.Id.imgEnviarRevision);
                                        // Tag is 2 only for the duration of this PerformClick and
                                        // is reset to null right after. A handler reading the tag
                                        // therefore sees 2 only for this programmatic click.
                                        btnPendSincroniza.Tag = 2; //filtrado específico
                                        btnPendSincroniza.PerformClick();
                                        btnPendSincroniza.Tag = null;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A load failure is only logged. The finally block still unlocks
                            // rotation and closes the progress bar, so the screen is never left
                            // behind a spinner.
                            Datos.Consola.WriteLine("Error al cargar detalle de la revision:" + ex.Message);
                        }
                        finally
                        {
                            Global.QuitarFijacionRotacion(this);
                            FinalizarProgressBar();
                        }

                    })).Start();
                }
                else
                {
                    // On a restore, any earlier task is cancelled and no progress bar or rotation
                    // lock is used.
                    CancelarTareaPrevia();

                    try
                    {
                        // The adapter is rebuilt from the zone lists, groups and revision already
                        // held in fields, together with the two mode flags.
                        oAdapter = new DetalleRevisionListViewAdapter(this, oListZonas, dictGroup, oRevision, oListZonasFinal, _bModoEquiposInstalacion, _bModoEquiposCorrectivo);

                        new System.Threading.Thread(new ThreadStart(delegate
                        {

                        })).Start();

                    }
                    catch (Exception ex)
                    {
                        Datos.Consola.WriteLine("Error al cargar detalle de la revision:" + ex.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                // Rotation is released here because the background thread's finally block may
                // never run if the failure happened before the thread started.
                Global.QuitarFijacionRotacion(this);
                Datos.Consola.WriteLine("Error al cargar detalle de la revision:" + ex.Message);

                // Failures during recovery are swallowed. An exception escaping an async void
                // method cannot be caught by any caller.
                try
                {
                    // An empty technician id is treated as a sign that the OS restarted the app
                    // and its shared state was lost, as the logged message says. With an id
                    // present, the exception is only registered.
                    if (string.IsNullOrEmpty(GestorArchivos.IdTecnico))
                    {
                        FinalizarProgressBar();
                        Datos.Consola.WriteLine("Se detecto un cierre forzado de la app desde el SO por el error: " + ex.Message);
                        Datos.Consola.WriteLine("El detalle del error es el siguiente: " + ex.ToString());
                        Datos.Log.RegisterException(ex);

                        // This await in the catch block is why OnCreate is declared async. If the
                        // repository reloads, the adapter is cleared and only this activity
                        // closes.
                        if (await Global.RecargarRepositorioGeneral())
                        {
                            if (oAdapter != null)
                            {
                                oAdapter.Clear();
                            }


                            Finish();
                        }
                        else
                        {

                            try
                            {
                                // If the repository cannot be reloaded, a full blocking collection
                                // is forced before the app shuts down.
                                System.GC.Collect(System.GC.MaxGeneration, GCCollectionMode.Forced);
                                System.GC.GetTotalMemory(true);
                            }
                            catch (Exception)
                            {

                            }

                            // FinishAffinity closes this activity and the ones below it in the
                            // task, and KillProcess then ends the app's own process.
                            ActivityCompat.FinishAffinity(this);
                            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());

                        }

                    }
                    else
                    {
                        Datos.Log.RegisterException(ex);
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>Photos go to a "Telrator" folder under the public Pictures directory, made when missing.</summary>
        private void CreateDirectoryForPictures()
        {
            _dir = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "Telrator");
            // Mkdirs also creates any missing parent folders.
            if (!_dir.Exists())
                _dir.Mkdirs();
        }

        /// <summary>
        /// The device is asked for activities that handle the image-capture intent with
        /// MatchDefaultOnly. The method returns true only when the result is non-null and has at
        /// least one entry.
        /// </summary>
        private bool IsThereAnAppToTakePictures()
        {
            IList<Android.Content.PM.ResolveInfo> availableActivities = PackageManager.QueryIntentActivities(new Intent(Android.Provider.MediaStore.ActionImageCapture), Android.Content.PM.PackageInfoFlags.MatchDefaultOnly);
            return availableActivities != null && availableActivities.Count > 0;
        }

        /// <summary>A tap on the zone / set filter opens its context menu ("Filtrar por").</summary>
        void imgFiltrarConjunto_Click(object sender, EventArgs e)
        {
            // This works only because OnCreate registered the icon with RegisterForContextMenu.
            OpenContextMenu(imgFiltrarConjunto);
        }

        // Handlers OnCreate hooks to its icons: no action is defined for a tap on these icons (the finish and
        // send icons do their work on a long press).
        void imgSincronizarRevision_Click(object sender, EventArgs e) { }
        /// <summary>
        /// Attached only in corrective mode, and only when the icon has no click listener yet.
        /// </summary>
        void BtnCambiarEstadoCorrectivo_Click(object sender, EventArgs e) { }
        /// <summary>
        /// Attached only when the spreadsheet icon has no click listener yet, like
        /// btnExcelDel_LinClick below.
        /// </summary>
        void BtnExcel_Click(object sender, EventArgs e) { }
        void btnExcelDel_LinClick(object sender, EventArgs e) { }
        void btnMostrarPublicidad_Click(object sender, EventArgs e) { }
        void imgFinalizarRevision_Click(object sender, EventArgs e) { }
        void imgFotos_Click(object sender, EventArgs e) { }
        void ImgAcoptarFirma_Click(object sender, EventArgs e) { }
        void ImgLimpiarFirma_Click(object sender, EventArgs e) { }
        void btnPlanificarRevision_Click(object sender, EventArgs e) { }
        void btnConfigurarOpciones_Click(object sender, EventArgs e) { }
        void btnMoverZona_Click(object sender, EventArgs e) { }
        void btnAccionExtra1_Click(object sender, EventArgs e) { }
        void btnAccionExtra2_Click(object sender, EventArgs e) { }
        void btnAccionExtra3_Click(object sender, EventArgs e) { }
        void imgExportar_Click(object sender, EventArgs e) { }
        void imgBuscarPresupuesto_Click(object sender, EventArgs e) { }
    }
}
