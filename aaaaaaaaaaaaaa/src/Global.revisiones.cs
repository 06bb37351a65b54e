using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Android.Content.Res;
using Android.Widget;
using Android.App;
using Entidades;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>What the revision screens call on Global.</summary>
    public static partial class Global
    {
        /// <summary>Fills the spinner as the four-argument form does; the two flags and the row resource
        /// only style the rows on a phone.</summary>
        public static void CargarComboListaItems<T>(string pTitulo, Spinner pCombo, List<T> pLista, string pCampo, bool pFlag1, bool pFlag2, int pRecurso)
        {
            CargarComboListaItems(pTitulo, pCombo, pLista, pCampo);
        }

        /// <summary>Scanner apps the barcode intent (com.google.zxing.client.android.SCAN) is sent to, in turn:
        /// first any app that answers the action, then the ZXing app itself.</summary>
        public static string PaqueteBarcode2 = null;
        public static string PaqueteBarcode = "com.google.zxing.client.android";

        public static Resources GetAppResources()
        {
            return Android.App.Application.Context.Resources;
        }
        public static Android.Content.Context GetAppContext()
        {
            return Android.App.Application.Context;
        }

        /// <summary>Kinds of TelratorDialog the revision screens open (one of a kind at a time).</summary>
        public enum TipoDialogo { INFORMACION = 15 }

        /// <summary>What a full revision sync does when it ends (DetalleRevision.SincronizarRevision): its callers pass 1
        /// to pre-close and 2 to reopen; nothing in the code passes the value of SincronizarCompletoYSalirAlListado.</summary>
        public enum AccionSincronizacionCierreRevision { Sincronizar = 0, SincronizarCompletoYPrecerrar = 1, SincronizarCompletoYReAbrir = 2, SincronizarCompletoYSalirAlListado = 3 }

        /// <summary>Class of the documents linked to a revision that the server is asked for (Pedido: its sales orders).</summary>
        public enum TipoDocumento { Pedido = 1 }

        public static bool _guardando_local
        {
            get { return Negocio.Global._guardando_local; }
            set { Negocio.Global._guardando_local = value; }
        }

        /// <summary>Opens the revision's data file for the zone; the flag some screens pass changes nothing in that.</summary>
        public static bool CargarDataSetRevision(RevisionPlanificadaTecnico pRevision, Zona pZona, bool pFlag = true)
        {
            return Negocio.Global.CargarDataSetRevision(pRevision, pZona);
        }

        /// <summary>Saves the revision's local changes once any local save already running has ended, and says whether
        /// they were saved; a Guardar that follows finds no local save running.</summary>
        public static bool GuardarCambiosLocales()
        {
            string mensaje = "";
            return Negocio.Global.GuardarCambiosLocalesDirecto(ref mensaje);
        }

        /// <summary>Sends the data file's changed tables to the server (a partial sync of those tables); pMensaje gets the sync's answer.</summary>
        public static void CerrarYSincronizarPorListas(this Datos.ArchivoDat pArchivo, ref string pMensaje)
        {
            string mensajePrivolor = "";
            List<string> tablas = pArchivo.Ds.Tables.Cast<DataTable>().Where(t => t.GetChanges() != null).Select(t => t.TableName).ToList();
            DataProvider.SincronizarParcial(ref pMensaje, ref mensajePrivolor, DataProvider.GetUser(), DataProvider.GetPass(), tablas);
        }

        /// <summary>Counts the revision's equipment over its zones (total and revised, as each zone's revisions count them,
        /// each zone on its own file, opened first; a zone the device has no file of counts none) and saves the counts on the revision.</summary>
        public static void ActualizarContadorEquipos(RevisionPlanificadaTecnico pRevision, List<Zona> pZonas)
        {
            Negocio.ResultadoRevisionNE oResultadoRevisionNE = new Negocio.ResultadoRevisionNE();
            Negocio.RevisionNE oRevisionNE = new Negocio.RevisionNE();
            int total = 0, revisados = 0;
            foreach (Zona oZona in pZonas)
            {
                if (!oRevisionNE.ExisteRevision(pRevision.IdObjCentro, pRevision.FechaPrevista.ToUniversalTime(), pRevision.IdObjPeriodicidad, oZona.IdObjeto, pRevision.Codigo))
                    continue;
                CargarDataSetRevision(pRevision, oZona);
                foreach (KeyValuePair<int, int> par in oRevisionNE.GetIdRevisionesPorCodigoRevision(pRevision.Codigo, oZona.IdObjeto))
                {
                    int totalRevision = 0, revisadosRevision = 0, anomalias = 0;
                    oResultadoRevisionNE.GetCantidadesEquipos(par.Value, par.Key, ref totalRevision, ref revisadosRevision, ref anomalias, oZona.IdObjeto, 0);
                    total += totalRevision;
                    revisados += revisadosRevision;
                }
            }
            pRevision.TotalEquipos = total;
            pRevision.TotalEquiposRevisados = revisados;
            new Negocio.RevisionPlanificadaTecnicoNE().Guardar(ref pRevision, false, false);
        }
    
        /// <summary>Syncs pListaTablas with the server (every table, the general sync, when none are given);
        /// mensaje_sincronizacion gets the answer ("OK" when it went through).</summary>
        public static bool IniciarActualizarLista(bool pCompleta, bool pTodo, ref string mensaje_sincronizacion, ref string mensajeprivoLor, ref double pPorcSincro, bool pPuedeSincronizar = false, List<string> pListaTablas = null, bool pForzarDescargaCompleta = false)
        {
            try
            {
                if (pListaTablas == null)
                    return DataProvider.UpdateGeneral(pCompleta, ref pPorcSincro, ref mensaje_sincronizacion, ref mensajeprivoLor);
                DataProvider.SincronizarParcial(ref mensaje_sincronizacion, ref mensajeprivoLor, DataProvider.GetUser(), DataProvider.GetPass(), pListaTablas, pCompleta, pForzarDescargaCompleta);
                return mensaje_sincronizacion == "OK";
            }
            catch (Exception ex)
            {
                mensaje_sincronizacion = ex.Message;
                return false;
            }
        }

        public static bool IniciarActualizarLista()
        {
            string mensaje = "", mensajeprivoLor = "";
            double porc = 0;
            return IniciarActualizarLista(false, true, ref mensaje, ref mensajeprivoLor, ref porc);
        }

        /// <summary>Ends a sync started with IniciarActualizarLista: shows its answer unless it went through.</summary>
        public static void FinIniciarSincronizar(string mensaje_sincronizacion, string mensaje_privolor, double pPorcSincro, bool pFlag = false)
        {
            if (mensaje_sincronizacion != "OK" && mensaje_sincronizacion != "")
                Consola.MostrarMensaje(mensaje_sincronizacion, "Telrator");
        }

        /// <summary>Asks for the planned start date, then the end date, of the revision pObjeto; each accepted date is
        /// written into it and saved. Returns whether the revision's dates can be edited (the dialog opened).</summary>
        public static bool EditarFechaInicioFechaFin(Activity pActivity, DateTime pInicio, DateTime pFin, ref object pObjeto)
        {
            RevisionPlanificadaTecnico oRevision = pObjeto as RevisionPlanificadaTecnico;
            if (oRevision == null)
                return false;
            TextView txtFecha = new TextView(pActivity);
            TelratorFechaDialog dialogInicio = new TelratorFechaDialog(pActivity, ref pInicio, txtFecha, pInicio);
            dialogInicio.GuardarFechaEvent += (s, e) =>
            {
                oRevision.FechaPlanificada = e.FechaHora;
                TelratorFechaDialog dialogFin = new TelratorFechaDialog(pActivity, ref pFin, txtFecha, pFin);
                dialogFin.GuardarFechaEvent += (s2, e2) =>
                {
                    oRevision.FechaPlanificadaFin = e2.FechaHora;
                    new RevisionPlanificadaTecnicoNE().Guardar(ref oRevision);
                    GuardarCambiosLocalesGeneralDirecto(false);
                };
                dialogFin.Show();
            };
            dialogInicio.Show();
            return true;
        }
    }
}
