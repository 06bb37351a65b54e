/*
 * Business object for GraficoPuntoTabla entities. It decides whether an attribute revision has
 * chart data or numeric pass limits. The constructor reads the GraficoPunto table once.
 * ExistePuntoTablaAtributo reads this object's own table on each call and checks both tables.
 * Limit texts are reduced to digits and commas before they are read as numbers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BaseNegocio;
using Entidades;

namespace Negocio
{
    ///NEGOCIO DEL OBJETO-----DEBE TENER SOLO UN OBJETO

    public class GraficoPuntoTablaNE : BaseNE<GraficoPuntoTabla>
    {
        /// <summary>
        /// Taken once in the constructor from GraficoPuntoNE and reused by every
        /// ExistePuntoTablaAtributo call.
        /// </summary>
        private DataTable dtGraficoPuntoSolo;
        private GraficoPuntoNE oGraficoPuntoNE = new GraficoPuntoNE();
        public GraficoPuntoTablaNE()
        {
            Iniciar();
            dtGraficoPuntoSolo = oGraficoPuntoNE.GetDataTable();
        }
        /// <summary>
        /// Devuelve un objeto a partir de su id
        /// </summary>
        /// <param name="strID">Código del objeto a devolver</param>
        /// <returns></returns>
        public GraficoPuntoTabla GetById(string strID)
        {
            GraficoPuntoTabla oDevolver = base.GetByID(strID);
            return oDevolver;
        }

        /// <summary>
        /// Devuelve una coleccion con todos los objetos
        /// </summary>
        /// <returns></returns>
        public List<GraficoPuntoTabla> GetAll()
        {
            List<GraficoPuntoTabla> lstDevolver = base.GetAll("");
            return lstDevolver;
        }

        /// <summary>
        /// Turns '.' into ',' and then keeps each character that parses alone as a number (a digit)
        /// or is a comma. For example, "1.5 mm" gives "1,5" and "-2.5" gives "2,5", since a lone
        /// '-' does not parse. A null input throws inside the try and is returned as null.
        /// </summary>
        private string GetSoloNumerosYComas(string cadena)
        {
            try
            {
                string separadorDecimal = ",";
                string otroDecimal = ".";
                string reemplazar = "";
                foreach (char s in cadena.Replace(otroDecimal, separadorDecimal).ToCharArray())
                {

                    float num = 0;
                    if (float.TryParse(s.ToString(), out num))
                    {
                        reemplazar += s.ToString();
                    }
                    else if (s.ToString() == separadorDecimal)
                    {
                        reemplazar += s.ToString();
                    }
                }
                return reemplazar;
            }
            catch (Exception exc)
            {
                return cadena;
            }
        }

        public bool ExistePuntoTablaAtributo(AtributoRevision pAtributoRevision)
        {
            try
            {
                DataTable dtGraficoPuntoTabla = GetDataTable();

                var Puntos = dtGraficoPuntoTabla.Select("idObjAtributoRevision=" + pAtributoRevision.IdObjeto.ToString());
                // Matches a GraficoPunto row when the revision is on either axis, X or Y.
                var PuntosGraficoPunto = dtGraficoPuntoSolo.Select("idObjAtributoRevision_X=" + pAtributoRevision.IdObjeto.ToString() + " OR idObjAtributoRevision_Y=" + pAtributoRevision.IdObjeto.ToString());


                string minPermitido = GetSoloNumerosYComas(pAtributoRevision.ValorMinPasa);
                string maxPermitido = GetSoloNumerosYComas(pAtributoRevision.ValorMaxPasa);
                try
                {
                    if (minPermitido != "" && maxPermitido != "" && Convert.ToDouble(minPermitido) != 0 && Convert.ToDouble(maxPermitido) != 0)
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {

                }
                // A row in either table counts, so one point on one axis of a GraficoPunto is
                // enough.
                if (Puntos.Length > 0 || PuntosGraficoPunto.Length > 0)
                    return true;
                else
                    return false;

            }
            catch (Exception exc)
            {
                // Any other exception, such as a null revision, answers false.
                return false;
            }
        }
    }
}
