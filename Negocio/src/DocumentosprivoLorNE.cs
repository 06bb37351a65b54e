/*
 * Reads DocumentosprivoLor records. The constructor caches the entity's DataTable and the
 * technician's warehouse id. GetDocumento looks rows up by key in that cached table, while
 * GetDocumentos goes through the base filtered load.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using Entidades;


namespace Negocio
{
    public class DocumentosprivoLorNE : BaseNegocio.BaseNE<DocumentosprivoLor>
    {
        int idAlmacenTecnico;
        DataTable dtDocumentoprivoLor;
        public DocumentosprivoLorNE()
            : base()
        {
            this.Iniciar();
            dtDocumentoprivoLor = this.GetDataTable();
            // Read once from TecnicoNE, at the time the instance is built.
            idAlmacenTecnico = TecnicoNE.GetIdAlmacen();
        }


        public DocumentosprivoLor GetById(string strID)
        {
            DocumentosprivoLor oStock = base.GetByID(strID);

            return oStock;
        }
        /// <summary>
        /// Obtener documento por identificador
        /// </summary>
        /// <returns></returns>
        public DataRow GetDocumento(int ID)
        {
            try
            {
                DataRow drDocumento = null;
                // Both Contains and Find require a primary key on the table. An absent ID returns
                // null instead of throwing.
                if (dtDocumentoprivoLor.Rows.Contains(ID))
                {
                    drDocumento = dtDocumentoprivoLor.Rows.Find(ID);
                }
                return drDocumento;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        public List<DocumentosprivoLor> GetDocumentos(string pTipoEntidad)
        {
            try
            {

                List<DocumentosprivoLor> lDocumento = null;


                // Quotes in the type are doubled so the filter literal stays intact, so a'b
                // becomes a''b. A null type is treated as an empty type.
                lDocumento = GetAll("TipoEntidadprivoLor='" + (pTipoEntidad ?? "").Replace("'", "''") + "'");
                return lDocumento;

            }
            catch (Exception exc)
            {
                throw exc;
            }
            
        }
    }
}
