using System;
using System.Linq;
using Xunit;
using static Tests.DeviceTests;

namespace Tests
{
    /// <summary>The planned inspection REV-0001 beyond rating: its list, its close and reopen, its listings and expenses,
    /// its icons, the equipment search, a new zone and the corrections of a result.</summary>
    public class DeviceTestsRevisiones
    {
        /// <summary>The revision's zones downloaded (what the search and the reopen ask for first).</summary>
        static readonly string[] Descargar = { "tap btnDescargarRevision", "tap btnSi", "wait 1" };

        /// <summary>The revision's pre-close confirmed and signed by both (what the reopen tests do first).</summary>
        static readonly string[] Precerrar = Con(Descargar, "hold imgFinalizarRevision", "tap btnDialogAceptar", "wait 2", "tap Si",
            "tap btnFirmaTecnico", "sign padFirmaRevision", "tap imgAcoptarFirma", "tap btnFirmaCliente", "sign padFirmaRevision", "tap imgAcoptarFirma", "tap btnEnviarFirmas", "wait 2");

        [Fact]
        public void LaListaDeRevisionesCargaFiltraPorEstadoYPorElCentroBuscadoYAbreUnaRevision()
        {
            string salida = Usar(Con(Entrar, "tap btnRevisiones", "tap btnFiltrar", "tap rbIniciadas", "tap btnAceptarFiltroRevisiones",
                "tap btnFiltrar", "tap rbCerradas", "tap btnBuscarCentroReal", "type txtGenericoBuscar Edif", "pick txtGenericoBuscar 0", "tap btnAceptarFiltroRevisiones", "tap listRevisions 0 imgEntrarRevision", "tap btnSeguimActividadSI"));

            string[] pantallas = salida.Split("\n> ");
            Assert.Matches(@"listRevisions +ListView, 1 rows\n +\[0\] REV-0001 ", pantallas[4]);
            Assert.Contains("rbIniciadas              RadioButton \"Precerradas\" [x]", pantallas[6]);
            Assert.Contains("listRevisions            ListView, 0 rows", pantallas[7]);
            Assert.Contains("spinnerCentroReal        Spinner \"Edificio Las Palmeras\"", pantallas[12]);
            Assert.Matches(@"listRevisions +ListView, 1 rows\n +\[0\] REV-0001 ", pantallas[13]);
            Assert.StartsWith("tap btnSeguimActividadSI\n== DetalleRevision", pantallas[15]);
        }

        [Fact]
        public void ElTecnicoYElClienteFirmanElCierre_ElServidorLaTienePrecerradaConSusFirmas_YAlReabrirlaVuelveASerEditable()
        {
            string carpeta = NuevaCarpeta();
            // The pressure is rated first and left unsent (back, not imgVolverEquipos): the pre-close's sync sends it.
            string[] valorarYPrecerrar = Con(Con(Descargar, "pick lstDetalleRevision 2", "pick lstDetalleRevision 2.0", "wait 1", "hold lstEquipos 0", "pick lstDetalleRevisionEquipo 3",
                "tap lstDetalleRevisionEquipo 3.0 tvValorRevision", "type dialogValorAtributo_txtvalorAtributo 12 bar", "tap oK_BTN", "back", "back"), Precerrar[Descargar.Length..]);
            string salida = UsarEn(carpeta, Con(AbrirRevision, Con(valorarYPrecerrar, "tap list 1 entrar", "wait 1", "pick lstDetalleRevision 2", "pick lstDetalleRevision 2.0", "wait 1",
                "hold lstEquipos 0", "pick lstDetalleRevisionEquipo 3", "tap lstDetalleRevisionEquipo 3.0 tvValorRevision", "type dialogValorAtributo_txtvalorAtributo 9 bar", "tap oK_BTN",
                "tap lstDetalleRevisionEquipo 3.0 chkbRevisado", "back", "tap imgVolverEquipos", "wait 3", "hold imgReAbrir", "wait 2", "back", "tap list 1 entrar", "wait 1")));

            // The zone the server took (OK) is no error of the sync.
            Assert.DoesNotContain("Zona: - Planta baja", Paso(salida, "tap btnDialogAceptar"));
            Assert.Contains(Filas(carpeta, "ResultadoRevision"), f => Campo(f, "valorrevision") == "12 bar");
            Assert.Contains("btnQuitarFirmaCliente", Paso(salida, "tap imgAcoptarFirma"));
            Assert.StartsWith("== Trabajos", Tras(salida, "tap btnEnviarFirmas").Split('\n', 2)[1]);
            // The signed revision's ratings and corrections can't be changed: its value opens no editor, its result's
            // check no list of corrections, and nothing is sent.
            Assert.DoesNotContain("dialogValorAtributo", Paso(salida, "tap lstDetalleRevisionEquipo 3.0 tvValorRevision"));
            Assert.DoesNotContain("ListadoResultadoRevisionCorreccion", Paso(salida, "tap lstDetalleRevisionEquipo 3.0 chkbRevisado"));
            Assert.DoesNotContain(Filas(carpeta, "ResultadoRevision"), f => Campo(f, "valorrevision") == "9 bar");
            Assert.Contains("imgFinalizarRevision     ImageView (disabled)", Tras(salida, "hold imgReAbrir"));
            Assert.Contains("La revisión volverá a ser una revisión pendiente", Tras(salida, "hold imgReAbrir"));
            Assert.DoesNotContain("(disabled)", Tras(salida, "tap list 1 entrar").Split("lstDetalleRevision")[0]);

            // Holding the icon reopens only on the device: the server keeps the signed pre-close.
            var fila = Filas(carpeta, "Revision").First(f => Campo(f, "codigo") == "REV-0001");
            Assert.Equal("1", Campo(fila, "precerrado"));
            Assert.Matches("^[^<]{20,}$", Campo(fila, "firma"));
            Assert.Matches("^[^<]{20,}$", Campo(fila, "firmacliente"));
        }

