using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using Entidades;
using Datos;
using BaseNegocio;

namespace Negocio
{
    public class GastoActividadNE : BaseNegocio.BaseNE<GastoActividad>
    {
        DataTable dtGastoActividad ;
         DataTable dtGastosActividadDocumento;
        /// <summary>
        /// Used only to reach the GastoActividadDocumento table that documents are read from and
        /// deleted from.
        /// </summary>
        GastoActividadDocumentoNE oGastoActividadNE = new GastoActividadDocumentoNE();

        public GastoActividadNE()
        {
            Iniciar();
            dtGastoActividad = GetDataTable();
            dtGastosActividadDocumento = oGastoActividadNE.GetDataTable();
        }

        public GastoActividad GetById(string strID)
        {
            GastoActividad strContrato = base.GetByID(strID);
            return strContrato;
        }

        public List<GastoActividad> GetAll()
        {
            List<GastoActividad> ListaContratos;
            ListaContratos = base.GetAll("", "", 0);
            return ListaContratos;
        }


        public List<System.Data.DataRow> GetAllDataRows(string filtro)
        {
            List<System.Data.DataRow> ListaContratos;
            ListaContratos = dtGastoActividad.Select(filtro).AsEnumerable().ToList();
            return ListaContratos;
        }

        public List<System.Data.DataRow> GetGastosTrabajo(string pIdTrabajo, int pIdTipoTrabajo)
        {
            List<DataRow> ListaGastosActividad = null;
            if (pIdTipoTrabajo != 0)
            {
                // With a document type, only rows linked to that job and type are kept. Rows with
                // a null codigoDocumentoVinculado are dropped first so Field<string> does not
                // fail.
                ListaGastosActividad = dtGastoActividad.Select().AsEnumerable()
                     .Where(x => !x["codigoDocumentoVinculado"].Equals(DBNull.Value))
                     .Where(x => !x.RowState.Equals(DataRowState.Deleted) && !x.RowState.Equals(DataRowState.Added))
                     .Where(x => x.Field<string>("codigoDocumentoVinculado").Equals(pIdTrabajo)
                     && x.Field<int>("IdObjTipoDocumentoVinculado").Equals(pIdTipoTrabajo)).ToList();
            }
            else
            {
                // With type 0 the job filter is ignored and every unchanged or modified gasto is
                // returned.
                ListaGastosActividad = dtGastoActividad.Select().AsEnumerable()
                    .Where(x => !x.RowState.Equals(DataRowState.Deleted) && !x.RowState.Equals(DataRowState.Added)).ToList();
            }
            return ListaGastosActividad;
        }

        public System.Data.DataRow NewRow()
        {
            System.Data.DataRow drGastoActividad = dtGastoActividad.NewRow();
            return drGastoActividad;
        }

        public void AddRow(System.Data.DataRow dr)
        {
            dtGastoActividad.Rows.Add(dr);

        }

