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
        public static int tipoOrdenTrabajo => FichasCorrectivo.tipoOrdenTrabajo;

        public static ConfigApp pConfig => new ConfigNE().Get();

        /// <summary>The technician logged in.</summary>
        public static Tecnico oTecnico => new TecnicoNE().GetByID(DataProvider.IdObjTecnico.ToString());

        /// <summary>Waits for the sync slot; FinalizarTareaSincronizacion frees it.</summary>
        public static void IniciarTareaSincronizacion() => EsperarTareaSincronizacion().Wait();

        public static string getStringResource(int pId) => Android.App.Application.Context.GetString(pId);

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
