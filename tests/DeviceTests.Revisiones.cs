using System;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>The planned inspection REV-0001 beyond rating: its list, its close and reopen, its listings and expenses.</summary>
    public class DeviceTestsRevisiones
    {
        static readonly string[] Entrar = { "type txtUsuario tecnico", "type txtPassword 1234", "tap btnEntrar" };
        static readonly string[] AbrirRevision = { "type txtUsuario tecnico", "type txtPassword 1234", "tap btnEntrar", "tap list 1 entrar", "tap btnGuardarCambios", "wait 1" };

        /// <summary>The screen after the last command that starts with pComando.</summary>
        static string Tras(string pSalida, string pComando) => pSalida.Substring(pSalida.LastIndexOf("> " + pComando, StringComparison.Ordinal));

        static string[] Con(string[] pInicio, params string[] pComandos) => [.. pInicio, .. pComandos];

        /// <summary>The revision's pre-close confirmed and signed by both (what the close test and the reopen test do).</summary>
        static readonly string[] Precerrar = { "tap btnDescargarRevision", "tap btnSi", "wait 1", "hold imgFinalizarRevision", "tap btnDialogAceptar", "wait 2", "tap Si",
            "tap btnFirmaTecnico", "sign padFirmaRevision", "tap imgAcoptarFirma", "tap btnFirmaCliente", "sign padFirmaRevision", "tap imgAcoptarFirma", "tap btnEnviarFirmas", "wait 2" };

        [Fact]
        public void LaListaDeRevisionesCargaFiltraPorEstadoYCentroYAbreUnaRevision()
        {
            string salida = DeviceTests.Usar(Con(Entrar, "tap btnRevisiones", "tap btnFiltrar", "tap rbIniciadas", "tap btnAceptarFiltroRevisiones",
                "tap btnFiltrar", "tap rbCerradas", "pick spinnerCentroReal 1", "tap btnAceptarFiltroRevisiones", "tap listRevisions 0 imgEntrarRevision", "tap btnSeguimActividadSI"));

            string[] pantallas = salida.Split("\n> ");
            Assert.Matches(@"listRevisions +ListView, 1 rows\n +\[0\] REV-0001 ", pantallas[4]);
            Assert.Contains("rbIniciadas              RadioButton \"Precerradas\" [x]", pantallas[6]);
            Assert.Contains("listRevisions            ListView, 0 rows", pantallas[7]);
            Assert.Contains("spinnerCentroReal        Spinner \"Edificio Las Palmeras\"", pantallas[10]);
            Assert.Matches(@"listRevisions +ListView, 1 rows\n +\[0\] REV-0001 ", pantallas[11]);
            Assert.StartsWith("tap btnSeguimActividadSI\n== DetalleRevision", pantallas[13]);
        }

        [Fact]
        public void ElTecnicoYElClienteFirmanElCierre_ElServidorRecibeLaRevisionPrecerradaConSusFirmas()
        {
            string carpeta = DeviceTests.NuevaCarpeta();
            string salida = DeviceTests.UsarEn(carpeta, Con(AbrirRevision, Precerrar));

            Assert.Contains("btnQuitarFirmaCliente", Tras(salida, "tap imgAcoptarFirma"));
            Assert.StartsWith("== Trabajos", Tras(salida, "tap btnEnviarFirmas").Split('\n', 2)[1]);
            string servidor = DeviceTests.Servidor(carpeta);
            Match fila = Regex.Match(servidor, @"<Revision>(?:(?!</Revision>).)*<codigo>REV-0001</codigo>(?:(?!</Revision>).)*</Revision>", RegexOptions.Singleline);
            Assert.True(fila.Success, "the server has no revision REV-0001");
            Assert.Contains("<precerrado>1</precerrado>", fila.Value);
            Assert.Matches("<firma>[^<]{20,}</firma>", fila.Value);
            Assert.Matches("<firmacliente>[^<]{20,}</firmacliente>", fila.Value);
        }

        [Fact]
        public void UnaRevisionPrecerradaSeReabre_VuelveASerEditable()
        {
            string salida = DeviceTests.Usar(Con(AbrirRevision, Con(Precerrar, "tap list 1 entrar", "wait 1", "hold imgReAbrir", "wait 2", "back", "tap list 1 entrar", "wait 1")));

            Assert.Contains("imgFinalizarRevision     ImageView (disabled)", Tras(salida, "hold imgReAbrir"));
            Assert.Contains("La revisión volverá a ser una revisión pendiente", Tras(salida, "hold imgReAbrir"));
            Assert.DoesNotContain("(disabled)", Tras(salida, "tap list 1 entrar").Split("lstDetalleRevision")[0]);
        }

        [Fact]
        public void AlVolverDeLosEquiposLaZonaMuestraSuEstadoNuevo()
        {
            string salida = DeviceTests.Usar(Con(AbrirRevision, "pick lstDetalleRevision 2", "pick lstDetalleRevision 2.0", "wait 1", "hold lstEquipos 0", "pick lstDetalleRevisionEquipo 3",
                "tap lstDetalleRevisionEquipo 3.1 tvValorRevision", "pick dialogValorAtributo_spinnerValoresAtributo 1", "back", "tap imgVolverEquipos", "wait 2"));

            Assert.Contains("[2.0] Extintores - Extintor | Sin Comenzar Total: 1 Revisados:0 Anomalias:0", salida.Split("\n> ")[7]);
            Assert.Contains("[2.0] Extintores - Extintor | En Proceso Total: 1 Revisados:0 Anomalias:1", Tras(salida, "wait 2"));
        }

        [Fact]
        public void LaSincronizacionDeLaRevisionEnviaLoValoradoQueNoSeEnvioAlSalir()
        {
            string[] valorar = Con(AbrirRevision, "pick lstDetalleRevision 2", "pick lstDetalleRevision 2.0", "wait 1", "hold lstEquipos 0", "pick lstDetalleRevisionEquipo 3",
                "tap lstDetalleRevisionEquipo 3.0 tvValorRevision", "type dialogValorAtributo_txtvalorAtributo 13 bar", "tap oK_BTN", "back", "back", "wait 1");
            string sinSincronizar = DeviceTests.NuevaCarpeta(), sincronizada = DeviceTests.NuevaCarpeta();
            DeviceTests.UsarEn(sinSincronizar, valorar);
            DeviceTests.UsarEn(sincronizada, Con(valorar, "hold imgEnviarRevision", "tap btnDialogAceptar", "wait 2"));

            Assert.DoesNotContain("13 bar", DeviceTests.Servidor(sinSincronizar));
            Assert.Contains("<valorrevision>13 bar</valorrevision>", DeviceTests.Servidor(sincronizada));
        }

        [Fact]
        public void EnLaPrevisionDeMaterialesSeAgregaUnArticuloYSuConsumo_ElServidorLosRecibe()
        {
            string carpeta = DeviceTests.NuevaCarpeta();
            string salida = DeviceTests.UsarEn(carpeta, Con(AbrirRevision, "tap btnMaterialesGeneral", "wait 1", "tap imgAgregarItem", "pick spProductoPrevision 1",
                "type txtCantidadPrevista 3", "tap imgGuardarPrevision", "tap buttonAgregarMaterialRevision", "type txt_cantidad 1", "tap button_confirmar", "back", "wait 1", "back", "wait 1"));

            Assert.Contains("[1] ART-002 | Pasador de seguridad | 3 | 1", salida.Split("\n> ")[17]);
            string servidor = DeviceTests.Servidor(carpeta);
            Assert.Matches(@"(?s)<MaterialPrevisionEntidad>(?:(?!</MaterialPrevisionEntidad>).)*<IdObjProducto>ART-002</IdObjProducto>\s*<cantidad>3</cantidad>", servidor);
            Assert.Matches(@"(?s)<MaterialRevisionGeneral>(?:(?!</MaterialRevisionGeneral>).)*<idobjproducto>ART-002</idobjproducto>\s*<cantidad>1</cantidad>", servidor);
        }

        [Fact]
        public void SeAgregaUnGastoALaRevision_ElServidorLoRecibeYTrabajosLoLista()
        {
            string carpeta = DeviceTests.NuevaCarpeta();
            string salida = DeviceTests.UsarEn(carpeta, Con(AbrirRevision, "tap btnGastos", "tap imgAgregarGasto", "pick spDlgGastos 1", "type txtDlgImporteGasto 8,40",
                "type txtObservacionesIntervencion Comida en obra", "tap btnAceptarGasto", "back", "back", "tap btnGastosAsistencia"));

            Assert.Contains("[0] Aparcamiento | GA26-00001 |", Tras(salida, "tap btnGastos"));
            Assert.Matches(@"\[1\] Dietas \| [^|]+ \| [^|]+ \| 8,4 \| Comida en obra", Tras(salida, "tap btnGastosAsistencia"));
            Assert.Matches(@"(?s)<GastoActividad>(?:(?!</GastoActividad>).)*<CodigoDocumentoVinculado>REV-0001</CodigoDocumentoVinculado>(?:(?!</GastoActividad>).)*<importe>8.4</importe>", DeviceTests.Servidor(carpeta));
        }
    }
}
