// The resources the notice screens (MainTabsAvisos, FichasAvisos) use that Resource.designer.cs lacks
// (numbers clear of the other Resource files').
namespace aaaaaaaaaaaaaa
{
    public partial class Resource
    {
        public partial class Id
        {
            /// <summary>
            /// The Id values run on from this one in steps of one, so a new control id takes the
            /// next free value after the last one in this block.
            /// </summary>
            public const int btnCinco = 2131375000;
            public const int txtEstadoAviso = 2131375001;
            public const int btnCerrarAviso = 2131375002;
            public const int lstAviso = 2131375003;
            public const int btnAgregarAviso = 2131375004;
            public const int txtDescripcionAviso = 2131375005;
            public const int btnGuardarAviso = 2131375006;
            public const int btnEliminarAviso = 2131375007;
            public const int btnCancelarAviso = 2131375008;
            public const int cmbEstadoAviso = 2131375009;
            public const int firmaClienteAviso = 2131375010;
            public const int btnAceptarCierreAviso = 2131375011;
            public const int btnCancelarCierreAviso = 2131375012;
            public const int btnResponderAvisos = 2131375013;
        }

        public partial class Layout
        {
            /// <summary>
            /// Layout ids form their own separate run, starting here.
            /// </summary>
            public const int DialogAvisoActividad = 2131566000;
            public const int DialogCierreAviso = 2131566001;
        }

        public partial class String
        {
            /// <summary>
            /// The notice tab titles use consecutive string ids in tab order: data, activities,
            /// messages, documents, preview.
            /// </summary>
            public const int aviso_tab_datos = 2131826500;
            public const int aviso_tab_actividades = 2131826501;
            public const int aviso_tab_mensajes = 2131826502;
            public const int aviso_tab_documentos = 2131826503;
            public const int aviso_tab_vista_previa = 2131826504;
        }
    }
}