        public System.Data.DataRow GetGasto(int ID)
        {
            try
            {
                System.Data.DataRow drGastoActividad = null;

                // Contains needs a primary key on the table; an ID that is not present returns
                // null instead of throwing.
                if (dtGastoActividad.Rows.Contains(ID))
                {
                    drGastoActividad = dtGastoActividad.Rows.Find(ID);
                }

                return drGastoActividad;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public System.Data.DataRow GetDocumento(int ID)
        {
            try
            {
                System.Data.DataRow drGastoActividad = null;

                if (dtGastosActividadDocumento.Rows.Contains(ID))
                {
                    drGastoActividad = dtGastosActividadDocumento.Rows.Find(ID);
                }

                return drGastoActividad;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public bool EliminarGasto(int ID)
        {
            try
            {
                System.Data.DataRow drGastoActividad = null;

                if (dtGastoActividad.Rows.Contains(ID))
                {
                    // Deletes the gasto's documents before the gasto row itself. Rows that are
                    // already deleted are filtered out, because reading fields of a Deleted row
                    // throws.
                    List<System.Data.DataRow> ListaDocumentos = dtGastosActividadDocumento.Select().AsEnumerable()
                        .Where(x => !x.RowState.Equals(DataRowState.Deleted))
                        .Where(x => x.Field<int>("IdObjGastoActividad").Equals(ID)).ToList();

                    foreach (var documento in ListaDocumentos)
                    {
                        documento.Delete();
                    }

                    drGastoActividad = dtGastoActividad.Rows.Find(ID);
                    drGastoActividad.Delete();
                }

                // Returns true even when the ID is not found, so the result does not say whether
                // anything was deleted.
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public bool EliminarDocumento(int pIdDocumento)
        {
            try
            {
                System.Data.DataRow drGastoActividadDocumento = null;

                if (dtGastosActividadDocumento.Rows.Contains(pIdDocumento))
                {
                    drGastoActividadDocumento = dtGastosActividadDocumento.Rows.Find(pIdDocumento);
                    drGastoActividadDocumento.Delete();
                }

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public List<DataRow> GetDocumentos(int pIdGasto)
        {
            // Added documents are left out, so documents attached but not yet committed do not
            // appear here.
            List<System.Data.DataRow> ListaDocumentos = dtGastosActividadDocumento.Select().AsEnumerable()
                .Where(x => !x.RowState.Equals(DataRowState.Deleted) && !x.RowState.Equals(DataRowState.Added))
                     .Where(x => x.Field<int>("IdObjGastoActividad").Equals(pIdGasto)).ToList();

            return ListaDocumentos;
        }


        /// <summary>
        /// Writes IdObjSerie, Numero and Codigo into drGasto and also returns the code. Call it
        /// before the row is added to the table, so the row is not counted in its own numbering.
        /// </summary>
        public String GenerarCodigoSiguiente(ref System.Data.DataRow drGasto, int idTipoGasto, DateTime pFechaRegistro)
        {
            try
            {
                //El año y el numero que se usaran para componer el codigo. 
                //El numero tendra que ser el maximo numero registrado del ultimo año registrado. 

                //Obtenemos el valor de la serie a usar
                DataTable dtDataTipoGasto = GestorArchivos.ArchivoDat.Ds.Tables["TipoGastoActividad"];
                DataTable dtSerie = GestorArchivos.ArchivoDat.Ds.Tables["Serie"];

                DateTime dFechaRegistro = pFechaRegistro;

                string strCodigoDocumento = "";

                //buscamos la serie del tipo de Gasto
                int IdSerieTipoGasto = dtDataTipoGasto.AsEnumerable().Where(tg => tg.Field<int>("IdObjeto").Equals(idTipoGasto)).Select(tg => tg.Field<int>("IdObjSerie")).FirstOrDefault();

                //Si no se encuentra la serie el prefijo será "GAS"
                String strCodigo = "GAS";
                // Contains and Find require a primary key on the Serie table; without a match the
                // prefix stays "GAS".
                if (dtSerie.Rows.Contains(IdSerieTipoGasto))
                {
                    DataRow drSerieSiguiente = dtSerie.Rows.Find(IdSerieTipoGasto);
                    if (drSerieSiguiente != null)
                    {
                        strCodigo = drSerieSiguiente.Field<String>("Codigo");
                    }
                }

                //Informamos el campo IdSerie
                drGasto.SetField<int>("IdObjSerie", IdSerieTipoGasto);

                //Si el numero es nulo inicializaremos a cero el numero
                int iNumero = 0;


                if ((dtGastoActividad.Rows.Count > 0))
                {
                    // Counts non-deleted rows from the same year and series that have a date;
                    // Added rows are included, so gastos created in this session raise the next
                    // number.
                    int anosRegistrados = dtGastoActividad.AsEnumerable()
                    .Where(e => !e.RowState.Equals(DataRowState.Deleted))
                    .Where(e => !e["FechaRegistro"].Equals(DBNull.Value)).Cast<DataRow>()
                    .Where(ac => ac.Field<DateTime>("FechaRegistro").Year.Equals(dFechaRegistro.Year) && ac.Field<int>("IdObjSerie").Equals(IdSerieTipoGasto))
                    .Select(ac => ac.Field<int>("Numero"))
                    .Count();

                    //buscar si existe algun registro con este año y esta serie y su numero sera el mayor.
                    if (anosRegistrados > 0)
                    {
                        // Max is only reached after the count above is positive, so it never runs
                        // on an empty sequence, which would throw.
                        iNumero = dtGastoActividad.AsEnumerable()
                           .Where(e => !e.RowState.Equals(DataRowState.Deleted))
                           .Where(e => !e["FechaRegistro"].Equals(DBNull.Value)).Cast<DataRow>()
                           .Where(ac => ac.Field<DateTime>("FechaRegistro").Year.Equals(dFechaRegistro.Year) && ac.Field<int>("IdObjSerie").Equals(IdSerieTipoGasto))
                           .Select(ac => ac.Field<int>("Numero")).Max();
                    }
                    else
                    {
                        iNumero = 0;
                    }
                }
                // incrementar un digito mas
                iNumero += 1;

                //Guardamos el dato de número en la fila actual.
                drGasto.SetField<int>("Numero", iNumero);

                //Primer dato del código del registro siempre es el prefijo "SERIE"
                strCodigoDocumento = strCodigo + "/" + String.Format("{0:yy}", dFechaRegistro) + "/";

                //Calcular el número de ceros que tiene que aparecer.Que sera la diferencia de tamaño que existe 
                //con la longitud del Numero en este
                if (iNumero.ToString().Length < 5)
                {
                    // Pads the number to five digits: 7 gets four zeros and 123 gets two. Numbers
                    // of five or more digits are appended as they are.
                    for (int i = (4); i >= (iNumero.ToString().Length); i--)
                    {
                        strCodigoDocumento += "0";
                    }
                }

                //añadir El numero
                strCodigoDocumento += iNumero.ToString();

                //Añadir el ultimo digito que es el origen de la creacion del registro
                strCodigoDocumento += "/T";


                drGasto.SetField<string>("Codigo", strCodigoDocumento);
                return strCodigoDocumento;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
