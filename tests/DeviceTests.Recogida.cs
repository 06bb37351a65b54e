using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using static Tests.DeviceTests;

namespace Tests
{
    /// <summary>
    /// Pickups, deliveries and the workshop on the device: the lists, a pickup's card (its notes,
    /// dates, equipment and closing) and what reaches the server.
    /// </summary>
    public class DeviceTestsRecogida
    {
        /// <summary>The pickup RE26-00001 opened from its list.</summary>
        static readonly string[] AbrirRecogida = Con(Entrar, "tap btnRecogidaEntrega", "tap lstRecogidasEntregas 0 imgEntrarRecogidaEntrega", "tap btnDialogConfirmacionNO");

        [Fact]
        public void ElTecnicoAnotaLaRecogida_LaGuardaConElIconoDeCabeceraYSincroniza()
        {
            string carpeta = NuevaCarpeta();
            // The data tab shown three times, one tap of the header icon saves the note once and sends it.
            UsarEn(carpeta, Con(AbrirRecogida, "tap btnDos", "tap btnUno", "tap btnDos", "tap btnUno",
                "type txtObservacion Pendiente de retirar", "tap save_icon_header", "wait 3"));
            Assert.Contains("Pendiente de retirar", Servidor(carpeta));
            string pantalla = UsarEn(carpeta, Con(AbrirRecogida,
                "type txtObservacion Retirados 2 extintores del garaje", "tap save_icon_header", "tap btnCerrarMainTab",
                "tap imgActualizarIcono", "wait 4", "tap lstRecogidasEntregas 0 imgEntrarRecogidaEntrega",
                "tap btnDos", "tap btnAgregarEquipo", "tap lstListado 0 Seleccionar", "tap Aceptar", "tap Si", "tap save_icon_header", "wait 3"));

            Assert.Contains("Los datos se han guardado correctamente", pantalla);
            string ficha = Paso(pantalla, "tap lstRecogidasEntregas 0 imgEntrarRecogidaEntrega");
            Assert.Contains("txtCodigo                TextView \"RE26-00001\"", ficha);
            Assert.Contains("txtObservacion           EditText \"Retirados 2 extintores del garaje\"", ficha);
            Assert.DoesNotContain("Sincronizando...", ficha);
            Assert.Contains("Retirados 2 extintores del garaje", Servidor(carpeta));
            // The header icon on the Equipos tab saves and sends the equipment just added (EXT-0003).
            Assert.DoesNotContain("app error", pantalla);
            Assert.Contains(Filas(carpeta, "RecogidaEquipamiento"), f => Campo(f, "IdObjRecogida") == "1" && Campo(f, "IdObjEquipamiento") == "4");
        }

        [Fact]
        public void DesdeTrabajosCadaIconoAbreSuLista_YLaRecogidaYLaEntregaDelDiaAbrenSuFicha()
        {
            string pantalla = Usar(Con(Entrar,
                "tap imgRecogidas", "back", "tap imgEntregas", "back", "tap btnEntregas", "back", "tap btnTaller", "back", "tap imgTaller", "back",
                "tap list 3 entrar", "tap btnCancelarFechas", "tap btnCerrarMainTab", "tap list 4 entrar"));

            Assert.Contains("[0] RE26-00001 | ", Paso(pantalla, "tap imgRecogidas"));
            foreach (string icono in new[] { "tap imgEntregas", "tap btnEntregas" })
            {
                string entregas = Paso(pantalla, icono);
                Assert.Contains("Listado de Entregas", entregas);
                Assert.Contains("[0] EN26-00001 | ", entregas);
            }
            foreach (string icono in new[] { "tap btnTaller", "tap imgTaller" })
            {
                string taller = Paso(pantalla, icono);
                Assert.Contains("lstListado               ListView, 1 rows", taller);
                Assert.Contains("[0] TA26-00001 | ", taller);
            }
            string ficha = Paso(pantalla, "tap btnCancelarFechas");
            Assert.Contains("lblIntervencionCabCodigoTitulo TextView \"Recogida:\"", ficha);
            Assert.Contains("txtCodigo                TextView \"RE26-00001\"", ficha);
            ficha = Tras(pantalla, "tap list 4 entrar");
            Assert.Contains("lblIntervencionCabCodigoTitulo TextView \"Entrega:\"", ficha);
            Assert.Contains("txtCodigo                TextView \"EN26-00001\"", ficha);
        }

