/*
 * Stores and reads DocumentoGlobal records that attach a file or a note to a job, which is
 * identified by a job code and a numeric job type. Add and edit build or load the entity and
 * persist it through the base Guardar, whose third argument marks a new row. The reads wrap the
 * base calls and rethrow any failure. Filters are text with values in single quotes, so
 * EscaparValor doubles each quote first.
 */
using System;
using System.Collections.Generic;
using Datos;
using Entidades;
using System.Threading.Tasks;
namespace Negocio
{
    public class DocumentoGlobalNE : BaseNegocio.BaseNE<DocumentoGlobal>
    {
        public DocumentoGlobalNE()
        {
            this.Iniciar();
        }

        /// <summary>
        /// Doubling keeps a quote inside a value from ending the quoted literal in the filter. Null
        /// stays null.
        /// </summary>
        private static string EscaparValor(string pValor)
        {
            return pValor == null ? null : pValor.Replace("'", "''");
        }

        public bool AgregarDocumento(string pCodigoTrabajo,int pTipoTrabajo,int pIdCategoriaDocumento,string pObservacion, byte[] pDocumento = null,string pNombreFichero = null)
        {
            try
            {
                // The category id is stored as text, so an int such as 7 becomes "7".
                DocumentoGlobal oDocumento = new DocumentoGlobal();
                oDocumento.IdObjCategoriaDocumento = pIdCategoriaDocumento.ToString();
                oDocumento.idObjVinculado = pCodigoTrabajo;
                oDocumento.idObjTipoDocumentoVinculado = pTipoTrabajo;
                oDocumento.Descripcion = pObservacion;
                oDocumento.ArchivoFisico = pDocumento;
                oDocumento.NombreFichero = pNombreFichero;
                // The third argument is true here because the row is new. EditarDocumento passes
                // false.
                this.Guardar(ref oDocumento, true, true);
                return true;
            }catch(Exception ex)
            {
                throw ex;
            }
        }

        public bool EditarDocumento(string pCodigoTrabajo, int pTipoTrabajo, int pIdDocumento, int pIdCategoriaDocumento, string pObservacion = "", byte[] pDocumento = null)
        {
            try
            {
                // The stored record is loaded first, so fields not set below, such as
                // NombreFichero, keep their saved values.
                DocumentoGlobal oDocumento = this.GetByID(pIdDocumento.ToString());
                oDocumento.IdObjCategoriaDocumento = pIdCategoriaDocumento.ToString();
                oDocumento.idObjVinculado = pCodigoTrabajo;
                oDocumento.idObjTipoDocumentoVinculado = pTipoTrabajo;
                // Description and file content are always overwritten. Leaving out pObservacion or
                // pDocumento replaces them with an empty description and a null file.
                oDocumento.Descripcion = pObservacion;
                oDocumento.ArchivoFisico = pDocumento;
                this.Guardar(ref oDocumento, true, false);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override DocumentoGlobal GetByID(string strID)
        {
            try
            {
                DocumentoGlobal oDocumento = base.GetByID(strID);
                return oDocumento;
            }catch(Exception ex)
            {
                throw ex;
            }
        }

        public async override Task<DocumentoGlobal> GetByIDAsync(string strID)
        {
            try
            {
                DocumentoGlobal oDocumento;
                oDocumento = await base.GetByIDAsync(strID);
                return oDocumento;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public List<DocumentoGlobal> GetDocumentosTrabajo(string pIdDocumentoVinculado , int pTipoDocumento)
        {
            try
            {
                // Example: code A'1 and type 3 give the filter idObjVinculado='A''1' and
                // IdObjTipoDocumentoVinculado=3. The type is a number and is not quoted.
                List<DocumentoGlobal> lstDocumentos = base.GetAll("idObjVinculado='" + EscaparValor(pIdDocumentoVinculado) + "' and IdObjTipoDocumentoVinculado=" + pTipoDocumento.ToString(),"",0);

                return lstDocumentos;
            }catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The intTop argument is passed through, as GetAllAsync does.
        /// </summary>
        public override List<DocumentoGlobal> GetAll(string pFiltro, string pOrden, int intTop = 0)
        {
            try
            {
                return base.GetAll(pFiltro, pOrden, intTop);
            }catch(Exception ex)
            {
                throw ex;
            }
        }

        public async override Task<List<DocumentoGlobal>> GetAllAsync(string pFiltro, string pOrden, int intTop = 0)
        {
            try
            {
                return await base.GetAllAsync(pFiltro, pOrden, intTop);
            }catch(Exception ex)
            {
                throw ex;
            }
        }
    }
}
