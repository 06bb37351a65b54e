/*
 * Wraps a table of lot and serial-number records tied to a document, an article and a warehouse.
 * The constructor loads that table once into a field, and every method here reads or changes that
 * same in-memory DataTable. New rows come from NewRow and join the table only through AddRow.
 * GetLotesDocumento also asks TecnicoNE for the current technician's warehouse and keeps only rows
 * from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Entidades;
using Datos;
using BaseNegocio;

namespace Negocio
{
    public class LoteNsDocumentoMaterialNE : BaseNegocio.BaseNE<LoteNsDocumentoMaterial>
    {
        DataTable dtDocumentoLote;
        
        public LoteNsDocumentoMaterialNE()
        {

            Iniciar();
            // Iniciar runs before GetDataTable, and the table obtained here is kept for the
            // object's whole life, so later edits are seen by every method.
            dtDocumentoLote = GetDataTable();
        }

        public LoteNsDocumentoMaterial GetById(string strID)
        {
            LoteNsDocumentoMaterial strContrato = base.GetByID(strID);
            return strContrato;
        }

        public List<LoteNsDocumentoMaterial> GetAll()
        {
            List<LoteNsDocumentoMaterial> ListaContratos;
            ListaContratos = base.GetAll("", "", 0);
            return ListaContratos;
        }


        /// <summary>
        /// filtro uses DataTable.Select expression syntax; Select only returns current rows, so
        /// rows marked deleted are left out.
        /// </summary>
        public List<System.Data.DataRow> GetAllDataRows(string filtro)
        {
            List<System.Data.DataRow> ListaContratos;
            ListaContratos = dtDocumentoLote.Select(filtro).AsEnumerable().ToList();
            return ListaContratos;
        }

        /// <summary>
        /// The returned row has the table's columns but is detached; it stays outside the table
        /// until it is passed to AddRow.
        /// </summary>
        public System.Data.DataRow NewRow()
        {
            System.Data.DataRow drContrato = dtDocumentoLote.NewRow();
            return drContrato;
        }

        public void AddRow(System.Data.DataRow dr)
        {
            dtDocumentoLote.Rows.Add(dr);

        }

        public List<System.Data.DataRow> GetLotesDocumento(string pCodigoArticulo, int pIdDocumento, int pTipoDocumento)
        {
            try
            {
                // The warehouse id is read again on each call; when GetIdAlmacen falls back to 0,
                // only rows whose IdAlmacen is 0 can match.
                int idAlmacen = TecnicoNE.GetIdAlmacen();
                List<DataRow> ListaLotesArticulo = new List<DataRow>();
                ListaLotesArticulo = dtDocumentoLote.AsEnumerable()
                    .Where(x => !x.RowState.Equals(DataRowState.Deleted) && !x.RowState.Equals(DataRowState.Added))
                    .Where(s => s.Field<int>("IdDocumento").Equals(pIdDocumento) &&
                        s.Field<int>("TipoDocumento").Equals(pTipoDocumento) &&
                        s.Field<string>("CodigoArticulo").Equals(pCodigoArticulo) &&
                        (s.Field<int>("IdAlmacen").Equals(idAlmacen))).ToList();
                return ListaLotesArticulo;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
