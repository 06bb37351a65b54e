using System;
using Entidades;
using Negocio;
using Plugin.Media.Abstractions;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The globals the corrective-action screens read.</summary>
    public static partial class Global
    {
        public enum Booleano { Falso = 0, Verdadero = 1 }

        /// <summary>The document type a work plan is linked to: 101 corrective, 102 installation.</summary>
        public enum TipoObraEnum { OrdenMantenimiento = 101, OrdenTrabajo = 102 }

        /// <summary>A stock refresh is running (set when it starts), and when it started.</summary>
        public static bool ActualizacionEnCurso;
        public static DateTime FechaIniciarActualizacion;

        /// <summary>The order type of the open corrective form (1 corrective, 2 installation).</summary>
        public static int tipoOrdenTrabajo
        {
            get { return FichasCorrectivo.tipoOrdenTrabajo; }
        }

        public static ConfigApp pConfig
        {
            get { return new ConfigNE().Get(); }
        }

        /// <summary>Waits for the sync slot; FinalizarTareaSincronizacion frees it.</summary>
        public static void IniciarTareaSincronizacion()
        {
            EsperarTareaSincronizacion().Wait();
        }

        /// <summary>IdObjEstadoCorrectivo of an order as its list colours it (3 and 5 are Enums.EstadoCorrectivo's completed states;
        /// PendienteMaterial is 6, a number no other state has).</summary>
        public enum EstadoCorrectivoEnum { Pendiente = 1, Ejecucion = 2, Cerrado = 4, PendienteMaterial = 6 }

        /// <summary>A cell's value as an int (pDefecto when empty or not a number).</summary>
        public static int ToInt(this object pValor, int pDefecto = 0)
        {
            return int.TryParse(Convert.ToString(pValor), out int i) ? i : pDefecto;
        }

        public static void GuardarGeneralDiferido(Android.App.Activity pActivity)
        {
            Negocio.Global.GuardarGeneralDiferido(pActivity);
        }

        /// <summary>Ends the task a form started behind the progress bar: the bar is closed.</summary>
        public static void FinalizarTarea()
        {
            UIHelper.FinalizarProgressBar();
        }

        /// <summary>Mail to the office that a blocked planned revision (RPT) was opened.</summary>
        public static void EnviarMailBloqueoRPT(System.Data.DataRow pRPT, string pDestinatario)
        {
            // No mail is sent: no mail service is defined.
        }

        public static bool VerificarRiesgosCliente(Centro pCentro, string pTipoEntidad, Android.App.Activity pActivity, out bool pBloquear, out string pMensaje)
        {
            return privoLor.Global.VerificarRiesgosCliente(pCentro, pTipoEntidad, pActivity, out pBloquear, out pMensaje);
        }

        /// <summary>The general sync with the server (every table), run before a screen refreshes its own tables.</summary>
        public static bool SincronizarDatosServidor(bool pCompleta, bool pTodo, ref double pPorcSincro)
        {
            string mensaje = "", mensajeprivoLor = "";
            return IniciarActualizarLista(pCompleta, pTodo, ref mensaje, ref mensajeprivoLor, ref pPorcSincro);
        }

        /// <summary>The stack trace of an error, on a line of its own after its message.</summary>
        public static string GetStackTrace(Exception pError)
        {
            return Environment.NewLine + pError.StackTrace;
        }

        public static string getStringResource(int pId)
        {
            return Android.App.Application.Context.GetString(pId);
        }

        public static byte[] getBytesMediaFile(MediaFile pFile)
        {
            using (var ms = new System.IO.MemoryStream())
            using (var s = pFile.GetStream())
            {
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
