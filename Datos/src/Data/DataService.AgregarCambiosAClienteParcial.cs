/*
 * Merges a server download (pDataSet) into the shared local repository ArchivoDat.Ds and then
 * saves it to disk. It first drops eleven fixed tables from the local repository. It then takes
 * one of two paths. The incremental path runs when the local repository already holds
 * TablaSincronizar and no full download is forced: it applies server deletions with their child
 * rows, merges or replaces the tables listed in TablaSincronizar, and merges the stock tables. The
 * full path replaces most received tables outright, merges the stock and zone tables, and prunes
 * orphan ACC_ rows and planned inspections the server no longer lists. Both paths add placeholder
 * Producto rows for stock articles with no product and stamp sync dates; a failed clone turns into
 * an exception before GestorArchivos.Open, the save and the deletion of the changes file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Datos;
using File = Java.IO.File;

namespace Data
{
	using static GestorArchivos;
	public sealed partial class DataService
	{
		#region MANTENIMIENTO DE CAMBIOS

		#region ACCIONES SOBRE CAMBIOS

		/// <summary>
		/// Applies one download to ArchivoDat.Ds. pListaTablasSolicidatas limits which tables take
		/// server deletions and which get a new sync date. A null pFechaSincronizacion leaves every
		/// sync date as it was. pForzarDescargaCompleta sends a repository that already holds
		/// TablaSincronizar down the full-replacement path anyway. If ArchivoDat.Ds is null, the
		/// method changes nothing and throws nothing. If pDataSet is null, it throws.
		/// </summary>
		public static void AgregarCambiosAClienteParcial(DataSet pDataSet, List<string> pListaTablasSolicidatas, bool bSincroCompleta = true, DateTimeOffset? pFechaSincronizacion = null, bool pForzarDescargaCompleta = false)
		{
			// Every exception raised below is caught here and thrown again to the caller, so
			// nothing is swallowed at this level.
			try
			{
				// With no local repository loaded there is nothing to merge into, so every step is
				// skipped, including the save, and only the final timing mark runs.
				if (ArchivoDat.Ds != null)
				{
					/* agrego cambios del servidor al cliente */
					if (pDataSet != null)
					{
						// LIMPIAR TABLAS QUE YA NO ESTAN DISPONIBLES ************************************************
						string strTabla = "";
						// These eleven tables are removed on both paths, before any merge. On the
						// incremental path a table is merged or replaced only when it already
						// exists locally, so these tables are not restored there. On the full
						// path, any of them present in the download comes back as a fresh clone.
						try
						{
							if (ArchivoDat.Ds.Tables.Count > 0)
							{
								// The list holds eleven table names. Each one that exists locally
								// is dropped, whatever the download contains.
								string[] tablasLimpiar = { "Equipamiento", "ProgRevisionEq", "Revision", "ResultadoRevision", "ObservacionRevisionCliente", "ObservacionRevisionTecnico", "EquipamientoRevisar", "CapturaRevision", "EquipamientoRetirado", "AtributoTipoRevision", "PredefinidoResultadoRevision" };
								foreach (string tabla in tablasLimpiar)
								{
									// Kept outside the loop so the catch message can name the
									// table that was being removed when the failure happened.
									strTabla = tabla;
									if (ArchivoDat.Ds.Tables.Contains(tabla))
									{
										// A failure here ends the loop, so any tables later in the
										// list stay in the repository.
										ArchivoDat.Ds.Tables.Remove(tabla);
									}
								}

							}
						}
						catch (Exception ex)
						{
							// The failure is logged and the merge goes on, so a table that could
							// not be dropped stays in the repository.
							Consola.WriteLine("No se pudo quitar la tabla: " + strTabla + " Error: " + ex.Message);
						}

						//DESCARGA REVISIONES BORRADAS En Nube
						/*controlamos que revisiones planificadas que tengamos en local todavia sigan en nube y si no es asi se eliminan*/
						DataTable dtRevisionesPlanificadasLocal = null;
						// The reference is taken before either path runs. The full path removes
						// this table and adds a clone under the same name, so this variable keeps
						// the rows as they were before the download. They are compared with the
						// server's list near the end.
						if (ArchivoDat.Ds.Tables.Contains("RevisionesPlanificadasTecnico"))
						{
							// Stays null when the repository had no planned-inspection table, and
							// then no inspection is pruned later.
							dtRevisionesPlanificadasLocal = ArchivoDat.Ds.Tables["RevisionesPlanificadasTecnico"];
						}
						// Set when Producto is handled in this call. The StockMovil handling fills
						// it with every product reference only when it is still null.
						List<string> listaCodigosArticulosAgregados = null;
						// Set only on the full path, when a received table cannot be cloned. It
						// makes the method throw at the end instead of reopening and saving the
						// repository.
						bool bErrorIntegridad = false;
						// Collects the messages of tables whose incremental merge failed. Each
						// failure adds its message, and processing continues with the next table.
						string strError = "";
						// The incremental path needs a TablaSincronizar kept locally from an
						// earlier sync. Without one, or when the caller forces it, the
						// full-replacement path below runs instead.
						if (ArchivoDat.Ds.Tables.Contains("TablaSincronizar") && !pForzarDescargaCompleta)
						{
							//AQUI CONTROLAMOS LOS REGISTROS BORRADOS para descargar lo que se a borrado en la nube.
							if (pDataSet.Tables.Contains("RegistroEliminado"))
							{
								// Each RegistroEliminado row names a deleted record and, through
								// IdObjTablaSincronizar, the table it was deleted from.
								var dtRegistrosEliminados = pDataSet.Tables["RegistroEliminado"];
								// The table names are looked up in the server's TablaSincronizar,
								// not in the local copy.
								var dtTablaSincronizar = pDataSet.Tables["TablaSincronizar"];

								foreach (DataRow drEliminado in dtRegistrosEliminados.Rows)
								{

									int idObjTablaSincronizar = drEliminado.Field<int>("IdObjTablaSincronizar");
									// Both sides are compared as trimmed text. For example,
									// IdObjTablaSincronizar 7 matches a row whose IdObjeto prints
									// as "7" and whose usaFechaModificacion prints as "1". Tables
									// with the flag at 0 give null here, so their deletions are
									// skipped because those tables are replaced whole further on.
									string tablaObjetivo = dtTablaSincronizar.AsEnumerable().Where(row => row["IdObjeto"].ToString().Trim().Equals(idObjTablaSincronizar.ToString().Trim()) && row["usaFechaModificacion"].ToString() == "1").Select(row => row["nombre"].ToString()).FirstOrDefault();
									if (!String.IsNullOrEmpty(tablaObjetivo))
									{
										// A deletion is applied only when the table exists locally
										// and the caller asked for that table in this sync.
										if (ArchivoDat.Ds.Tables.Contains(tablaObjetivo) && pListaTablasSolicidatas.Contains(tablaObjetivo))
										{
											// Planned inspections are found by text comparison and
											// their children are linked by Codigo, so they take
											// the separate branch below. Other tables use a
											// primary-key lookup.
											if (tablaObjetivo != "RevisionesPlanificadasTecnico")
											{
												var dtTablaDataSet = ArchivoDat.Ds.Tables[tablaObjetivo];
												// The deleted record's id arrives as text.
												string IdObjRegistroEliminado = drEliminado.Field<string>("IdObjRegistroEliminado");
												// It is converted to int for the primary-key lookup.
												// Text that is not a number throws, and the
												// exception reaches the caller through the outer
												// catch.
												int idRegistro = Convert.ToInt32(IdObjRegistroEliminado);
												// Rows.Contains and Rows.Find need a primary key on
												// the local table. If no local row has this id, the
												// deletion is skipped without notice.
												if (dtTablaDataSet.Rows.Contains(idRegistro))
												{
													DataRow dr = dtTablaDataSet.Rows.Find(idRegistro);
													// Child rows are removed before the parent. If a
													// cascade fails, only the log records it and the
													// parent row is still removed below.
													try
													{
														switch (tablaObjetivo)
														{
															// For a corrective action, each equipment row loses
															// its images first and is then removed itself. After
															// that, the action's own images, materials and time
															// entries are removed, all matched on
															// IdObjAccionCorrectiva.
															case "AccionCorrectiva":


																if (ArchivoDat.Ds.Tables.Contains("AccionCorrectivaEquipamiento"))
																{
																	var dtAccionCorrectivaEquipamiento = ArchivoDat.Ds.Tables["AccionCorrectivaEquipamiento"];

																	// The filter is built from the numeric id, for
																	// example "IdObjAccionCorrectiva=15". The matches
																	// are collected into a list first, so removing them
																	// does not disturb the loop.
																	List<DataRow> dtAccionCorrectivaEquipamientoAEliminar = dtAccionCorrectivaEquipamiento.Select("IdObjAccionCorrectiva=" + IdObjRegistroEliminado.ToString()).ToList();
																	foreach (DataRow accionCorrectivaEquipamientoEliminar in dtAccionCorrectivaEquipamientoAEliminar)
																	{
																		if (ArchivoDat.Ds.Tables.Contains("AccionCorrectivaEquipamientoImagen"))
																		{
																			var dtAccionCorrectivaEquipamientoImagen = ArchivoDat.Ds.Tables["AccionCorrectivaEquipamientoImagen"];
																			// Equipment images hang from the equipment row's own
																			// IdObjeto, not from the corrective action id.
																			List<DataRow> dtAccionCorrectivaEquipamientoImagenAEliminar = dtAccionCorrectivaEquipamientoImagen.Select("IdObjAccionCorrectivaEquipamiento=" + accionCorrectivaEquipamientoEliminar.Field<int>("IdObjeto").ToString()).ToList();
																			foreach (DataRow imagenEliminar in dtAccionCorrectivaEquipamientoImagenAEliminar)
																			{
																				dtAccionCorrectivaEquipamientoImagen.Rows.Remove(imagenEliminar);
																			}
																		}


																		// The equipment row is removed only after its images
																		// are gone.
																		dtAccionCorrectivaEquipamiento.Rows.Remove(accionCorrectivaEquipamientoEliminar);
																	}

																}
																if (ArchivoDat.Ds.Tables.Contains("AccionCorrectivaImagen"))
																{
																	var dtAccionCorrectivaImagen = ArchivoDat.Ds.Tables["AccionCorrectivaImagen"];

																	List<DataRow> dtAccionCorrectivaImagenAEliminar = dtAccionCorrectivaImagen.Select("IdObjAccionCorrectiva=" + IdObjRegistroEliminado.ToString()).ToList();
																	foreach (DataRow accionCorrectivaImagenEliminar in dtAccionCorrectivaImagenAEliminar)
																	{
																		dtAccionCorrectivaImagen.Rows.Remove(accionCorrectivaImagenEliminar);
																	}
																}
																if (ArchivoDat.Ds.Tables.Contains("AccionCorrectivaMaterial"))
																{
																	var dtAccionCorrectivaMaterial = ArchivoDat.Ds.Tables["AccionCorrectivaMaterial"];

																	List<DataRow> dtAccionCorrectivaMaterialAEliminar = dtAccionCorrectivaMaterial.Select("IdObjAccionCorrectiva=" + IdObjRegistroEliminado.ToString()).ToList();
																	foreach (DataRow accionCorrectivaMaterialEliminar in dtAccionCorrectivaMaterialAEliminar)
																	{
																		dtAccionCorrectivaMaterial.Rows.Remove(accionCorrectivaMaterialEliminar);
																	}
																}
																if (ArchivoDat.Ds.Tables.Contains("AccionCorrectivaTiempo"))
																{
																	var dtAccionCorrectivaTiempo = ArchivoDat.Ds.Tables["AccionCorrectivaTiempo"];

																	List<DataRow> dtAccionCorrectivaTiempoAEliminar = dtAccionCorrectivaTiempo.Select("IdObjAccionCorrectiva=" + IdObjRegistroEliminado.ToString()).ToList();
																	foreach (DataRow accionCorrectivaTiempoEliminar in dtAccionCorrectivaTiempoAEliminar)
																	{
																		dtAccionCorrectivaTiempo.Rows.Remove(accionCorrectivaTiempoEliminar);
																	}
																}

																break;

															// A pickup removes its equipment rows and its
															// own-equipment rows, both matched on IdObjRecogida.
															case "Recogida":

																if (ArchivoDat.Ds.Tables.Contains("RecogidaEquipamiento"))
																{
																	var dtRecogidaEquipamiento = ArchivoDat.Ds.Tables["RecogidaEquipamiento"];

																	List<DataRow> dtRecogidaEquipamientoAEliminar = dtRecogidaEquipamiento.Select("IdObjRecogida=" + IdObjRegistroEliminado.ToString()).ToList();
																	foreach (DataRow recogidaEquipamientoEliminar in dtRecogidaEquipamientoAEliminar)
																	{
																		dtRecogidaEquipamiento.Rows.Remove(recogidaEquipamientoEliminar);
																	}

																}
																if (ArchivoDat.Ds.Tables.Contains("RecogidaEquipamientoPropio"))
																{
																	var dtRecogidaEquipamientoPropio = ArchivoDat.Ds.Tables["RecogidaEquipamientoPropio"];

																	List<DataRow> dtRecogidaEquipamientoPropioAEliminar = dtRecogidaEquipamientoPropio.Select("IdObjRecogida=" + IdObjRegistroEliminado.ToString()).ToList();
																	foreach (DataRow recogidaEquipamientoPropioEliminar in dtRecogidaEquipamientoPropioAEliminar)
																	{
																		dtRecogidaEquipamientoPropio.Rows.Remove(recogidaEquipamientoPropioEliminar);
																	}
																}


																break;

															// A delivery removes its equipment rows and its
															// own-equipment rows, matched on IdObjEntrega.
															case "Entrega":

																if (ArchivoDat.Ds.Tables.Contains("EntregaEquipamiento"))
																{
																	var dtEntregaEquipamiento = ArchivoDat.Ds.Tables["EntregaEquipamiento"];

																	List<DataRow> dtEntregaEquipamientoAEliminar = dtEntregaEquipamiento.Select("IdObjEntrega=" + IdObjRegistroEliminado.ToString()).ToList();
																	foreach (DataRow entregaEquipamientoEliminar in dtEntregaEquipamientoAEliminar)
																	{
																		dtEntregaEquipamiento.Rows.Remove(entregaEquipamientoEliminar);
																	}
																}
																if (ArchivoDat.Ds.Tables.Contains("EntregaEquipamientoPropio"))
																{
																	var dtEntregaEquipamientoPropio = ArchivoDat.Ds.Tables["EntregaEquipamientoPropio"];

																	List<DataRow> dtEntregaEquipamientoPropioAEliminar = dtEntregaEquipamientoPropio.Select("IdObjEntrega=" + IdObjRegistroEliminado.ToString()).ToList();
																	foreach (DataRow entregaEquipamientoPropioEliminar in dtEntregaEquipamientoPropioAEliminar)
																	{
																		dtEntregaEquipamientoPropio.Rows.Remove(entregaEquipamientoPropioEliminar);
																	}
																}


																break;

															// A workshop record removes its equipment rows,
															// matched on IdObjTaller.
															case "Taller":
																if (ArchivoDat.Ds.Tables.Contains("TallerEquipamiento"))
																{
																	var dtTallerEquipamiento = ArchivoDat.Ds.Tables["TallerEquipamiento"];

																	List<DataRow> dtTallerEquipamientoAEliminar = dtTallerEquipamiento.Select("IdObjTaller=" + IdObjRegistroEliminado.ToString()).ToList();
																	foreach (DataRow tallerEquipamientoEliminar in dtTallerEquipamientoAEliminar)
																	{
																		dtTallerEquipamiento.Rows.Remove(tallerEquipamientoEliminar);
																	}
																}
																break;

															// A notice removes its activity rows and its
															// document rows, matched on IdObjAviso.
															case "Aviso":

																if (ArchivoDat.Ds.Tables.Contains("AvisoActividad"))
																{
																	var dtAvisoActividad = ArchivoDat.Ds.Tables["AvisoActividad"];

																	List<DataRow> dtAvisoActividadAEliminar = dtAvisoActividad.Select("IdObjAviso=" + IdObjRegistroEliminado.ToString()).ToList();
																	foreach (DataRow avisoActividadEliminar in dtAvisoActividadAEliminar)
																	{
																		dtAvisoActividad.Rows.Remove(avisoActividadEliminar);
																	}

																}

																if (ArchivoDat.Ds.Tables.Contains("AvisoDocumento"))
																{
																	var dtAvisoDocumento = ArchivoDat.Ds.Tables["AvisoDocumento"];

																	List<DataRow> dtAvisoDocumentoAEliminar = dtAvisoDocumento.Select("IdObjAviso=" + IdObjRegistroEliminado.ToString()).ToList();
																	foreach (DataRow avisoDocumentoEliminar in dtAvisoDocumentoAEliminar)
																	{
																		dtAvisoDocumento.Rows.Remove(avisoDocumentoEliminar);
																	}
																}




																break;
														}


													}
													catch (Exception exception)
													{

														Consola.WriteLine("Error al eliminar vinculaciones: " + exception.Message);
													}


													// Rows.Remove deletes the row and accepts the change
													// at once, so no pending Deleted row is left in the
													// repository for this record.
													dtTablaDataSet.Rows.Remove(dr);

												}
											}
											else
											{
												//si la tabla es RevisionesPlanificadasTecnico debemos recorrer las revisiones local para controlar si la borraron en nube
												DataTable dtRevisiones = ArchivoDat.Ds.Tables[tablaObjetivo];
												// Kept as text because this table is searched by
												// comparing trimmed strings, not through a primary
												// key.
												string idRegistro = drEliminado.Field<string>("IdObjRegistroEliminado");

												// Only the first row whose IdObjeto text equals the
												// id is taken. Any further matches stay in the
												// table.
												var selectRev = dtRevisiones.AsEnumerable().Where(row => row["IdObjeto"].ToString().Trim() == idRegistro.Trim());
												DataRow revisionPlanificadaEliminar = selectRev.FirstOrDefault();
												if (revisionPlanificadaEliminar != null)
												{
													// The list always holds exactly one row, so the loop
													// below runs once.
													List<DataRow> revisionesAEliminar = new List<DataRow>();
													revisionesAEliminar.Add(revisionPlanificadaEliminar);
													foreach (DataRow dtRevisionPlanificadaAEliminar in revisionesAEliminar)
													{

														// Codigo links the inspection to its zone, anomaly
														// and result rows through their CodigoRevision
														// column.
														string codigoRevision = dtRevisionPlanificadaAEliminar["Codigo"].ToString();
														if (ArchivoDat.Ds.Tables.Contains("ZonaDetalleRevision"))
														{
															DataTable dtZonaDetalleRevision = ArchivoDat.Ds.Tables["ZonaDetalleRevision"];
															// Single quotes in the code are doubled so the
															// DataTable filter reads them literally. For
															// example, a code O'B becomes the filter
															// CodigoRevision='O''B'.
															List<DataRow> ZonaDetalleRevisionAEliminar = dtZonaDetalleRevision.Select("CodigoRevision='" + codigoRevision.Replace("'", "''") + "'").ToList();
															foreach (DataRow dtZonaDetalleRevisionAEliminar in ZonaDetalleRevisionAEliminar)
															{
																dtZonaDetalleRevisionAEliminar.Table.Rows.Remove(dtZonaDetalleRevisionAEliminar);
															}

														}
														if (ArchivoDat.Ds.Tables.Contains("ZonaDetalleAnomalia"))
														{
															DataTable dtZonaDetalleAnomalia = ArchivoDat.Ds.Tables["ZonaDetalleAnomalia"];
															List<DataRow> ZonaDetalleAnomaliaAEliminar = dtZonaDetalleAnomalia.Select("CodigoRevision='" + codigoRevision.Replace("'", "''") + "'").ToList();
															foreach (DataRow dtZonaDetalleAnomaliaAEliminar in ZonaDetalleAnomaliaAEliminar)
															{
																dtZonaDetalleAnomaliaAEliminar.Table.Rows.Remove(dtZonaDetalleAnomaliaAEliminar);
															}

														}
														if (ArchivoDat.Ds.Tables.Contains("ResultadoRevisionAnomalia"))
														{
															DataTable dtResultadoRevisionAnomalia = ArchivoDat.Ds.Tables["ResultadoRevisionAnomalia"];
															List<DataRow> ResultadoRevisionAnomaliaAEliminar = dtResultadoRevisionAnomalia.Select("CodigoRevision='" + codigoRevision.Replace("'", "''") + "'").ToList();
															foreach (DataRow dtResultadoRevisionAnomaliaAEliminar in ResultadoRevisionAnomaliaAEliminar)
															{
																dtResultadoRevisionAnomaliaAEliminar.Table.Rows.Remove(dtResultadoRevisionAnomaliaAEliminar);
															}
														}
														// The inspection row is removed last, after its
														// dependents. A failure here is logged with the
														// inspection code and the sync goes on.
														try
														{
															dtRevisionPlanificadaAEliminar.Table.Rows.Remove(dtRevisionPlanificadaAEliminar);
														}
														catch (Exception)
														{
															Consola.WriteLine("Error al quitar revision en repositorio:" + codigoRevision);
														}


													}



												}
											}

										}


									}



								}



							}

							// Timing mark taken once all server deletions have been applied.
							Global.StopClock("Fin aplicar registros eliminados recibidos desde el servidor", true);

							#region MARCAR SINCRONIZACION



							//y marcamos todas las tablas que se descargan para que en el proximo ciclo las actualicemos incrementalmente


							if (pDataSet.Tables.Contains("TablaSincronizar"))
							{
								// Each row of the server's TablaSincronizar decides how its table
								// is applied. A usaFechaModificacion of 1 means the rows are
								// merged. A value of 0 means the whole table is replaced. Tables
								// not listed in it are handled by the stock loop further down.
								var dtTablaSincronizar = pDataSet.Tables["TablaSincronizar"];
								foreach (DataRow dr in dtTablaSincronizar.Rows)
								{
									String strNombreTabla = "";
									try
									{
										strNombreTabla = dr.Field<string>("nombre");
										// The flag column must hold byte values for this read to
										// succeed. A failure is caught per table below, and the
										// next table is processed.
										byte usaFechaModificacion = dr.Field<byte>("usaFechaModificacion");
										if (usaFechaModificacion == 1)
										{

											//comprobamos si la tabal recibida es igual a la que tenemos
											if (ArchivoDat.Ds.Tables.Contains(strNombreTabla) && pDataSet.Tables.Contains(strNombreTabla) && strNombreTabla != "RegistroEliminado" && strNombreTabla != "TablaSincronizar")
											{
												// An empty received table leaves the local table
												// exactly as it was.
												if (pDataSet.Tables[strNombreTabla].Rows.Count > 0)
												{
													DataTable dtAMezclar = pDataSet.Tables[strNombreTabla];
													switch (strNombreTabla)
													{



														// The received Producto rows are merged first, then
														// missing products are created from StockMovil.
														case "Producto":
															// DataTable.Merge matches rows by primary key:
															// matching local rows are updated and the others are
															// appended. The placeholder step below then sees the
															// merged product list.
															ArchivoDat.Ds.Tables["Producto"].Merge(dtAMezclar);
															try
															{
																if (strNombreTabla == "Producto")
																{
																	if (ArchivoDat.Ds.Tables.Contains("Producto")
																		&& ArchivoDat.Ds.Tables.Contains("StockMovil"))
																	{
																		var dtStockMovil = ArchivoDat.Ds.Tables["StockMovil"];
																		var dtProducto = ArchivoDat.Ds.Tables["Producto"];

																		// Maps each article code to its description. It
																		// takes the first StockMovil row of each article,
																		// comparing codes without case, whatever its unit.
																		var dicDescripcionesArticulos = dtStockMovil.AsEnumerable()
																										 .GroupBy(stockMovil => stockMovil.Field<string>("CodigoArticulo"), StringComparer.OrdinalIgnoreCase)
																										 .ToDictionary(g => g.Key, g => g.First().Field<string>("DescripcionArticulo"), StringComparer.OrdinalIgnoreCase);

																		// This query is deferred. It is only read at the
																		// ToList call after the loop, so it also returns the
																		// references of the placeholders added there.
																		var dtCodigosArticulos = dtProducto.AsEnumerable().Select(row => row.Field<string>("referencia"));

																		// A group join that keeps each StockMovil row whose
																		// CodigoArticulo matches no Producto referencia. The
																		// match uses exact, case-sensitive string equality,
																		// unlike the dictionary above.
																		var stockSinProducto =
																		dtStockMovil.AsEnumerable().GroupJoin(dtProducto.AsEnumerable(),
																		stockMovil => stockMovil.Field<string>("CodigoArticulo"),
																		producto => producto.Field<string>("referencia"),
																		(stockMovil, producto) =>
																		new
																		{
																			stockMovil,
																			producto = producto

																		}).Where(x => !x.producto.Any());


																		// Starts a fresh list. It ends up holding the codes
																		// added here, followed by every product reference.
																		listaCodigosArticulosAgregados = new List<string>();
																		int contadorAlta = 0;

																		// Ids count down from the NewId result, one per
																		// placeholder. Starting from n, three placeholders
																		// get n, n-1 and n-2.
																		int idRegActual = dtProducto.NewId();
																		// BeginLoadData suspends notifications, index upkeep
																		// and constraint checks until EndLoadData, which
																		// checks the constraints again.
																		dtProducto.BeginLoadData();
																		foreach (var itemStockSinProducto in stockSinProducto)
																		{

																			string strDescripcionArticulo = dicDescripcionesArticulos[itemStockSinProducto.stockMovil.Field<string>("CodigoArticulo")];
																			DataRow drNuevoRegistro = dtProducto.NewRow();
																			// Le asignamos un id local temporal
																			drNuevoRegistro.SetField<int>("IdObjeto", idRegActual);
																			// All three id columns get the same temporary value.
																			drNuevoRegistro.SetField<int>("IdCliente", idRegActual);
																			drNuevoRegistro.SetField<int>("IdServer", idRegActual);
																			drNuevoRegistro.SetField<string>("referencia", itemStockSinProducto.stockMovil.Field<string>("CodigoArticulo"));
																			drNuevoRegistro.SetField<string>("descripcion", strDescripcionArticulo);
																			drNuevoRegistro.SetField<string>("alias", strDescripcionArticulo);
																			drNuevoRegistro.SetField<string>("catalogo", "");
																			drNuevoRegistro.SetField<byte>("pordefecto", 0);
																			dtProducto.Rows.Add(drNuevoRegistro);
																			// AcceptChanges makes the placeholder Unchanged, so
																			// GetChanges does not report it as a new row to
																			// send.
																			drNuevoRegistro.AcceptChanges();
																			contadorAlta++;
																			idRegActual -= 1;
																			listaCodigosArticulosAgregados.Add(itemStockSinProducto.stockMovil.Field<string>("CodigoArticulo"));
																		}
																		dtProducto.EndLoadData();

																		// Worked example: Producto holds A and StockMovil
																		// holds A and B. One placeholder for B is added, so
																		// the list becomes B, A, B.
																		List<string> lArticulosNoEnUsar = dtCodigosArticulos.ToList();
																		listaCodigosArticulosAgregados.AddRange(lArticulosNoEnUsar);


																	}
																}
															}
															catch (Exception ex)
															{
																// A failure while building placeholders is only
																// logged. The Producto merge above has already taken
																// effect.
																Consola.WriteLine(ex.Message);
															}

															break;
														// Every other table with the flag at 1 is merged
														// into its existing local copy by primary key.
														default:
															if (ArchivoDat.Ds.Tables.Contains(strNombreTabla))
															{
																// The local table already exists at this point, so
																// this merge is the step that runs here.
																ArchivoDat.Ds.Tables[strNombreTabla].Merge(pDataSet.Tables[strNombreTabla]);
															}
															else
															{
																ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(pDataSet.Tables[strNombreTabla]));

															}
															break;
													}
												}
											}

										}
										else
										{
											// With the flag at 0, the local table is dropped and a
											// clone of the received one takes its place, but only
											// when both sides have the table.
											if (strNombreTabla != "RegistroEliminado" && strNombreTabla != "TablaSincronizar")
											{
												if (ArchivoDat.Ds.Tables.Contains(strNombreTabla) && pDataSet.Tables.Contains(strNombreTabla))
												{
													ArchivoDat.Ds.Tables.Remove(strNombreTabla);
													ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(pDataSet.Tables[strNombreTabla]));
												}
											}


										}

									}
									catch (Exception exception)
									{

										// The exception stops only the current table. The loop
										// continues, so the remaining tables are still applied.
										strError = Environment.NewLine + strError + " - " + exception.Message;
										Console.WriteLine("Error al hacer merge de cambios para tabla general " + strNombreTabla + " - " + exception.Message);
									}


								}
							}


							//ahora hacemos el merge de las tablas que no se incluyen en la taba tablasincronizar
							foreach (DataTable dt in pDataSet.Tables)
							{

								// These five stock tables are handled here, whatever
								// TablaSincronizar lists. Unlike the tables above, each one is
								// added as a clone when it is missing locally.
								if (dt.TableName == "StockMovil" || dt.TableName == "StockMovilAsignado" || dt.TableName == "StockMovilComponenteKit" || dt.TableName == "StockMovilLotes" || dt.TableName == "LoteNsDocumentoMaterial")
								{
									// An empty received stock table is ignored, so its local rows
									// stay as they were.
									if (dt.Rows.Count > 0)
									{
										switch (dt.TableName)
										{



											case "StockMovil":
												if (ArchivoDat.Ds.Tables.Contains("StockMovil"))
												{
													/*
													 * IMPORTANTE
													 * Antes de hacer merge de stock movil borramos lo que haya en la tabla que coincida con el stockmovil
													 */
													try
													{
														var dtStockMovil = ArchivoDat.Ds.Tables["StockMovil"];
														try
														{
															// Received rows dated 1 January 2000 in
															// FechaUltimoCambioServidor are joined to local rows
															// that have a FechaUltimoCambio value, on
															// CodigoAlmacen and CodigoArticulo. The matching
															// local rows are removed before the merge.
															var filtroStockMovil = from itemTemporal in dt.AsEnumerable().Where(row => row.Field<DateTime>("FechaUltimoCambioServidor") == new DateTime(2000, 1, 1))
																				   join itemStockMovil in dtStockMovil.AsEnumerable().Where(row => row.Field<object>("FechaUltimoCambio") != null) on itemTemporal.Field<string>("CodigoAlmacen") equals itemStockMovil.Field<string>("CodigoAlmacen")
																				   where itemTemporal.Field<string>("CodigoArticulo") == itemStockMovil.Field<string>("CodigoArticulo")

																				   select itemStockMovil;
															List<DataRow> filasARemover = new List<DataRow>();
															if (filtroStockMovil != null)
															{
																filasARemover.AddRange(filtroStockMovil.ToList());
															}
															foreach (DataRow dr in filasARemover)
															{
																// Any error while finding or removing these rows is
																// swallowed, and the merge below still runs.
																dtStockMovil.Rows.Remove(dr);
															}
														}
														catch (Exception exception)
														{
														}

														// The merge happens before the date column below is
														// rebuilt.
														ArchivoDat.Ds.Tables["StockMovil"].Merge(dt);


														// Takes the date of the first local row, in row
														// order, that is not 1 January 2000; it does not
														// compare the dates. If no row qualifies,
														// FirstOrDefault returns DateTime.MinValue, which is
														// still a value, so the null check below passes.
														DateTime? fechaMaximaActualizacionStockMovil = dtStockMovil.AsEnumerable().Where(row => row.Field<DateTime>("FechaUltimoCambioServidor") != new DateTime(2000, 1, 1)).Select(row => row.Field<DateTime>("FechaUltimoCambioServidor")).FirstOrDefault();
														DateTime? fechaUltimaActualizacion = null;
														if (fechaMaximaActualizacionStockMovil != null)
															fechaUltimaActualizacion = fechaMaximaActualizacionStockMovil;
														// Empty received tables never reach this point, so
														// the first received row's date always replaces the
														// one found above.
														if (dt.Rows.Count > 0)
															fechaUltimaActualizacion = dt.Rows[0].Field<DateTime>("FechaUltimoCambioServidor");
														// The stored per-row dates are dropped. The new
														// column is computed from one quoted date literal,
														// so every StockMovil row reports the same
														// FechaUltimoCambio, and the non-null check above
														// matches every local row on later syncs.
														dtStockMovil.Columns.Remove("FechaUltimoCambio");
														var columnhour = dtStockMovil.Columns.Add("FechaUltimoCambio", typeof(DateTime));
														columnhour.Expression = "'" + fechaUltimaActualizacion.Value.ToString() + "'";

														try
														{
															if (ArchivoDat.Ds.Tables.Contains("Producto")
																		&& ArchivoDat.Ds.Tables.Contains("StockMovil"))
															{
																var dtProducto = ArchivoDat.Ds.Tables["Producto"];

																// Same placeholder step as for Producto, run against
																// the stock just merged. Here the article code
																// stands in for the description when no description
																// is found.
																var dicDescripcionesArticulos = dtStockMovil.AsEnumerable()
																								 .GroupBy(stockMovil => stockMovil.Field<string>("CodigoArticulo"), StringComparer.OrdinalIgnoreCase)
																								 .ToDictionary(g => g.Key, g => g.First().Field<string>("DescripcionArticulo"), StringComparer.OrdinalIgnoreCase);

																// When Producto was not handled earlier in this
																// call, the list starts as all current product
																// references.
																if (listaCodigosArticulosAgregados == null)
																	listaCodigosArticulosAgregados = dtProducto.AsEnumerable().Select(row => row.Field<string>("referencia")).ToList();

																var stockSinProducto =
																dtStockMovil.AsEnumerable().GroupJoin(dtProducto.AsEnumerable(),
																stockMovil => stockMovil.Field<string>("CodigoArticulo"),
																producto => producto.Field<string>("referencia"),
																(stockMovil, producto) =>
																new
																{
																	stockMovil,
																	producto = producto

																}).Where(x => !x.producto.Any());
																int contadorAlta = 0;
																int idRegActual = dtProducto.NewId();
																dtProducto.BeginLoadData();
																// Placeholders get descending temporary ids and are
																// accepted at once, exactly as in the Producto step.
																foreach (var itemStockSinProducto in stockSinProducto)
																{
																	string strDescripcionArticulo = "";
																	if (dicDescripcionesArticulos.ContainsKey(itemStockSinProducto.stockMovil.Field<string>("CodigoArticulo")))
																	{
																		strDescripcionArticulo = dicDescripcionesArticulos[itemStockSinProducto.stockMovil.Field<string>("CodigoArticulo")];
																	}
																	else
																	{
																		strDescripcionArticulo = itemStockSinProducto.stockMovil.Field<string>("CodigoArticulo");
																	}

																	DataRow drNuevoRegistro = dtProducto.NewRow();
																	// Le asignamos un id local temporal
																	drNuevoRegistro.SetField<int>("IdObjeto", idRegActual);
																	drNuevoRegistro.SetField<int>("IdCliente", idRegActual);
																	drNuevoRegistro.SetField<int>("IdServer", idRegActual);
																	drNuevoRegistro.SetField<string>("referencia", itemStockSinProducto.stockMovil.Field<string>("CodigoArticulo"));
																	drNuevoRegistro.SetField<string>("descripcion", strDescripcionArticulo);
																	drNuevoRegistro.SetField<string>("alias", strDescripcionArticulo);
																	drNuevoRegistro.SetField<string>("catalogo", "");
																	drNuevoRegistro.SetField<byte>("pordefecto", 0);
																	dtProducto.Rows.Add(drNuevoRegistro);
																	drNuevoRegistro.AcceptChanges();
																	contadorAlta++;
																	idRegActual -= 1;
																}
																dtProducto.EndLoadData();
															}
														}
														catch (Exception exception)
														{
															// A failure while creating placeholders is only
															// logged. The merged stock is kept.
															Consola.WriteLine(exception.Message);

														}

													}
													catch (Exception exception)
													{
														// When the merge itself fails, the local StockMovil
														// is dropped and replaced by a clone of the received
														// rows, so local-only rows are lost.
														Consola.WriteLine("No se pudo hacer merge de la tabla StockMovil " + exception.Message);
														if (ArchivoDat.Ds.Tables.Contains(dt.TableName))
														{
															ArchivoDat.Ds.Tables.Remove(dt.TableName);
														}
														ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
													}





												}
												else
												{
													// A repository without StockMovil simply receives a
													// clone of the downloaded table.
													ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
												}

												break;
											case "StockMovilComponenteKit":
												if (ArchivoDat.Ds.Tables.Contains("StockMovilComponenteKit"))
												{
													try
													{
														// Plain merge by primary key. On failure, the local
														// table is replaced by a clone of the received one.
														ArchivoDat.Ds.Tables["StockMovilComponenteKit"].Merge(dt);
													}
													catch (Exception exception)
													{
														Consola.WriteLine("No se pudo hacer merge de la tabla StockMovilComponenteKit " + exception.Message);
														if (ArchivoDat.Ds.Tables.Contains(dt.TableName))
														{
															ArchivoDat.Ds.Tables.Remove(dt.TableName);
														}
														ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
													}
												}
												else
												{
													ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
												}

												break;
											case "StockMovilLotes":
												if (ArchivoDat.Ds.Tables.Contains("StockMovilLotes"))
												{
													try
													{
														// Plain merge by primary key, with the same fallback
														// to a clone of the received table.
														ArchivoDat.Ds.Tables["StockMovilLotes"].Merge(dt);
													}
													catch (Exception exception)
													{
														Consola.WriteLine("No se pudo hacer merge de la tabla StockMovilLotes " + exception.Message);
														if (ArchivoDat.Ds.Tables.Contains(dt.TableName))
														{
															ArchivoDat.Ds.Tables.Remove(dt.TableName);
														}
														ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
													}
												}
												else
												{
													ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
												}

												break;
											case "StockMovilAsignado":
												if (ArchivoDat.Ds.Tables.Contains("StockMovilAsignado"))
												{
													try
													{
														try
														{
															// For each received row with a negative IdObjeto,
															// local rows with the same IdArticulo and IdAlmacen
															// are removed, and the received row is taken out of
															// the download. For example, a received row "-3"
															// with article 5 and warehouse 2 removes the local
															// row for 5/2 and is not merged. Without a local
															// match, it is merged normally.
															if (dt.Rows.Count > 0)
															{
																var dtStockMovilAsignado = ArchivoDat.Ds.Tables["StockMovilAsignado"];
																List<DataRow> registrosARemover = new List<DataRow>();
																foreach (DataRow itemFilaTablaNueva in dt.Rows)
																{
																	string idObjeto = itemFilaTablaNueva.Field<string>("IdObjeto");
																	// Rows whose IdObjeto is an empty string skip this
																	// check. Errors anywhere in this loop are swallowed,
																	// and the merge still runs.
																	if (idObjeto != "")
																	{
																		if (Convert.ToInt32(idObjeto.Trim()) < 0)
																		{
																			var id_articulo = itemFilaTablaNueva.Field<int>("IdArticulo");
																			var id_almacen = itemFilaTablaNueva.Field<int>("IdAlmacen");

																			var registroEncontrado = dtStockMovilAsignado.AsEnumerable().Where(row => row.Field<int>("IdArticulo") == id_articulo && row.Field<int>("IdAlmacen") == id_almacen).ToArray();

																			foreach (DataRow itemFilaEncontrada in registroEncontrado)
																			{
																				dtStockMovilAsignado.Rows.Remove(itemFilaEncontrada);
																				registrosARemover.Add(itemFilaTablaNueva);
																			}
																		}
																	}
																}
																foreach (DataRow itemARemover in registrosARemover)
																{
																	// This changes the caller's pDataSet: the removed
																	// rows are no longer in its StockMovilAsignado
																	// table.
																	dt.Rows.Remove(itemARemover);
																}
															}
														}
														catch (Exception exception)
														{
														}


														// Whatever remains of the received rows is merged by
														// primary key.
														ArchivoDat.Ds.Tables["StockMovilAsignado"].Merge(dt);
													}
													catch (Exception exception)
													{
														Consola.WriteLine("No se pudo hacer merge de la tabla StockMovilAsignado " + exception.Message);
														if (ArchivoDat.Ds.Tables.Contains(dt.TableName))
														{
															ArchivoDat.Ds.Tables.Remove(dt.TableName);
														}
														ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
													}



												}
												else
												{
													ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
												}
												break;
											case "LoteNsDocumentoMaterial":

												if (ArchivoDat.Ds.Tables.Contains("LoteNsDocumentoMaterial"))
												{
													try
													{
														// Plain merge by primary key, with the same clone
														// fallback as the other stock tables.
														ArchivoDat.Ds.Tables["LoteNsDocumentoMaterial"].Merge(dt);
													}
													catch (Exception exception)
													{
														Consola.WriteLine("No se pudo hacer merge de la tabla LoteNsDocumentoMaterial " + exception.Message);
														if (ArchivoDat.Ds.Tables.Contains(dt.TableName))
														{
															ArchivoDat.Ds.Tables.Remove(dt.TableName);
														}
														ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
													}
												}
												else
												{
													ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
												}

												break;
										}
									}
								}
							}
							// Timing mark taken once every received table has been merged.
							Global.StopClock("Fin realizar merge de datos recibidos desde el servidor a el dataset local", true);


							//actualizamos fecha de sincronizacion de las tablas que se han mezclado con esta sincro
							if (ArchivoDat.Ds.Tables.Contains("TablaSincronizar") && pFechaSincronizacion.HasValue)
							{

								DateTimeOffset fechaSincronizacion = pFechaSincronizacion.Value;
								var dtTablaSincronizarLocal = ArchivoDat.Ds.Tables["TablaSincronizar"];


								//Desacivamos validaciones de modificación de registros en el dataset
								dtTablaSincronizarLocal.BeginLoadData();
								foreach (DataRow dr in dtTablaSincronizarLocal.Rows)
								{
									// Names are matched exactly, case included. A table the caller
									// did not request keeps its previous date.
									if (pListaTablasSolicidatas.Contains(dr.Field<string>("nombre")))
									{
										dr.SetField<DateTimeOffset>("FechaUltimaSincronizacion", fechaSincronizacion);
									}
								}
								dtTablaSincronizarLocal.EndLoadData();
								// Accepting the changes keeps these date updates from appearing as
								// pending local changes.
								dtTablaSincronizarLocal.AcceptChanges();
							}
							#endregion

							Global.StopClock("Fin actualizar fechas de ultima sincronizacion de tablas implicadas en al sincornizacion", true);
						}


						//si la lista de tablas solicitadas incluyen todo el repositorio entonces hacemos una actualización completa y no solo una actualización incremental
						//este procedimiento limpia cualquier dato ilicito que se cuele en el merge
						else
						{
							// Full path: each received table except the seven listed below is
							// dropped locally and replaced by a clone, so local-only rows in those
							// tables are discarded.
							foreach (DataTable dt in pDataSet.Tables)
							{
								if (dt != null)
								{
									// These seven tables are merged instead of replaced, so local
									// rows the download does not include are kept.
									if (dt.TableName != "ZonaDetalleRevision" && dt.TableName != "ResultadoRevisionAnomalia" && dt.TableName != "ZonaDetalleAnomalia" && dt.TableName != "StockMovil" && dt.TableName != "StockMovilLotes" && dt.TableName != "StockMovilAsignado" && dt.TableName != "StockMovilComponenteKit")
									{
										if (ArchivoDat.Ds.Tables.Contains(dt.TableName))
										{
											// The local table is removed before cloning, so if the
											// clone fails the table is simply gone from the
											// repository.
											ArchivoDat.Ds.Tables.Remove(dt.TableName);
										}

										var dtClonada = DataSetHelper.Clone(dt);
										// A null clone does not stop the loop. It sets
										// bErrorIntegridad, which raises an exception after all
										// tables have been processed.
										if (dtClonada != null)
										{
											ArchivoDat.Ds.Tables.Add(dtClonada);
											try
											{
												// Placeholders are built from whatever StockMovil is
												// local at this moment. If the download lists
												// StockMovil after Producto, that table has not been
												// merged yet.
												if (dtClonada.TableName == "Producto")
												{
													if (ArchivoDat.Ds.Tables.Contains("Producto")
														&& ArchivoDat.Ds.Tables.Contains("StockMovil"))
													{
														var dtStockMovil = ArchivoDat.Ds.Tables["StockMovil"];
														var dtProducto = ArchivoDat.Ds.Tables["Producto"];

														var dicDescripcionesArticulos = dtStockMovil.AsEnumerable()
																						 .GroupBy(stockMovil => stockMovil.Field<string>("CodigoArticulo"), StringComparer.OrdinalIgnoreCase)
																						 .ToDictionary(g => g.Key, g => g.First().Field<string>("DescripcionArticulo"), StringComparer.OrdinalIgnoreCase);
														var dtCodigosArticulos = dtProducto.AsEnumerable().Select(row => row.Field<string>("referencia"));

														var stockSinProducto =
														dtStockMovil.AsEnumerable().GroupJoin(dtProducto.AsEnumerable(),
														stockMovil => stockMovil.Field<string>("CodigoArticulo"),
														producto => producto.Field<string>("referencia"),
														(stockMovil, producto) =>
														new
														{
															stockMovil,
															producto = producto

														}).Where(x => !x.producto.Any());
														listaCodigosArticulosAgregados = new List<string>();
														int contadorAlta = 0;
														int idRegActual = dtProducto.NewId();
														dtProducto.BeginLoadData();
														// Same placeholder loop as the StockMovil step, with
														// the code as the fallback description. The ids
														// count down from NewId.
														foreach (var itemStockSinProducto in stockSinProducto)
														{
															string strDescripcionArticulo = "";
															if (dicDescripcionesArticulos.ContainsKey(itemStockSinProducto.stockMovil.Field<string>("CodigoArticulo")))
															{
																strDescripcionArticulo = dicDescripcionesArticulos[itemStockSinProducto.stockMovil.Field<string>("CodigoArticulo")];
															}
															else
															{
																strDescripcionArticulo = itemStockSinProducto.stockMovil.Field<string>("CodigoArticulo");
															}

															DataRow drNuevoRegistro = dtProducto.NewRow();
															// Le asignamos un id local temporal
															drNuevoRegistro.SetField<int>("IdObjeto", idRegActual);
															drNuevoRegistro.SetField<int>("IdCliente", idRegActual);
															drNuevoRegistro.SetField<int>("IdServer", idRegActual);
															drNuevoRegistro.SetField<string>("referencia", itemStockSinProducto.stockMovil.Field<string>("CodigoArticulo"));
															drNuevoRegistro.SetField<string>("descripcion", strDescripcionArticulo);
															drNuevoRegistro.SetField<string>("alias", strDescripcionArticulo);
															drNuevoRegistro.SetField<string>("catalogo", "");
															drNuevoRegistro.SetField<byte>("pordefecto", 0);
															dtProducto.Rows.Add(drNuevoRegistro);
															drNuevoRegistro.AcceptChanges();
															contadorAlta++;
															idRegActual -= 1;
															listaCodigosArticulosAgregados.Add(itemStockSinProducto.stockMovil.Field<string>("CodigoArticulo"));
														}
														dtProducto.EndLoadData();

														// As in the incremental path, the list ends with
														// every product reference, placeholders included.
														List<string> lArticulosNoEnUsar = dtCodigosArticulos.ToList();
														listaCodigosArticulosAgregados.AddRange(lArticulosNoEnUsar);


													}
												}
											}
											catch (Exception ex)
											{
												Consola.WriteLine(ex.Message);
											}
										}
										else
										{
											// The name of the table that could not be cloned is
											// logged, and the error is raised only after the loop
											// ends.
											Consola.WriteLine("La tabla " + dt.TableName + " no se ha podido clonar con los datos del servidor");
											bErrorIntegridad = true;
										}
									}
									else
									{
										switch (dt.TableName)
										{


											case "ZonaDetalleRevision":
												if (ArchivoDat.Ds.Tables.Contains("ZonaDetalleRevision"))
												{
													try
													{
														// Merged by primary key. On failure, the local table
														// is replaced by a clone of the received table.
														ArchivoDat.Ds.Tables["ZonaDetalleRevision"].Merge(dt);

													}
													catch (Exception exception)
													{
														Consola.WriteLine("No se pudo hacer merge de la tabla ZonaDetalleRevision " + exception.Message);
														if (ArchivoDat.Ds.Tables.Contains(dt.TableName))
														{
															ArchivoDat.Ds.Tables.Remove(dt.TableName);
														}
														ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
													}
												}
												else
												{
													ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
												}

												break;
											case "RevisionesPlanificadasTecnico":

												//esta tabla se ha mezaclado con su correspondiente en el proceso de cacheo de registros eliminados



												break;
											// Like the other merged tables, this one is added
											// when it is missing locally.
											case "ResultadoRevisionAnomalia":
												if (ArchivoDat.Ds.Tables.Contains("ResultadoRevisionAnomalia"))
												{
													try
													{
														// Merged by primary key, with the same clone
														// fallback.
														ArchivoDat.Ds.Tables["ResultadoRevisionAnomalia"].Merge(dt);
													}
													catch (Exception exception)
													{
														Consola.WriteLine("No se pudo hacer merge de la tabla ResultadoRevisionAnomalia " + exception.Message);
														if (ArchivoDat.Ds.Tables.Contains(dt.TableName))
														{
															ArchivoDat.Ds.Tables.Remove(dt.TableName);
														}
														ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
													}

												}

												else
												{
													ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
												}

												break;
											case "ZonaDetalleAnomalia":
												if (ArchivoDat.Ds.Tables.Contains("ZonaDetalleAnomalia"))
												{
													try
													{
														// Merged by primary key, with the same clone
														// fallback.
														ArchivoDat.Ds.Tables["ZonaDetalleAnomalia"].Merge(dt);
													}
													catch (Exception exception)
													{
														Consola.WriteLine("No se pudo hacer merge de la tabla ZonaDetalleAnomalia " + exception.Message);
														if (ArchivoDat.Ds.Tables.Contains(dt.TableName))
														{
															ArchivoDat.Ds.Tables.Remove(dt.TableName);
														}
														ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
													}

												}
												else
												{
													ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
												}

												break;
											case "StockMovil":
												if (ArchivoDat.Ds.Tables.Contains("StockMovil"))
												{
													/*
													 * IMPORTANTE
													 * Antes de hacer merge de stock movil borramos lo que haya en la tabla que coincida con el stockmovil
													 */
													try
													{
														var dtStockMovil = ArchivoDat.Ds.Tables["StockMovil"];
														try
														{
															// Same removal as the incremental path: local stock
															// rows with a FechaUltimoCambio value that match a
															// received row dated 1 January 2000 on warehouse and
															// article are removed before the merge.
															var filtroStockMovil = from itemTemporal in dt.AsEnumerable().Where(row => row.Field<DateTime>("FechaUltimoCambioServidor") == new DateTime(2000, 1, 1))
																				   join itemStockMovil in dtStockMovil.AsEnumerable().Where(row => row.Field<object>("FechaUltimoCambio") != null) on itemTemporal.Field<string>("CodigoAlmacen") equals itemStockMovil.Field<string>("CodigoAlmacen")
																				   where itemTemporal.Field<string>("CodigoArticulo") == itemStockMovil.Field<string>("CodigoArticulo")

																				   select itemStockMovil;
															List<DataRow> filasARemover = new List<DataRow>();
															if (filtroStockMovil != null)
															{
																filasARemover.AddRange(filtroStockMovil.ToList());
															}
															foreach (DataRow dr in filasARemover)
															{
																dtStockMovil.Rows.Remove(dr);
															}
														}
														catch (Exception exception)
														{
														}

														// Merge by primary key after the stale rows are
														// gone.
														ArchivoDat.Ds.Tables["StockMovil"].Merge(dt);


														// Takes the first non-2000 date in row order, with
														// DateTime.MinValue when none exists. The first
														// received row's date then overrides it, because
														// empty tables are merged too but a non-empty one
														// always sets it.
														DateTime? fechaMaximaActualizacionStockMovil = dtStockMovil.AsEnumerable().Where(row => row.Field<DateTime>("FechaUltimoCambioServidor") != new DateTime(2000, 1, 1)).Select(row => row.Field<DateTime>("FechaUltimoCambioServidor")).FirstOrDefault();
														DateTime? fechaUltimaActualizacion = null;
														if (fechaMaximaActualizacionStockMovil != null)
															fechaUltimaActualizacion = fechaMaximaActualizacionStockMovil;
														// Unlike the incremental loop, this path does not
														// skip empty received tables. With no received rows,
														// the date found above is used.
														if (dt.Rows.Count > 0)
															fechaUltimaActualizacion = dt.Rows[0].Field<DateTime>("FechaUltimoCambioServidor");
														// Every row then shows the single date chosen above,
														// as a computed column.
														dtStockMovil.Columns.Remove("FechaUltimoCambio");
														var columnhour = dtStockMovil.Columns.Add("FechaUltimoCambio", typeof(DateTime));
														columnhour.Expression = "'" + fechaUltimaActualizacion.Value.ToString() + "'";

														try
														{
															if (ArchivoDat.Ds.Tables.Contains("Producto")
																		&& ArchivoDat.Ds.Tables.Contains("StockMovil"))
															{
																var dtProducto = ArchivoDat.Ds.Tables["Producto"];

																var dicDescripcionesArticulos = dtStockMovil.AsEnumerable()
																								 .GroupBy(stockMovil => stockMovil.Field<string>("CodigoArticulo"), StringComparer.OrdinalIgnoreCase)
																								 .ToDictionary(g => g.Key, g => g.First().Field<string>("DescripcionArticulo"), StringComparer.OrdinalIgnoreCase);

																// Filled with every product reference only when
																// neither a Producto replacement nor an earlier step
																// set it.
																if (listaCodigosArticulosAgregados == null)
																	listaCodigosArticulosAgregados = dtProducto.AsEnumerable().Select(row => row.Field<string>("referencia")).ToList();

																var stockSinProducto =
																dtStockMovil.AsEnumerable().GroupJoin(dtProducto.AsEnumerable(),
																stockMovil => stockMovil.Field<string>("CodigoArticulo"),
																producto => producto.Field<string>("referencia"),
																(stockMovil, producto) =>
																new
																{
																	stockMovil,
																	producto = producto

																}).Where(x => !x.producto.Any());
																int contadorAlta = 0;
																int idRegActual = dtProducto.NewId();
																dtProducto.BeginLoadData();
																// Placeholders get descending temporary ids and are
																// accepted at once, so they are not reported as new
																// rows.
																foreach (var itemStockSinProducto in stockSinProducto)
																{
																	string strDescripcionArticulo = "";
																	if (dicDescripcionesArticulos.ContainsKey(itemStockSinProducto.stockMovil.Field<string>("CodigoArticulo")))
																	{
																		strDescripcionArticulo = dicDescripcionesArticulos[itemStockSinProducto.stockMovil.Field<string>("CodigoArticulo")];
																	}
																	else
																	{
																		strDescripcionArticulo = itemStockSinProducto.stockMovil.Field<string>("CodigoArticulo");
																	}

																	DataRow drNuevoRegistro = dtProducto.NewRow();
																	// Le asignamos un id local temporal
																	drNuevoRegistro.SetField<int>("IdObjeto", idRegActual);
																	drNuevoRegistro.SetField<int>("IdCliente", idRegActual);
																	drNuevoRegistro.SetField<int>("IdServer", idRegActual);
																	drNuevoRegistro.SetField<string>("referencia", itemStockSinProducto.stockMovil.Field<string>("CodigoArticulo"));
																	drNuevoRegistro.SetField<string>("descripcion", strDescripcionArticulo);
																	drNuevoRegistro.SetField<string>("alias", strDescripcionArticulo);
																	drNuevoRegistro.SetField<string>("catalogo", "");
																	drNuevoRegistro.SetField<byte>("pordefecto", 0);
																	dtProducto.Rows.Add(drNuevoRegistro);
																	drNuevoRegistro.AcceptChanges();
																	contadorAlta++;
																	idRegActual -= 1;
																}
																dtProducto.EndLoadData();
															}
														}
														catch (Exception exception)
														{
															Consola.WriteLine(exception.Message);

														}

													}
													catch (Exception exception)
													{
														// When the merge fails, the local StockMovil is
														// dropped and replaced by a clone of the received
														// rows.
														Consola.WriteLine("No se pudo hacer merge de la tabla StockMovil " + exception.Message);
														if (ArchivoDat.Ds.Tables.Contains(dt.TableName))
														{
															ArchivoDat.Ds.Tables.Remove(dt.TableName);
														}
														ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
													}





												}
												else
												{
													ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
												}

												break;
											case "StockMovilComponenteKit":
												if (ArchivoDat.Ds.Tables.Contains("StockMovilComponenteKit"))
												{
													try
													{
														// Merged by primary key, with the same clone
														// fallback.
														ArchivoDat.Ds.Tables["StockMovilComponenteKit"].Merge(dt);
													}
													catch (Exception exception)
													{
														Consola.WriteLine("No se pudo hacer merge de la tabla StockMovilComponenteKit " + exception.Message);
														if (ArchivoDat.Ds.Tables.Contains(dt.TableName))
														{
															ArchivoDat.Ds.Tables.Remove(dt.TableName);
														}
														ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
													}
												}
												else
												{
													ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
												}

												break;
											case "StockMovilLotes":
												if (ArchivoDat.Ds.Tables.Contains("StockMovilLotes"))
												{
													try
													{
														// Merged by primary key, with the same clone
														// fallback.
														ArchivoDat.Ds.Tables["StockMovilLotes"].Merge(dt);
													}
													catch (Exception exception)
													{
														Consola.WriteLine("No se pudo hacer merge de la tabla StockMovilLotes " + exception.Message);
														if (ArchivoDat.Ds.Tables.Contains(dt.TableName))
														{
															ArchivoDat.Ds.Tables.Remove(dt.TableName);
														}
														ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
													}
												}
												else
												{
													ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
												}

												break;
											case "StockMovilAsignado":
												if (ArchivoDat.Ds.Tables.Contains("StockMovilAsignado"))
												{
													try
													{
														try
														{
															// Same rule as the incremental path: a received row
															// with a negative IdObjeto removes the local rows
															// for its article and warehouse and is itself
															// dropped from the download.
															if (dt.Rows.Count > 0)
															{
																var dtStockMovilAsignado = ArchivoDat.Ds.Tables["StockMovilAsignado"];
																List<DataRow> registrosARemover = new List<DataRow>();
																foreach (DataRow itemFilaTablaNueva in dt.Rows)
																{
																	string idObjeto = itemFilaTablaNueva.Field<string>("IdObjeto");
																	if (idObjeto != "")
																	{
																		if (Convert.ToInt32(idObjeto.Trim()) < 0)
																		{
																			var id_articulo = itemFilaTablaNueva.Field<int>("IdArticulo");
																			var id_almacen = itemFilaTablaNueva.Field<int>("IdAlmacen");

																			var registroEncontrado = dtStockMovilAsignado.AsEnumerable().Where(row => row.Field<int>("IdArticulo") == id_articulo && row.Field<int>("IdAlmacen") == id_almacen).ToArray();

																			foreach (DataRow itemFilaEncontrada in registroEncontrado)
																			{
																				dtStockMovilAsignado.Rows.Remove(itemFilaEncontrada);
																				registrosARemover.Add(itemFilaTablaNueva);
																			}
																		}
																	}
																}
																foreach (DataRow itemARemover in registrosARemover)
																{
																	// Changes the caller's pDataSet, because dt belongs
																	// to it.
																	dt.Rows.Remove(itemARemover);
																}
															}
														}
														catch (Exception exception)
														{
														}


														// The rows that remain are merged by primary key.
														ArchivoDat.Ds.Tables["StockMovilAsignado"].Merge(dt);
													}
													catch (Exception exception)
													{
														Consola.WriteLine("No se pudo hacer merge de la tabla StockMovilAsignado " + exception.Message);
														if (ArchivoDat.Ds.Tables.Contains(dt.TableName))
														{
															ArchivoDat.Ds.Tables.Remove(dt.TableName);
														}
														ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
													}



												}
												else
												{
													ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
												}
												break;
											case "LoteNsDocumentoMaterial":

												if (ArchivoDat.Ds.Tables.Contains("LoteNsDocumentoMaterial"))
												{
													try
													{
														// Merged by primary key, with the same clone
														// fallback.
														ArchivoDat.Ds.Tables["LoteNsDocumentoMaterial"].Merge(dt);
													}
													catch (Exception exception)
													{
														Consola.WriteLine("No se pudo hacer merge de la tabla LoteNsDocumentoMaterial " + exception.Message);
														if (ArchivoDat.Ds.Tables.Contains(dt.TableName))
														{
															ArchivoDat.Ds.Tables.Remove(dt.TableName);
														}
														ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
													}
												}
												else
												{
													ArchivoDat.Ds.Tables.Add(DataSetHelper.Clone(dt));
												}

												break;
										}
									}
								}
							}

							//Vamos a borrar las acciones correctivas que se hayan borrado desde el servidor y para ello lo identificamos
							//porque en el dtataset de zonadetalle revisiones hay campos que contiene ACC_
							//si estos registros ya no existen en la tabla AccionCorrectiva los borraremos de aqui ya que no nos sirven
							try
							{
								// This cleanup runs only when the download holds at least one
								// table.
								if (pDataSet.Tables.Count > 0)
								{
									try
									{
										DataTable dt = null;
										if (ArchivoDat.Ds.Tables.Contains("ZonaDetalleRevision"))
										{
											DataTable dtAccionCorrectiva = null;
											if (ArchivoDat.Ds.Tables.Contains("AccionCorrectiva"))
											{
												dtAccionCorrectiva = ArchivoDat.Ds.Tables["AccionCorrectiva"];
											}
											dt = ArchivoDat.Ds.Tables["ZonaDetalleRevision"];
											// Only rows with a ValorStrRevision value and a
											// CodigoRevision starting with ACC_ are examined. They
											// are collected into an array first, so removing them
											// does not disturb the loop.
											var filtro = (from zonaDetalleRevision in dt.AsEnumerable().Where(row => row.Field<object>("ValorStrRevision") != null).Where(row => row.Field<object>("CodigoRevision") != null).Where(row => row.Field<string>("CodigoRevision").StartsWith("ACC_"))
														  select zonaDetalleRevision).ToArray();
											foreach (DataRow myRow in filtro)
											{
												string codigoConACC = myRow.Field<string>("CodigoRevision");
												// The number after the prefix is the corrective
												// action id. For example, "ACC_42" gives 42.
												codigoConACC = codigoConACC.Replace("ACC_", "");
												// Text that is not a number throws. The empty catch
												// below swallows it, which ends the loop for the
												// remaining rows.
												int idObj = Convert.ToInt32(codigoConACC);
												// Ids of zero or below are never removed. Positive
												// ids are checked against the AccionCorrectiva
												// primary key.
												if (idObj > 0)
												{
													if (dtAccionCorrectiva != null)
													{
														// A row is removed only when the AccionCorrectiva
														// table exists and has no row with that key. If the
														// table is missing, nothing is removed.
														if (!dtAccionCorrectiva.Rows.Contains(idObj))
														{
															myRow.Table.Rows.Remove(myRow);
														}
													}
												}
											}
										}
									}
									catch (Exception exception)
									{
									}
									// Runs only when both the download and the repository hold
									// planned inspections.
									if (pDataSet.Tables.Contains("RevisionesPlanificadasTecnico") && ArchivoDat.Ds.Tables.Contains("RevisionesPlanificadasTecnico"))
									{

										// The server's list of planned inspections.
										// Rows.Contains needs it to have a primary key.
										var dtRevisionesServidor = pDataSet.Tables["RevisionesPlanificadasTecnico"];
										List<DataRow> revisionesAEliminarPorCierreServidor = new List<DataRow>();
										if (dtRevisionesPlanificadasLocal != null)
										{
											// Walks the rows kept before the download. Each one
											// whose IdObjeto is missing from the server's table is
											// collected for removal.
											foreach (DataRow registroLocal in dtRevisionesPlanificadasLocal.Rows)
											{
												// The direct cast needs IdObjeto to hold an int in
												// every row.
												int idObjetoRevisionLocal = (int)registroLocal["IdObjeto"];
												if (!dtRevisionesServidor.Rows.Contains(idObjetoRevisionLocal))
												{
													revisionesAEliminarPorCierreServidor.Add(registroLocal);
												}
											}

										}

										foreach (DataRow revisionPlanificadaAEliminar in revisionesAEliminarPorCierreServidor)
										{



											// Dependent rows are found through Codigo, with single
											// quotes doubled as in the deletion branch, and
											// removed before the inspection row.
											string codigoRevision = revisionPlanificadaAEliminar["Codigo"].ToString();
											if (ArchivoDat.Ds.Tables.Contains("ZonaDetalleRevision"))
											{
												DataTable dtZonaDetalleRevision = ArchivoDat.Ds.Tables["ZonaDetalleRevision"];
												List<DataRow> ZonaDetalleRevisionAEliminar = dtZonaDetalleRevision.Select("CodigoRevision='" + codigoRevision.Replace("'", "''") + "'").ToList();
												foreach (DataRow dtZonaDetalleRevisionAEliminar in ZonaDetalleRevisionAEliminar)
												{
													dtZonaDetalleRevisionAEliminar.Table.Rows.Remove(dtZonaDetalleRevisionAEliminar);
												}

											}
											if (ArchivoDat.Ds.Tables.Contains("ZonaDetalleAnomalia"))
											{
												DataTable dtZonaDetalleAnomalia = ArchivoDat.Ds.Tables["ZonaDetalleAnomalia"];
												List<DataRow> ZonaDetalleAnomaliaAEliminar = dtZonaDetalleAnomalia.Select("CodigoRevision='" + codigoRevision.Replace("'", "''") + "'").ToList();
												foreach (DataRow dtZonaDetalleAnomaliaAEliminar in ZonaDetalleAnomaliaAEliminar)
												{
													dtZonaDetalleAnomaliaAEliminar.Table.Rows.Remove(dtZonaDetalleAnomaliaAEliminar);
												}

											}
											if (ArchivoDat.Ds.Tables.Contains("ResultadoRevisionAnomalia"))
											{
												DataTable dtResultadoRevisionAnomalia = ArchivoDat.Ds.Tables["ResultadoRevisionAnomalia"];
												List<DataRow> ResultadoRevisionAnomaliaAEliminar = dtResultadoRevisionAnomalia.Select("CodigoRevision='" + codigoRevision.Replace("'", "''") + "'").ToList();
												foreach (DataRow dtResultadoRevisionAnomaliaAEliminar in ResultadoRevisionAnomaliaAEliminar)
												{
													dtResultadoRevisionAnomaliaAEliminar.Table.Rows.Remove(dtResultadoRevisionAnomaliaAEliminar);
												}
											}
											try
											{
												// The row is removed from the table it belongs to. A
												// failure is logged with the inspection code, and
												// the next inspection is processed.
												revisionPlanificadaAEliminar.Table.Rows.Remove(revisionPlanificadaAEliminar);
											}
											catch (Exception exception)
											{
												Consola.WriteLine("Error al quitar revision en repositorio:" + codigoRevision);
											}


										}



									}
								}
							}
							catch (Exception exception)
							{
								// Any other failure in this cleanup is logged, and the method goes
								// on to stamp sync dates.
								Consola.WriteLine("Error al limpiar revisiones cerradas: " + exception.Message);

							}
							//hasta aqui el borrado de revisiones cerradas en servidor


							Global.StopClock("Fin controlar revisiones cerradas", true);

							//actualizamos fecha de sincronizacion de las tablas que se han mezclado con esta sincro
							if (ArchivoDat.Ds.Tables.Contains("TablaSincronizar") && pFechaSincronizacion.HasValue)
							{

								DateTimeOffset fechaSincronizacion = pFechaSincronizacion.Value;
								var dtTablaSincronizarLocal = ArchivoDat.Ds.Tables["TablaSincronizar"];


								//Desacivamos validaciones de modificación de registros en el dataset
								dtTablaSincronizarLocal.BeginLoadData();
								foreach (DataRow dr in dtTablaSincronizarLocal.Rows)
								{
									// Names are matched exactly, case included. A table the caller
									// did not request keeps its previous date.
									if (pListaTablasSolicidatas.Contains(dr.Field<string>("nombre")))
									{
										dr.SetField<DateTimeOffset>("FechaUltimaSincronizacion", fechaSincronizacion);
									}
								}
								dtTablaSincronizarLocal.EndLoadData();
								// The stamped dates are accepted so they do not appear as pending
								// local changes.
								dtTablaSincronizarLocal.AcceptChanges();
							}
						}

						// A table that failed to clone stops the method here, before the
						// repository is reopened or saved.
						if (!bErrorIntegridad)
						{
							// Runs on both paths once all merging is finished.
							GestorArchivos.Open();
						}
						else
						{

							// The outer catch passes this exception to the caller, so the save and
							// the deletion of the changes file do not happen.
							throw new Exception("Hubo un problema al descargar los datos del servidor. Vuelva a intentarlo");

						}
					}
					else
					{

						// With a loaded repository but no download, the method fails instead of
						// saving anything.
						throw new Exception("Hubo un problema al descargar los datos del servidor. Vuelva a intentarlo");

					}

					/* confirmamos cambios, guardamos en disco y recargamos  */
					if (GestorArchivos.GuardarArchivoDat(false, true, true))
					{
						// Timing mark recorded only after a successful save.
						Global.StopClock("Fin confirmar, serializar y guardar  en fichero el repositorio general de datos", true);
						// The changes file is deleted only after GuardarArchivoDat reports
						// success. When the save returns false, the file stays.
						GestorArchivos.EliminarArchivoCambios();
						Global.StopClock("Fin eliminar fichero de cambios general", true);
					}

				}

				// Also reached when no local repository was loaded.
				Global.StopClock("Fin AgregarCambiosAClienteParcial", true);

			}
			catch (Exception ex)
			{
				// Passes every exception on to the caller.
				throw ex;
			}
		}



		#endregion

		#endregion

	}
}
