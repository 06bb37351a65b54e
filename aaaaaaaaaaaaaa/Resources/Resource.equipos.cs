// The resources the equipment screens use that Resource.designer.cs lacks (raw ids the
// code writes keep their numbers; new ones count from the highest + 4000 up).
namespace aaaaaaaaaaaaaa
{
    public partial class Resource
    {
        public partial class Id
        {
            /// <summary>The equipment list of RevisionEquipos (FindViewById(2131231385)).</summary>
            public const int lstEquipos = 2131231385;
            /// <summary>The list of ListadoGeneral and of the forms' embedded lists (FindViewById(2131231386)).</summary>
            public const int lstListado = 2131231386;
            /// <summary>The fixed header row of those lists (CreateFixedHeader(..., 2131231463)).</summary>
            public const int llCabeceraListado = 2131231463;
            /// <summary>The yes and no buttons and the question of the yes/no dialog (#2131427517).</summary>
            public const int btnConfirmacionSi = 2131230844;
            public const int btnConfirmacionNo = 2131230852;
            public const int txtConfirmacionPregunta = 2131231318;
            /// <summary>The accept and cancel buttons of the search dialogs and of the type picker
            /// (#2131427535, #2131427531, #2131427511).</summary>
            public const int btnAceptarBusqueda = 2131230845;
            public const int btnCancelarBusqueda = 2131230853;
            /// <summary>The value typed to search an equipment by (#2131427531).</summary>
            public const int txtValorBusqueda = 2131231356;
            /// <summary>Search by barcode / by a typed value (#2131427535).</summary>
            public const int rbBusquedaCodigoBarras = 2131231566;
            public const int rbBusquedaTexto = 2131231573;
            /// <summary>The save button of the equipment forms (AgregarEquipo, AgregarEquipoInstalacion, MantenimientoEquipo).</summary>
            public const int btnGuardarEquipo = 2131372000;
            public const int btnCancelarEquipo = 2131372001;
        }

        public partial class Layout
        {
            /// <summary>The layout of ListadoGeneral (the "Layout" extra a forecast's consumptions are opened with).</summary>
            public const int ListadoGeneral = 2131427466;
            /// <summary>The add/edit material dialog of ListadoGeneral.</summary>
            public const int AgregarMaterialRevision = 2131562715;
            /// <summary>The raw layouts of RevisionEquipos.Controles: the search type, the searched value, the
            /// equipment type picker of "apply a value", the yes/no question, and the picker's rows.</summary>
            public const int dialogo_tipo_busqueda_equipo = 2131427535;
            public const int dialogo_valor_busqueda_equipo = 2131427531;
            public const int dialogo_tipo_equipamiento_sistema = 2131427511;
            public const int dialogo_confirmacion_si_no = 2131427517;
            public const int spinner_item_tipo_equipamiento = 2131427379;
            public const int spinner_desplegable_tipo_equipamiento = 2131427382;
            /// <summary>The form of the equipment screens: the type's attributes with their values.</summary>
            public const int formulario_equipo = 2131565400;
        }
    }
}
