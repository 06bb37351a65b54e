/*
 * Manages ServicioTrabajo rows held in the shared in-memory DataSet of GestorArchivos.ArchivoDat
 * and assigns their sequential codes. The constructor caches the service table only when that
 * DataSet exists, then calls Iniciar, and ignores any exception. GetServicioTrabajo looks up a row
 * by key in that cached table. GenerarCodigoSiguiente picks a series for the record's center,
 * finds the next number within that series and year, and writes IdObjSerie, Numero and Codigo into
 * the caller's row before returning the code.
 */
using System;
using System.Data;
using System.Linq;


namespace Negocio
{
    public class ServicioTrabajoNE : BaseNegocio.BaseNE<Entidades.ServicioTrabajo>
    {
        /// <summary>
        /// Stays unset when ArchivoDat.Ds is null at construction, and GetServicioTrabajo and
        /// GenerarCodigoSiguiente both read it.
        /// </summary>
        private DataTable dtServicioTrabajo;

        public ServicioTrabajoNE()
        {
            try
            {

                if (GestorArchivos.ArchivoDat.Ds != null)
                {
                    dtServicioTrabajo = GetDataTable();
                }
                Iniciar();
            }
            catch (Exception)
            {
                ;
            }
        }

        public DataRow GetServicioTrabajo(int idServicioServicio)
        {
            try
            {
                // Rows.Find searches by the table's primary key and returns null when no row
                // matches.
                var rowRecogida = dtServicioTrabajo.Rows.Find(idServicioServicio);
                return rowRecogida;
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        public string GenerarCodigoSiguiente(ref DataRow drRecogida, int idCentro, DateTime pFechaRegistro)
        {
            try
            {

                DataTable dtSerie = null;

                // Without a "Serie" table, the method returns an empty string and leaves the row
                // untouched.
                if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("Serie"))
                {
                    dtSerie = GestorArchivos.ArchivoDat.Ds.Tables["Serie"];

                    DateTime dFechaRegistro = pFechaRegistro;
                    string codigo = "";
                    CentroNE CentroNE = new CentroNE();
                    Entidades.Centro oCentro = CentroNE.GetByID(idCentro.ToString());

                    // This fallback prefix stays in place when no series row is found.
                    string serie = "ACC";
                    int idSerie = oCentro.idObjSerie_Correctivo;
                    // The center's own corrective series takes precedence; IdObjSerie is written
                    // even if that series has no row in the Serie table.
                    if (oCentro.idObjSerie_Correctivo != 0)
                    {
                        drRecogida.SetField("IdObjSerie", oCentro.idObjSerie_Correctivo);
                        DataRow rowSerie = dtSerie.Rows.Find(oCentro.idObjSerie_Correctivo);
                        if (rowSerie != null)
                        {
                            serie = rowSerie.Field<string>("Codigo");
                        }
                    }
                    else if (dtSerie.Rows.Count > 0)
                    {
                        // Otherwise the first series marked predefinido = 1 with tipo = 1 is used;
                        // if none exists, idSerie stays 0 and IdObjSerie is not written.
                        DataRow rowSerie = dtSerie.AsEnumerable().Where(se => se.Field<byte>("predefinido").Equals((byte)1) && se.Field<int>("tipo").Equals(1)).FirstOrDefault();
                        if (rowSerie != null)
                        {
                            serie = rowSerie.Field<string>("Codigo");
                            drRecogida.SetField("IdObjSerie", rowSerie.Field<int>("IdObjeto"));
                            idSerie = rowSerie.Field<int>("IdObjeto");
                        }
                    }

                    int numero = 0;

                    if (dtServicioTrabajo.Rows.Count > 0)
                    {
                        // Only records of the same year and the record's series count, so
                        // numbering restarts at 1 each year.
                        int registros = (from e in dtServicioTrabajo.AsEnumerable().Where(e => e.RowState != DataRowState.Deleted && e["FechaRegistro"] != System.DBNull.Value) where e.Field<DateTime>("FechaRegistro").Year.Equals(dFechaRegistro.Year) && e.Field<int>("IdObjSerie").Equals(idSerie) select e.Field<int>("Numero")).Count();
                        // The Count check comes first because Max on an empty sequence throws.
                        if (registros > 0)
                        {
                            numero = (from e in dtServicioTrabajo.AsEnumerable().Where(e => e.RowState != DataRowState.Deleted && e["FechaRegistro"] != System.DBNull.Value) where e.Field<DateTime>("FechaRegistro").Year.Equals(dFechaRegistro.Year) && e.Field<int>("IdObjSerie").Equals(idSerie) select e.Field<int>("Numero")).Max();
                        }
                        else
                        {
                            numero = 0;
                        }
                    }
                    // For example, an existing maximum of 41 gives 42, and no matching rows give
                    // 1.
                    numero = numero + 1;
                    drRecogida.SetField("Numero", numero);
                    // The {0:yy} format inserts the two-digit year.
                    codigo = serie + "/" + String.Format("{0:yy}", dFechaRegistro) + "/";
                    if (numero.ToString().Length < 5)
                    {
                        // This pads the number to five digits: for 42 (length 2), the loop runs
                        // for i = 4, 3, 2 and adds three zeros, giving "00042"; numbers of five or
                        // more digits get no padding.
                        for (int i = 4; i >= numero.ToString().Length; i--)
                        {
                            codigo = codigo + "0";
                        }
                    }
                    codigo = codigo + numero.ToString();
                    codigo = codigo + "/T";
                    // The result looks like "ACC/yy/00042/T".
                    drRecogida.SetField("Codigo", codigo);
                    return codigo;
                }
                else
                {
                    return "";
                }
            }
            catch (Exception es)
            {
                throw es;
            }
        }


    }
}