        [Fact]
        public void ElTecnicoCreaUnaRecogidaBuscandoClienteYCentro_LlegaAlServidorYSaleEnLaLista()
        {
            // Today, before RE26-00001's day, which alone makes the list's range when it opens.
            string hoy = DateTime.Today.ToString("dd/MM/yyyy");
            string carpeta = NuevaCarpeta();
            string pantalla = UsarEn(carpeta, Con(Entrar,
                "tap btnRecogidaEntrega", "tap imgAñadirIcono", "tap btnBuscarCliente", "type ednombrebusqueda Comunidad", "pick ednombrebusqueda 0",
                "tap btnBuscarCentro", "type ednombrebusqueda Edif", "pick ednombrebusqueda 0", "wait 2", "pick cmbTipoEquipamiento 1",
                "pick cmbAlmacen 1", "type txtDescripcion Recogida nueva de extintores", "tap txtFechaPrevista",
                "type datepickerFechaPrevista " + hoy, "type timepickerFechaPrevista 10:30", "tap btnAceptar", "tap bt_guardar", "wait 3",
                "tap btnCerrarMainTab"));

            Assert.Contains("[0] 1001 Comunidad de Propietarios Las Palmeras", Tras(pantalla, "type ednombrebusqueda Comunidad"));
            Assert.Contains("cmbCliente               Spinner \"Comunidad de Propietarios Las Palmeras\"", Paso(pantalla, "pick ednombrebusqueda 0"));
            Assert.Contains("-- dialog \"Buscar Centro\" --", Paso(pantalla, "tap btnBuscarCentro"));
            Assert.Contains("cmbCentro                Spinner \"Edificio Las Palmeras\"", Paso(pantalla, "wait 2"));
            Assert.Contains("toast: Los datos se han guardado correctamente", pantalla);
            Assert.Contains("txtFechaPrevista         TextView \"" + hoy + " 10:30\"", Paso(pantalla, "wait 3"));
            XElement nueva = Filas(carpeta, "Recogida").Single(f => Campo(f, "descripcion") == "Recogida nueva de extintores");
            Assert.StartsWith(DateTime.Today.ToString("yyyy-MM-dd") + "T10:30:00", Campo(nueva, "FechaPrevista"));
            Assert.Equal("1", Campo(nueva, "IdObjCentro"));
            Assert.Equal("1", Campo(nueva, "IdObjEstadoRecogida"));
            Assert.NotEqual("", Campo(nueva, "codigo"));
            Assert.Contains("txtCodigo                TextView \"" + Campo(nueva, "codigo") + "\"", Paso(pantalla, "wait 3"));
            string lista = Tras(pantalla, "tap btnCerrarMainTab");
            Assert.Contains("lstRecogidasEntregas     ListView, 2 rows", lista);
            Assert.Contains("[0] " + Campo(nueva, "codigo") + " | " + hoy + " 10:30", lista);
        }

