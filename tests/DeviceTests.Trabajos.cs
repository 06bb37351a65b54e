using System;
using Xunit;
using static Tests.DeviceTests;

namespace Tests
{
    /// <summary>
    /// The job list (Trabajos) and what hangs from it, through the device from Login: work done
    /// offline, the filter, the activity state, pushed messages.
    /// </summary>
    public class DeviceTestsTrabajos
    {
        [Fact]
        public void UnTiempoGeneralYOtroImputadoSinConexion_LleganAlServidorEnLaSiguienteEntradaConConexion_YElGeneralSeLista()
        {
            string carpeta = NuevaCarpeta();
            UsarEn(carpeta, Con(Entrar, "tap btnMenuTrabajoPorHoras", "tap btnNuevoTiempo", "tap optDuracion", "type txtDuracionTiempoTrabajo 60",
                "pick cmbTipoTrabajo 1", "pick cmbOtroTipoTrabajo1 1", "tap btnContinuar"));
            UsarEn(carpeta, Con(Con(new[] { "wifi off" }, AbrirRevision), "tap btnRegistroTiempos", "tap btnNuevoTiempo", "tap optDuracion",
                "type txtDuracionTiempoTrabajo 45", "pick cmbTipoTrabajo 1", "tap btnContinuar", "back"));
            Assert.DoesNotContain("<duracion>45</duracion>", Servidor(carpeta));

            Assert.Contains("| Juan Perez | 01:00 | Entrada Manual", UsarEn(carpeta, Con(Entrar, "tap btnMenuTrabajoPorHoras")));
            Assert.Contains("<duracion>45</duracion>", Servidor(carpeta));
            Assert.Single(Filas(carpeta, "RegistroTiempoTrabajo"), f => Campo(f, "CodigoDocumentoVinculado") == "");
        }

        [Fact]
        public void TrasSincronizarElFiltroDejaLosTrabajosDelEstadoElegido_TodasLosDevuelveEnOrdenDeFecha_YUnaPulsacionLargaAbreUno()
        {
            string pantalla = Usar(Con(Entrar, "tap imgActualizarTodoIcono", "wait 3",
                "tap btnFiltrar", "tap firmadas", "tap BtnConfirmar", "wait 1", "tap btnFiltrar", "tap todas", "tap BtnConfirmar", "wait 1", "hold list 2"));
            int firmadas = pantalla.IndexOf("> tap btnFiltrar", pantalla.IndexOf("> tap firmadas", StringComparison.Ordinal), StringComparison.Ordinal);
            Assert.Contains("ListView, 0 rows", pantalla.Substring(0, firmadas));
            string todas = Paso(pantalla, "wait 1");
            Assert.Matches(@"ListView, 5 rows\n +\[0\] Aviso AV26-00001.*\n +\[1\] Revision REV-0001.*\n +\[2\] Correctivo AC26-00001", todas);
            string correctivo = Tras(pantalla, "hold list 2");
            Assert.Contains("== MainTabsCorrectivos", correctivo);
            Assert.Contains("txtDescripcionProblema   EditText \"Extintor descargado en planta baja\"", correctivo);
        }

        [Fact]
        public void ConLaPlanificacionDelTecnico_ElAvisoSeListaEnElDiaDeSuFecha()
        {
            string carpeta = NuevaCarpeta();
            string datos = System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "ServidorDatos.xml"));
            string config = "<IdObjTecnico>1</IdObjTecnico><mostrarrevisionescerradas>0</mostrarrevisionescerradas>";
            int i = datos.IndexOf(config, StringComparison.Ordinal);
            Assert.True(i > 0);
            int plan = datos.IndexOf("<requierePlanificacionTrabajoTecnico>0<", i, StringComparison.Ordinal);
            datos = datos.Substring(0, plan) + "<requierePlanificacionTrabajoTecnico>1<" + datos.Substring(plan + "<requierePlanificacionTrabajoTecnico>0<".Length);
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(carpeta, "servidor"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(carpeta, "servidor", "ServidorDatos.xml"), datos);