        [Fact]
        public void EnLaPrevisionDeMaterialesSeAgregaUnArticuloYSuConsumo_ElServidorLosRecibe()
        {
            string carpeta = NuevaCarpeta();
            string salida = UsarEn(carpeta, Con(AbrirRevision, "tap btnMaterialesGeneral", "wait 1", "tap imgAgregarItem", "pick spProductoPrevision 1",
                "type txtCantidadPrevista 3", "tap imgGuardarPrevision", "tap buttonAgregarMaterialRevision", "type txt_cantidad 1", "tap button_confirmar", "back", "wait 1", "back", "wait 1"));

            Assert.Contains("[1] ART-002 | Pasador de seguridad | 3 | 1", Tras(salida, "tap button_confirmar").Split("\n> ")[2]);
            Assert.Contains(Filas(carpeta, "MaterialPrevisionEntidad"), f => Campo(f, "IdObjProducto") == "ART-002" && Campo(f, "cantidad") == "3");
            Assert.Contains(Filas(carpeta, "MaterialRevisionGeneral"), f => Campo(f, "idobjproducto") == "ART-002" && Campo(f, "cantidad") == "1");
        }

        [Fact]
        public void UnConsumoDeLaPrevisionSeElimina_YLaPrevisionVuelveASinConsumos()
        {
            string salida = Usar(Con(AbrirRevision, "tap btnMaterialesGeneral", "wait 1", "tap imgAgregarItem", "pick spProductoPrevision 1", "type txtCantidadPrevista 3",
                "tap imgGuardarPrevision", "tap buttonAgregarMaterialRevision", "type txt_cantidad 1", "tap button_confirmar", "back", "wait 1",
                "tap lstListado 1 btnEditarFila", "tap lstListado 0 btnEliminarFila", "tap buttonConfirmarEliminacion", "back", "wait 1"));

            Assert.DoesNotContain("Error en", Tras(salida, "tap buttonConfirmarEliminacion"));
            Assert.Contains("[1] ART-002 | Pasador de seguridad | 3 | 0", Tras(salida, "back"));
        }

        [Fact]
        public void SeAgregaUnGastoALaRevision_ElServidorLoRecibeYTrabajosLoLista()
        {
            string carpeta = NuevaCarpeta();
            string salida = UsarEn(carpeta, Con(AbrirRevision, "tap btnGastos", "tap imgAgregarGasto", "pick spDlgGastos 1", "type txtDlgImporteGasto 8,40",
                "type txtObservacionesIntervencion Comida en obra", "tap btnAceptarGasto", "back", "back", "tap btnGastosAsistencia"));

            Assert.Contains("[0] Aparcamiento | GA26-00001 |", Tras(salida, "tap btnGastos"));
            Assert.Matches(@"\[1\] Dietas \| [^|]+ \| [^|]+ \| 8,4 \| Comida en obra", Tras(salida, "tap btnGastosAsistencia"));
            Assert.Contains(Filas(carpeta, "GastoActividad"), f => Campo(f, "CodigoDocumentoVinculado") == "REV-0001" && Campo(f, "importe") == "8.4");
        }

