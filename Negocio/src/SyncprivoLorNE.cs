/*
 * Keeps the links between Telrator ids and privoLor ids. Lookups build DataTable filter
 * expressions from escaped values and return the first match. AgregarRegistro appends a new link
 * row to the entity's in-memory table.
 */
using System;
using System.Collections.Generic;

using System.Data;
using Entidades;


namespace Negocio
{
    public class SyncprivoLorNE : BaseNegocio.BaseNE<SyncprivoLor>
    {
        public SyncprivoLorNE()
            : base()
        {
            //Inicializo la acción en el constructor para que se realize automáticamente.
            this.Iniciar();
        }

        public override SyncprivoLor GetByID(string strID)
        {
            SyncprivoLor oStock = base.GetByID(strID);

            return oStock;
        }

        public override List<SyncprivoLor> GetAll(string filtro="",string orden="", int intTop = 0)
        {
            try
            {
                List<SyncprivoLor> oStocks = base.GetAll(filtro, orden);

                return oStocks;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        private static string EscaparFiltro(string valor)
        {
            // Doubles single quotes so a value cannot close the quoted filter literal, so a'b
            // becomes a''b. A null value throws.
            return valor.Replace("'", "''");
        }

        public int GetIdprivoLor(string IdObjTelrator, string pClaseVinculada, int pIdTipoDocumentoVinculado)
        {
            try
            {
                // All three fields must match, and the first row found wins. The result 0 means no
                // link exists. A null id or class throws at ToString, and the exception is
                // rethrown.
                List<SyncprivoLor> listai = GetAll("IdObjTelrator='" + EscaparFiltro(IdObjTelrator.ToString()) + "' and ClaseVinculada='" + EscaparFiltro(pClaseVinculada.ToString()) + "' and idObjTipoDocumentoVinculado=" + pIdTipoDocumentoVinculado);
                if (listai.Count > 0)
                {
                    return listai[0].IdObjprivoLor;
                }
                return 0;
               

            }
            catch (Exception exc)
            {
                throw exc;
            }

        }

        public SyncprivoLor GetSyncprivoLor(string IdObjTelrator,string pClaseVinculada,string pCodigoDocumentoprivoLor,int pIdTipoDocumentoVinculado)
        {
            try
            {
                List<SyncprivoLor> listai = null;
                // An empty document code matches on Telrator id and class only, ignoring the type.
                // Any other code must also match the code and the type. A null code is not treated
                // as empty: it takes the second branch and throws at ToString.
                if (pCodigoDocumentoprivoLor == "")
                {
                    listai = GetAll("IdObjTelrator='" + EscaparFiltro(IdObjTelrator.ToString()) + "' and ClaseVinculada='" + EscaparFiltro(pClaseVinculada.ToString()) + "'");
                }
                else
                {

                    listai = GetAll("IdObjTelrator='" + EscaparFiltro(IdObjTelrator.ToString()) + "' and ClaseVinculada='" + EscaparFiltro(pClaseVinculada.ToString()) + "' and CodigoDocumento='" + EscaparFiltro(pCodigoDocumentoprivoLor.ToString()) + "' and idObjTipoDocumentoVinculado=" + pIdTipoDocumentoVinculado);
                }
                if (listai.Count > 0)
                {
                    return listai[0];
                }
                // null means no matching link.
                return null;

            }
            catch(Exception exc)
            {
                throw exc;
            }
            
        }

        public Boolean AgregarRegistro(String pClaseVinculada, String pIdObjTelrator,int pIdPrivolor)
        {
            DataTable dtRegistros = this.GetDataTable();
            DataRow drRegistro = null;
            try
            {
                drRegistro = dtRegistros.NewRow();
                Int32 iIdControl = 0;
                // The single new id fills IdObjeto, IdCliente and IdServer, so all three columns
                // hold the same value.
                iIdControl = dtRegistros.NewId();

                drRegistro.BeginEdit();
                drRegistro.SetField("IdObjeto", iIdControl);
                drRegistro.SetField("IdCliente", iIdControl);
                drRegistro.SetField("IdServer", iIdControl);
                drRegistro.SetField("ClaseVinculada", pClaseVinculada);
                drRegistro.SetField("IdObjprivoLor", pIdPrivolor);
                drRegistro.SetField("IdObjTelrator", pIdObjTelrator);
                drRegistro.EndEdit();

                // The row is added after EndEdit, so it enters the table complete. The method
                // returns true whenever no exception occurs.
                dtRegistros.Rows.Add(drRegistro);

                return true;
            }
            catch (Exception exc)
            {
                drRegistro.CancelEdit();
                throw exc;
            }
        }

    }
}
