/*
 * Drives the device through scripted steps around the notice AV26-00001: opening it, editing its
 * activities, messages and documents, pre-closing it with the customer's signature, and linking a
 * state change to it. Each test adds its steps with Con to the shared login Entrar and runs them
 * with Usar or UsarEn. It then reads back the screen text around single steps with Paso and Tras.
 * Tests that check the server run in a fresh folder from NuevaCarpeta and read that folder's
 * server store with Servidor, Filas and Campo.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;
using static Tests.DeviceTests;

namespace Tests
{
    /// <summary>The notice AV26-00001 through the device: from Trabajos and from the notices list to its tabs.</summary>
    public class DeviceTestsAviso
    {
        [Fact]
        public void ElTecnicoAbreElAvisoYVeSusDatosYActividades()
        {
            // The detours through Actividades, the notices icon and Revisiones come before the
            // last entry. This way one run shows the notice opened first from Trabajos and then
            // from the list.
            string pantalla = Usar(Con(Entrar, "tap list 0 entrar", "tap Aceptar", "tap btnDos", "back", "tap imgAvisos", "back", "tap btnRevisiones", "tap btnResponderAvisos", "tap list 0 imgEntrarAviso"));
            string datos = Paso(pantalla, "tap Aceptar");
            // Carriage returns are removed so the prefix check holds whatever line endings the
            // screen text uses.
            Assert.StartsWith("> tap Aceptar\n== MainTabsAvisos", datos.Replace("\r", ""));
            Assert.Contains("AV26-00001", datos);
            Assert.Contains("Fuga en BIE del garaje", datos);
            Assert.Contains("lblIntervencionCabZona   TextView \"Edificio Las Palmeras\"", datos);
            // The activities tab, opened with btnDos, still shows the notice's original activity
            // text.
            Assert.Contains("Cliente avisa de goteo en la BIE de la planta -1", Paso(pantalla, "tap btnDos"));

            string avisos = Paso(pantalla, "tap imgAvisos");
            Assert.Contains("== ListadoAvisos1 \"Avisos\"", avisos);
            Assert.Contains("[0] AV26-00001 | ", avisos);

            // Opened again from the notices list (here through Revisiones), it shows its first page.
            datos = Tras(pantalla, "tap list 0 imgEntrarAviso");
            Assert.Contains("== MainTabsAvisos", datos);
            Assert.Contains("btnDos                   Button \"Actividades\"", datos);
            Assert.Contains("txtEstadoAviso           TextView \"Pendiente\"", datos);
            Assert.Contains("Fuga en BIE del garaje", datos);
        }

        [Fact]
        public void ElTecnicoRespondeElAviso_ElServidorTieneSusActividadesMensajesYDocumentos()
        {
            // A fresh folder keeps this test's server store apart from those of the other tests.
            string carpeta = NuevaCarpeta();
            // On activities, the original is deleted, a new one is added and then edited. On
            // btnTres a message is added. On btnCuatro a document is added and deleted, then
            // another is added and edited. Each save or delete is followed by a two-second wait
            // before the next tap.
            string pantalla = UsarEn(carpeta, Con(Entrar, "tap list 0 entrar", "tap Aceptar",
                "tap btnDos", "tap lstAviso 0", "tap btnEliminarAviso", "wait 2",
                "tap btnAgregarAviso", "type txtDescripcionAviso Cambiada la junta", "tap btnGuardarAviso", "wait 2",
                "tap lstAviso 0", "type txtDescripcionAviso Cambiada la junta de la BIE", "tap btnGuardarAviso", "wait 2",
                "tap btnTres", "tap btnAgregarAviso", "type txtDescripcionAviso Pasamos el jueves", "tap btnGuardarAviso", "wait 2",
                "tap btnCuatro", "tap btnAgregarAviso", "type txtDescripcionAviso Foto de la valvula", "tap btnGuardarAviso", "wait 2",
                "tap lstAviso 0", "tap btnEliminarAviso", "wait 2",
                "tap btnAgregarAviso", "type txtDescripcionAviso Foto de la junta", "tap btnGuardarAviso", "wait 2",
                "tap lstAviso 0", "type txtDescripcionAviso Foto de la junta de la BIE", "tap btnGuardarAviso", "wait 2"));
            // Each list held one row before its deletion, so a deletion leaves it with none.
            Assert.Contains("lstAviso                 ListView, 0 rows", Tras(pantalla, "tap btnEliminarAviso"));
            Assert.Contains("| Foto de la junta de la BIE", Tras(pantalla, "tap btnGuardarAviso"));

            string servidor = Servidor(carpeta);
            // The original activity was deleted on the device, so its text must be absent from the
            // server too.
            Assert.DoesNotContain("Cliente avisa de goteo", servidor);
            // The newline and indentation belong to the expected server XML. Each description is
            // checked together with the tipoAviso after it: 1 for the activity, 2 for the message.
            Assert.Contains("<descripcion>Cambiada la junta de la BIE</descripcion>\n    <tipoAviso>1</tipoAviso>", servidor);
            Assert.Contains("<descripcion>Pasamos el jueves</descripcion>\n    <tipoAviso>2</tipoAviso>", servidor);
            // Added, then removed: the removal reached the server too. The document edited keeps its image.
            Assert.DoesNotContain("Foto de la valvula", servidor);
            // Single fails unless exactly one document row reached the server; the deleted
            // document must not be among them.
            XElement documento = Filas(carpeta, "AvisoDocumento").Single();
            Assert.Equal("Foto de la junta de la BIE", Campo(documento, "observacion"));
            Assert.NotEqual("", Campo(documento, "documento"));
        }

        [Fact]
        public void ElTecnicoCierraElAvisoConLaFirmaDelCliente_ElServidorLoTienePrecerradoYElAvisoYaNoTomaActividades()
        {
            string carpeta = NuevaCarpeta();
            // The first accept comes before signing and must be refused. After signing, the second
            // accept closes the notice, which is then reopened from the job list so its activities
            // can be checked.
            string pantalla = UsarEn(carpeta, Con(Entrar, "tap list 0 entrar", "tap Aceptar",
                "tap btnCerrarAviso", "tap btnAceptarCierreAviso", "sign firmaClienteAviso", "tap btnAceptarCierreAviso", "wait 2",
                "tap btnCerrarMainTab", "tap list 0 entrar", "tap btnDos", "tap lstAviso 0"));
            Assert.Contains("toast: La firma del cliente es obligatoria", pantalla);
            Assert.Contains("txtEstadoAviso           TextView \"Precerrado\"", Tras(pantalla, "wait 2"));
            Assert.DoesNotContain("btnCerrarAviso", Paso(pantalla, "wait 2"));

            // Opened again, the pre-closed notice is read-only: no new activity, no edit, no removal.
            string actividades = Tras(pantalla, "tap btnDos");
            Assert.DoesNotContain("btnAgregarAviso", actividades);
            Assert.Contains("txtDescripcionAviso      EditText \"Cliente avisa de goteo en la BIE de la planta -1\" (disabled)", actividades);
            Assert.DoesNotContain("btnGuardarAviso", actividades);
            Assert.DoesNotContain("btnEliminarAviso", actividades);

            string servidor = Servidor(carpeta);
            // The pre-closed notice reaches the server with IdObjEstadoAviso 3, and the signature
            // reaches it as a row whose observation names it.
            Assert.Contains("<IdObjEstadoAviso>3</IdObjEstadoAviso>", servidor);
            Assert.Contains("<observacion>Firma del cliente</observacion>", servidor);
            // The close date is written as the notice's other dates, to the second.
            Assert.Matches(@"T\d\d:\d\d:\d\d(?!\.)", Campo(Filas(carpeta, "Aviso").Single(), "fechacierre"));
        }

        [Fact]
        public void TrasUnCambioRechazadoElTecnicoSePoneATrabajarEnElAviso_ElServidorRecibeLaActividad()
        {
            string carpeta = NuevaCarpeta();
            // The first state change is refused because no revision or corrective is open. After
            // an activity is picked from cmbActividad, the second change goes through, with three
            // seconds for the send.
            string pantalla = UsarEn(carpeta, Con(Entrar, "menu Actividad", "tap img_trabajando", "tap btnCambiarEstado", "pick cmbActividad 1", "tap btnCambiarEstado", "wait 3"));
            Assert.Contains("toast: Acceda a una revision preventiva o accion correctiva", pantalla);
            Assert.Contains("Destino: AV26-00001 - Edificio Las Palmeras", pantalla);
            Assert.Contains("toast: Se cambio el estado a Trabajando", pantalla);
            string servidor = Servidor(carpeta);
            // The server row ties the activity to the notice through the notice's code.
            Assert.Contains("<CodigoAccionVinculada>AV26-00001</CodigoAccionVinculada>", servidor);
        }
    }
}
