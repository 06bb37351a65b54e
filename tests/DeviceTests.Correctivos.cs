using System;
using System.Linq;
using Xunit;
using static Tests.DeviceTests;

namespace Tests
{
    /// <summary>
    /// The corrective action AC26-00001 and the correctives list through the device, from Login: the
    /// data page, equipment, times (one recorded and synced), images and closing tabs, a new corrective,
    /// and what the server gets.
    /// </summary>
    public class DeviceTestsCorrectivos
    {
        /// <summary>Login, then the corrective of the day's jobs (the activity question answered no).</summary>
        static readonly string[] AbrirCorrectivo = Con(Entrar, "tap list 2 entrar", "tap btnCancelarFechas");

        /// <summary>Back to the job list, whose refresh sends the device's changes.</summary>
        static readonly string[] CerrarYSincronizar = { "tap btnCerrarMainTab", "tap imgActualizarTodoIcono", "wait 3" };

        [Fact]
        public void ElTecnicoGuardaLosDatosDelCorrectivo_ElServidorLosTiene()
        {
            string carpeta = NuevaCarpeta();
            string pantalla = UsarEn(carpeta, Con(AbrirCorrectivo, "type txtNotas Llevar manometro", "type txtTelefono 600111222",
                "type txtReferenciaExterna PED-77", "tap btnConfiguracionCorrectivos", "wait 2"));
            Assert.Contains("toast: Los datos se han guardado correctamente", Tras(pantalla, "wait 2"));
            string fila = Fila(Servidor(carpeta), "AccionCorrectiva", "<codigo>AC26-00001</codigo>");
            Assert.Contains("<descripcion>Extintor descargado en planta baja</descripcion>", fila);
            Assert.Contains("<notas>Llevar manometro</notas>", fila);
            Assert.Contains("<TelefonoContacto>600111222</TelefonoContacto>", fila);
            Assert.Contains("<referenciaExterna>PED-77</referenciaExterna>", fila);
            Assert.Contains("<IdObjCentro>1</IdObjCentro>", fila);
            Assert.Contains("<idObjTipoEquipamiento>1</idObjTipoEquipamiento>", fila);
        }

        [Fact]
        public void SinDescripcionElCorrectivoNoSeGuarda()
        {
            string carpeta = NuevaCarpeta();
            string pantalla = UsarEn(carpeta, Con(AbrirCorrectivo, "type txtDescripcionProblema", "type txtNotas Llevar manometro",
                "tap btnConfiguracionCorrectivos", "wait 2"));
            string guardar = Tras(pantalla, "tap btnConfiguracionCorrectivos");
            Assert.Contains("toast: Introduzca la descripción del problema", guardar);
            Assert.DoesNotContain("guardado correctamente", guardar);
            Assert.DoesNotContain("Llevar manometro", Fila(Servidor(carpeta), "AccionCorrectiva", "<codigo>AC26-00001</codigo>"));
        }

        [Fact]
        public void ElTecnicoVinculaYDesvinculaEquiposYVeSuHistorial()
        {
            string pantalla = Usar(Con(Con(AbrirCorrectivo, "tap btnUno", "tap btSeleccionarEquipo", "tap lstListado 0 chkListado", "tap btnAceptar"),
                Con(CerrarYSincronizar, "tap list 2 entrar", "tap btnUno", "tap lstListado 0", "tap btHojaVida", "tap btnAceptarFiltro", "back", "tap btnCancelarFiltro",
                "tap lstListado 1", "tap btDesseleccionarEquipo", "tap bt_dialogFDPibe_aceptar", "tap lstListado 0", "tap btDesseleccionarEquipo", "tap bt_dialogFDPibe_aceptar")));
            Assert.Contains("[0] Solucionado | Vinculado | EXT-0001 | Extintor polvo ABC 6 kg", Paso(pantalla, "tap btnUno"));
            Assert.Contains("[0] EXT-0031 | Extintor CO2 2 kg", Tras(pantalla, "tap btSeleccionarEquipo"));
            string vinculados = Tras(pantalla, "tap btnUno");
            Assert.Contains("lstListado               ListView, 2 rows", vinculados);
            Assert.Contains("EXT-0031 | Extintor CO2 2 kg", vinculados);
            Assert.Contains("== DocumentActivity", Tras(pantalla, "tap btnAceptarFiltro"));
            Assert.Contains("lstListado               ListView, 1 rows", Paso(pantalla, "tap lstListado 0"));
            // The last one: the confirmation closes and the list empties.
            string ninguno = Tras(pantalla, "tap bt_dialogFDPibe_aceptar");
            Assert.Contains("lstListado               ListView, 0 rows", ninguno);
            Assert.DoesNotContain("-- dialog", ninguno);
        }

