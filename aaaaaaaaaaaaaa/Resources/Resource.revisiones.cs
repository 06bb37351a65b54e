// The resources the revision screens use that Resource.designer.cs lacks (numbers from the highest + 3000 up).
namespace aaaaaaaaaaaaaa
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int btnFinalizarPrecerrada = 2131365991;
            /// <summary>The list of DetalleRevisionEquipo, made in code.</summary>
            public const int lstDetalleRevisionEquipo = 2131365992;
            /// <summary>The icons of detalle_revision.xml for the revision's functions, each named after its handler.</summary>
            public const int btnNuevoPresupuesto = 2131371000;
            public const int btnAnomalias = 2131371001;
            public const int btnObservacionCentro = 2131371002;
            public const int btnMaterialesGeneral = 2131371003;
            public const int btnDescargarRevision = 2131371004;
            public const int btnEditarFecha = 2131371005;
            public const int btnBuscarEquipo = 2131371006;
            public const int btnAgregarEquiposCodigoBarras = 2131371007;
            public const int btnGastos = 2131371008;
            public const int btnDocumentos = 2131371009;
            public const int btnGenerarAlbaran = 2131371010;
            public const int btnConsultarPrecio = 2131371011;
            /// <summary>The zones ListadoAplicaciones offers (a list made in code).</summary>
            public const int lstAplicaciones = 2131371012;
            /// <summary>The centre's notes in the dialog Global.EditarObservacionCentro makes in code.</summary>
            public const int txtObservacionCentro = 2131371013;
            /// <summary>The signing dialog of a revision's close (dialogTextoFirmar): its text, the signatures shown
            /// (the numbers DetalleRevision's signature handlers use) and its buttons; the pad of the signature dialog.</summary>
            public const int txtTextoFirmar = 2131371014;
            public const int imgFirmaClienteRevision = 2131231101;
            public const int imgFirmaTecnicoRevision = 2131231102;
            public const int btnEnviarFirmas = 2131371015;
            public const int btnCancelarFirmas = 2131371016;
            public const int padFirmaRevision = 2131371017;
            /// <summary>The add icon of GastosActividad.</summary>
            public const int imgAgregarGasto = 2131371018;
            /// <summary>The add icon of the ListadoGeneral screens.</summary>
            public const int imgAgregarItem = 2131371019;
            /// <summary>The forecast a consumptions listing belongs to (the numbers ConfiguracionListado.GuardarPrevision reads): its
            /// product, planned and remaining units, and its save icon and frame.</summary>
            public const int spProductoPrevision = 2131230903;
            public const int txtCantidadPrevista = 2131231865;
            public const int txtUnidadesRestantes = 2131231904;
            public const int imgGuardarPrevision = 2131371020;
            public const int llPrevision = 2131371021;
        }

        public partial class Layout
        {
            /// <summary>The same layout as DialogoCambioContrase (the name as the code writes it).</summary>
            public const int DialogoCambioContraseña = DialogoCambioContrase;
            /// <summary>The signing dialog of a revision's close (dialogTextoFirmar).</summary>
            public const int dialog_texto_firmar = 2131565200;
            /// <summary>The signature dialog DetalleRevision's signature handlers open (SetContentView(2131427524)).</summary>
            public const int firma_revision = 2131427524;
            /// <summary>The expenses of a job (GastosActividad).</summary>
            public const int GastosActividad = 2131565201;
        }

        public partial class String
        {
            public const int Revisión_completada_correctamente = 2131823579;
        }
    }
}
