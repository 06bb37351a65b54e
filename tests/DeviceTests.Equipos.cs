/*
 * Drives the device through scripted steps on a zone of a revision and checks the screen
 * transcript and the data that reaches the server for equipment work: adding, editing and
 * duplicating an extinguisher, bulk values and bulk review, search by code or scanner,
 * observations, photo and comment, pickup generation, the screen menu and the PDF history. Scripts
 * are built with Con on the shared Zona or AbrirRevision steps. Tests that inspect stored rows run
 * in their own NuevaCarpeta folder with UsarEn and then read it with Filas, Campo, Servidor and
 * Fila. Assertions find a step's output by its exact step text, so a step edited in a script must
 * be edited in its assertion too.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static Tests.DeviceTests;

namespace Tests
{
    /// <summary>The equipment of a zone of the inspection REV-0001 (Planta baja: the extinguisher EXT-0001) through the device.</summary>
    public class DeviceTestsEquipos
    {
        [Fact]
        public void ElTecnicoAgregaUnExtintorYLoValora_ElServidorRecibeElEquipoYSuResultado()
        {
            // Each test that reads stored rows takes its own folder, so Single below only sees
            // what this script created.
            string carpeta = NuevaCarpeta();
            // The new extinguisher, saved as EXT-0009, becomes row 1 of lstEquipos, which is why
            // the rating is done by holding row 1 and not row 0.
            string pantalla = UsarEn(carpeta, Con(Zona, "tap imgViewSeleccionarEquipo", "tap Agregar equipo", "tap lstListado 0",
                "type pdicedit_edtxtvalor EXT-0009", "tap pdiacedit_btnok", "tap btnGuardarEquipo", "wait 1",
                "hold lstEquipos 1", "pick lstDetalleRevisionEquipo 3", "tap lstDetalleRevisionEquipo 3.0 tvValorRevision",
                "type dialogValorAtributo_txtvalorAtributo 11 bar", "tap oK_BTN", "back", "tap imgVolverEquipos", "wait 3"));

            Assert.Contains("== AgregarEquipo \"Agregar Equipo - Extintor\"", pantalla);
            // After saving, the list has a second row, at index 1, not yet reviewed.
            Assert.Contains("[1] 2 - No revisado", Tras(pantalla, "tap btnGuardarEquipo"));
            string servidor = Servidor(carpeta);
            // Single fails if the code was stored zero times or twice, so this also checks that
            // saving did not store the equipment twice.
            var equipo = Filas(carpeta, "Equipamiento").Single(f => Campo(f, "codigo") == "EXT-0009");
            // IdObjZona_Centro 1 ties the new equipment to the zone the script was working in.
            Assert.Equal("1", Campo(equipo, "IdObjZona_Centro"));
            string id = Campo(equipo, "IdObjeto");
            // The server's result row is found by the typed value and must name the IdObjeto the
            // device gave the equipment, so rating and equipment stay linked after the sync.
            string resultado = Fila(servidor, "ResultadoRevision", "<valorrevision>11 bar</valorrevision>");
            Assert.Contains("<idObjEquipamiento>" + id + "</idObjEquipamiento>", resultado);
            // The new equipment is also queued in EquipamientoRevisar under that same id.
            Assert.Contains(Filas(carpeta, "EquipamientoRevisar"), f => Campo(f, "IdObjEquipamiento") == id);
        }

        [Fact]
        public void ElTecnicoCorrigeElNumeroDeSerieDelExtintorYLoDuplica_ElServidorRecibeAmbos()
        {
            string carpeta = NuevaCarpeta();
            // Edit works on row 0; list entry 2 is the serial number, changed to PS-9999 before
            // duplicating, and in the copy only the code, list entry 0, is changed to EXT-0009.
            string pantalla = UsarEn(carpeta, Con(Zona, "tap lstEquipos 0", "tap imgViewSeleccionarEquipo", "tap Editar equipo", "tap lstListado 2",
                "type pdicedit_edtxtvalor PS-9999", "tap pdiacedit_btnok", "tap btnGuardarEquipo",
                "tap imgViewSeleccionarEquipo", "tap Duplicar equipo", "tap lstListado 0", "type pdicedit_edtxtvalor EXT-0009", "tap pdiacedit_btnok",
                "tap btnGuardarEquipo", "wait 1", "tap imgVolverEquipos", "wait 3"));

            // Before the change, the edit screen shows the stored serial PS-2231.
            Assert.Contains("[2] Nº de serie | PS-2231", Tras(pantalla, "tap Editar equipo"));
            // The duplicate starts from the edited values, so it already shows PS-9999.
            Assert.Contains("[2] Nº de serie | PS-9999", Tras(pantalla, "tap Duplicar equipo"));
            Assert.Contains("[1] 2 - No revisado", Tras(pantalla, "tap btnGuardarEquipo"));
            var equipos = Filas(carpeta, "Equipamiento").Where(f => Campo(f, "numeroserie") == "PS-9999").ToArray();
            // Both rows share the new serial; sorting the codes makes the check independent of row
            // order.
            Assert.Equal(new[] { "EXT-0001", "EXT-0009" }, equipos.Select(f => Campo(f, "codigo")).OrderBy(c => c).ToArray());
            // The description is copied unchanged into the duplicate.
            Assert.All(equipos, f => Assert.Equal("Extintor polvo ABC 6 kg", Campo(f, "descripcion")));
        }

        [Fact]
        public void ElTecnicoAplicaUnValorATodosLosEquipos_ElServidorLoRecibeAlMomentoConSuConformidad()
        {
            string carpeta = NuevaCarpeta();
            // The value dialog applies one attribute value to every equipment of the zone at once;
            // spinner entry 0 is the value picked.
            string pantalla = UsarEn(carpeta, Con(Zona, "tap imgAplicarValorAtributo", "pick spnComboValores 0", "tap btnAplicarCampo", "tap btnOk", "wait 3"));

            // The dialog offers the Estado general attribute as a spinner.
            Assert.Contains("spnCombo                 Spinner \"Estado general\"", pantalla);
            // Picking entry 0 stores Correcto, for attribute 2 on equipment 1, with aprobado set
            // to 1, the conformity the test name refers to.
            var resultado = Filas(carpeta, "ResultadoRevision").Single(f => Campo(f, "valorrevision") == "Correcto");
            Assert.Equal("2", Campo(resultado, "idObjAtributoRevision"));
            Assert.Equal("1", Campo(resultado, "idObjEquipamiento"));
            Assert.Equal("1", Campo(resultado, "aprobado"));
        }

        [Fact]
        public void ElTecnicoPasaTodosLosEquiposARevisados_ElServidorLoRecibeAlMomentoYLaZonaLosCuentaRevisados()
        {
            // The pressure, a mandatory attribute, is rated first: without it the equipment is only partly reviewed.
            string[] revisarTodos = Con(Zona, "hold lstEquipos 0", "pick lstDetalleRevisionEquipo 3", "tap lstDetalleRevisionEquipo 3.0 tvValorRevision",
                "type dialogValorAtributo_txtvalorAtributo 12 bar", "tap oK_BTN", "back", "tap imgModoMasivoEquipos", "tap btnConfirmacionSi", "wait 8");
            // Both runs below reuse revisarTodos; the second runs in a separate folder and goes on
            // into Garaje, so each folder holds only its own run.
            string carpeta = NuevaCarpeta();
            string pantalla = UsarEn(carpeta, revisarTodos);
            // Then Garaje's equipment too: the Revisiones list counts the reviewed equipment of both zones.
            string zonas = NuevaCarpeta();
            // From the zone list, pick lstDetalleRevision 1 and then 1.0 open Garaje, whose
            // extinguisher is rated 10 bar and bulk reviewed the same way.
            string zona = UsarEn(zonas, Con(revisarTodos, "tap imgVolverEquipos", "wait 2", "pick lstDetalleRevision 1", "pick lstDetalleRevision 1.0", "wait 1",
                "hold lstEquipos 0", "pick lstDetalleRevisionEquipo 3", "tap lstDetalleRevisionEquipo 3.0 tvValorRevision", "type dialogValorAtributo_txtvalorAtributo 10 bar",
                "tap oK_BTN", "back", "tap imgModoMasivoEquipos", "tap btnConfirmacionSi", "wait 8", "tap imgVolverEquipos", "wait 2", "back", "tap btnRevisiones"));

            Assert.Contains("¿Seguro quiere pasar a revisados todos los equipos?", pantalla);
            Assert.Contains("La revision de todos los equipos se ha completado", Tras(pantalla, "tap btnConfirmacionSi"));
            // The trailing newline makes the row end at Revisado, so a row reading Revisado
            // parcial would not match.
            Assert.Contains("[0] 1 - Revisado\n", Tras(pantalla, "wait 8"));
            // In EquipamientoRevisar the equipment 1 row carries Revisado 2 after the bulk review.
            Assert.Contains(Filas(carpeta, "EquipamientoRevisar"), f => Campo(f, "IdObjEquipamiento") == "1" && Campo(f, "Revisado") == "2");
            Assert.Contains("[2.0] Extintores - Extintor | Completada Total: 1 Revisados:1 Anomalias:0", Tras(zona, "wait 2"));
            // The Revisiones row lists both zones and counts 2 reviewed out of 2.
            Assert.Contains("| Planta baja,Garaje | 2 | 2  {imgEntrarRevision}", Tras(zona, "tap btnRevisiones"));
            // Another device on that server reads the same, in the list and in the zones of the downloaded revision.
            Directory.Delete(Path.Combine(zonas, "telefono"), true);
            // The download is confirmed with btnSi, and the zone list is opened at pick
            // lstDetalleRevision 2 before going back to Revisiones.
            string otro = UsarEn(zonas, Con(AbrirRevision, "tap btnDescargarRevision", "tap btnSi", "wait 2", "pick lstDetalleRevision 2", "back", "tap btnRevisiones"));
            Assert.Contains("[2.0] Extintores - Extintor | Completada Total: 1 Revisados:1 Anomalias:0", Tras(otro, "pick lstDetalleRevision 2"));
            Assert.Contains("| Planta baja,Garaje | 2 | 2  {imgEntrarRevision}", Tras(otro, "tap btnRevisiones"));
        }

        [Fact]
        public void ElTecnicoBuscaUnExtintorPorSuCodigoEscritoOLeidoConElEscaner()
        {
            // The first search is accepted with an empty value, then EXT-0007 and EXT-0001 are
            // typed; later the barcode option and the Leer código menu reach the same
            // extinguisher.
            string pantalla = Usar(Con(Zona, "tap imgSearchEquipment", "tap btnAceptarBusqueda", "type txtValorBusqueda EXT-0007",
                "tap btnAceptarBusqueda", "type txtValorBusqueda EXT-0001", "tap btnAceptarBusqueda", "back",
                "tap imgSearchEquipment", "tap rbBusquedaCodigoBarras", "tap btnAceptarBusqueda", "scan EXT-0001",
                "back", "back", "pick lstDetalleRevision 2.0", "wait 1", "menu Leer código", "type EditText EXT-0001", "tap Buscar", "wait 1", "back"));

            // EXT-0007 gives the not-found message.
            Assert.Contains("No se encontro el equipo especificado", Tras(pantalla, "type txtValorBusqueda EXT-0007"));
            // The expected text joins the accept tap with the next screen header, so the detail
            // screen must open directly on that tap.
            Assert.Contains("> tap btnAceptarBusqueda\n== DetalleRevisionEquipo", Tras(pantalla, "type txtValorBusqueda EXT-0001"));
            // StartsWith on the second line requires the detail screen to be the one shown right
            // after the scan, not one that only appears later.
            Assert.StartsWith("== DetalleRevisionEquipo", Tras(pantalla, "scan EXT-0001").Split('\n')[1]);
            // The code read with the reader on the zone opened again opens the extinguisher once: back is the zone's list.
            Assert.StartsWith("== DetalleRevisionEquipo", Tras(pantalla, "tap Buscar").Split('\n')[1]);
            // A single back from that detail returns to RevisionEquipos.
            Assert.StartsWith("== RevisionEquipos", Tras(pantalla, "back").Split('\n')[1]);
        }

        [Fact]
        public void ElTecnicoVeLasObservacionesDeLaZona()
        {
            // The observation list menu offers Observaciones del técnico, which opens that list.
            string pantalla = Usar(Con(Zona, "tap btnListarObservaciones", "tap Observaciones del técnico"));

            // Only the output after that choice is checked, so text shown earlier on the zone
            // screen cannot satisfy these asserts.
            string lista = Tras(pantalla, "tap Observaciones del técnico");
            Assert.Contains("== ListadoObservacionesTecnico \"Observaciones del técnico\"", lista);
            Assert.Contains("Extintor tapado por una estanteria", lista);
        }

        [Fact]
        public void ElTecnicoVeElConjuntoDelExtintorLoFotografiaComentaYCalificaSusAtributos_ElServidorRecibeFotoYComentario()
        {
            string carpeta = NuevaCarpeta();
            // Group 1 opens the set, group 3 holds the attributes: 3.0 gets a photo with the note
            // Manometro rayado and the comment Aguja floja, and 3.1 gets its result from spinner
            // entry 1.
            string pantalla = UsarEn(carpeta, Con(Zona, "hold lstEquipos 0", "pick lstDetalleRevisionEquipo 1", "pick lstDetalleRevisionEquipo 3",
                "tap lstDetalleRevisionEquipo 3.0 imgFotoRevision", "type edValor Manometro rayado", "tap btAceptar",
                "tap lstDetalleRevisionEquipo 3.0 imgComentario", "type edValor Aguja floja", "tap btAceptar",
                "tap lstDetalleRevisionEquipo 3.1 imgResultadoAtributo", "pick dialogValorAtributo_spinnerValoresAtributo 1",
                "back", "tap imgVolverEquipos", "wait 3"));

            // The group "Conjunto" shows the extinguisher's set, CONJ-01.
            Assert.Contains("[1.0] Extintores de planta baja", Paso(pantalla, "pick lstDetalleRevisionEquipo 1"));
            // The whole transcript is checked, so an app error at any step fails the test.
            Assert.DoesNotContain("! app error", pantalla);
            // After the photo is accepted, the pressure row reads 1.
            Assert.Contains("[3.0] PRES - Presion del manometro | 1", Tras(pantalla, "tap btAceptar"));
            // Spinner entry 1 sets Estado general to Defectuoso.
            Assert.Contains("[3.1] EST - Estado general | Defectuoso", Tras(pantalla, "pick dialogValorAtributo_spinnerValoresAtributo 1"));
            string servidor = Servidor(carpeta);
            // The CapturaRevision row spells the tag idobjAtributoRevision, in lower case, unlike
            // ResultadoRevision below; each assert uses the spelling of its own row.
            Assert.Contains("<idobjAtributoRevision>1</idobjAtributoRevision>", Fila(servidor, "CapturaRevision", "<observaciones>Manometro rayado</observaciones>"));
            Assert.Contains("<idObjAtributoRevision>1</idObjAtributoRevision>", Fila(servidor, "ResultadoRevision", "Aguja floja"));
        }

        [Fact]
        public void AtrasGuardaLaValoracion_LaSincronizacionLaEnvia()
        {
            // Rates the pressure 12 bar and leaves with two backs, without tapping
            // imgVolverEquipos, to check that back alone keeps the rating.
            string[] valorar = Con(Zona, "hold lstEquipos 0", "pick lstDetalleRevisionEquipo 3",
                "tap lstDetalleRevisionEquipo 3.0 tvValorRevision", "type dialogValorAtributo_txtvalorAtributo 12 bar", "tap oK_BTN", "back", "back", "wait 3");
            // Three folders: one never synced, one sent with hold imgEnviarRevision, and one where
            // the zone is opened again and re-rated.
            string sinSincronizar = NuevaCarpeta(), sincronizada = NuevaCarpeta(), carpeta = NuevaCarpeta();
            string salida = UsarEn(sinSincronizar, Con(valorar, "pick lstDetalleRevision 2.0", "wait 1"));
            UsarEn(sincronizada, Con(valorar, "hold imgEnviarRevision", "tap btnDialogAceptar", "wait 2"));
            string pantalla = UsarEn(carpeta, Con(valorar, "pick lstDetalleRevision 2.0", "hold lstEquipos 0", "pick lstDetalleRevisionEquipo 3",
                "tap lstDetalleRevisionEquipo 3.0 tvValorRevision", "type dialogValorAtributo_txtvalorAtributo 15 bar", "tap oK_BTN", "back", "tap imgVolverEquipos", "wait 3",
                "pick lstDetalleRevision 2.0", "back", "wait 2"));

            // Two backs from the equipment detail lead to DetalleRevision.
            Assert.Contains("== DetalleRevision", Paso(salida, "wait 3"));
            // Reopening the zone shows the equipment as partly reviewed, so the rating survived
            // the backs.
            Assert.Contains("[0] 1 - Revisado parcial", Tras(salida, "wait 1"));
            // Without a sync, the server text has no 12 bar.
            Assert.DoesNotContain("12 bar", Servidor(sinSincronizar));
            // Sending the revision delivers the value stored by back.
            Assert.Contains("<valorrevision>12 bar</valorrevision>", Servidor(sincronizada));
            // Re-rating after reopening stores 15 bar locally.
            Assert.Contains(Filas(carpeta, "ResultadoRevision"), f => Campo(f, "valorrevision") == "15 bar");
            // After the last back the screen is DetalleRevision again.
            Assert.StartsWith("== DetalleRevision", Tras(pantalla, "wait 2").Split('\n')[1]);
        }

        [Fact]
        public void ElTecnicoGeneraLaRecogidaDelExtintor_ElServidorLaRecibe()
        {
            string carpeta = NuevaCarpeta();
            // The pickup search lists the zone's equipment; row 0 is selected, accepted and
            // confirmed, and the generated pickup is saved with bt_guardar.
            string pantalla = UsarEn(carpeta, Con(Zona, "tap imgRecogidaSearchEquipment", "tap lstListado 0 Seleccionar", "tap Aceptar", "tap Si", "wait 2",
                "tap bt_guardar", "wait 3"));

            // Row 0 of the pickup list is EXT-0001.
            Assert.Contains("[0] Seleccionar | EXT-0001", Tras(pantalla, "tap imgRecogidaSearchEquipment"));
            string recogida = Tras(pantalla, "wait 2");
            Assert.Contains("== MainTabsRecogidasEntregas", recogida);
            // The pickup screen shows the description naming the source revision.
            Assert.Contains("\"Generada desde revision REV-0001\"", recogida);
            string servidor = Servidor(carpeta);
            // The Recogida row is found by that description; its IdObjeto must be the
            // IdObjRecogida of the server's RecogidaEquipamiento row that carries equipment 1.
            string id = Campo(Filas(carpeta, "Recogida").Single(f => Campo(f, "descripcion") == "Generada desde revision REV-0001"), "IdObjeto");
            Assert.Contains("<IdObjEquipamiento>1</IdObjEquipamiento>", Fila(servidor, "RecogidaEquipamiento", "<IdObjRecogida>" + id + "</IdObjRecogida>"));
        }

        [Fact]
        public void ElMenuDeLaPantallaAbreElControlDeActividadYPreguntaAntesDeSalir()
        {
            // The activity dialog is closed with back, and exit is refused with btnDialogNo.
            string pantalla = Usar(Con(Zona, "menu Actividad", "back", "menu Salir", "tap btnDialogNo"));

            Assert.Contains("-- dialog \"Control de Actividad\"", Tras(pantalla, "menu Actividad"));
            Assert.Contains("¿Seguro quiere salir de la aplicación?", Tras(pantalla, "menu Salir"));
            // Refusing leaves the app on RevisionEquipos.
            Assert.StartsWith("== RevisionEquipos", Tras(pantalla, "tap btnDialogNo").Split('\n')[1]);
        }

        [Fact]
        public void ElTecnicoVeElHistorialDelExtintorEnPdf()
        {
            string carpeta = NuevaCarpeta();
            // Row 0's history is printed; ButtonAddTask starts the document, and the wait lets the
            // viewer open.
            string pantalla = UsarEn(carpeta, Con(Zona, "tap lstEquipos 0", "tap imgPrintHojaVida", "tap ButtonAddTask", "wait 2"));

            string visor = Tras(pantalla, "wait 2");
            Assert.Contains("== DocumentActivity", visor);
            string ruta = visor.Substring(visor.IndexOf("PDF: file://", StringComparison.Ordinal) + 12).Split('"')[0];
            // A PDF file begins with %PDF, so this checks a real PDF was written at that path.
            Assert.StartsWith("%PDF", File.ReadAllText(ruta));
        }
    }
}