        [Fact]
        public void UnCorrectivoSinCorrectivoVinculadoListaSusEquipos()
        {
            // The server sends AC26-00001 with no linked order (the field is left out, as its schema allows).
            string carpeta = CarpetaConServidor(datos => datos.Replace("<IdObjAccionCorrectiva_Vinculada>0</IdObjAccionCorrectiva_Vinculada><IdObjSerie>1</IdObjSerie><Numero>1</Numero>",
                "<IdObjSerie>1</IdObjSerie><Numero>1</Numero>"));
            string pantalla = UsarEn(carpeta, Con(AbrirCorrectivo, "tap btnUno", "wait 1"));
            Assert.Contains("[0] Solucionado | Vinculado | EXT-0001 | Extintor polvo ABC 6 kg", Tras(pantalla, "wait 1"));
        }

        [Fact]
        public void SiLosDatosDelCorrectivoNoCarganSeMuestranConSuError_YVuelvenACargarseAlVolverASuPestana()
        {
            // The server sends AC26-00001 with no urgency (the field is left out, as its schema allows).
            string carpeta = CarpetaConServidor(datos => datos.Replace("<IdObjUrgencia>1</IdObjUrgencia>", ""));
            string pantalla = UsarEn(carpeta, Con(AbrirCorrectivo, "tap Ok", "tap btnTres", "tap btnDos"));
            Assert.Contains("txtDescripcionProblema", Paso(pantalla, "tap Ok"));
            string datos = Paso(pantalla, "tap btnDos");
            Assert.Contains("toast: Telrator: Cargando datos, por favor espere", datos);
            Assert.DoesNotContain("pgrCargando", datos);
        }

        [Fact]
        public void ElTecnicoDaDeBajaUnEquipoConSuMotivo_ElServidorLoTiene()
        {
            string carpeta = NuevaCarpeta();
            string pantalla = UsarEn(carpeta, Con(Con(AbrirCorrectivo, "tap btnUno", "hold lstListado 0", "back", "tap lstListado 0", "tap btBajaEquipo", "tap bt_dialogFDPibe_aceptar",
                "type txtTextoDialogo Extintor caducado", "tap btnAceptar", "tap lstListado 0", "tap btBajaEquipo", "hold lstListado 0"), CerrarYSincronizar));
            Assert.StartsWith("> hold lstListado 0\n== AgregarEquipoInstalacion \"Editar Equipo - Extintor\"", pantalla.Substring(pantalla.IndexOf("> hold lstListado 0\n", StringComparison.Ordinal)));
            Assert.Contains("[0] Solucionado | Baja | EXT-0001", Tras(pantalla, "tap btnAceptar"));
            Assert.Contains("toast: Telrator: El equipo seleccionado ya se encuentra dado de baja", Paso(pantalla, "tap btBajaEquipo"));
            // Decommissioned, the long press is refused as btModificarEquipo is.
            string baja = Paso(pantalla, "hold lstListado 0");
            Assert.Contains("toast: No se puede modificar el equipo porque fue dado de baja en el inventario", baja);
            Assert.DoesNotContain("== AgregarEquipoInstalacion", baja);
            string servidor = Servidor(carpeta);
            Assert.Contains("<motivo_baja>Extintor caducado</motivo_baja>", servidor);
            Assert.Contains("<activo>0</activo>", Fila(servidor, "Equipamiento", "<codigo>EXT-0001</codigo>"));
        }

