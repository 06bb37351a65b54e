/*
 * Decides whether a periodic process is due for an equipment by a revision date. The process row
 * names, through a ConfTipoEq record, an equipment column that holds a base date. If that date is
 * unset, a second configured column is used. GetFechaCalculada adds the process period to the base
 * date. The process is due when the result is strictly earlier than the revision date. A missing
 * row, column or value, or any exception, gives false.
 */
using BaseNegocio;
using Entidades;
using System;
using System.Data;
using System.Linq;

namespace Negocio
{
    public class ProcesoPeriodicoNE : BaseNE<ProcesoPeriodico>
    {
        /// <summary>
        /// Shared by both date lookups in SiDinamicoProcesoPeriodico, and created once for each
        /// ProcesoPeriodicoNE.
        /// </summary>
        private ConfTipoEqNE oConfTipoEqNE = new ConfTipoEqNE();

        public ProcesoPeriodicoNE()
        {
            Iniciar();
        }

        public bool SiDinamicoProcesoPeriodico(ProcesoPeriodico pProcesoPeriodico, Equipamiento pEquipamiento, DateTime pFechaRevision)
        {
            try
            {

                DateTime dtFecha = DateTime.MinValue;

                DataTable dtProcesosPeriodicos = GetDataTable();

                // Rows.Find needs the table's primary key, which is matched here against the
                // process IdObjeto.
                DataRow drProcesoPeriodico = dtProcesosPeriodicos.Rows.Find(pProcesoPeriodico.IdObjeto);

                if (drProcesoPeriodico != null)
                {
                    //Obtener el nombre del atributo a partir del tipo confequipamiento configurado
                    int intIdObjConfTipoEq = drProcesoPeriodico.Field<int>("IdObjConfTipoEq");

                    ConfTipoEq oConfTipoEq_Data = oConfTipoEqNE.GetByID(intIdObjConfTipoEq.ToString());
                    DataRow drEquipamiento = pEquipamiento.GetDataRow();
                    //Si en el datarow del equipamiento está la fecha configurada
                    if (drEquipamiento.Table.Columns.Contains(oConfTipoEq_Data.NombreAtributo))
                    {
                        //Si la fecha configurada esta informada
                        if (drEquipamiento[oConfTipoEq_Data.NombreAtributo] != System.DBNull.Value)
                        {
                            DateTime dtFechaConfigurada = drEquipamiento.Field<DateTime>(oConfTipoEq_Data.NombreAtributo);
                            //Si la fecha no esta informada
                            if (dtFechaConfigurada == DateTime.MinValue || dtFechaConfigurada.ToShortDateString2() == "01/01/1900" || dtFechaConfigurada.ToShortDateString2() == "01/01/0001")
                            {

                                //Si existe la segunda fecha

                                if ((drProcesoPeriodico["IdObjConfTipoEq_Segunda"] != System.DBNull.Value) && drProcesoPeriodico["IdObjConfTipoEq_Segunda"] != null)
                                {
                                    //Obtener el nombre del atributo a partir del tipo confequipamiento configurado
                                    int intIdObjConfTipoEq_Segunda = drProcesoPeriodico.Field<int>("IdObjConfTipoEq_Segunda");

                                    ConfTipoEq oConfTipoEq_Data_Segunda = oConfTipoEqNE.GetByID(intIdObjConfTipoEq_Segunda.ToString());

                                    // The second column is read with no column or DBNull check. A
                                    // missing column or a null value throws, and the outer catch
                                    // turns that into false.
                                    DateTime dtFechaConfigurada_Segunda = drEquipamiento.Field<DateTime>(oConfTipoEq_Data_Segunda.NombreAtributo);

                                    if (dtFechaConfigurada_Segunda == DateTime.MinValue)
                                    {
                                        return false;
                                    }
                                    else
                                    {
                                        dtFechaConfigurada = dtFechaConfigurada_Segunda;
                                    }
                                }
                                else
                                {
                                    return false;
                                }




                            }
                            // The chosen date is checked again, because a second date put in above
                            // may itself be the 1900 placeholder.
                            if (dtFechaConfigurada != DateTime.MinValue && dtFechaConfigurada.ToShortDateString2() != "01/01/1900" && dtFechaConfigurada.ToShortDateString() != "01/01/0001")
                            {
                                //Calcular la fecha
                                dtFecha = GetFechaCalculada((int)drProcesoPeriodico["IdObjUnidadTiempoProcesoPeriodico"], (int)drProcesoPeriodico["Periodo"], dtFechaConfigurada);
                            }
                            else
                            {
                                return false;
                            }

                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                    // Example: with Meses and Periodo 6, the process is due when the date six
                    // months after the base date is strictly before pFechaRevision. The same day
                    // gives false.
                    return dtFecha < pFechaRevision;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception exc)
            {
                return false;
            }
        }

        /// <summary>
        /// Example: unit 2 (Semanas) with period 3 adds 21 days. AddMonths keeps the day within the
        /// target month, so the 31st plus one month lands on that month's last day. Any value
        /// outside 1–4 adds years, just as Anyos does. A result past DateTime's range throws, and
        /// the caller returns false.
        /// </summary>
        private DateTime GetFechaCalculada(int pintTipoUnidadTiempoProcesoPeriodico, int pIntPeriodo, DateTime pDtFecha)
        {
            DateTime dtFecha = DateTime.MinValue;
            switch (pintTipoUnidadTiempoProcesoPeriodico)
            {
                case (int)eTipoUnidadTiempoProcesoPeriodico.Dias:
                    dtFecha = pDtFecha.AddDays(pIntPeriodo);
                    break;
                case (int)eTipoUnidadTiempoProcesoPeriodico.Semanas:
                    dtFecha = pDtFecha.AddDays(pIntPeriodo * 7);
                    break;
                case (int)eTipoUnidadTiempoProcesoPeriodico.Meses:
                    dtFecha = pDtFecha.AddMonths(pIntPeriodo);
                    break;
                case (int)eTipoUnidadTiempoProcesoPeriodico.Anyos:
                    dtFecha = pDtFecha.AddYears(pIntPeriodo);
                    break;
                default:
                    dtFecha = pDtFecha.AddYears(pIntPeriodo);
                    break;
            }
            return dtFecha;
        }

        /// <summary>
        /// These values are compared with the integer stored in the process row's
        /// IdObjUnidadTiempoProcesoPeriodico column.
        /// </summary>
        public enum eTipoUnidadTiempoProcesoPeriodico
        {
            Dias = 1,
            Semanas = 2,
            Meses = 3,
            Anyos = 4

        }
    }
}
