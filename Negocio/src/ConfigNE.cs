/*
 * Reads the application settings, which are the first ConfigApp row, and answers questions that
 * depend on them. These include whether the client must sign before a document is closed and which
 * server version is stored. It also reports the Android package version of the client app and
 * looks up a product content type. Most static helpers build a fresh ConfigNE, so each call reads
 * the table again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseNegocio;
using Entidades;
using System.Data;
namespace Negocio
{
    public class ConfigNE : BaseNE<ConfigApp>
    {
        /// <summary>
        /// Revision is 1 and the rest follow in order, so Entrega is 6.
        /// </summary>
        public enum eTipoDocumento : byte { Revision=1, AccionCorrectiva, Instalacion, Aviso, Recogida, Entrega }

        public ConfigNE()
            : base()
        {
            Iniciar();
        }

        /// <summary>
        /// A document type needs the client's signature only when its matching settings flag equals
        /// 1. Any other value, such as 0 or 2, returns false.
        /// </summary>
        public static bool EsObligatoriaFirmaCliente(eTipoDocumento pTipoDocumento)
        {
            ConfigNE oConfigNE = new ConfigNE();
            // Get returns null when the config table has no rows, so a settings row must exist
            // before this is called.
            ConfigApp oConfig = oConfigNE.Get();

            switch (pTipoDocumento)
            {
                case eTipoDocumento.Revision:
                    return (oConfig.FirmaObligatoriaClientePreCierreRevision == 1);
                case eTipoDocumento.AccionCorrectiva:
                    return (oConfig.FirmaObligatoriaClientePreCierreAccionCorrectiva == 1);
                case eTipoDocumento.Instalacion:
                    return (oConfig.FirmaObligatoriaClientePreCierreInstalacion == 1);
                case eTipoDocumento.Recogida:
                    return (oConfig.FirmaObligatoriaClientePreCierreRecogida == 1);
                case eTipoDocumento.Entrega:
                    return (oConfig.FirmaObligatoriaClientePreCierreEntrega == 1);
                case eTipoDocumento.Aviso:
                    return (oConfig.FirmaObligatoriaClientePreCierreAviso == 1);
                // Covers any byte value cast to the enum that is not one of the six names.
                default:
                    return false;
            }
        }

        public override ConfigApp GetByID(string strID)
        {
            ConfigApp List = base.GetByID(strID);
            return List;
        }

        /// <summary>
        /// intTop is passed on, so a positive value limits the rows read.
        /// </summary>
        public override List<ConfigApp> GetAll(string pFiltro, string pOrden, int intTop = 0)
        {
            List<ConfigApp> lista = base.GetAll(pFiltro, pOrden, intTop);
            return lista;
        }

        /// <summary>
        /// The first config row is treated as the application settings; returns null when the table
        /// is empty.
        /// </summary>
        /// <summary>Saves the settings record.</summary>
        public bool Save(ConfigApp pConfig)
        {
            return Guardar(ref pConfig, false);
        }

        /// <summary>A product's content type (table TipoContenido), null when the store has none.</summary>
        public TipoContenido GetTipoContenidoProducto(int pIdTipoContenido)
        {
            // Uses a plain BaseNE over TipoContenido rather than a dedicated class, so Iniciar has
            // to be called by hand before reading.
            BaseNE<TipoContenido> oTipoContenidoNE = new BaseNE<TipoContenido>();
            oTipoContenidoNE.Iniciar();
            // When the local table for content types is missing, it returns null instead of
            // attempting the lookup.
            return oTipoContenidoNE.GetDataTable() == null ? null : oTipoContenidoNE.GetByID(pIdTipoContenido);
        }

        /// <summary>
        /// Reads every row with no filter or order and keeps only the first one. It returns null
        /// when the table is empty.
        /// </summary>
        public ConfigApp Get()
        {
            List<ConfigApp> items = GetAll("", "");
            if(items.Count > 0)
            {
                return items[0];
            }
            return null;
        }

        public static string GetVersionCliente(bool login = false)
        {
            // VersionName is the display version string of the installed package, read through the
            // Android package manager.
            string vercode = Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Android.App.Application.Context.ApplicationContext.PackageName, 0).VersionName;
            string versioncode = vercode;
                // With login set, the suffix is appended directly, so "2.0" becomes "2.0login".
                if (login) versioncode += "login";

            return versioncode;
        }
        public static int GetVersionClienteCode()
        {
            // The numeric package version, as opposed to the display string above.
            int vercode = Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Android.App.Application.Context.ApplicationContext.PackageName, 0).VersionCode;
            return vercode;
        }
        /// <summary>
        /// Returns the empty string when no version can be read.
        /// </summary>
        public static string GetVersionServidor()
        {
            string version = "";
            ConfigNE configne = new ConfigNE();
            try
            {
                DataTable dt = configne.GetDataTable();
                // Reads the version only when the table exists, has a version_sistema column and
                // has at least one row. A DBNull value in that column also leaves the empty
                // string.
                if ((dt != null) && (dt.Columns.Contains("version_sistema")) && ((dt.Rows).Count > 0))
                {
                    DataRow dr = dt.Rows[0];
                    if (dr["version_sistema"] != DBNull.Value)
                    {
                        version = (string)dr["version_sistema"];
                    }
                }
                return version;
            }
            catch (Exception ex)
            {
                // Any exception while reading also returns the empty string.
                return version;
            }
        }
    }
}