        [Fact]
        public void ElTecnicoDaDeAltaUnEquipoYModificaOtro_ElServidorLosTiene()
        {
            string carpeta = NuevaCarpeta();
            string pantalla = UsarEn(carpeta, Con(Con(AbrirCorrectivo, "tap btnUno", "tap btAltaEquipo", "tap lstListado 0", "type pdicedit_edtxtvalor EXT-0009",
                "tap pdiacedit_btnok", "tap btnGuardarEquipo", "wait 1", "tap lstListado 0", "tap btModificarEquipo", "tap lstListado 2",
                "type pdicedit_edtxtvalor PS-9999", "tap pdiacedit_btnok", "tap btnGuardarEquipo", "wait 1"), CerrarYSincronizar));
            Assert.Contains("== AgregarEquipoInstalacion \"Agregar Equipo - Extintor\"", Tras(pantalla, "tap btAltaEquipo"));
            Assert.Contains("[2] Nº de serie | PS-2231", Tras(pantalla, "tap btModificarEquipo"));
            string servidor = Servidor(carpeta);
            var nuevo = Filas(carpeta, "Equipamiento").Single(f => Campo(f, "codigo") == "EXT-0009");
            Assert.Equal("1", Campo(nuevo, "IdObjZona_Centro"));
            Assert.Contains("<IdObjEquipamiento>" + Campo(nuevo, "IdObjeto") + "</IdObjEquipamiento>", Fila(servidor, "AccionCorrectivaEquipamiento", "<operacion>Alta</operacion>"));
            Assert.Contains("<codigo>EXT-0001</codigo>", Fila(servidor, "Equipamiento", "<numeroserie>PS-9999</numeroserie>"));
        }

        /// <summary>The materials tab: a new forecast of the manometer (2, found by the search) and one used.</summary>
        static readonly string[] UnMaterial = { "tap btnTres", "tap btn_inflater_accion_correctiva_materiales_agregar_material", "tap btnGuardarPrevision", "tap imgCambiarProducto", "type txtdialg_buscar_articulostock Mano",
            "pick txtdialg_buscar_articulostock 0", "type txtUnidades 2", "tap btnGuardarPrevision",
            "tap imgAgregarMaterial", "type dialg_cantidad 1", "type dia_mat_pr_observaciones Cambio de manometro", "tap dial_act_tec_save" };

        [Fact]
        public void ElTecnicoPreveYAnotaUnMaterial_TrasReiniciarAnotaOtroYLoQuita_ElServidorTieneSoloElPrimero()
        {
            string carpeta = NuevaCarpeta();
            string pantalla = UsarEn(carpeta, Con(AbrirCorrectivo, Con(UnMaterial, CerrarYSincronizar)));
            Assert.Contains("toast: Seleccione un material para poder guardar la prevision del mismo", Tras(pantalla, "tap btn_inflater_accion_correctiva_materiales_agregar_material"));
            Assert.Contains("[0] ART-001", Tras(pantalla, "type txtdialg_buscar_articulostock Mano"));
            Assert.Contains("toast: Datos guardados correctamente", Tras(pantalla, "type txtUnidades 2"));
            Assert.Contains("[0] ART-001 Manometro para extintor | Cambio de manometro | 1", Tras(pantalla, "tap dial_act_tec_save"));
            string servidor = Servidor(carpeta);
            string material = Fila(servidor, "AccionCorrectivaMaterial", "<Observaciones>Cambio de manometro</Observaciones>");
            Assert.Contains("<IdObjProducto>ART-001</IdObjProducto>", material);
            Assert.Contains("<Cantidad>1</Cantidad>", material);
            Assert.Contains("<cantidad>2</cantidad>", Fila(servidor, "MaterialPrevisionEntidad", "<idObjAccionCorrectiva>1</idObjAccionCorrectiva>"));

            // The app again: the tab lists the order's forecasts (the planned revision's, whose listing has the same
            // entity id 1, first); the forecast's page shows its line and takes another, which is removed before
            // the sync and never reaches the server.
            string otra = UsarEn(carpeta, Con(Con(AbrirCorrectivo, "tap btnTres", "tap listMateriales 1 btnEditarFila",
                "tap imgAgregarMaterial", "type dialg_cantidad 3", "type dia_mat_pr_observaciones Segundo manometro", "tap dial_act_tec_save",
                "tap listMateriales 1", "tap imgDelMaterial", "tap btn_confirmacion_aceptar"), CerrarYSincronizar));
            Assert.Contains("[1] ART-001 | Manometro para extintor | 2 | 1", Paso(otra, "tap btnTres"));
            Assert.Contains("[0] ART-001 Manometro para extintor | Cambio de manometro | 1", Paso(otra, "tap listMateriales 1 btnEditarFila"));
            Assert.Contains("[1] ART-001 Manometro para extintor | Segundo manometro | 3", Paso(otra, "tap dial_act_tec_save"));
            Assert.Contains("¿Seguro quiere quitar el material seleccionado?", Tras(otra, "tap imgDelMaterial"));
            string quitado = Paso(otra, "tap btn_confirmacion_aceptar");
            Assert.Contains("listMateriales           ListView, 1 rows", quitado);
            Assert.DoesNotContain("Segundo manometro", quitado);
            Assert.Single(Filas(carpeta, "MaterialPrevisionEntidad"));
            Assert.Equal("Cambio de manometro", Campo(Assert.Single(Filas(carpeta, "AccionCorrectivaMaterial")), "Observaciones"));

            // Another forecast, of the pin, whose units and used line are typed with a point: they are decimals.
            string punto = UsarEn(carpeta, Con(AbrirCorrectivo, "tap btnTres", "tap btn_inflater_accion_correctiva_materiales_agregar_material", "tap imgCambiarProducto",
                "type txtdialg_buscar_articulostock Pasa", "pick txtdialg_buscar_articulostock 0", "type txtUnidades 2.5", "tap btnGuardarPrevision",
                "tap imgAgregarMaterial", "type dialg_cantidad 0.5", "type dia_mat_pr_observaciones Pasador cambiado", "tap dial_act_tec_save"));
            Assert.Contains("txtUnidades              EditText \"2,50\"", Paso(punto, "tap btnGuardarPrevision"));
            Assert.Contains("[0] ART-002 Pasador de seguridad | Pasador cambiado | 0,5", Paso(punto, "tap dial_act_tec_save"));
        }