            string pantalla = UsarEn(carpeta, Entrar);
            Assert.Matches(@"list +ListView, 1 rows\n +\[0\] Aviso AV26-00001 \|", Tras(pantalla, "tap btnEntrar"));
        }

        [Fact]
        public void LaParadaPideSuTipo_YLlegaAlServidorConLaPosicionDelDispositivo()
        {
            string carpeta = NuevaCarpeta();
            string pantalla = UsarEn(carpeta, Con(Entrar,
                "gps 43.2630 -2.9350", "menu Actividad", "tap img_parada", "tap btnCambiarEstado", "pick cmbAlerta 1", "tap btnAceptar", "wait 1", "menu Actividad"));
            Assert.Contains("-- dialog \"Seleccione el tipo de parada\"", pantalla);
            Assert.Contains("toast: Se cambio el estado a Parada", pantalla);
            Assert.Contains("txtDestino               TextView \"Tipo de parada: Descanso\"", pantalla);
            Assert.Contains(Filas(carpeta, "ActividadTecnico"), f => Campo(f, "CodigoAccionVinculada") == "Descanso" && Campo(f, "Latitud") == "43.263");
            // The job list follows the position too: the fix it heard is recorded and sent.
            Assert.Contains(Filas(carpeta, "GPS"), f => Campo(f, "latitud") == "43.263");
        }

        [Fact]
        public void LosMensajesPushSeMuestran_UnoSoloDeDatosNoRompeNada_YAvisarNuevosTrabajosPreguntaYSincroniza()
        {
            string pantalla = Usar(Con(Entrar,
                "push Aviso | Revise el extintor del garaje | json={\"IdObjTecnico\":1,\"Operacion\":3,\"MethodType\":1,\"ShowMsgBox\":true}", "wait 1",
                "push | | json={\"IdObjTecnico\":1,\"Operacion\":3,\"MethodType\":1}", "wait 1",
                "push | | json={\"IdObjTecnico\":1,\"Operacion\":2,\"TypeEntity\":\"Aviso\",\"ListFilterFields\":[{\"Field\":\"Codigo\",\"FieldValue\":\"AV26-00001\"}]}", "wait 1",
                "push Trabajos | Tiene trabajos nuevos | json={\"IdObjTecnico\":1,\"Operacion\":3,\"MethodType\":2,\"Method\":\"AvisarNuevosTrabajos\",\"AskToUser\":true}",
                "wait 1", "tap btnAceptar", "wait 4"));
            Assert.Contains("toast: Revise el extintor del garaje", pantalla);
            Assert.DoesNotContain("app error", pantalla);
            Assert.Contains("txtMessage               TextView \"Tiene trabajos nuevos\"", pantalla);
            string tras = Tras(pantalla, "tap btnAceptar");
            Assert.Matches("Iniciando sincronización con el servidor[\\s\\S]*toast: La sincronización de las revisiones ha terminado", tras);
            // The pushed deletion takes the notice out of the device's jobs.
            Assert.Contains("list                     ListView, 4 rows", Tras(pantalla, "wait 4"));
            Assert.DoesNotContain("Aviso AV26-00001", Tras(pantalla, "wait 4"));
        }

        [Fact]
        public void UnOperarioInactivoQueCierraLaSesionAlCambiarLaContrasenaVuelveAlLogin()
        {
            string carpeta = CarpetaConServidor(datos => System.Text.RegularExpressions.Regex.Replace(datos, "(<idtrab>T01</idtrab>.*?)<activo>1</activo>", "$1<activo>0</activo>"));

            string pantalla = UsarEn(carpeta, Con(Entrar, "tap btnModificarPassword", "wait 1", "tap Si"));
            Assert.Contains("Desea cerrar la sesión actual", Paso(pantalla, "wait 1"));
            Assert.StartsWith("> tap Si\n== Login", Tras(pantalla, "tap Si"));
        }
    }
}
