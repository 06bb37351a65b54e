/*
 * Reads MaterialRevisionGeneral rows through the base data layer and looks up a row's id_sincro
 * value by primary key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Datos;
using Entidades;

namespace Negocio
{
    public class MaterialRevisionGeneralNE : BaseNegocio.BaseNE<MaterialRevisionGeneral>
    {
        public MaterialRevisionGeneralNE()
        {
            this.Iniciar();
        }
        public override List<MaterialRevisionGeneral> GetAll(string filtro = "", string orden = "", int intTop = 0)
        {
            List<MaterialRevisionGeneral> lstMaterialUsado = base.GetAll(filtro, orden, 0);
            return lstMaterialUsado;
        }


        public  string GetSincroId(int id)
        {
            try
            {
                // Rows.Find searches the table's primary key, so the table must have one.
                // Otherwise it throws, and the catch returns an empty string.
                DataTable oDta = this.GetDataTable();
                if (oDta != null)
                {

                    DataRow oRow = oDta.Rows.Find(id);
                    if (oRow != null)
                    {
                        if (oRow["id_sincro"] != DBNull.Value)
                        {
                            return (string)oRow["id_sincro"];
                        }
                        else
                        {
                            return "";
                        }
                    }
                }
                // An empty string stands for every miss: no table, no row, a null id_sincro or any
                // failure.
                return "";
            }
            catch (Exception ex)
            {
                return "";
            }
        }
    }
}
