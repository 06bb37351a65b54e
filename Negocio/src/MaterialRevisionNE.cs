/*
 * Business object for MaterialRevision entities. GetAll passes the filter and order to the base
 * query. GetSincroId reads the id_sincro column of one row, which it finds by its primary key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using BaseNegocio;
using Entidades;

namespace Negocio
{
    ///NEGOCIO DEL OBJETO-----DEBE TENER SOLO UN OBJETO

    public class MaterialRevisionNE : BaseNE<MaterialRevision>
    {
        public MaterialRevisionNE()
        {
            Iniciar();
        }

        public override List<MaterialRevision> GetAll(string filtro = "", string orden = "", int intTop = 0)
        {
            TecnicoNE oTecnicoNE = new TecnicoNE();
            List<MaterialRevision> lstDevolver = base.GetAll(filtro, orden);


            return lstDevolver;
        }

        /// <summary>
        /// Rows.Find looks up the table's primary key with the given id. A missing table, a missing
        /// row, a DBNull value, a non-string value or any other exception all return an empty
        /// string.
        /// </summary>
        public string GetSincroId(int id)
        {
            try
            {
                DataTable dt = GetDataTable();
                if (dt != null)
                {
                    DataRow dr = dt.Rows.Find(id);
                    if (dr != null)
                    {
                        if (dr["id_sincro"] != DBNull.Value)
                        {
                            return (string)dr["id_sincro"];
                        }
                        else
                        {
                            return "";
                        }
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