        [Fact]
        public void ElEquipoBuscadoPorTecladoYPorCodigoDeBarrasAbreSuRevision()
        {
            string salida = Usar(Con(AbrirRevision, Con(Descargar, "tap btnBuscarEquipo", "tap optTeclado", "tap chkTipoBusqueda_Global", "tap btnAceptar",
                "type txtTextoDialogo EXT-0001", "tap btnAceptar", "wait 2", "tap btnDialogConfirmacionSi", "back", "back",
                "tap btnAgregarEquiposCodigoBarras", "wait 2", "scan EXT-0001", "wait 2", "tap btnDialogConfirmacionSi")));

            Assert.Contains("Zona: Planta baja.", Tras(salida, "tap btnAceptar"));
            Assert.Contains("Zona: Planta baja.", Tras(salida, "scan EXT-0001"));
            string[] abiertas = salida.Split("\n> ").Where(p => p.StartsWith("tap btnDialogConfirmacionSi")).ToArray();
            Assert.Equal(2, abiertas.Length);
            Assert.All(abiertas, p => Assert.Contains("== DetalleRevisionEquipo \"Telrator\" ==\n  lstDetalleRevisionEquipo ExpandableListView, 4 groups\n    [0] > Caracteristicas (Extintor)", p));
        }

        [Fact]
        public void AlReabrirConUnToqueElServidorRecibeLaFilaDeLaPrimeraZonaReabierta()
        {
            string carpeta = NuevaCarpeta();
            string salida = UsarEn(carpeta, Con(AbrirRevision, Con(Precerrar, "tap list 1 entrar", "wait 1", "tap imgReAbrir", "wait 2")));

            Assert.Contains("El proceso se ha completado correctamente", Tras(salida, "tap imgReAbrir"));
            var garaje = Filas(carpeta, "Revision").Single(f => Campo(f, "IdObjeto") == "3");
            Assert.Equal("2", Campo(garaje, "precerrado"));
            Assert.Equal("0", Campo(garaje, "cerrado"));
            Assert.Null(garaje.Element("firma"));
        }

        [Fact]
        public void UnaZonaAgregadaTieneSuFicheroDeRevision_LaBusquedaNoPideDescargarla()
        {
            string salida = Usar(Con(AbrirRevision, Con(Descargar, "tap imgAgregarZona", "tap btnGuardar", "pick lstAplicaciones 0", "back",
                "tap list 1 entrar", "wait 1", "tap btnBuscarEquipo")));

            Assert.Contains("[0] Cuarto de instalaciones", Tras(salida, "tap btnGuardar"));
            Assert.Contains("> Cuarto de instalaciones (0)", Tras(salida, "pick lstAplicaciones 0"));
            // Sent at once (GuardarGeneral), the revision is opened again with the zone.
            Assert.Contains("toast: Telrator: Proceso completado correctamente", Paso(salida, "pick lstAplicaciones 0"));
            Assert.Contains("-- dialog \"Seleccione tipo de busqueda\" --", Tras(salida, "tap btnBuscarEquipo"));
            Assert.DoesNotContain("descargar toda la revision", Tras(salida, "tap btnBuscarEquipo"));
        }

        [Fact]
        public void UnaCorreccionAgregadaALaPresionSeCambiaEnSuFila_ElServidorRecibeLaNueva()
        {
            string carpeta = NuevaCarpeta();
            string salida = UsarEn(carpeta, Con(Zona, "hold lstEquipos 0",
                "pick lstDetalleRevisionEquipo 3", "tap lstDetalleRevisionEquipo 3.0 chkbRevisado", "tap imgAgregarItem", "pick spinner_Correcciones 1", "tap button_confirmar2",
                "tap lstListado 0 btnEditarFila", "pick spinner_Correcciones 1", "tap button_confirmar2", "back", "back", "tap imgVolverEquipos", "wait 2", "back", "tap imgActualizarTodoIcono", "wait 3"));

            Assert.Contains("[0] CMAN | Cambio de manometro", salida.Substring(salida.IndexOf("> tap button_confirmar2", StringComparison.Ordinal)));
            Assert.Contains("[0] RECA | Recarga del extintor", Tras(salida, "tap button_confirmar2"));
            Assert.Contains(Filas(carpeta, "ResultadoRevisionCorreccion"), f => Campo(f, "idObjResultadoRevision") == "2" && Campo(f, "idObjCorreccion") == "2");
        }

        [Fact]
        public void LaFilaDeUnaPrevisionSeEditaYSeElimina()
        {
            string salida = Usar(Con(AbrirRevision, "tap btnMaterialesGeneral", "wait 1", "tap lstListado 0 btnEditarFila", "back", "tap lstListado 0 btnEliminarFila", "tap btAceptar"));

            Assert.Contains("spProductoPrevision      Spinner \"ART-001 Manometro para extintor\"", Tras(salida, "tap lstListado 0 btnEditarFila"));
            Assert.Contains("¿Seguro que quiere eliminar esta previsión?", Tras(salida, "tap lstListado 0 btnEliminarFila"));
            Assert.Contains("lstListado               ListView, 0 rows", Tras(salida, "tap btAceptar"));
        }

