/*
 * Business logic for centres (Centro), built on BaseNE. It loads centres from the base DataTable
 * and attaches each centre's client through the shared ClienteNE. It also formats a one-line
 * address, flattens a centre's zone tree, reads a centre's correctivo series code and groups a
 * centre's schedules by identical hours. GetAll maps rows in parallel and then resolves clients
 * with one filtered client query, falling back to GetByID per centre. The NivelZonas field carries
 * state between GetArbolZonasCentro and the recursive CargarZonasHijas, and only the former resets
 * it, so tree walks should start there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Datos;
using Entidades;
using System.Data;

namespace Negocio
{
    public class CentroNE:BaseNegocio.BaseNE<Entidades.Centro>
    {
        /// <summary>
        /// Prefix counter for the zone walk. GetArbolZonasCentro sets it to 0, and CargarZonasHijas
        /// raises it once for each zone that turns out to have children. It is never lowered when
        /// the recursion returns, so it counts parents met so far in the whole walk, not the depth
        /// of the current zone.
        /// </summary>
        int NivelZonas;
        /// <summary>
        /// One ClienteNE per instance. GetByID, GetByIDAsync and GetAll all use it to load the
        /// client of a centre.
        /// </summary>
        ClienteNE oClienteNE = new ClienteNE();
        /// <summary>
        /// Zone access used by GetArbolZonasCentro and CargarZonasHijas to fetch roots and children
        /// by filter.
        /// </summary>
        ZonaNE oZonaNE = new ZonaNE();
        public CentroNE()
            : base()
        {
            this.Iniciar();
        }
        /// <summary>
        /// Obtiene toda la entidad
        /// </summary>
        /// <param name="strID">Id. Centro</param>
        public override Entidades.Centro GetByID(string strID)
        {
            try
            {
                // Fills Cliente only when the base returns a centre that names a client. A null
                // centre, or a centre without IdObjCliente, is returned as it came.
                Entidades.Centro oCentro = base.GetByID(strID);
                // baseada datos cliente.
                if (oCentro != null)
                {
                    if (oCentro.IdObjCliente != null)
                    {
                        oCentro.Cliente = oClienteNE.GetByID(oCentro.IdObjCliente.ToString());
                    }
                }

                return oCentro;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        public override async System.Threading.Tasks.Task<Centro> GetByIDAsync(string strID)
        {
            try
            {
                // The base lookup is awaited before the client lookup, so Cliente is already set
                // when the returned task completes.
                Entidades.Centro oCentro = await base.GetByIDAsync(strID);
                // baseada datos cliente.
                if (oCentro != null)
                {
                    if (oCentro.IdObjCliente != null)
                    {
                        oCentro.Cliente = await oClienteNE.GetByIDAsync(oCentro.IdObjCliente.ToString());
                    }
                }
                return oCentro;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Builds "Direccion - CP Localidad - Provincia - Pais Tel: telefono", trimming each part
        /// and leaving out blank ones. Nothing is built unless Direccion is non-null, yet a blank
        /// Direccion still lets the other parts through, so the result can start with " - ".
        /// Example: Direccion "A", Codpostal "1", Localidad "B", Provincia "C", empty Pais and
        /// TelefonoContacto "2" give "A - 1 B - C Tel: 2".
        /// </summary>
        public static string GetDireccionCompleta(Centro oCentro)
        {
            string VDireccion = "";
            string vLocalidad = "";

            string vProvincia = "";
            string vPais = "";
            string vTlfno = "";
            
            string dirCompleta = "";

            try
            {
                if (oCentro != null)
                {
                    if (oCentro.Direccion != null)
                    {
                        if (oCentro.Direccion.Trim() != "")
                        {
                            VDireccion = oCentro.Direccion.Trim();
                        }

                        if (oCentro.Localidad != null)
                        {
                            if (oCentro.Localidad.Trim() != "")
                            {
                                vLocalidad = oCentro.Localidad.Trim();
                                // Codpostal is used without trimming, and only when Localidad is
                                // non-blank, so a postal code with no locality never appears.
                                if (oCentro.Codpostal != "" && oCentro.Codpostal != null)
                                {
                                    vLocalidad = " - " + oCentro.Codpostal + " " + vLocalidad;
                                }
                                else
                                {
                                    // Without a postal code, only the separator and the trimmed
                                    // locality are kept.
                                    vLocalidad = " - " + oCentro.Localidad.Trim();
                                }
                            }
                        }

                        if (oCentro.Provincia != null)
                        {
                            if (oCentro.Provincia.Trim() != "")
                            {
                                vProvincia = " - " + oCentro.Provincia.Trim();
                            }
                        }

                        if (oCentro.Pais != null)
                        {
                            if (oCentro.Pais.Trim() != "")
                            {
                                vPais = " - " + oCentro.Pais.Trim();
                            }
                        }
                        if (oCentro.TelefonoContacto != null)
                        {
                            if (oCentro.TelefonoContacto.Trim() != "")
                            {
                                vTlfno = " Tel: " + oCentro.TelefonoContacto.Trim();
                            }
                        }

                        dirCompleta = VDireccion + vLocalidad + vProvincia + vPais + vTlfno;
                    }
                }

                return dirCompleta;
            }
            catch (Exception exc)
            {
                // dirCompleta is set only by the final join, so after an error the method returns
                // an empty string unless the join had already run.
                Consola.WriteLine("Error al obtener direccion de centro: " + exc.Message);
                return dirCompleta;
            }
        }
        public bool VerificacionCentro()
        {
            // Returns false only when the first row of the centre table has IdObjeto 0, and true
            // otherwise. Any exception also yields true. This includes an empty table, where
            // firstRow is null and Field throws, and a DBNull IdObjeto, which cannot be read as
            // Int32.
            bool verificado = true;
            List<Centro> lisCentroTest = new List<Entidades.Centro>();
            try
            {
                DataTable dtCentroTest = this.GetDataTable();
                DataRow firstRow = dtCentroTest.Select().FirstOrDefault();
                Entidades.Centro oCentroTest = new Entidades.Centro();
                oCentroTest.IdObjeto = firstRow.Field<Int32>("IdObjeto");
                lisCentroTest.Add(oCentroTest);
                if (lisCentroTest.Count > 0)
                {
                    Entidades.Centro auxCentro = lisCentroTest[0];
                    if (auxCentro.IdObjeto == 0)
                    {
                        verificado = false;
                    }
                }

                return verificado;
            }
            catch (Exception exc)
            {
                return true;
            }
        }
        /// <summary>
        /// Reads the centre DataTable, applying pFiltro as the DataTable.Select filter and pOrden
        /// as its sort. It maps the rows to entities and, when completo is true, attaches each
        /// centre's client. If the parallel mapping block fails as a whole, the base GetAll with
        /// the same filter and order is used instead.
        /// </summary>
        public List<Entidades.Centro> GetAll(string pFiltro = "", string pOrden = "", bool completo= true)
        {
            try
            {
                // Client cache keyed by client IdObjeto. It is filled only when completo is true
                // and then serves every centre's lookup.
                Dictionary<string, Entidades.Cliente> listaTotalClientes = new Dictionary<string, Cliente>();
                DataTable dt = GetDataTable();
                
                // Empty pFiltro and pOrden select every row in the table's own order. A malformed
                // expression throws here and reaches the outer catch.
                DataRow[] dr = dt.Select(pFiltro, pOrden);
                
                List<Entidades.Centro> listaCentros = null;

                List<Entidades.Centro> oListCentroAux = new List<Entidades.Centro>();
                // One slot per row, addressed by the row's index, so no two workers write the same
                // element and no lock is needed.
                Entidades.Centro[] oArrayCentros = new Entidades.Centro[dr.Length];
                try
                {
                    // Rows are mapped concurrently, each into its own slot, so the result list
                    // keeps the order given by pOrden. A row that fails to map is logged and left out.
                    Parallel.ForEach(dr, (oFila, estadoBucle, indice) =>
                    {
                        try
                        {
                            Entidades.Centro oCentro = new Entidades.Centro();

                            oCentro.IdObjeto = oFila.Field<Int32>("IdObjeto");
                            oCentro.Codigo = oFila.Field<string>("Codigo");
                            oCentro.Descripcion = oFila.Field<string>("Descripcion");
                            oCentro.Direccion = oFila.Field<string>("Direccion");
                            oCentro.Codpostal = oFila.Field<string>("Codpostal");

                            // Columns that may hold DBNull are checked first because Field on a
                            // value type throws on DBNull. When a check fails, the property keeps
                            // its default.
                            if (oFila["EsInventarioSustitucion"] != DBNull.Value)
                            {
                                oCentro.EsInventarioSustitucion = oFila.Field<byte>("EsInventarioSustitucion");
                            }

                            oCentro.Localidad = oFila.Field<string>("Localidad");
                            oCentro.IdObjGrupoTecnico = oFila.Field<Int32>("IdObjGrupoTecnico");
                            oCentro.IdObjCliente = oFila.Field<string>("IdObjCliente");
                            // Activo, Latitud, Longitud, the series ids, requierePresupuesto and
                            // IdObjTipoBloqueo are read without a DBNull check. A null in any of
                            // them throws, and that row's slot stays null.
                            oCentro.Activo = oFila.Field<byte>("Activo");
                            oCentro.Latitud = oFila.Field<double>("Latitud");
                            oCentro.Longitud = oFila.Field<double>("Longitud");
                            oCentro.idObjSerie_Correctivo = oFila.Field<Int32>("idObjSerie_Correctivo");
                            oCentro.idObjSerie_Entrega = oFila.Field<Int32>("idObjSerie_Entrega");
                            oCentro.idObjSerie_Preventivo = oFila.Field<Int32>("idObjSerie_Preventivo");
                            oCentro.idObjSerie_Recogida = oFila.Field<Int32>("idObjSerie_Recogida");
                            oCentro.idObjSerie_Servicio = oFila.Field<Int32>("idObjSerie_Servicio");
                            oCentro.idObjSerie_TrabajoTaller = oFila.Field<Int32>("idObjSerie_TrabajoTaller");
                            if (oFila["idObjTarifa"] != DBNull.Value)
                            {
                                oCentro.IdObjTarifa = oFila.Field<Int32>("idObjTarifa");
                            }
                            oCentro.Observacion = oFila.Field<string>("Observacion");
                            oCentro.Provincia = oFila.Field<string>("Provincia");
                            oCentro.Pais = oFila.Field<string>("Pais");
                            oCentro.NombreContacto = oFila.Field<string>("NombreContacto");
                            oCentro.TelefonoContacto = oFila.Field<string>("TelefonoContacto");
                            oCentro.IdObjGrupoTecnico = oFila.Field<Int32>("IdObjGrupoTecnico");
                            if (oFila["IdObjAdministrador"] != DBNull.Value)
                            {
                                oCentro.IdObjAdministrador = oFila.Field<Int32>("IdObjAdministrador");
                            }
                            oCentro.IdObjPresupuesto = oFila.Field<string>("idObjPresupuesto");
                            oCentro.NumContrato = oFila.Field<string>("numContrato");
                            oCentro.Mail= oFila.Field<string>("mail");
                            oCentro.RequierePresupuesto = oFila.Field<byte>("requierePresupuesto");
                            oCentro.IdObjTipoBloqueo = oFila.Field<Int32>("IdObjTipoBloqueo");
                            if (oFila["IdObjEmpresa"] != DBNull.Value)
                            {
                                oCentro.IdObjEmpresa = oFila.Field<Int32>("IdObjEmpresa");
                            }
                            // Each parallel worker writes only the slot of its own row.
                            oArrayCentros[indice] = oCentro;
                        }
                        catch (Exception excp)
                        {
                            // Per-row failures are handled here and never reach the outer catch
                            // below.
                            Consola.WriteLine(excp.Message);
                        }
                    });
                    oListCentroAux.AddRange(oArrayCentros);
                    listaCentros = oListCentroAux;
                    // Null slots are skipped while the order of the rest is kept. For example,
                    // rows [A, failed, C] give [A, C].
                    List<Centro> listFilter = new List<Entidades.Centro>();
                    foreach (Centro centro in listaCentros)
                    {
                        if(centro!=null)
                        {
                            listFilter.Add(centro);
                        }
                        else
                        {
                            Consola.WriteLine("nulo");
                        }

                    }
                    listaCentros = listFilter;
                }
                catch (Exception excpO)
                {
                   
                    // Reached only when Parallel.ForEach itself throws, for example with an
                    // AggregateException, since errors inside a row are already caught. The
                    // fallback loads centres through the base mapping with no top limit.
                    listaCentros = base.GetAll(pFiltro, pOrden, 0);
                }

                // Si es completo, rellenar datos adicionales
                if (completo)
                {
                    string filtroCliente = "";
                    //General
                    var grupoTecnicosCentrosUnicos = (from centro in listaCentros.AsEnumerable()
                                               select "'" + centro.IdObjCliente + "'").Distinct();
                    
                    string[] arrayclientesUnicos = grupoTecnicosCentrosUnicos.ToArray();
                    // With no centres, filtroCliente stays empty, and the client Select below then
                    // returns every client row.
                    if (arrayclientesUnicos.Length > 0)
                    {
                        filtroCliente = String.Join(",", arrayclientesUnicos);
                        if (filtroCliente != "" && filtroCliente != null)
                        {
                            filtroCliente = "IdObjeto in (" + filtroCliente + ")";
                        }
                    }


                    List<Cliente> oListCliente = new List<Cliente>();
                    try
                    {
                        DataTable dtCliente = oClienteNE.GetDataTable();
                        var drsCliente = dtCliente.Select(filtroCliente);
                        // Clients are mapped in parallel, and List.Add is not thread-safe, hence
                        // the lock. Their order in oListCliente varies from run to run, which is
                        // harmless because they only feed a dictionary.
                        Parallel.ForEach(drsCliente, drCliente =>
                        {
                            Cliente oCliente = new Entidades.Cliente();
                            oCliente.IdObjeto = drCliente.Field<String>("IdObjeto");
                            oCliente.RazonSocial = drCliente.Field<String>("RazonSocial");
                            if(drCliente["provincia"]!=DBNull.Value)
                            {
                                oCliente.provinciabanco = drCliente.Field<string>("provincia");
                            }
                            if(drCliente["codpostal"]!=DBNull.Value)
                            {
                                oCliente.codpostalbanco = drCliente.Field<string>("codpostal");
                            }
                            if(drCliente["pais"]!=DBNull.Value)
                            {
                                oCliente.paisbanco = drCliente.Field<string>("pais");
                            }
                            if(drCliente["Localidad"]!=DBNull.Value)
                            {
                                oCliente.Localidad = drCliente.Field<string>("Localidad");
                            }
                            if(drCliente["IdObjTipoBloqueo"]!=DBNull.Value)
                            {
                                oCliente.IdObjTipoBloqueo = drCliente.Field<Int32>("IdObjTipoBloqueo");
                            }
                            lock (oListCliente)
                            {
                                oListCliente.Add(oCliente);
                            }
                        });
                    }
                    catch (Exception excp)
                    {
                        try
                        {
                            // If client mapping fails, all clients matching the same filter are
                            // reloaded through ClienteNE.GetAll, and a failure there propagates.
                            oListCliente = oClienteNE.GetAll(filtroCliente, "", 0);
                        }
                        catch(Exception excpC)
                        {
                            throw excpC;
                        }
                    }


                    foreach (Entidades.Cliente oCliente in oListCliente)
                    {
                        // Removing before adding makes a repeated IdObjeto keep the last client
                        // instead of throwing from Dictionary.Add. A null IdObjeto throws
                        // ArgumentNullException with ParamName "key", which the outer catch turns
                        // into "ErrorCentro".
                        listaTotalClientes.Remove(oCliente.IdObjeto);
                        listaTotalClientes.Add(oCliente.IdObjeto, oCliente);
                    }


                }
                // When completo is false, this loop changes nothing and the centres keep Cliente
                // unset.
                foreach (Centro oCentro in listaCentros)
                {
                    //COMPLETO - instanciacion de objetos asociados

                    if (completo)
                    {
                        // Centres whose client is missing from the batch are loaded one at a time.
                        // A null IdObjCliente throws at ContainsKey and ends as "ErrorCentro".
                        if (listaTotalClientes.ContainsKey(oCentro.IdObjCliente))
                        {
                            oCentro.Cliente = listaTotalClientes[oCentro.IdObjCliente];
                        }
                        else
                        {
                            oCentro.Cliente = oClienteNE.GetByID(oCentro.IdObjCliente.ToString());
                        }
                    }
                }
                return listaCentros;
            }
            catch (Exception exc)
            {
                // A null key in a dictionary lookup is mapped to the "ErrorCentro" error; others
                // are rethrown.
                if (exc is ArgumentNullException && ((ArgumentNullException)exc).ParamName == "key")
                {
                    throw new Exception("ErrorCentro");
                }
                throw exc;
            }

        }
        /// <summary>
        /// Obtener todos los centros por filtro
        /// </summary>
        /// <param name="pFiltro">Filtro</param>
        /// <param name="pOrden">Orden</param>
        /// <returns>Listado de centros</returns>
        public async System.Threading.Tasks.Task<List<Entidades.Centro>> GetAllAsync(string pFiltro = "", string pOrden = "", bool completo = true)
        {
            try
            {
                // Returns the base async list as it comes, with no client lookup and no top limit.
                List<Entidades.Centro> listaCentros = await base.GetAllAsync(pFiltro, pOrden, 0);
                return listaCentros;
            }
            catch (Exception exc)
            {
                // This mapping depends on the exact message text, unlike GetAll, which checks the
                // exception type and ParamName.
                if (exc.Message == "Value cannot be null.\nParameter name: key")
                {
                    throw new Exception("ErrorCentro");
                }
                throw exc;
            }
        }
        /// <summary>
        /// Obtener arbol de Zonas asociadas a un centro
        /// </summary>
        /// <param name="idCentro">Id. Centro</param>
        /// <returns>Listado jerarquico de zonas</returns>
        public List<Zona> GetArbolZonasCentro(int idCentro)
        {

            try
            {
                // The counter is reset here so each call starts the prefixes afresh. Roots (zones
                // with no parent) of the centre are each followed by their whole subtree, giving a
                // pre-order list: root A, A's descendants, then root B.
                NivelZonas = 0;
                EquipamientoNE oEquipNE = new EquipamientoNE();
                List<Zona> lZonasFamilia = new List<Zona>();
                List<Zona> lZonas = oZonaNE.GetAll("idobjZona_Padre is null AND  IdObjCentro=" + idCentro.ToString());
                foreach (Zona oZona in lZonas)
                {
                    lZonasFamilia.Add(oZona);
                    this.CargarZonasHijas(oZona, ref lZonasFamilia);
                }

                return lZonasFamilia;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
 

        // Obtener zonas de centro recusrivo(arbol)
        /// <summary>
        /// Cargar 
        /// </summary>
        /// <param name="pZona"></param>
        /// <param name="oListaZonas"></param>
        public void CargarZonasHijas(Entidades.Zona pZona, ref List<Zona> oListaZonas)
        {
            try
            {
                EquipamientoNE oEquipNE = new EquipamientoNE();

                // Appends each child of pZona to oListaZonas, followed at once by that child's own
                // subtree. Children are looked up by parent id and centre id.
                List<Zona> listaZonas = oZonaNE.GetAll("IdObjZona_Padre=" + pZona.IdObjeto.ToString() + " AND  IdObjCentro=" + pZona.IdObjCentro.ToString());

                if (listaZonas.Count > 0)
                {
                    // Example: root A has child A1, A1 has child A1a, and root B has child B1. The
                    // counter goes 1, 2, 3, so A1 gets " - ", A1a gets "  - " and B1 gets "   - ".
                    // From 4 upward, no prefix is added.
                    NivelZonas = NivelZonas + 1;
                }

                foreach (Zona oZona in listaZonas)
                {
                    if (NivelZonas == 1)
                    {
                        oZona.Descripcion = " - " + oZona.Descripcion;
                    }

                    if (NivelZonas == 2)
                    {
                        oZona.Descripcion = "  - " + oZona.Descripcion;
                    }

                    if (NivelZonas == 3)
                    {
                        oZona.Descripcion = "   - " + oZona.Descripcion;
                    }

                    // Each zone is added before its children are loaded, which is what keeps the
                    // list in pre-order.
                    oListaZonas.Add(oZona);

                    // The parent links must form a tree, because the recursion stops only at zones
                    // without children.
                    CargarZonasHijas(oZona, ref oListaZonas);
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        public string GetSerie(int idCentro)
        {
            try
            {
                // Returns the Codigo of the Serie row whose key equals the centre's
                // idObjSerie_Correctivo. It returns "ACC" when the Serie table is absent, when no
                // row matches, or when anything throws. Throwing cases include an unknown centre,
                // where oCentro is null, and a Serie table without a primary key, where Rows.Find
                // throws.
                string Serie="ACC";
                DataTable dt;
                if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("Serie"))
                {
                    dt = GestorArchivos.ArchivoDat.Ds.Tables["Serie"];
                    Centro oCentro = GetByID(idCentro.ToString());
                    DataRow drSerieCentro= dt.Rows.Find(oCentro.idObjSerie_Correctivo);
                    if (drSerieCentro != null)
                    {
                        Serie = drSerieCentro.Field<string>("Codigo");
                    }
                }

                return Serie;
            }
            catch (Exception exc)
            {
                return "ACC";
            }
        }
        /// <summary>
        /// Obtiene el listado de Inventarios de sustitución de Centros
        /// </summary>
        /// <returns>Listado de entidades</returns>
        public List<Centro> GetInventariosSustitucion()
        {
            try
            {
                // Base load filtered on the substitution-inventory flag. Clients are not attached
                // to the returned centres.
                return base.GetAll("esInventarioSustitucion=1");
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Obtener los horarios de un centro
        /// </summary>
        /// <param name="pIdCentro"></param>
        /// <returns></returns>
        public List<DataRow> GetHorarios(int pIdCentro)
        {
            try
            {
                CentroHorarioNE oCentroHorarioNE = new CentroHorarioNE();
                List<DataRow> lstHorarios = new List<DataRow>();
                DataTable dtHorario = new DataTable();

                dtHorario.Columns.Add("IdObjeto", typeof(int));
                dtHorario.Columns.Add("Dias", typeof(string));
                dtHorario.Columns.Add("HoraInicio1", typeof(string));
                dtHorario.Columns.Add("HoraFin1", typeof(string));
                dtHorario.Columns.Add("HoraInicio2", typeof(string));
                dtHorario.Columns.Add("HoraFin2", typeof(string));
                int i = 1;
                string hIni1 = "";
                string hFin1 = "";
                string hIni2 = "";
                string hFin2 = "";

                // Builds one display row per distinct set of four hours. Days sharing the same
                // formatted times are merged into one row, with their names joined by spaces. If
                // Lunes and Martes share times T and Viernes has other times, the result is two
                // rows, "Lunes Martes" and "Viernes", numbered from 1.
                List<CentroHorario> lHorarios = oCentroHorarioNE.GetAll("IdObjCentro=" + pIdCentro.ToString(), "", 0);

                // Sorting by the first and then the second start time sets the order in which each
                // new key is first met.
                lHorarios = lHorarios.AsEnumerable()
                .OrderBy(x => x.horaInicio1)
                .ThenBy(x => x.horaInicio2)
                .Select(ho => ho).ToList();
                Dictionary<string, List<string>> listaHorarios = new Dictionary<string, List<string>>();
       

                foreach (CentroHorario horario in lHorarios)
                {
                    int iDia = horario.Dia;
                    hIni1 = horario.horaInicio1.ToHHMMString();
                    hFin1 = horario.horaFin1.ToHHMMString();
                    hIni2 = horario.horaInicio2.ToHHMMString();
                    hFin2 = horario.horaFin2.ToHHMMString();

                    string sDiaSemana = "";
                    // A Dia outside 1–7 leaves the name empty, and the empty name still adds a
                    // space when the day names are joined.
                    switch (iDia)
                    {
                        case 1: sDiaSemana = "Lunes"; break;
                        case 2: sDiaSemana = "Martes"; break;
                        case 3: sDiaSemana = "Miercoles"; break;
                        case 4: sDiaSemana = "Jueves"; break;
                        case 5: sDiaSemana = "Viernes"; break;
                        case 6: sDiaSemana = "Sabado"; break;
                        case 7: sDiaSemana = "Domingo"; break;
                    }
                    // The grouping key is the four formatted times joined by "|". The Split below
                    // depends on those formatted times containing no "|".
                    string claveHorario = hIni1 + "|" + hFin1 + "|" + hIni2 + "|" + hFin2;

                    if (!listaHorarios.ContainsKey(claveHorario))
                    {
                        List<string> auxConjunto = new List<string>();
                        auxConjunto.Add(sDiaSemana);
                        listaHorarios.Add(claveHorario, auxConjunto);
                    }
                    else
                    {
                        List<string> auxConjunto = listaHorarios[claveHorario];
                        auxConjunto.Add(sDiaSemana);
                    }

                }

                foreach (var horario in listaHorarios)
                {
                    if (horario.Value.Count > 0)
                    {
                        string k = horario.Key;
                        string[] aux = k.Split("|");
                        string sDia = string.Join(" ", horario.Value.ToArray());
                        hIni1 = aux[0];
                        hFin1 = aux[1];
                        hIni2 = aux[2];
                        hFin2 = aux[3];
                        DataRow drFila = dtHorario.NewRow();
                        drFila.SetField("IdObjeto", i);
                        drFila.SetField("Dias", sDia);
                        // A formatted time equal to "01/01/0001" is written as an empty string.
                        // The same check is repeated for each of the four columns.
                        if (hIni1 != "01/01/0001")
                        {
                            drFila.SetField("HoraInicio1", hIni1);
                        }
                        else
                        {
                            drFila.SetField("HoraInicio1", "");
                        }

                        if (hFin1 != "01/01/0001")
                        {
                            drFila.SetField("HoraFin1", hFin1);
                        }
                        else
                        {
                            drFila.SetField("HoraFin1", "");
                        }

                        if (hIni2 != "01/01/0001")
                        {
                            drFila.SetField("HoraInicio2", hIni2);
                        }
                        else
                        {
                            drFila.SetField("HoraInicio2", "");
                        }

                        if (hFin2 != "01/01/0001")
                        {
                            drFila.SetField("HoraFin2", hFin2);
                        }
                        else
                        {
                            drFila.SetField("HoraFin2", "");
                        }

                        dtHorario.Rows.Add(drFila);
                        // The returned rows also belong to dtHorario, so their columns stay
                        // readable by the caller. AcceptChanges then marks each row as unchanged.
                        lstHorarios.Add(drFila);
                        drFila.AcceptChanges();
                        i++;
                    }

                }

                return lstHorarios;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
    
        /// <summary>The client of the centre (IdObjCliente), as a one-column table.</summary>
        public DataTable GetIdCliente_AuxiliarByIdCentro(int pIdCentro)
        {
            // Filters a view on the id and projects it to IdObjCliente. An unknown id gives the
            // column with no rows, and duplicate ids are kept because distinct is false.
            return new DataView(GetDataTable(), "IdObjeto = " + pIdCentro, "", DataViewRowState.CurrentRows).ToTable(false, "IdObjCliente");
        }

        /// <summary>
        /// The centres the technician may work on (those of the zone's client that have no block), one row each:
        /// IdObjCentro, its risk text (Riesgo) and the code of the technician (idAuxTecnico).
        /// </summary>
        public DataTable GetCentrosTecnicoSinBloqueo(string pFiltroCliente, string pFiltroCentro, string pFiltroArea, int pIdZona, string pOrden, int pIdTecnico, bool pActivos, bool pInstalacion)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("IdObjCentro", typeof(int));
            dt.Columns.Add("Riesgo");
            dt.Columns.Add("idAuxTecnico");
            // The zone and the technician are each looked up once. A null zone lifts the client
            // condition so every unblocked centre qualifies, and a null technician leaves
            // idAuxTecnico null. GetAll is called with completo false, so no client loading takes
            // place.
            Zona oZona = new ZonaNE().GetByID(pIdZona.ToString());
            Tecnico oTecnico = new TecnicoNE().GetByID(pIdTecnico.ToString());
            foreach (Centro oCentro in GetAll("", "", false))
            {
                // With pActivos false, inactive centres are included too. Riesgo is filled with an
                // empty string.
                if (oCentro.IdObjTipoBloqueo == 0 && (!pActivos || oCentro.Activo == 1) && (oZona == null || oCentro.IdObjCliente == oZona.IdObjCliente.ToString()))
                    dt.Rows.Add(oCentro.IdObjeto, "", oTecnico?.Codigo);
            }
            return dt;
        }
}
}