        [Fact]
        public void ElTecnicoPreveUnMaterialYLoCambia_VeLasUnidadesPrevistas()
        {
            string pantalla = Usar(Con(AbrirCorrectivo, "tap btnTres", "tap btn_inflater_accion_correctiva_materiales_agregar_material", "tap imgCambiarProducto",
                "type txtdialg_buscar_articulostock Mano", "pick txtdialg_buscar_articulostock 0", "type txtUnidades 2", "tap btnGuardarPrevision",
                "type txtUnidades 3", "tap btnGuardarPrevision"));
            // The first forecast of the order shows its 2 units, the change its 3.
            Assert.Contains("txtUnidadesPrevistas     TextView \"2,00\"", Paso(pantalla, "type txtUnidades 3"));
            Assert.Contains("txtUnidadesPrevistas     TextView \"3,00\"", Tras(pantalla, "tap btnGuardarPrevision"));
        }

        [Fact]
        public void ElTecnicoAnotaDosTiemposEnElCorrectivoYQuitaUno_ElServidorRecibeElQueQueda()
        {
            string carpeta = NuevaCarpeta();
            string pantalla = UsarEn(carpeta, Con(Con(AbrirCorrectivo, "tap btnCuatro", "tap iv_agregar", "tap txt_fecha", "type edValorFecha 10/12/2026", "tap btnAceptaFecha",
                "type txt_descripcion Recarga del extintor", "type txt_horas 1,5", "tap btn_confirmacion_aceptar",
                "tap iv_agregar", "type txt_descripcion Prueba", "type txt_horas 2", "tap btn_confirmacion_aceptar",
                "tap listViewObjPadre 1", "tap iv_quitar", "tap btn_confirmacion_aceptar"), CerrarYSincronizar));

            string datos = Tras(pantalla, "tap btnCancelarFechas");
            Assert.Contains("== MainTabsCorrectivos", datos);
            Assert.Contains("Extintor descargado en planta baja", datos);
            Assert.Contains("-- dialog \"Agregar accion\"", Paso(pantalla, "tap iv_agregar"));
            Assert.Contains("txt_fecha                TextView \"10/12/2026\"", Tras(pantalla, "tap btnAceptaFecha"));
            string lista = Tras(pantalla, "tap iv_quitar");
            Assert.Contains("[0] 10/12/2026 0:00:00 | Recarga del extintor | 1,5 | 0", lista);
            Assert.Contains("| Prueba | 2 | 0", lista);
            string quitado = Paso(pantalla, "tap btn_confirmacion_aceptar");
            Assert.Contains("listViewObjPadre         ListView, 1 rows", quitado);
            Assert.DoesNotContain("Prueba", quitado);

            var tiempos = Filas(carpeta, "AccionCorrectivaTiempo");
            var tiempo = Assert.Single(tiempos, f => Campo(f, "descripciontrabajo") == "Recarga del extintor");
            Assert.Equal("1", Campo(tiempo, "IdObjAccionCorrectiva"));
            Assert.Equal("1.5", Campo(tiempo, "horasnormales"));
            Assert.DoesNotContain(tiempos, f => Campo(f, "descripciontrabajo") == "Prueba");

            // Hours typed with a point are decimals.
            string punto = UsarEn(carpeta, Con(AbrirCorrectivo, "tap btnCuatro", "tap iv_agregar", "type txt_descripcion Ajuste", "type txt_horas 0.5", "tap btn_confirmacion_aceptar"));
            Assert.Contains("| Ajuste | 0,5 | 0", Paso(punto, "tap btn_confirmacion_aceptar"));
        }

