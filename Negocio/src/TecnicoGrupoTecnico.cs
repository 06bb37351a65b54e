/*
 * Reads technicians' group memberships and configuration values. TecnicoGrupoTecnicoNE checks a
 * user name and password against the stored rows, finds a technician by user name and lists a
 * technician's group rows. ConfValorNE returns configuration values in value order.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Entidades;
using Datos;

namespace Negocio
{
    public class TecnicoGrupoTecnicoNE : BaseNegocio.BaseNE<TecnicoGrupoTecnico>
    {
        public TecnicoGrupoTecnicoNE() { this.Iniciar(); }

        /// <summary>
        /// True when at least one row has this user name and password, both trimmed. Single quotes
        /// are doubled so that a quote in the input stays inside the filter's string literal.
        /// </summary>
        public bool ValidarUsuario(string pUsuario,string pPass)
        {
            try
            {
                List<TecnicoGrupoTecnico> lst = GetAll("NombreUsuario='"+pUsuario.Trim().Replace("'", "''")+"' AND Password='"+pPass.Trim().Replace("'", "''")+"'");
                if (lst.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        public override TecnicoGrupoTecnico GetByID(string strID)
        {
            try
            {
                TecnicoGrupoTecnico ntg = base.GetByID(strID);
                return ntg;
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>
        /// Returns the first row with this user name, or null when none matches; the name is
        /// trimmed and quoted as in ValidarUsuario.
        /// </summary>
        public TecnicoGrupoTecnico GetTecnico(string pUsuario)
        {
            try
            {
                TecnicoGrupoTecnico ntg = null;
                List<TecnicoGrupoTecnico> lntg = GetAll("NombreUsuario='" + pUsuario.Trim().Replace("'", "''") + "'");
                if (lntg.Count > 0)
                {
                    ntg = lntg[0];
                }
                return ntg;
            }
            catch (Exception err)
            {
                throw err;
            }
        }

        /// <summary>The technician's group rows (IdObjGrupoTecnico) of the technician.</summary>
        public DataTable GetDataTableByIdTecnico(int pIdTecnico)
        {
            // The view copies only the current rows of that technician into a new table, so
            // changes to the result do not reach the stored data.
            return new DataView(GetDataTable(), "IdObjTecnico = " + pIdTecnico, "", DataViewRowState.CurrentRows).ToTable();
        }
    }

    public class ConfValorNE : BaseNegocio.BaseNE<ConfValor>
    {
        ClienteNE oClienteNE = new ClienteNE();
        public ConfValorNE() { this.Iniciar(); }

        /// <summary>
        /// Always sorts by valor ascending and returns every matching row; the orden and intTop
        /// passed in are not applied.
        /// </summary>
        public override List<ConfValor> GetAll(string filtro = "", string orden = "", int intTop = 0)
        {
            try
            {
                List<ConfValor> lst = null;
                lst = base.GetAll(filtro, "valor ASC", 0);
                return lst;
            }
            catch (Exception err)
            {
                throw err;
            }
        }


    }
}
