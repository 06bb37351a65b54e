// The ids and layouts the corrective-action screens use that Resource.designer.cs lacks (numbers from the highest + 1000 up).
namespace aaaaaaaaaaaaaa
{
    public partial class Resource
    {
        public partial class Id
        {
            /// <summary>
            /// Each constant joins the generated Id class through the partial declaration, so
            /// reusing a name already declared there does not compile. Each value must also differ
            /// from every other view id so that lookups find the intended view.
            /// </summary>
            public const int ProgressBar_buscar_articulostock = 2131363992;
            public const int btn_dialog_acc_tec_search_mat = 2131363993;
            public const int btn_dialog_acc_tec_search_stock = 2131363994;
            public const int btn_inflater_accion_correctiva_materiales_agregar_material = 2131363995;
            public const int btn_materiales = 2131363996;
            public const int btnsignIn1 = 2131363997;
            public const int dia_mat_pr_observaciones = 2131363998;
            public const int dial_act_tec_cancel = 2131363999;
            public const int dial_act_tec_save = 2131364000;
            public const int dialg_cantidad = 2131364001;
            public const int fichasCorrectivoEquiposListadoEquiposPdValor = 2131364002;
            public const int fichasCorrectivoEquiposListadoFamiliaValor = 2131364003;
            public const int fichasCorrectivoEquiposListadoItemSubtitular = 2131364004;
            public const int fichasCorrectivoEquiposListadoItemTitular = 2131364005;
            public const int lay_add_acc_tec_linear_lote = 2131364006;
            public const int lay_add_acc_tec_linear_reserva = 2131364007;
            public const int lay_dialog_mat_can_impl = 2131364008;
            public const int lay_dialog_mat_impl = 2131364009;
            public const int sp_buscar_articulostock = 2131364010;
            public const int sp_material = 2131364011;
            public const int txtDe = 2131364012;
            public const int txt_cp_search = 2131364013;
            public const int txt_customer_lot = 2131364014;
            public const int txt_customer_reserve = 2131364015;
            public const int txt_prevision_visible = 2131364016;
            public const int txtdialg_buscar_articulostock = 2131364017;
            /// <summary>
            /// btnSeis and the ids after it start a separate block of values, well apart from the
            /// run above, so either block can grow without the two colliding.
            /// </summary>
            public const int btnSeis = 2131373001;
            /// <summary>The check of a row of the table lists (GeneralListViewAdapter with multiple selection).</summary>
            public const int chkListado = 2131373002;
            /// <summary>A new order's planned start and end dates on the data page (each holds its txtvalor).</summary>
            public const int cmbFechaPrevista = 2131373003;
            public const int cmbFechaPrevistaFin = 2131373004;
        }

        public partial class Layout
        {
            /// <summary>
            /// Layout ids follow the same rule as view ids. A name must not repeat one in the
            /// generated Layout class, and each value must be unique, because SetContentView and
            /// Inflate select the layout by this number alone.
            /// </summary>
            public const int buscar_articulostock = 2131559715;
            public const int dialog_acciontecnica_materiales = 2131559716;
            public const int nuevo_material = 2131559717;
            /// <summary>
            /// MainTabsCorrectivos sits in its own value block, apart from the three layouts above
            /// it.
            /// </summary>
            public const int MainTabsCorrectivos = 2131565600;
        }
    }
}