        [Fact]
        public void ElTecnicoHaceUnaFotoYLaQuita()
        {
            string carpeta = NuevaCarpeta();
            string pantalla = UsarEn(carpeta, Con(AbrirCorrectivo, "tap btnCinco", "tap iv_agregar", "type edValorAuxiliar Manometro cambiado", "tap btnAceptarAux",
                "wait 2", "tap lstImagenes 0", "tap iv_quitar", "tap btnSi"));
            Assert.Contains("| Manometro cambiado", Paso(pantalla, "wait 2"));
            Assert.Contains("lstImagenes              ListView, 0 rows", Tras(pantalla, "tap btnSi"));
        }

        [Fact]
        public void ElTecnicoCierraElCorrectivoConLasDosFirmas_ElServidorLoTieneHecho()
        {
            string carpeta = NuevaCarpeta();
            string pantalla = UsarEn(carpeta, Con(AbrirCorrectivo, "tap btnSeis", "type etObservTecnico_Cierre Cambiado el manometro",
                "type dtDniCliente_Cierre 12345678Z", "type dtNombreApellido_Cierre Ana Lopez",
                "sign pnFirmaTecnico", "sign", "tap imgAcoptarFirma", "sign pnFirmaCliente", "sign", "tap imgAcoptarFirma",
                "tap btnGuardarCierreCorrectivo", "wait 3"));
            Assert.DoesNotContain("-- dialog \"Introduzca la firma\"", Paso(pantalla, "tap imgAcoptarFirma"));
            Assert.Contains("toast: El cierre del correctivo se ha guardado correctamente", Tras(pantalla, "tap btnGuardarCierreCorrectivo"));
            string fila = Fila(Servidor(carpeta), "AccionCorrectiva", "<codigo>AC26-00001</codigo>");
            Assert.Contains("<IdObjEstadoCorrectivo>3</IdObjEstadoCorrectivo>", fila);
            Assert.Contains("<cerrada>1</cerrada>", fila);
            Assert.Contains("<FechaCierre>", fila);
            Assert.Contains("<observaciontecnico>Cambiado el manometro</observaciontecnico>", fila);
            Assert.Contains("<dnicliente>12345678Z</dnicliente>", fila);
            Assert.Contains("<nombreapellidoscliente>Ana Lopez</nombreapellidoscliente>", fila);
            Assert.Contains("<firma>", fila);
            Assert.Contains("<firmacliente>", fila);
        }