        [Fact]
        public void ElTecnicoAgregaEquiposDeLaListaYPorCodigo_QuitaDos_MarcaOtroRecogido_YAgregaYQuitaPropios()
        {
            string carpeta = NuevaCarpeta();
            string pantalla = UsarEn(carpeta, Con(AbrirRecogida,
                "tap btnDos", "tap btnAgregarEquipo", "tap lstListado 0 Seleccionar", "tap Aceptar", "tap Si",
                "tap btnEliminarFila", "tap btnaceptar",
                "hold EXT-0003", "back", "tap EXT-0003", "tap btnQuitarEquipo", "tap btnaceptar",
                "tap buttonAgregarEquipo", "tap btnAceptar", "scan EXT-0003", "tap Completado",
                "tap buttonAgregarEquipo2", "type txtLecturaEditText EXT-0002", "enter txtLecturaEditText", "tap btnCancelar",
                "tap btnTres", "tap btnAgregarEquipoPropio", "tap lstListado 0 Seleccionar", "tap Aceptar", "tap Si",
                "tap btnAgregarBarecodeEquipoPropio", "tap btnAceptar", "scan EXT-0002", "tap btnAgregarBarecodeEquipoPropio2", "type txtLecturaEditText EXT-0031", "enter txtLecturaEditText", "tap btnCancelar",
                "tap lstMateriales 0", "tap btnQuitarEquipoPropio", "tap btnaceptar",
                "tap btnUno", "tap bt_guardar", "wait 3", "tap btnDos"));

            Assert.Contains("[0] Seleccionar | EXT-0003 | Extintor polvo ABC 9 kg | PS-3310", Tras(pantalla, "tap btnAgregarEquipo"));
            string detalle = Paso(pantalla, "hold EXT-0003");
            Assert.Contains("== DetalleRevisionEquipo", detalle);
            Assert.Contains("[3] > Anomalias encontradas en el equipamiento", detalle);
            Assert.DoesNotContain("toast", detalle);
            Assert.DoesNotContain("TextView \"EXT-0003\"", Paso(pantalla, "tap buttonAgregarEquipo"));
            Assert.Contains("[1] EXT-0002 | Extintor CO2 5 kg | C-0455", Paso(pantalla, "scan EXT-0002"));
            Assert.Contains("[2] EXT-0031 | Extintor CO2 2 kg | C-0931", Paso(pantalla, "enter txtLecturaEditText"));
            string propios = Paso(pantalla, "tap btnaceptar");
            Assert.Contains("lstMateriales            ListView, 2 rows", propios);
            Assert.Contains("[0] EXT-0002 | ", propios);
            string equipos = Tras(pantalla, "tap btnDos");
            Assert.Contains("CheckedTextView \"Completado\" [ ]\n                           TextView \"EXT-0002\"", equipos);
            Assert.Contains("CheckedTextView \"Completado\" [x]\n                           TextView \"EXT-0003\"", equipos);

            // EXT-0002's first link was removed (btnEliminarFila); the code typed links it again in a new row.
            XElement[] enlaces = Filas(carpeta, "RecogidaEquipamiento").Where(f => Campo(f, "IdObjRecogida") == "1").ToArray();
            Assert.Equal(new[] { "3:0", "4:1" }, enlaces.Select(f => Campo(f, "IdObjEquipamiento") + ":" + Campo(f, "completado")).OrderBy(e => e).ToArray());
            Assert.DoesNotContain(enlaces, f => Campo(f, "IdObjeto") == "1");
            Assert.Equal(new[] { "3", "31" }, Filas(carpeta, "RecogidaEquipamientoPropio").Where(f => Campo(f, "IdObjRecogida") == "1").Select(f => Campo(f, "IdObjEquipamiento")).ToArray());
        }

