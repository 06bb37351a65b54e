/*
 * Reads schedule types through BaseNE, whose Iniciar is called in the constructor, and finds the
 * default one by scanning the DataTable for Predeterminado equal to 1.
 */
using System;
using System.Collections.Generic;
using BaseNegocio;
using System.Data;
using System.Linq;
using Entidades;


namespace Negocio
{
    public class TipoHorarioNE : BaseNE<TipoHorario>
    {

        public TipoHorarioNE()
        {
            Iniciar();
        }

        public TipoHorario GetById(string strID)
        {
            TipoHorario oTipoHorario = base.GetByID(strID);
            return oTipoHorario;
        }

        public List<TipoHorario> GetAll()
        {
            List<TipoHorario> lstTipoHorario = base.GetAll("", "");
            return lstTipoHorario;
        }

        /// <summary>
        /// Returns a new TipoHorario built from the first row with Predeterminado 1, or null when
        /// there is none. Only the fields listed are copied. Field&lt;byte&gt; throws if the column
        /// is not stored as byte.
        /// </summary>
        public TipoHorario GetHorarioPorDefecto()
        {

            DataTable dtTablaTipoHorario = GetDataTable();
            TipoHorario oTipoHorarioPredeterminado = null;
            DataRow drTipoHorarioPorDefecto = dtTablaTipoHorario.AsEnumerable().Where(dt => dt.Field<byte>("Predeterminado").Equals((byte)1)).FirstOrDefault();

            if (drTipoHorarioPorDefecto != null)
            {
                oTipoHorarioPredeterminado = new TipoHorario
                {
                    IdObjeto = drTipoHorarioPorDefecto.Field<int>("IdObjeto"),
                    Codigo = drTipoHorarioPorDefecto.Field<string>("Codigo"),
                    Descripcion = drTipoHorarioPorDefecto.Field<string>("Descripcion"),
                    idObjProducto = drTipoHorarioPorDefecto.Field<string>("idObjProducto"),
                    Predeterminado = (byte)1
                };
            }

            return oTipoHorarioPredeterminado;

        }

    }

}