        [Fact]
        public void LosIconosDeLaRevisionAbrenSusPantallasYFiltranPorZona_LaObservacionDelCentroLlegaAlServidor()
        {
            string carpeta = NuevaCarpeta(), fecha = DateTime.Today.AddDays(3).ToString("dd/MM/yyyy");
            string salida = UsarEn(carpeta, Con(AbrirRevision, "tap imgRevisionesAnteriores", "back",
                "tap btnMostrarConjunto", "tap Conjunto de equipos", "tap rbScanner", "tap btnDialogTipoBusquedaAceptar", "scan CONJ-01",
                "tap btnMostrarConjunto", "tap Zona", "pick cmDetalleRevision 1", "tap btnAceptarDetalleRevision",
                "tap btnMostrarConjunto", "tap Conjunto de equipos", "tap rbFiltroConjunto", "tap btnDialogTipoBusquedaAceptar", "tap btnAceptarDetalleRevision",
                "tap btnMostrarConjunto", "tap Conjunto de equipos", "tap rbFiltroConjunto", "tap btnDialogTipoBusquedaAceptar", "pick cmDetalleRevision 1", "tap btnAceptarDetalleRevision", "tap btnAnomalias", "back", "tap btnDocumentos", "back", "tap btnNuevoPresupuesto", "back",
                "tap btnEditarFecha", "type edValorFecha " + fecha, "tap btnAceptaFecha", "type edValorFecha " + fecha, "tap btnAceptaFecha", "tap btnEditarFecha", "tap btnCancelaFecha",
                "tap btnObservacionCentro", "type txtObservacionCentro Llave en conserjeria", "tap Aceptar", "back", "tap imgActualizarTodoIcono", "wait 3"));

            Assert.Contains("[0] REV-0000 | Edificio Las Palmeras | Trimestral", Tras(salida, "tap imgRevisionesAnteriores"));
            Assert.Contains("-- menu \"Filtrar por\" --", Tras(salida, "tap btnMostrarConjunto"));
            // The centre's equipment set CONJ-01 (Planta baja's extinguisher), scanned: only its zone is listed. The zone
            // filter lists Garaje; in the set list the empty row is no set (the filter stays), CONJ-01's row lists Planta baja.
            Assert.Matches(@"lstDetalleRevision +ExpandableListView, 2 groups\n.*\n +\[1\] > Planta baja", Paso(salida, "scan CONJ-01"));
            Assert.Contains("-- dialog \"Buscar equipo por conjunto\" --", Paso(salida, "tap btnDialogTipoBusquedaAceptar"));
            Assert.Contains("cmDetalleRevision        Spinner \"Extintores de planta baja\"", Paso(salida, "pick cmDetalleRevision 1"));
            string[] filtradas = salida.Split("\n> ").Where(p => p.StartsWith("tap btnAceptarDetalleRevision")).ToArray();
            Assert.Matches(@"lstDetalleRevision +ExpandableListView, 2 groups\n.*\n +\[1\] > Garaje", filtradas[0]);
            Assert.Matches(@"lstDetalleRevision +ExpandableListView, 2 groups\n.*\n +\[1\] > Garaje(.|\n)*toast: TELRATOR: Seleccione un conjuunto", filtradas[1]);
            Assert.Matches(@"lstDetalleRevision +ExpandableListView, 2 groups\n.*\n +\[1\] > Planta baja", filtradas[2]);
            Assert.Contains("== DetalleAnomaliasRevision", Tras(salida, "tap btnAnomalias"));
            Assert.Contains("[0] Pedido PV26-00001", Tras(salida, "tap btnDocumentos"));
            Assert.Contains("WebView (url http://localhost/ven_presupuesto_cab?cliente=1001", Tras(salida, "tap btnNuevoPresupuesto"));
            Assert.Contains("edValorFecha             DatePicker " + fecha, Tras(salida, "tap btnEditarFecha"));
            Assert.Contains("<observacion>Llave en conserjeria</observacion>", Servidor(carpeta));
        }

        [Fact]
        public void UnaRevisionCompletadaEnLaIntegracionNoDejaAgregarZonas()
        {
            string carpeta = CarpetaConServidor(datos => System.Text.RegularExpressions.Regex.Replace(datos,
                @"(name=""periodicidades"" type=""xs:string"" minOccurs=""0"" />)(\s*</xs:sequence>)", @"$1<xs:element name=""completadomastermind"" type=""xs:unsignedByte"" minOccurs=""0"" />$2")
                .Replace("<periodicidades>Trimestral</periodicidades>", "<periodicidades>Trimestral</periodicidades><completadomastermind>1</completadomastermind>"));
            Assert.Contains("imgAgregarZona           ImageView (disabled)", Tras(UsarEn(carpeta, AbrirRevision), "tap btnGuardarCambios"));
        }
    }
}