        [Fact]
        public void ElTecnicoCierraLaRecogidaConLasDosFirmas_ElServidorRecibeElCierre()
        {
            string carpeta = NuevaCarpeta();
            // Both signed, the close tab is left and shown again: the signatures stay and the close takes them.
            string pantalla = UsarEn(carpeta, Con(AbrirRecogida,
                "tap btnCuatro", "sign Firma de Técnico", "sign", "tap imgAcoptarFirma",
                "sign Firma de Cliente", "sign", "tap imgAcoptarFirma",
                "type txtObservacionTecnico Sin incidencias", "tap imgGuardarObservaciones", "tap btnaceptar",
                "tap output_equipamientos", "tap btnUno", "tap btnCuatro",
                "type etDniCliente 12345678Z", "type etNombreApellido Ana Lopez", "type etObservTecnico Retirado el extintor",
                "tap btnGuardarCierre", "wait 3",
                "tap btnCerrarMainTab", "back", "tap list 4 entrar", "tap btnCancelarFechas",
                "tap btnCuatro", "sign Firma de Técnico", "sign", "tap imgAcoptarFirma", "tap btnGuardarCierre", "wait 3"));

            Assert.DoesNotContain("-- dialog \"Introduzca la firma\"", Paso(pantalla, "tap imgAcoptarFirma"));
            Assert.Contains("toast: Las observaciones de la recogida se ha guardado correctamente", pantalla);
            Assert.Contains("txtTexto2                TextView \"Total:0 Recogidos:0 Entregados:0\"", Tras(pantalla, "tap output_equipamientos"));
            Assert.Contains("toast: El cierre de la recogida se ha guardado correctamente", pantalla);
            XElement recogida = Filas(carpeta, "Recogida").Single(f => Campo(f, "codigo") == "RE26-00001");
            Assert.Equal("3", Campo(recogida, "IdObjEstadoRecogida"));
            Assert.Equal("1", Campo(recogida, "cerrada"));
            Assert.Equal("12345678Z", Campo(recogida, "dnicliente"));
            Assert.Equal("Retirado el extintor", Campo(recogida, "observaciontecnico"));
            Assert.StartsWith("iVBOR", Campo(recogida, "firma"));
            Assert.StartsWith("iVBOR", Campo(recogida, "firmacliente"));
            // The next card of the run, the delivery, is signed by the technician alone and closes.
            Assert.Contains("toast: El cierre de la entrega se ha guardado correctamente", pantalla);
            XElement entrega = Filas(carpeta, "Entrega").Single(f => Campo(f, "codigo") == "EN26-00001");
            Assert.Equal("1", Campo(entrega, "cerrada"));
            Assert.StartsWith("iVBOR", Campo(entrega, "firma"));
            Assert.Equal("", Campo(entrega, "firmacliente"));
        }

        [Fact]
        public void SinFirmaDelTecnicoNoSeCierra_YLaRecogidaCerradaSeReabreEnElServidor()
        {
            string carpeta = NuevaCarpeta();
            string pantalla = UsarEn(carpeta, Con(AbrirRecogida,
                "tap btnCuatro", "type etDniCliente 12345678Z", "tap btnGuardarCierre", "wait 1",
                "sign Firma de Técnico", "sign", "tap imgAcoptarFirma",
                "sign Firma de Cliente", "sign", "tap imgAcoptarFirma", "tap btnGuardarCierre", "wait 3",
                "tap btnUno", "tap btnReAbrir", "tap btnAceptarConfirmacion", "wait 3",
                "tap btnCuatro", "sign Firma de Técnico", "sign", "tap imgAcoptarFirma", "tap btnGuardarCierre", "wait 3"));

            Assert.Contains("toast: La firma del técnico no puede estar vacia", pantalla);
            Assert.DoesNotContain("se ha guardado correctamente", Paso(pantalla, "wait 1"));
            Assert.Contains("toast: El cierre de la recogida se ha guardado correctamente", pantalla);
            // Closed again after the reopen with the technician's signature alone: the client's from before is not stored.
            Assert.Contains("toast: El cierre de la recogida se ha guardado correctamente", Tras(pantalla, "tap btnAceptarConfirmacion"));
            // The close tab after the reopen shows blank pads, no old signature over them.
            Assert.DoesNotContain("(bitmap)", Paso(pantalla, "tap btnCuatro"));
            XElement recerrada = Filas(carpeta, "Recogida").Single(f => Campo(f, "codigo") == "RE26-00001");
            Assert.Equal("1", Campo(recerrada, "cerrada"));
            Assert.StartsWith("iVBOR", Campo(recerrada, "firma"));
            Assert.Equal("", Campo(recerrada, "firmacliente"));

            // Reopened again in a new session: what the server holds is the reopen's.
            pantalla = UsarEn(carpeta, Con(AbrirRecogida, "tap btnUno", "tap btnReAbrir", "tap btnAceptarConfirmacion", "wait 3"));
            Assert.Contains("Estado: Finalizado por el técnico", Paso(pantalla, "tap btnUno"));
            Assert.Contains("toast: La recogida se re abrio correctamente", Paso(pantalla, "tap btnAceptarConfirmacion"));
            XElement recogida = Filas(carpeta, "Recogida").Single(f => Campo(f, "codigo") == "RE26-00001");
            Assert.Equal("2", Campo(recogida, "IdObjEstadoRecogida"));
            Assert.Equal("2", Campo(recogida, "cerrada"));
            Assert.Equal("", Campo(recogida, "dnicliente"));
            Assert.Equal("", Campo(recogida, "firma"));
        }

