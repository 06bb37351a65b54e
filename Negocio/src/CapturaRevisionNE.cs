/*
 * Reads and creates CapturaRevision records, which are captures tied to a revision and a piece of
 * equipment. Reads go through BaseNE.GetAll with a filter string built from an id.
 * GuardarNuevaCapturaEquipo builds a new capture from its arguments and saves it through Guardar.
 */
using System;
using System.Collections.Generic;
using BaseNegocio;
using Entidades;
namespace Negocio
{
    public class CapturaRevisionNE : BaseNE<CapturaRevision>
    {
        public CapturaRevisionNE()
            : base()
        {
            Iniciar();
        }
        public override CapturaRevision GetByID(string strID)
        {
            CapturaRevision item = base.GetByID(strID);
            return item;
        }

        /// <summary>
        /// Only the filter and the order go to the base read; intTop is not passed on.
        /// </summary>
        public override List<CapturaRevision> GetAll(string filtro = "", string orden = "", int intTop = 0)
        {
            try
            {
                List<CapturaRevision> items = base.GetAll(filtro, orden);
                return items;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public List<CapturaRevision> GetCapturasRevision(int idRevision)
        {
            try
            {
                // Builds a filter from the revision id, for example 12 gives "IdObjRevision=12".
                List<CapturaRevision> items = this.GetAll("IdObjRevision=" + idRevision.ToString());
                return items;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public List<CapturaRevision> GetCapturasEquipo(int idEquipo)
        {
            try
            {
                // Same pattern keyed on the equipment id, for example 7 gives
                // "IdObjEquipamiento=7".
                List<CapturaRevision> items = this.GetAll("IdObjEquipamiento=" + idEquipo.ToString());
                return items;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance; GuardarNuevaCapturaEquipo compares
        /// pArchivoFoto against it.
        /// </summary>
        private static string ultimo_archivo_Foto_capturada = "";

        /// <summary>
        /// Returns the saved capture, or null when nothing is saved. The zero and empty-string
        /// defaults of the optional arguments mean "leave that property unset".
        /// </summary>
        public CapturaRevision GuardarNuevaCapturaEquipo(int idRevision, int idTecnico, int idEquipo, string pObservaciones, byte[] pCaptura, int IdAtributoRevision = 0, int pIdTipoEquipamiento = 0, int pIdZona = 0, string pCodigoRevision = "", string pArchivoFoto = "o")
        {
            try
            {
                // Saves only when a capture image is present and pArchivoFoto differs from the
                // shared field; otherwise it falls through and returns null.
                if ((pArchivoFoto != ultimo_archivo_Foto_capturada) && (pCaptura != null))
                {
                    CapturaRevision oCapturaRevision = new CapturaRevision();
                    oCapturaRevision.IdObjTecnico = idTecnico;
                    oCapturaRevision.IdObjRevision = idRevision;
                    // Stamps the capture with the device's current local time, formatted by
                    // ToFullDateString.
                    oCapturaRevision.Fecha = DateTimeExtensions.ToFullDateString(DateTime.Now);
                    oCapturaRevision.Observaciones = pObservaciones;
                    oCapturaRevision.IdObjEquipamiento = idEquipo;
                    // Each optional id is copied only when it is non-zero, so a zero leaves the
                    // entity's own default in place.
                    if(IdAtributoRevision != 0)
                    {
                        oCapturaRevision.IdObjAtributoRevision = IdAtributoRevision;
                    }
                    if (pIdZona != 0)
                    {
                        oCapturaRevision.IdObjZona = pIdZona;
                    }
                    if (pIdTipoEquipamiento != 0)
                    {
                        oCapturaRevision.IdObjTipoEquipamiento = pIdTipoEquipamiento;
                    }
                    if (pCodigoRevision != "")
                    {
                        oCapturaRevision.CodigoRevision = pCodigoRevision;
                    }

                    oCapturaRevision.Captura = pCaptura;

                    // Guardar takes the entity by ref, so the object returned on success is the
                    // one left in the variable after the save.
                    bool done = Guardar(ref oCapturaRevision, false, true);
                    if (done)
                    {
                        return oCapturaRevision;
                    }
                    else
                    {
                        return null;
                    }
                }
                // Reached when the image is null or the file name matches the shared field.
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