        [Fact]
        public void SinLaFirmaDelTecnicoNoSeCierra_YUnCorrectivoCerradoQuedaSoloLectura()
        {
            string pantalla = Usar(Con(AbrirCorrectivo, "tap btnSeis", "tap btnGuardarCierreCorrectivo",
                "sign pnFirmaTecnico", "sign", "tap imgAcoptarFirma", "tap btnGuardarCierreCorrectivo", "wait 3", "tap btnCuatro", "tap btnSeis", "tap btnDos",
                "tap btnUno", "hold lstListado 0"));
            Assert.Contains("toast: La firma del técnico no puede estar vacia", pantalla.Substring(pantalla.IndexOf("> tap btnGuardarCierreCorrectivo", StringComparison.Ordinal)));
            string cerrado = Tras(pantalla, "tap btnSeis");
            Assert.Contains("iv_agregar", Tras(pantalla, "tap btnCuatro"));
            Assert.Contains("(disabled)", Tras(pantalla, "tap btnCuatro").Split('\n').First(l => l.Contains("iv_agregar")));
            Assert.Contains("etObservTecnico_Cierre   EditText (hint \"Observaciones del técnico\") (disabled)", cerrado);
            Assert.DoesNotContain("btnGuardarCierreCorrectivo", cerrado);
            string datos = Tras(pantalla, "tap btnDos");
            Assert.Contains("txtDescripcionProblema   EditText \"Extintor descargado en planta baja\" (disabled)", datos);
            Assert.Contains("btnConfiguracionCorrectivos Button \"Guardar\" (disabled)", datos);
            // The equipment's long press opens no form.
            Assert.StartsWith("> hold lstListado 0\n== MainTabsCorrectivos", Paso(pantalla, "hold lstListado 0"));
            Assert.Contains("[0] Solucionado | Vinculado | EXT-0001", Paso(pantalla, "hold lstListado 0"));
        }

        [Fact]
        public void LosIconosDeInstalacionesAbrenSuLista_ElTecnicoFiltraLaListaDeCorrectivosYEntraEnUno()
        {
            string pantalla = Usar(Con(Entrar, "tap imgInstalaciones", "back", "tap btnMenuSyncPVL", "back", "tap imgCorrectivos",
                "tap imgBuscarFiltros", "type txtLocalidad Getxo", "tap btnAplicarFiltro", "tap imgBuscarFiltros", "type txtLocalidad Bilbao",
                "tap btnAplicarFiltro", "tap imgBuscarFiltros", "tap rbTodos", "tap btnAplicarFiltro", "tap lstCorrectivo 0 imgBtnEntrarCorrectivoFLC", "tap btnModalNo"));
            foreach (string icono in new[] { "tap imgInstalaciones", "tap btnMenuSyncPVL" })
                Assert.Contains("txtTitulo                TextView \"Listado de Instalaciones\"", Paso(pantalla, icono));
            Assert.Contains("Listado de Acciones Correctivas", Tras(pantalla, "tap imgCorrectivos"));
            Assert.Contains("[0] AC26-00001 |", Tras(pantalla, "tap imgCorrectivos"));
            Assert.Contains("lstCorrectivo            ListView, 0 rows", pantalla.Substring(pantalla.IndexOf("> tap btnAplicarFiltro", StringComparison.Ordinal)));
            Assert.Contains("[0] AC26-00001 |", Paso(pantalla, "tap btnAplicarFiltro"));
            string correctivo = Tras(pantalla, "tap btnModalNo");
            Assert.Contains("== MainTabsCorrectivos", correctivo);
            Assert.Contains("Extintor descargado en planta baja", correctivo);
        }

        /// <summary>The technician's configuration with the stock of the back office on (syncroprivolor 1).</summary>
        static string CarpetaConStock()
        {
            string config = "<Config><IdObjeto>1</IdObjeto><usardashboard>0</usardashboard><IdObjTecnico>1</IdObjTecnico><mostrarrevisionescerradas>0</mostrarrevisionescerradas><syncroprivolor>0</syncroprivolor>";
            return CarpetaConServidor(datos => { Assert.Contains(config, datos); return datos.Replace(config, config.Replace("<syncroprivolor>0<", "<syncroprivolor>1<")); });
        }

        [Fact]
        public void ElTecnicoConAlmacenConsultaSuStock()
        {
            string pantalla = UsarEn(CarpetaConStock(), Con(Entrar, "tap imgStock", "back"));
            string stock = Paso(pantalla, "tap imgStock");
            Assert.Contains("== ConsultaStock \"Existencias\"", stock);
            Assert.Contains("[0] ART-001 | Manometro para extintor | 8 | 2", stock);
            string trabajos = Tras(pantalla, "back");
            Assert.Contains("== Trabajos", trabajos);
            Assert.DoesNotContain("Sincronizando stock", trabajos);
        }

