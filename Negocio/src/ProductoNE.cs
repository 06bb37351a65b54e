/*
 * Looks up products by catalogue, by reference code or by the default flag, and lists products
 * ordered by description. The by-code search first scans the loaded DataTable in memory. If that
 * scan throws, it falls back to a filtered query. List reads are capped at 500 rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using BaseNegocio;
using Entidades;
namespace Negocio
{
    public class ProductoNE : BaseNE<Producto>
    {
        public ProductoNE()
            : base()
        {
            Iniciar();
        }
        public Producto GetById(string strID)
        {
            try
            {
                Producto o = GetByID(strID);
                return o;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Matches the trimmed catalogue value, and single quotes are doubled so that a value such
        /// as O'Neil stays inside the quoted literal. It returns the first match, or null.
        /// </summary>
        public Producto GetByCatalogo(string pCat)
        {
            try
            {
                List<Producto> items = base.GetAll("catalogo='" + pCat.Trim().Replace("'", "''") + "'");
                Producto Item = null;
                if (items != null && items.Count > 0)
                {
                    Item = items[0];
                }
                return Item;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Returns null for a null or empty code.
        /// </summary>
        public Producto GetByCodigo(string pCodigo)
        {
            try
            {
                if (!string.IsNullOrEmpty(pCodigo))
                {
                    try
                    {
                        Producto prod = null;
                        // Exact comparison against the untrimmed code, so surrounding spaces
                        // prevent a match on this path.
                        DataRow[] rows = GetDataTable().Rows.Cast<DataRow>().Where(r => r.Field<string>("Referencia") == pCodigo).ToArray();
                        if (rows.Length > 0)
                        {
                            // The match supplies only the IdObjeto, and the full product is then
                            // loaded by that id.
                            prod = GetByID(rows[0].Field<int>("IdObjeto").ToString());
                        }
                        return prod;
                    }
                    catch (Exception e)
                    {
                        // If the in-memory scan fails, for example because a column or the table
                        // is missing, the same code is searched with a filtered query instead.
                        return GetByCodigo2(pCodigo);
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Filter-based search on the trimmed, quote-escaped reference. It returns the first match,
        /// or null for an empty code.
        /// </summary>
        public Producto GetByCodigo2(string pCodigo)
        {
            try
            {
                if (!string.IsNullOrEmpty(pCodigo))
                {
                    List<Producto> items = base.GetAll("referencia='" + pCodigo.Trim().Replace("'", "''") + "'", "", 0);
                    Producto Item = null;
                    if (items != null && items.Count > 0)
                    {
                        Item = items[0];
                    }
                    return Item;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Returns the first product flagged pordefecto=1, or null if none is flagged.
        /// </summary>
        public Producto GetMaterialPorDefecto()
        {
            try
            {
                List<Producto> items = base.GetAll("pordefecto=1");
                Producto Item = null;
                if (items != null && items.Count > 0)
                {
                    Item = items[0];
                }
                return Item;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public List<Producto> GetAll()
        {
            try
            {

                // Ordered by description and limited to 500 rows.
                List<Producto> items = GetAll("", "descripcion ASC", 500);
                return items;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<List<Producto>> GetAllAsync()
        {
            try
            {
                List<Producto> items = await GetAllAsync("", "descripcion ASC", 500);
                // Sorts again in memory by Descripcion, so the returned order follows .NET string
                // comparison rather than the store's.
                items = items.AsEnumerable().OrderBy(p => p.Descripcion).ToList(); ;
                return items;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