        [Fact]
        public void ElTecnicoFiltraLasRecogidasPorEstadoYFechas_YAbreUnaManteniendola()
        {
            string desde = DateTime.Today.ToString("dd/MM/yyyy"), hasta = DateTime.Today.AddDays(5).ToString("dd/MM/yyyy");
            string pantalla = Usar(Con(Entrar,
                "tap btnRecogidaEntrega", "tap imgFiltrarIcono", "pick spnCliente 1", "tap rbTecnicoOtrosTrabajos", "tap btnFiltrar",
                "tap rbClienteDejaRecogida", "tap btnFechaDesde", "type date_picker " + desde, "tap save_button",
                "tap btnFechaHasta", "type date_picker " + hasta, "tap save_button", "tap btnFiltrar", "tap btnCancelarCalendario",
                "hold lstRecogidasEntregas 0", "tap btnDialogConfirmacionNO"));

            Assert.Contains("spnCentro                Spinner \"Todos\" (1/2)", Tras(pantalla, "pick spnCliente 1"));
            string cumplidas = pantalla.Substring(pantalla.IndexOf("> tap btnFiltrar", StringComparison.Ordinal));
            cumplidas = cumplidas.Substring(0, cumplidas.IndexOf("> tap rbClienteDejaRecogida", StringComparison.Ordinal));
            Assert.Contains("lstRecogidasEntregas     ListView, 0 rows", cumplidas);
            Assert.Contains("No se encontraron recogidas para los criterios especificados", cumplidas);
            string lista = Tras(pantalla, "tap btnCancelarCalendario");
            Assert.Contains("Listado de Recogidas - [ " + desde + " - " + hasta + " ]", lista);
            Assert.Contains("lstRecogidasEntregas     ListView, 1 rows", lista);
            Assert.Contains("RE26-00001", lista);
            Assert.Contains("txtCodigo                TextView \"RE26-00001\"", Paso(pantalla, "tap btnDialogConfirmacionNO"));
        }

        [Fact]
        public void LaRecogidaDeUnCentroQueElTecnicoNoTieneAbreConSusDatos()
        {
            // CEN-002 belongs to a group the technician is not in: the device has no copy of it.
            string carpeta = CarpetaConServidor(datos => datos.Replace("<idObjGrupoTecnico>1</idObjGrupoTecnico><codigo>CEN-002</codigo>", "<idObjGrupoTecnico>3</idObjGrupoTecnico><codigo>CEN-002</codigo>"));
            string ficha = Tras(UsarEn(carpeta, Con(Entrar, "tap list 3 entrar", "tap btnCancelarFechas")), "tap btnCancelarFechas");
            Assert.Matches(@"txtFechaPrevista +TextView ""\d\d/\d\d/\d{4} 11:00""", ficha);
        }
    }
}