        [Fact]
        public void ElTecnicoConAlmacenConsultaElStockDesdeLosMateriales()
        {
            string pantalla = UsarEn(CarpetaConStock(), Con(AbrirCorrectivo, "tap btnTres", "tap btn_inflater_accion_correctiva_materiales_agregar_material", "tap imgBuscarConStockPrevision", "wait 2"));
            Assert.Contains("imgBuscarConStockPrevision ImageView", Tras(pantalla, "tap btn_inflater_accion_correctiva_materiales_agregar_material"));
            string stock = Tras(pantalla, "wait 2");
            Assert.Contains("== ConsultaStock \"Existencias\"", stock);
            Assert.Contains("[0] ART-001 | Manometro para extintor |", stock);
        }

        // A substitution inventory (a centre with esInventarioSustitucion 1) holding one extinguisher.
        // Kept out of the shared store: with an inventory, every own-equipment pick lists its equipment only.
        const string Inventario =
            "<Centro><IdObjeto>31</IdObjeto><idObjCliente>1001</idObjCliente><idObjGrupoTecnico>1</idObjGrupoTecnico><codigo>INV-031</codigo><descripcion>Inventario de sustitucion</descripcion><activo>0</activo><esInventarioSustitucion>1</esInventarioSustitucion><IdObjEmpresa>1</IdObjEmpresa><idObjSerie_Correctivo>1</idObjSerie_Correctivo><requierepresupuesto>0</requierepresupuesto><idobjTipoBloqueo>0</idobjTipoBloqueo><idObjArea>1</idObjArea><IdCliente>31</IdCliente><IdServer>31</IdServer></Centro>" +
            "<TipoEquipamientoZona><IdObjeto>31</IdObjeto><IdObjTipoEquipamiento>1</IdObjTipoEquipamiento><IdObjTipoEquipamiento_Padre>0</IdObjTipoEquipamiento_Padre><IdObjZona_Centro>0</IdObjZona_Centro><IdObjCentro>31</IdObjCentro><esGeneral>0</esGeneral><esVisibleAppAndroidPadre>1</esVisibleAppAndroidPadre><EstadoEquipos>Activo</EstadoEquipos><IdCliente>31</IdCliente><IdServer>31</IdServer></TipoEquipamientoZona>" +
            "<Equipamiento><IdObjeto>32</IdObjeto><Nroorden>1</Nroorden><IdObjCentro>31</IdObjCentro><IdObjZona_Centro>0</IdObjZona_Centro><IdObjTipoEquipamiento>1</IdObjTipoEquipamiento><IdObjTipoEquipamiento_Padre>0</IdObjTipoEquipamiento_Padre><codigo>EXT-0032</codigo><descripcion>Extintor polvo ABC 6 kg de sustitucion</descripcion><numeroserie>PS-3032</numeroserie><activo>1</activo><ExcluirRevision>0</ExcluirRevision><IdCliente>32</IdCliente><IdServer>32</IdServer></Equipamiento>";

        [Fact]
        public void ElTecnicoEligeEquiposDeSustitucionParaSuAlmacen()
        {
            string carpeta = CarpetaConServidor(datos => datos.Replace("</Servidor>", Inventario + "</Servidor>"));
            string pantalla = UsarEn(carpeta, Con(Entrar, "tap imgReservarAlmacen",
                "pick cmbCentro 1", "pick cmbSistema 1", "pick cmbAlmacen 1", "tap btnAceptarReservarEquipo", "tap lstListado 0 chkListado", "tap Confirmar", "tap Si"));
            Assert.Contains("cmbCentro                Spinner \"Inventario de sustitucion\"", Tras(pantalla, "pick cmbCentro 1"));
            Assert.Contains("[0] EXT-0032 | Extintor polvo ABC 6 kg de sustitucion", Tras(pantalla, "tap btnAceptarReservarEquipo"));
            Assert.Contains("Esta seguro que quiere reservar los equipos seleccionados", Tras(pantalla, "tap Confirmar"));
            Assert.Contains("== Trabajos", Tras(pantalla, "tap Si"));
        }

