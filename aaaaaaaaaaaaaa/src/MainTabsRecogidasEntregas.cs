using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Entidades;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// Tab screen of a pickup (tipoTrabajo 1) or delivery (2): the caller sends its id
    /// (intIDContenido, 0 for a new one), its code label and the layouts of the four tabs, which are
    /// the data page, the centre's equipment, the own equipment and the closing page of one
    /// FichasRecogidaEntrega form. intIdLayoutPorDefecto opens on that tab, and LeerEquipo then
    /// starts reading an equipment code. The equipment chosen in the picker (requests 2001 to
    /// 2004) and the one whose code the scanner read (request 0) are added to the job here.
    /// </summary>
    [Activity(Label = "Recogidas y entregas")]
    public class MainTabsRecogidasEntregas : Activity
    {
        public static int intCurrentLayout;
        public static Button CurrentButton;

        /// <summary>1 once the closing was sent, 2 once the general page was sent to the server.</summary>
        public int intEstadoGuardado;

        /// <summary>The names of the equipment listed by FormarArraysComun.</summary>
        public List<string> oListArrayName = new List<string>();

        private readonly Dictionary<string, FichasRecogidaEntrega> oDicFichas = new Dictionary<string, FichasRecogidaEntrega>();
        private readonly Dictionary<Button, int> oLayoutBoton = new Dictionary<Button, int>();
        private readonly Dictionary<int, View> oVistas = new Dictionary<int, View>();
        private Button btnUno, btnDos, btnTres, btnCuatro;
        private RelativeLayout panel_contenedor;
        private int intIDContenido;
        private bool bLeerEquipo;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.recogida_entrega_activity);
            Consola.SetContext(this);

            intIDContenido = Intent.GetIntExtra("intIDContenido", 0);
            FichasRecogidaEntrega.tipoTrabajo = Intent.GetIntExtra("tipoTrabajo", FichasRecogidaEntrega.tipoTrabajo);
            bLeerEquipo = Intent.GetBooleanExtra("LeerEquipo", false);

            btnUno = (Button)FindViewById(Resource.Id.btnUno);
            btnDos = (Button)FindViewById(Resource.Id.btnDos);
            btnTres = (Button)FindViewById(Resource.Id.btnTres);
            btnCuatro = (Button)FindViewById(Resource.Id.btnCuatro);
            panel_contenedor = (RelativeLayout)FindViewById(Resource.Id.panel_contenedor);
            ((TextView)FindViewById(Resource.Id.lblIntervencionCabCodigoTitulo)).Text = Intent.GetStringExtra("strLblCodigoContenido");

            oLayoutBoton[btnUno] = Intent.GetIntExtra("intIdLayoutBotonUno", 0);
            oLayoutBoton[btnDos] = Intent.GetIntExtra("intIdLayoutBotonDos", 0);
            oLayoutBoton[btnTres] = Intent.GetIntExtra("intIdLayoutBotonTres", 0);
            oLayoutBoton[btnCuatro] = Intent.GetIntExtra("intIdLayoutBotonCuatro", 0);
            foreach (var oBoton in oLayoutBoton.Keys)
                oBoton.Click += (a, b) => CargarVistaContenido((Button)a);

            ((Button)FindViewById(Resource.Id.btnCerrarMainTab)).Click += (a, b) => Finish();

            if (CurrentButton == null)
            {
                FichasRecogidaEntrega.Limpiar();
                int intLayoutPorDefecto = Intent.GetIntExtra("intIdLayoutPorDefecto", 0);
                CargarVistaContenido(oLayoutBoton.Keys.FirstOrDefault(b => oLayoutBoton[b] == intLayoutPorDefecto) ?? btnUno);
            }
        }

        /// <summary>Tells the list the card was opened from (request 1000) how it leaves: "nuevo" for a
        /// job opened new, and intEstadoGuardado.</summary>
        public override void Finish()
        {
            SetResult(Result.Ok, new Intent().PutExtra("nuevo", Intent.GetIntExtra("intIDContenido", 0) == 0).PutExtra("intEstadoGuardado", intEstadoGuardado));
            base.Finish();
        }

        /// <summary>The form of the job: one per job, made on its first tab and kept for the others. The
        /// header save icon saves the page of the tab in front (intCurrentLayout).</summary>
        private FichasRecogidaEntrega Ficha(View pView)
        {
            FichasRecogidaEntrega oFicha;
            if (!oDicFichas.TryGetValue(intIDContenido.ToString(), out oFicha))
            {
                oFicha = new FichasRecogidaEntrega(pView, this, Resource.Layout.recogida_entrega_activity, intIDContenido, false);
                oDicFichas.Add(intIDContenido.ToString(), oFicha);
            }
            FichasRecogidaEntrega.oView = pView;
            return oFicha;
        }

        /// <summary>
        /// Replaces the panel with the page of the chosen tab and loads that page of the form. Each
        /// page is inflated once and kept, as the form expects (the equipment list stays bound to its
        /// adapter, the signature pads keep their strokes).
        /// </summary>
        public void CargarVistaContenido(Button pBoton)
        {
            try
            {
                int intLayout = oLayoutBoton[pBoton];
                if (!oVistas.TryGetValue(intLayout, out View oNewView))
                    oVistas[intLayout] = oNewView = LayoutInflater.Inflate(intLayout, null);
                panel_contenedor.RemoveAllViews();
                panel_contenedor.AddView(oNewView);
                foreach (var oBoton in oLayoutBoton.Keys)
                    oBoton.Activated = oBoton == pBoton;
                CurrentButton = pBoton;
                intCurrentLayout = intLayout;

                FichasRecogidaEntrega oFicha = Ficha(oNewView);
                if (pBoton == btnUno)
                    oFicha.CargarFichaDatosRecogidaEntrega(null);
                else if (pBoton == btnDos)
                    oFicha.CargarFichaEquipos(null, bLeerEquipo);
                else if (pBoton == btnTres)
                    oFicha.CargarFichaEquiposPropios(null);
                else
                    oFicha.CargarFichaCierreRecogidaEntrega(null);
                bLeerEquipo = false;
            }
            catch (Exception ex)
            {
                Consola.MostrarError(ex.Message, ex.TargetSite.Name.ToString(), "");
            }
        }

        /// <summary>A new job got its id on its first save: its form is kept under that id.</summary>
        public void UpdateID(int pID)
        {
            if (oDicFichas.TryGetValue(intIDContenido.ToString(), out var oFicha))
            {
                oDicFichas.Remove(intIDContenido.ToString());
                oDicFichas[pID.ToString()] = oFicha;
            }
            intIDContenido = pID;
        }

        private DataRow FichaActual()
        {
            return FichasRecogidaEntrega.tipoTrabajo == 1 ? new RecogidaNE().GetRecogida(intIDContenido) : new EntregaNE().GetEntrega(intIDContenido);
        }

        private void AgregarEquipo(int pIdEquipo, bool pPropio)
        {
            if (FichasRecogidaEntrega.tipoTrabajo == 1)
                new RecogidaNE().AgregarEquipamiento(intIDContenido, pIdEquipo, pPropio);
            else
                new EntregaNE().AgregarEquipamiento(intIDContenido, pIdEquipo, pPropio);
        }

        /// <summary>
        /// Adds the equipment whose value of one of the given attributes is the read code (first
        /// attribute that finds it), and shows its page again. False when none has it. From the own
        /// equipment page (busqueda_equipo_propio) it is looked for where the own picker looks, the
        /// replacement inventories (every centre when there are none), and added as own equipment;
        /// otherwise in the job's centre.
        /// </summary>
        public bool AgregarEquipoLector(string pCodigo, List<ConfTipoEq> pListaAtributos)
        {
            DataRow drFicha = FichaActual();
            if (drFicha == null || pListaAtributos == null) return false;
            EquipamientoNE oEquipamientoNE = new EquipamientoNE();
            bool bPropio = FichasRecogidaEntrega.busqueda_equipo_propio;
            List<int> oIdsCentros = new List<int> { drFicha.Field<int>("IdObjCentro") };
            if (bPropio)
            {
                CentroNE oCentroNE = new CentroNE();
                List<Centro> oInventarios = oCentroNE.GetInventariosSustitucion();
                oIdsCentros = (oInventarios.Count > 0 ? oInventarios : oCentroNE.GetAll()).Select(c => c.IdObjeto).ToList();
            }
            foreach (ConfTipoEq oAtributo in pListaAtributos)
            {
                foreach (int idCentro in oIdsCentros)
                {
                    int idEquipo = oEquipamientoNE.BuscarEquipoGeneral(pCodigo, oAtributo.NombreAtributo, idCentro, drFicha.Field<int>("IdObjTipoEquipamiento"));
                    if (idEquipo != 0)
                    {
                        AgregarEquipo(idEquipo, bPropio);
                        Global.GuardarCambiosLocalesGeneralDirecto(false);
                        CargarVistaContenido(bPropio ? btnTres : btnDos);
                        return true;
                    }
                }
            }
            MostrarMensaje("No se ha encontrado el equipo " + pCodigo);
            return false;
        }

        public void MostrarMensaje(string pMensaje)
        {
            RunOnUiThread(() => Toast.MakeText(this, pMensaje, ToastLength.Long).Show());
        }

        /// <summary>The names ("id - description") of the job's own equipment, for the search of the own equipment page.</summary>
        public void FormarArraysComun()
        {
            List<DataRow> oEquipos = FichasRecogidaEntrega.tipoTrabajo == 1 ? new RecogidaNE().GetEquipamientosPropios(intIDContenido) : new EntregaNE().GetEquipamientosPropios(intIDContenido);
            oListArrayName = oEquipos.Select(e => e["IdObjeto"] + " - " + e["descripcion"]).ToList();
        }

        /// <summary>
        /// The equipment picked for the job (requests 2001 to 2004: the centre's or own equipment
        /// of a pickup, then of a delivery) comes back as IdsSeleccionados; it is added and the
        /// page shown again.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // The code the scanner read (request 0) is looked up in the attribute chosen for the search.
            if (requestCode == 0)
            {
                if (resultCode == Result.Ok && data != null && FichasRecogidaEntrega.oCampoBusqueda != null)
                    AgregarEquipoLector(data.GetStringExtra("SCAN_RESULT"), new List<ConfTipoEq> { FichasRecogidaEntrega.oCampoBusqueda });
                return;
            }
            if (resultCode != Result.Ok || data == null || requestCode < 2001 || requestCode > 2004)
                return;
            bool bPropio = requestCode == 2002 || requestCode == 2004;
            foreach (int idEquipo in data.GetIntArrayExtra("IdsSeleccionados") ?? new int[0])
                AgregarEquipo(idEquipo, bPropio);
            Global.GuardarCambiosLocalesGeneralDirecto(false);
            CargarVistaContenido(bPropio ? btnTres : btnDos);
        }
    }
}
