/*
 * Adds an equipment type to a technician's revision for a centre, zone, planned date and
 * periodicity. For a heritable system it adds each child type instead, but in normal mode only the
 * children that have programming. The work happens on in-memory DataTables loaded from the local
 * data files. For each type it prepares a zone-detail row. In normal mode (neither installation
 * nor corrective) it also creates any missing equipment programming row and revision row with
 * negative local ids, links them, and stores the detail row under the revision's id. In the
 * installation and corrective modes only the detail row is stored. Changes are then saved locally,
 * a newly created revision is synchronised with the server, and the cached entry for the revision
 * code is dropped. esNuevaZona and idZona are shared across the loop, so a change made while
 * handling one type affects later types and the synchronisation call.
 */
using Datos;
using Data;
using Entidades;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Negocio
{
    using BaseNegocio;
    public partial class RevisionNE : BaseNE<Revision>
    {
        /// <summary>
        /// When either pModoEquiposInstalacion or pModoEquiposCorrectivo is true, the revision
        /// tables are not loaded and every child of a heritable system is added. In that case no
        /// programming or revision rows are created and no server synchronisation runs.
        /// oRevisionPlan supplies the real start date written into a new revision row.
        /// </summary>
        public void AgregarTipoEquipamientoRevision(TipoEquipamiento pTipoEquipamiento, DateTime pFechaPrevista, int idPeriodicidad, int idCentro, int idZona, string pCodigoRevision, RevisionPlanificadaTecnico oRevisionPlan , Boolean pModoEquiposInstalacion = false, Boolean pModoEquiposCorrectivo = false)
        {
			// Holds the id of the type currently handled by the loop; the programming and revision
			// queries below filter on it.
			int idTipoEquipamiento;
			try
			{
				// Size and unsent counters passed by reference to the server synchronisation at
				// the end; nothing else in the method reads them.
				double dbtamaño = 0;
				double dbNoenviados = 0;
				// Separate instance, used only to look up an existing revision id when programming
				// already exists for the type.
				RevisionNE revisionNE = new RevisionNE();
				idTipoEquipamiento = 0;

				// Obtenemos el valor del MesInicioCalculoRevision de ArchivoDat
				int mesInicioCalculoRevision = 0;
				DateTime fechainiciovigencia;
				int diainiciocalculo = 1;

				// Per-centre programming rows from the general data file; every query on this
				// table below first drops rows whose IdObjRevision is null.
				DataTable tabla = GestorArchivos.ArchivoDat.Ds.Tables["ProgramacionCentro"];
                ZonaDetalleRevisionNE zonaDetalleRevisionNE = new ZonaDetalleRevisionNE();

                // New detail rows are added here keyed by the id of the revision they belong to,
                // so a revision and its detail share the same IdObjeto.
                DataTable tablaZonaDetalleRevisiones = zonaDetalleRevisionNE.GetDataTable();

                DataTable tablaTipoRevision = null;
                // AtributoTipoRevision is only needed in normal mode; in the other modes it stays
                // null and the code that uses it is not reached.
                if(!pModoEquiposInstalacion && !pModoEquiposCorrectivo)
                {
                   tablaTipoRevision = GestorArchivos.ArchivoDatRevision.Ds.Tables["AtributoTipoRevision"];
                }

				//  Recupero el campo Mes del centro para pasarlo a RevisionCentro.
				TipoEquipamientoNE tipoEquipamientoNE = new TipoEquipamientoNE();

				PeriodicidadNE nePeriodicidad = new PeriodicidadNE();

				// Its Descripcion is copied into each new zone-detail row.
				Periodicidad oPeriodicidad = nePeriodicidad.GetByID(idPeriodicidad.ToString());

                DataTable progrev = null;
				DataTable tablarev = null;

                // The equipment programming and revision tables are likewise loaded only in normal
                // mode, and only normal-mode branches read them.
                if (!pModoEquiposInstalacion && !pModoEquiposCorrectivo)
                {
                    progrev = GestorArchivos.ArchivoDatRevision.Ds.Tables["ProgRevisionEq"];

                    tablarev = GestorArchivos.ArchivoDatRevision.Ds.Tables["Revision"];
                }

                // Decides whether revision ids are taken from ProgramacionCentro (true) or
                // generated (false); it turns false when the code already has details in another
                // zone, or when no programming id is recorded for the zone.
                bool esNuevaZona = true;
                // Set once a revision row is created; it triggers the server synchronisation after
                // saving.
                Boolean respuestaSi = false;

                int numero_repeticiones = 0;


                // Counts detail rows with the same code, centre and planned date in other zones,
                // excluding EsZona 2. A null code is treated as empty, and single quotes are
                // doubled to keep the filter expression valid. The date is compared as the
                // ToShortDateString2 string, the same format written into FechaPrevista of new
                // detail rows.
                if (tablaZonaDetalleRevisiones.Rows.Count > 0)
                {
                    numero_repeticiones = zonaDetalleRevisionNE.GetCount("CodigoRevision='" + (pCodigoRevision ?? "").Replace("'", "''") + "' AND IdObjZona <> " + idZona + " AND EsZona <> 2 AND IdObjCentro=" + idCentro + " AND FechaPrevista='" + pFechaPrevista.ToShortDateString2() + "'");
                }

                if(numero_repeticiones > 0)
                {
                    esNuevaZona = false;
                }

                // When an empty detail for this zone was created on the device, the child
                // programming match below ignores the zone.
                bool existeZonaDetallePlanificadaVaciaEnDispositivo = zonaDetalleRevisionNE.EsZonaVaciaCreadaEnDispositivo(pFechaPrevista, idPeriodicidad, idCentro, idZona, pCodigoRevision);

                List<TipoEquipamiento> listaTipoEquipamientoAlta = new List<TipoEquipamiento>();

                // A heritable system adds its children instead of itself. In normal mode a child
                // is kept only if ProgramacionCentro has a row with a revision for it in this
                // centre and code. That row must also match the zone, unless the empty-zone case
                // above applies.
                if (pTipoEquipamiento.SistemaHeredable.Equals(1))
                {
                    List<TipoEquipamiento> listaTipoEquipamientoAux = tipoEquipamientoNE.GetAll("IdObjTipoEquipamiento_Padre=" + pTipoEquipamiento.IdObjeto);
                    foreach (TipoEquipamiento oTipoEquipamientoAux in listaTipoEquipamientoAux)
                    {
                        DataRow rowExiste = null;
                        if (!pModoEquiposInstalacion && !pModoEquiposCorrectivo)
                        {
                            if (existeZonaDetallePlanificadaVaciaEnDispositivo)
                            {
                                rowExiste = tabla.AsEnumerable().Where(x => !x["IdObjRevision"].Equals(DBNull.Value)).Where(pc => pc.Field<int>("IdObjTipoEquipamiento").Equals(oTipoEquipamientoAux.IdObjeto) && pc.Field<int>("IdObjCentro").Equals(idCentro) && pc.Field<string>("CodigoRevision").Equals(pCodigoRevision)).FirstOrDefault();
                            }
                            else
                            {
                                rowExiste = tabla.AsEnumerable().Where(x => !x["IdObjRevision"].Equals(DBNull.Value)).Where(pc => pc.Field<int>("IdObjTipoEquipamiento").Equals(oTipoEquipamientoAux.IdObjeto) && pc.Field<int>("IdObjCentro").Equals(idCentro) && pc.Field<string>("CodigoRevision").Equals(pCodigoRevision) && pc.Field<int>("IdObjZona").Equals(idZona)).FirstOrDefault();
                            }                             
                        }                        
                        // In the installation and corrective modes rowExiste stays null, but every
                        // child is still kept.
                        if (pModoEquiposInstalacion || pModoEquiposCorrectivo || rowExiste != null)
                        {
                            //Hay programación para el tipo de equipamiento, lo creamos
                            listaTipoEquipamientoAlta.Add(oTipoEquipamientoAux);
                        }
                    }                   
                }
                else
                {
                    // A non-heritable type is added alone, without checking programming.
                    listaTipoEquipamientoAlta.Add(pTipoEquipamiento);
                }
                foreach (TipoEquipamiento oTipoEquipamientoAlta in listaTipoEquipamientoAlta)
                {
                    idTipoEquipamiento = oTipoEquipamientoAlta.IdObjeto;
                    DataRow rowDetalleDefecto = null;
                    long nuevoIdDetalle = 1;
                    // A detail row is prepared only when this type has none yet for the date,
                    // periodicity, centre, zone and code. It is added to the table only further
                    // down, once its id is known; when a detail already exists, rowDetalleDefecto
                    // stays null and nothing is added.
                    if (!zonaDetalleRevisionNE.ExisteZonaDetalleTipoEquipamiento(pFechaPrevista, idPeriodicidad, idCentro, idZona, oTipoEquipamientoAlta.IdObjeto, pCodigoRevision))
                    {
                        rowDetalleDefecto = tablaZonaDetalleRevisiones.NewRow();
                        
                        if(tablaZonaDetalleRevisiones.Rows.Count > 0)
                        {
                            nuevoIdDetalle = tablaZonaDetalleRevisiones.AsEnumerable().Where(dataRow => !dataRow.RowState.Equals(DataRowState.Deleted)).Select(t => t.Field<long>("IdObjeto")).Max() + 1;                              
                        }                          
                        rowDetalleDefecto.SetField<int>("IdObjZona", idZona);
                        rowDetalleDefecto.SetField<string>("CodigoRevision", pCodigoRevision);
                        // The Sistema label is the heritable system itself. Otherwise it is the
                        // parent of the added type joined to the type's own description, so parent
                        // "A" and type "B" give "A - B".
                        if (pTipoEquipamiento.SistemaHeredable == 1)
                        {
                            rowDetalleDefecto.SetField<string>("Sistema", pTipoEquipamiento.Descripcion);
                            rowDetalleDefecto.SetField<int>("IdObjTipoEquipamientoSistema", pTipoEquipamiento.IdObjeto);
                        }
                        else
                        {
                            TipoEquipamiento oTipoEquipamientoFichaPadre = null;
                            if (oTipoEquipamientoAlta.IdObjTipoEquipamiento_Padre != 0)
                            {
                                // The parent's description and id fill Sistema and
                                // IdObjTipoEquipamientoSistema below.
                                oTipoEquipamientoFichaPadre = tipoEquipamientoNE.GetByID(oTipoEquipamientoAlta.IdObjTipoEquipamiento_Padre.ToString(), true);
                            }
                            rowDetalleDefecto.SetField<string>("Sistema", oTipoEquipamientoFichaPadre.Descripcion + " - " + pTipoEquipamiento.Descripcion);
                            rowDetalleDefecto.SetField<int>("IdObjTipoEquipamientoSistema", oTipoEquipamientoFichaPadre.IdObjeto);
                        }

                        rowDetalleDefecto.SetField<string>("TipoEquipamientoHijo", oTipoEquipamientoAlta.Descripcion);
                        rowDetalleDefecto.SetField<int>("IdObjTipoEquipamientoHijo", oTipoEquipamientoAlta.IdObjeto);
                        rowDetalleDefecto.SetField<int>("IdObjCentro", idCentro);
                        // EsZona is 0 for a centre-level detail (zone 0) and 1 for a zone; the
                        // count at the start excludes the value 2.
                        if (idZona == 0)
                        {
                            rowDetalleDefecto.SetField<int>("EsZona", 0);
                        }
                        else
                        {
                            rowDetalleDefecto.SetField<int>("EsZona", 1);
                        }

                        // A new detail starts with zero totals and the not-started state, both for
                        // the item and for the set.
                        rowDetalleDefecto.SetField<string>("EstadoItem", "Total: 0   Revisados: 0   Anomalias: 0");
                        rowDetalleDefecto.SetField<string>("FechaPrevista", pFechaPrevista.ToShortDateString2());
                        rowDetalleDefecto.SetField<int>("IdObjPeriodicidad", idPeriodicidad);
                        rowDetalleDefecto.SetField<string>("Periodicidad", oPeriodicidad.Descripcion);
                        rowDetalleDefecto.SetField<int>("IdObjGrupoEquipamiento", 0);
                        rowDetalleDefecto.SetField<string>("TipoEstadoItem", "Sin Comenzar");
                        rowDetalleDefecto.SetField<string>("EstadoItemConjunto", "Total: 0   Revisados: 0   Anomalias: 0");
                        rowDetalleDefecto.SetField<string>("TipoEstadoItemConjunto", "Sin Comenzar");
                        rowDetalleDefecto.SetField<string>("DetalleSistema", "");
                    }
                    //Obtenemos el GrupoTecnico del técnico logeado.
                    TecnicoGrupoTecnicoNE tecnicoGrupoTecnicoNE = new TecnicoGrupoTecnicoNE();
                    // Group assignments of the logged-in technician. The first entry's group is
                    // written into new programming and revision rows, so indexing [0] there
                    // requires at least one.
                    List<TecnicoGrupoTecnico> ListaTecGruTec = tecnicoGrupoTecnicoNE.GetAll("IdObjTecnico=" + DataProvider.IdObjTecnico);
                    
                    //Primero vemos si ya existe la programación
                    if (!pModoEquiposInstalacion && !pModoEquiposCorrectivo)
                    {
                        // Looks for existing equipment programming for this type and centre,
                        // whatever the zone or code.
                        DataRow rowprogexiste = progrev.AsEnumerable().Where(pr => pr.Field<int>("IdObjTipoEquipamiento").Equals(idTipoEquipamiento) && pr.Field<int>("IdObjCentro").Equals(idCentro)).FirstOrDefault();

                        if (rowprogexiste == null)
                        {
                            // Logs the missing programming with the row count, centre and type.
                            Consola.WriteLine("NO SE ENCUENTRA PROGRAMACION: " + " Registros: " + progrev.Rows.Count + " Centro: " + idCentro + " TipoEquipamiento: " + idTipoEquipamiento);

                            //Si no existe la programación procedemos a buscar algún registro para esta zona y tipo equip para tomar el mes de inicio del calculo
                            int idprogrev = 0;

                            if (esNuevaZona == true)
                            {
                                // Reuses the programming id recorded in ProgramacionCentro for
                                // this type, centre, code and zone; FirstOrDefault gives 0 when
                                // none is recorded.
                                idprogrev = tabla.AsEnumerable().Where(x => !x["IdObjRevision"].Equals(DBNull.Value)).Where(pc => pc.Field<int>("IdObjTipoEquipamiento").Equals(idTipoEquipamiento) && pc.Field<int>("IdObjCentro").Equals(idCentro) && pc.Field<string>("CodigoRevision").Equals(pCodigoRevision) && pc.Field<int>("IdObjZona").Equals(idZona)).Select(pc => pc.Field<int>("IdObjProgRevisionEq")).FirstOrDefault();
                                // Nothing is recorded, so from here on the zone is handled as not
                                // new, for this type and for later types in the loop, and a fresh
                                // negative id is generated.
                                if (idprogrev == 0)
                                {
                                    //Buscamos codigo new que no exista localmente
                                    esNuevaZona = false;
                                    //2021-03-07: Fix: Antiguamente al tener ceros, el comportamiento era que siempre tendía a (-1), por lo que resultaba complicado identificar a que Zona pertenecía un técnico. Se modifica para que
                                    //los ceros queden poco desplazados respecto a la 'estepa' de ceros por culpa de Zonas.
                                    idprogrev = 0;
                                    if (progrev.Rows.Count > 0)
                                    {
                                        // Takes the lowest existing id, clamped to at most 0, so
                                        // new local ids grow downward below any negatives already
                                        // present.
                                        idprogrev = progrev.AsEnumerable().Select(pc => pc.Field<int>("IdObjeto")).Min();
                                        if (idprogrev > 0)
                                        {
                                            idprogrev = 0;
                                        }
                                    }
                                    //Corrección para desplazar el último Id en 0, es decir, que si el último era -1, ahora es 0. E idZona * 5000= * -1, acorde al motivo comentado entre //..
                                    if (idZona > 0)
                                    {
                                        if (idprogrev == 0)
                                        {
                                            // With no negative ids yet, a zone gets its own block
                                            // starting at -(idZona*5000)-1. For zone 3 that is
                                            // -15001, or -15002 if -15001 is already a key of
                                            // progrev.
                                            idprogrev = ( idZona * 5000) * -1 - 1;

                                            //Buscamos codigo new que no exista localmente
                                            while (progrev.Rows.Contains(idprogrev))
                                            {
                                                idprogrev--;
                                            }
                                        }
                                        else
                                        {
                                            // Otherwise the new id is one below the current
                                            // minimum, so a minimum of -15004 gives -15005.
                                            idprogrev--;
                                        }
                                    }
                                    else
                                    {
                                        // Zone 0 has no block, so the id is one below the minimum;
                                        // an empty or all-positive table gives -1.
                                        idprogrev--;
                                    }                                                                        
                                }
                                else
                                {
                                    //Es nueva zona y resulta que ya existía en Local, nos copiarmos su Zona antigua.
                                    idZona = tabla.AsEnumerable().Where(x => !x["IdObjRevision"].Equals(DBNull.Value)).Where(pc => pc.Field<int>("IdObjTipoEquipamiento").Equals(idTipoEquipamiento) && pc.Field<int>("IdObjCentro").Equals(idCentro) && pc.Field<string>("CodigoRevision").Equals(pCodigoRevision)).Select(pc => pc.Field<int>("IdObjZona")).FirstOrDefault();
                                }
                            }
                            else
                            {
                                //2021-03-07: Fix: Antiguamente al tener ceros, el comportamiento era que siempre tendía a (-1), por lo que resultaba complicado identificar a que Zona pertenecía un técnico. Se modifica para que
                                //los ceros queden poco desplazados respecto a la 'estepa' de ceros por culpa de Zonas.
                                idprogrev = 0;
                                // Same id generation as in the branch above: clamp the minimum to
                                // 0, then use the zone block or step one below the minimum.
                                if (progrev.Rows.Count > 0)
                                {
                                    idprogrev = progrev.AsEnumerable().Select(pc => pc.Field<int>("IdObjeto")).Min();
                                    if (idprogrev > 0)
                                    {
                                        idprogrev = 0;
                                    }
                                }
                                //Corrección para desplazar el último Id en 0, es decir, que si el último era -1, ahora es 0. E idZona * 5000= * -1, acorde al motivo comentado entre //..
                                if (idZona > 0)
                                {
                                    if (idprogrev == 0)
                                    {
                                        idprogrev = (idZona * 5000) * -1 - 1;

                                        //Buscamos codigo new que no exista localmente
                                        while (progrev.Rows.Contains(idprogrev))
                                        {
                                            idprogrev--;
                                        }
                                    }
                                    else
                                    {
                                        idprogrev--;
                                    }
                                }
                                else
                                {
                                    idprogrev--;
                                }
                            }

                            // Scheduling data is copied from the first ProgramacionCentro row for
                            // this type, centre and code. When none matches, FirstOrDefault yields
                            // 0 or the default DateTime. The periodicity is taken only from a row
                            // whose IdObjSeguimientoInternoEquipo is 0.
                            mesInicioCalculoRevision = tabla.AsEnumerable().Where(x => !x["IdObjRevision"].Equals(DBNull.Value)).Where(pc => pc.Field<int>("IdObjTipoEquipamiento").Equals(idTipoEquipamiento) && pc.Field<int>("IdObjCentro").Equals(idCentro) && pc.Field<string>("CodigoRevision").Equals(pCodigoRevision)).Select(pc => pc.Field<int>("mesinciocalculo")).FirstOrDefault();
                            fechainiciovigencia = tabla.AsEnumerable().Where(x => !x["IdObjRevision"].Equals(DBNull.Value)).Where(pc => pc.Field<int>("IdObjTipoEquipamiento").Equals(idTipoEquipamiento) && pc.Field<int>("IdObjCentro").Equals(idCentro) && pc.Field<string>("CodigoRevision").Equals(pCodigoRevision)).Select(pc => pc.Field<DateTime>("fechainiciovigencia")).FirstOrDefault();
                            diainiciocalculo = tabla.AsEnumerable().Where(x => !x["IdObjRevision"].Equals(DBNull.Value)).Where(pc => pc.Field<int>("IdObjTipoEquipamiento").Equals(idTipoEquipamiento) && pc.Field<int>("IdObjCentro").Equals(idCentro) && pc.Field<string>("CodigoRevision").Equals(pCodigoRevision)).Select(pc => pc.Field<int>("diainiciocalculo")).FirstOrDefault();
                            int idPeri = tabla.AsEnumerable().Where(x => !x["IdObjRevision"].Equals(DBNull.Value)).Where(pc => pc.Field<int>("IdObjTipoEquipamiento").Equals(idTipoEquipamiento) && pc.Field<int>("IdObjCentro").Equals(idCentro) && pc.Field<string>("CodigoRevision").Equals(pCodigoRevision) && pc.Field<int>("IdObjSeguimientoInternoEquipo").Equals(0)).Select(pc => pc.Field<int>("IdObjPeriodicidad")).FirstOrDefault();

                            DataRow rowprogreveq = progrev.NewRow();
                            // The generated id is written as IdObjeto, IdCliente and IdServer
                            // alike.
                            rowprogreveq.SetField<int>("IdObjeto", idprogrev);
                            rowprogreveq.SetField<int>("IdCliente", idprogrev);
                            rowprogreveq.SetField<int>("IdServer", idprogrev);
                            rowprogreveq.SetField<int>("idObjCentro", idCentro);
                            rowprogreveq.SetField<int>("IdObjTipoEquipamiento", idTipoEquipamiento);
                            rowprogreveq.SetField<int>("IdObjPeriodicidad", idPeri);
                            rowprogreveq.SetField<string>("codigoRevision", "");
                            rowprogreveq.SetField<string>("fechaalta", DateTime.Now.ToFullDateString());
                            rowprogreveq.SetField<byte>("activo", 1);
                            rowprogreveq.SetField<string>("fechainactivo", DateTime.Now.ToFullDateString());
                            rowprogreveq.SetField<int>("IdObjSeguimientoInternoEquipo", 0);
                            // The default DateTime from the lookup above is recognised by this
                            // short-date string. In that case the start of validity becomes the
                            // first day of the planned date's month and year.
                            if (fechainiciovigencia.ToShortDateString2() == "01/01/0001")
                            {
                                string fechainiciovigenciastring = "";
                                string mes = pFechaPrevista.Month.ToString();
                                string año = pFechaPrevista.Year.ToString();
                                fechainiciovigenciastring = (Convert.ToDateTime("01/" + mes + "/" + año)).ToShortDateString2();
                                rowprogreveq.SetField<string>("fechainiciovigencia", fechainiciovigenciastring);
                            }
                            else
                            {
                                rowprogreveq.SetField<string>("fechainiciovigencia", fechainiciovigencia.ToShortDateString2());
                            }
                            rowprogreveq.SetField<int>("mesinciocalculo", mesInicioCalculoRevision);
                            rowprogreveq.SetField<int>("idObjZona", idZona);
                            // First technician group, as noted where the list is read.
                            rowprogreveq.SetField<int>("IdObjGrupoTecnico", ListaTecGruTec[0].IdObjGrupoTecnico);
                            rowprogreveq.SetField<int>("diainiciocalculo", diainiciocalculo);

                            // GenerarIDSincroAlta is called on the new row before it is added to
                            // its table; the revision row gets the same treatment.
                            Global.GenerarIDSincroAlta(rowprogreveq);
                            progrev.Rows.Add(rowprogreveq);
                            int idrevision = 0;
                            if (esNuevaZona == true)
                            {
                                // For a new zone the revision id recorded in ProgramacionCentro is
                                // reused for this type, centre, zone and planned date. Both dates
                                // are compared after converting each to its short-date string and
                                // back. The id is 0 when no row matches.
                                idrevision = tabla.AsEnumerable().Where(x => !x["IdObjRevision"].Equals(DBNull.Value)).Where(pc => pc.Field<int>("IdObjTipoEquipamiento").Equals(idTipoEquipamiento) && pc.Field<int>("IdObjCentro").Equals(idCentro) && pc.Field<int>("IdObjZona").Equals(idZona) && StringExtensions.ToDateTime(Entidades.DateTimeExtensions.ToShortDateString2(pc.Field<DateTime>("FechaPrevista"))).Equals(StringExtensions.ToDateTime(Entidades.DateTimeExtensions.ToShortDateString2(pFechaPrevista)))).Select(pc => pc.Field<int>("IdObjRevision")).FirstOrDefault();
                            }
                            else
                            {
                                //2021-03-07: Fix: Antiguamente al tener ceros, el comportamiento era que siempre tendía a (-1), por lo que resultaba complicado identificar a que Zona pertenecía un técnico. 
                                //Se modifica para que los ceros queden poco desplazados respecto a la 'estepa' de ceros por culpa de Zonas.
                                idrevision = 0;
                                // Same negative id scheme as for programming. A candidate is also
                                // skipped when a zone-detail row already has that id, because the
                                // detail row created below takes the revision's id.
                                if (tablarev.Rows.Count > 0)
                                {
                                    idrevision = tablarev.AsEnumerable().Select(pc => pc.Field<int>("IdObjeto")).Min();
                                    if (idrevision > 0)
                                    {
                                        idrevision = 0;
                                    }
                                }
                                //Corrección para desplazar el último Id en 0, es decir, que si el último era -1, ahora es 0. E idZona * 5000= * -1, acorde al motivo comentado entre //..                            
                                if (idZona > 0)
                                {
                                    if (idrevision == 0)
                                    {
                                        idrevision = (idZona * 5000) * -1 - 1;

                                        //Buscamos codigo new que no exista localmente
                                        while (tablarev.Rows.Contains(idrevision) || (tablaZonaDetalleRevisiones.Rows.Contains(Convert.ToInt64(idrevision))))
                                        {
                                            idrevision--;
                                        }
                                    }
                                    else
                                    {
                                        idrevision--;
                                    }
                                }
                                else
                                {
                                    idrevision--;
                                }
                            }

                            //Ahora ingresamos la revisión
                            DataRow rowrevision = tablarev.NewRow();
                            rowrevision.SetField<int>("IdObjeto", idrevision);
                            rowrevision.SetField<int>("IdCliente", idrevision);
                            rowrevision.SetField<int>("IdServer", idrevision);
                            rowrevision.SetField<string>("Codigo", pCodigoRevision);
                            rowrevision.SetField<string>("codigoBarra", "");
                            rowrevision.SetField<byte>("facturado", 0);
                            rowrevision.SetField<string>("codigofactura", "");
                            rowrevision.SetField<string>("descripcionfactura", "");
                            rowrevision.SetField<float>("precioUnitarioFactura", 0);
                            rowrevision.SetField<string>("observaciontecnico", "");
                            if (tablarev != null)
                            {
                                if (tablarev.Rows.Count > 0)
                                {
                                    // Planned start and end are copied from the first existing
                                    // revision row, since the new row is not added yet; an empty
                                    // table falls back to pFechaPrevista for both.
                                    DataRow rowexiste = tablarev.Rows[0];
                                    DateTime fpri = rowexiste.Field<DateTime>("fechaPlanificada");
                                    DateTime fprif = rowexiste.Field<DateTime>("fechaPlanificadaFin");
                                    rowrevision.SetField<DateTime>("fechaPlanificada", fpri);
                                    rowrevision.SetField<DateTime>("fechaPlanificadaFin", fprif);
                                }
                                else
                                {
                                    rowrevision.SetField<DateTime>("fechaPlanificada", pFechaPrevista);
                                    rowrevision.SetField<DateTime>("fechaPlanificadaFin", pFechaPrevista);
                                }
                            }
                            else
                            {
                                rowrevision.SetField<DateTime>("fechaPlanificada", pFechaPrevista);
                                rowrevision.SetField<DateTime>("fechaPlanificadaFin", pFechaPrevista);
                            }
                            rowrevision.SetField<int>("tiemposeg", 0);
                            // 01/01/1900 is written for the real end and the revision date, which
                            // the new revision has not reached.
                            rowrevision.SetField<string>("fechafinreal", "01/01/1900");
                            rowrevision.SetField<int>("CantEquipos", 0);
                            rowrevision.SetField<int>("CantEquiposRevisados", 0);
                            rowrevision.SetField<int>("IdObjTipoEquipamiento", idTipoEquipamiento);
                            rowrevision.SetField<byte>("precerrado", oRevisionPlan.PreCerrado);
                            rowrevision.SetField<string>("FechaPrevista", pFechaPrevista.ToShortDateString2());
                            // The real start comes from the planned revision passed in.
                            rowrevision.SetField<string>("fechainicioreal", oRevisionPlan.FechaRealInicio.ToFullDateString());
                            rowrevision.SetField<string>("FechaRevision", "01/01/1900");
                            rowrevision.SetField<byte>("cerrado", 0);
                            rowrevision.SetField<byte>("precerrado", 0);
                            rowrevision.SetField<int>("IdObjGrupoTecnico", ListaTecGruTec[0].IdObjGrupoTecnico);
                            // Links the revision to the programming row created above.
                            rowrevision.SetField<int>("IdObjProgRevisionEq", idprogrev);                          
                            rowrevision.SetField<int>("IdObjTipoRevision", 0);

                            Global.GenerarIDSincroAlta(rowrevision);
                            tablarev.Rows.Add(rowrevision);

                            if (!esNuevaZona)
                            {
                                // When the zone is not new, every AtributoTipoRevision row for
                                // this type is repointed to the new revision.
                                List<DataRow> listaTipoRevisionAux = tablaTipoRevision.AsEnumerable().Where(atr => atr.Field<int>("IdObjTipoEquipamiento").Equals(idTipoEquipamiento)).ToList();

                                foreach (DataRow tipoRevisionAux in listaTipoRevisionAux)
                                {
                                    tipoRevisionAux.SetField<int>("IdObjRevision", idrevision);
                                }
                            }

                            // The prepared detail row takes the revision id as its key, unless
                            // that key is already taken; in that case the row is not added.
                            if (rowDetalleDefecto != null && !tablaZonaDetalleRevisiones.Rows.Contains(Convert.ToInt64(idrevision)))
                            {
                                rowDetalleDefecto.SetField<long>("IdObjeto", Convert.ToInt64(idrevision));
                                rowDetalleDefecto.SetField<long>("IdCliente", Convert.ToInt64(idrevision));
                                rowDetalleDefecto.SetField<long>("IdServer", Convert.ToInt64(idrevision));
                                tablaZonaDetalleRevisiones.Rows.Add(rowDetalleDefecto);
                            }
                            // Marks that a revision was created, so the synchronisation runs after
                            // saving.
                            respuestaSi = true;

                        }
                        else
                        {
                            //Buscar el id de la revisión para este tipo de equipamiento por si ya existiera
                            int idrevision = revisionNE.GetIdRevisionCentroPorIds(idCentro, idTipoEquipamiento, pFechaPrevista, idPeriodicidad, idZona, 0, pCodigoRevision, false);

                            if (rowDetalleDefecto != null)
                            {
                                // An existing detail row with that id is removed so that the
                                // prepared row replaces it.
                                if (tablaZonaDetalleRevisiones.Rows.Contains(Convert.ToInt64(idrevision)))
                                {

                                    DataRow rowD = tablaZonaDetalleRevisiones.Rows.Find(idrevision);
                                    tablaZonaDetalleRevisiones.Rows.Remove(rowD);
                                }
                                if (!tablaZonaDetalleRevisiones.Rows.Contains(Convert.ToInt64(idrevision)))
                                {
                                    rowDetalleDefecto.SetField<long>("IdObjeto", Convert.ToInt64(idrevision));
                                    rowDetalleDefecto.SetField<long>("IdCliente", Convert.ToInt64(idrevision));
                                    rowDetalleDefecto.SetField<long>("IdServer", Convert.ToInt64(idrevision));
                                    tablaZonaDetalleRevisiones.Rows.Add(rowDetalleDefecto);
                                }
                            }
                        }
                    }
                    else
                    {
                      
                        // Installation and corrective modes: the detail id is one below the lowest
                        // non-deleted IdObjeto, so a minimum of -3 gives -4. When the table is
                        // empty the id is -999.
                        long idrevision = -999;
                        //Buscamos codigo new que no exista localmente
                        if (tablaZonaDetalleRevisiones.Rows.Count > 0)
                        {
                            idrevision = tablaZonaDetalleRevisiones.AsEnumerable().Where(dataRow => !dataRow.RowState.Equals(DataRowState.Deleted)).Select(t => t.Field<long>("IdObjeto")).Min();
                            idrevision = idrevision - 1;
                        }
                        if (rowDetalleDefecto != null)
                        {
                            // A row already holding that id is removed first so that the prepared
                            // row takes its place.
                            if (tablaZonaDetalleRevisiones.Rows.Contains(Convert.ToInt64(idrevision)))
                            {
                                DataRow rowD = tablaZonaDetalleRevisiones.Rows.Find(idrevision);
                                tablaZonaDetalleRevisiones.Rows.Remove(rowD);
                            }

                            rowDetalleDefecto.SetField<long>("IdObjeto", Convert.ToInt64(idrevision));
                            rowDetalleDefecto.SetField<long>("IdCliente", Convert.ToInt64(idrevision));
                            rowDetalleDefecto.SetField<long>("IdServer", Convert.ToInt64(idrevision));
                            tablaZonaDetalleRevisiones.Rows.Add(rowDetalleDefecto);
                        }
                    }               
                }

                

                // Collects messages from the save calls.
                string sMensajes = "";

                // In normal mode the revision changes are saved twice, each time with
                // DataService.PermitirGuardar switched on. The general local save then runs in
                // every mode, and the flag is switched off again after it.
                if (!pModoEquiposInstalacion && !pModoEquiposCorrectivo)
                {
                    DataService.PermitirGuardar = true;
                    DataService.SaveDataSourceChangesRevision(ref sMensajes, 0, false);
                    DataService.PermitirGuardar = false;
                }

                DataService.PermitirGuardar = true;

                if (!pModoEquiposInstalacion && !pModoEquiposCorrectivo)
                {
                    DataService.SaveDataSourceChangesRevision(ref sMensajes, 0, false);
                }                
                Global.GuardarCambiosLocalesGeneralDirecto(true);
                DataService.PermitirGuardar = false;

                // The synchronisation uses the revision code and the current idZona, which may
                // have been replaced inside the loop.
                if (respuestaSi && !pModoEquiposInstalacion && !pModoEquiposCorrectivo)
                {
                    DataService.PermitirGuardar = true;

                    //Sincronizamos la nueva revisión

                    string error = "";
                    string _srowsid = "";
                    bool _resp = false;
                    // The last zone synchronisation time is passed by reference, so the call can
                    // update it.
                    DateTimeOffset? pFechaUltimaSincro = Global.GetFechaUltimaSincronizacionZonaRevision();

                    // The last argument is true; the size, unsent count, error and row-id values
                    // come back through the ref parameters.
                    DataProvider.UpdateSincroClienteServidor(pCodigoRevision, idZona, ref pFechaUltimaSincro, ref _resp, false, ref dbtamaño, ref dbNoenviados, ref error, ref _srowsid, true);
                    
                    DataService.PermitirGuardar = false;
                }

                try
                {
                    // Drops the cached entry for this revision code. Any exception from the
                    // removal is ignored, so it does not reach the caller after the data has been
                    // saved.
                    RevisionPlanificadaTecnicoNE.oDicSistemasRevision.Remove(pCodigoRevision);
                }
                catch (Exception)
                {
                }
			}
			catch (Exception e)
			{
				// Any other failure is rethrown to the caller.
				throw e;
			}
		}

      


	}
}