        [Fact]
        public void ElPrimerCorrectivoDelTelefonoNoTomaElIdNiLosEquiposDeOtroDelServidor()
        {
            // The server's AC26-00001 (id 1, with EXT-0001 linked) is another technician's: the phone holds no order.
            string carpeta = CarpetaConServidor(datos => datos.Replace("<descripcion>Extintor descargado en planta baja</descripcion><IdObjCliente>0</IdObjCliente><IdObjUrgencia>1</IdObjUrgencia><IdObjTipoFallo>0</IdObjTipoFallo><IdObjTecnico>1<",
                "<descripcion>Extintor descargado en planta baja</descripcion><IdObjCliente>0</IdObjCliente><IdObjUrgencia>1</IdObjUrgencia><IdObjTipoFallo>0</IdObjTipoFallo><IdObjTecnico>2<"));
            string pantalla = UsarEn(carpeta, Con(Entrar, "tap btnMenuAccionesCorrectivas", "tap ImgAdd", "pick txtCentro 1", "pick txtZona 3", "pick cmbTipoEquipamiento 1",
                "pick txtNivelUrgencia 1", "pick txtCorrectivo 1", "type txtDescripcionProblema Pulsador de alarma roto", "tap btnConfiguracionCorrectivos", "wait 3", "tap btnUno"));
            Assert.Contains("toast: Los datos se han guardado correctamente", Tras(pantalla, "tap btnConfiguracionCorrectivos"));
            Assert.Contains("lstListado               ListView, 0 rows", Tras(pantalla, "tap btnUno"));
            Assert.Equal("1", Campo(Assert.Single(Filas(carpeta, "AccionCorrectivaEquipamiento")), "IdObjAccionCorrectiva"));
        }

        [Fact]
        public void ElTecnicoCreaUnCorrectivoYLeEligeUnEquipo_ElServidorLosTiene_YLoVuelveAAbrir()
        {
            string carpeta = NuevaCarpeta();
            string pantalla = UsarEn(carpeta, Con(Entrar, "tap btnMenuAccionesCorrectivas",
                "tap ImgAdd", "pick txtCentro 1", "pick txtZona 3", "pick cmbTipoEquipamiento 1", "pick txtNivelUrgencia 1", "pick txtCorrectivo 1",
                "type txtDescripcionProblema Pulsador de alarma roto", "tap btnConfiguracionCorrectivos", "wait 3",
                "tap btnUno", "tap btSeleccionarEquipo", "tap lstListado 0 chkListado", "tap btnAceptar",
                "tap btnCerrarMainTab", "tap ImgActualizarIcono", "wait 3", "tap lstCorrectivo 1 imgBtnEntrarCorrectivoFLC", "tap btnModalNo", "tap btnUno"));
            Assert.Contains("toast: Seleccione un centro", Tras(pantalla, "tap ImgAdd"));
            Assert.Contains("toast: Los datos se han guardado correctamente", Tras(pantalla, "tap btnConfiguracionCorrectivos"));
            // The centre's revision REV-0001 lists the equipment with its open anomalies.
            Assert.Contains("[0] EXT-0001 | Extintor polvo ABC 6 kg | PS-2231", Paso(pantalla, "tap btSeleccionarEquipo"));
            Assert.Contains("| Vinculado | EXT-0001 |", Paso(pantalla, "tap btnUno"));
            // Saved with no planned date, it is listed as an undated order as soon as its screen closes.
            string lista = Paso(pantalla, "tap btnCerrarMainTab");
            Assert.Contains("lstCorrectivo            ListView, 2 rows", lista);
            Assert.Contains("| Pulsador de alarma roto |", lista);
            Assert.Contains("txtDescripcionProblema   EditText \"Pulsador de alarma roto\"", Tras(pantalla, "tap btnModalNo"));
            string fila = Fila(Servidor(carpeta), "AccionCorrectiva", "<descripcion>Pulsador de alarma roto</descripcion>");
            Assert.Contains("<IdObjCentro>1</IdObjCentro>", fila);
            Assert.Contains("<IdObjZona_Centro>1</IdObjZona_Centro>", fila);
            Assert.Contains("<IdObjEstadoCorrectivo>1</IdObjEstadoCorrectivo>", fila);
            string id = Campo(Filas(carpeta, "AccionCorrectiva").Single(f => Campo(f, "descripcion") == "Pulsador de alarma roto"), "IdObjeto");
            Assert.Contains(Filas(carpeta, "AccionCorrectivaEquipamiento"), f => Campo(f, "IdObjAccionCorrectiva") == id && Campo(f, "IdObjEquipamiento") == "1");
        }
    }
}
