/*
 * Provides generic create, read, update and delete over in-memory ADO.NET tables, mapping entities
 * of type T to and from DataRows by reflection on their private fields. The table-level methods
 * pick their table the same way: from DataService.DataSource when it holds the table and
 * EsTablaPreventivos rejects the name, otherwise from DataService.DataSourceRevision. The
 * row-to-entity builders read GestorArchivos.ArchivoDat and ArchivoDatRevision instead. Insert,
 * Update, Delete and DeleteAll run under a per-T lock, save through DataService when asked, and
 * drop the table's entry in Cache so that reads rebuild it. Reads return entities from
 * Cache.Diccionario when the table is listed in Cache.Tipos and a list is already cached;
 * otherwise they build each entity with BuildObject or BuildObjectParalell and mark it Existente.
 */
using System.Data;
using System.Reflection;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading.Tasks;
using Datos;

namespace Data {
    /// <summary>
    /// T is expected to expose public Estado and IdObjeto properties, which the methods set by
    /// reflection. The builders create T through InstanceFactory, falling back to a parameterless
    /// constructor.
    /// </summary>
    public abstract class ABMDataSet<T> {

		/// <summary>
		/// Estado de la entidad: Nueva, Existente, Modificada o Eliminada
		/// </summary>
		public enum eEstado : int {
			Nueva = 0,
			Existente = 1,
			Modificada = 2,
			Eliminada = 3
		}

		/// <summary>
		/// Name of the table looked up in the data sets. When it is empty, the read methods return
		/// empty results or default instead of touching a table.
		/// </summary>
		protected string mstrTableName;
		/// <summary>
		/// Key column name. It is used as the select filter in Delete, as the sort column in NewID,
		/// and as the row key passed to the builders. Insert compares it, case-insensitively, to
		/// field names.
		/// </summary>
		protected string mstrKeyField;
		protected string mstrOrderField;

		/// <summary>
		/// A static field in a generic class exists once per closed type, so the writers of one
		/// entity type exclude each other but not those of another T.
		/// </summary>
		static readonly object lockObject = new object();

		#region Metodos

		/// <summary>
		/// Copies every supported private field of pEntidad into a new row, assigns ids and an
		/// id_sincro, and adds the row. It optionally saves, then marks the entity Existente and
		/// writes the new IdObjeto back into it. Any failure closes the load mode and rethrows.
		/// </summary>
		public bool Insert(T pEntidad, bool pGuardarArchivo = true) {
			Type type;
			FieldInfo[] fieldInfoList;
			DataColumn col;
			DataTable dt = null;
			DataRow row;
			bool existeArchivo = false;
			int id = 0;

			lock (lockObject) {
				type = pEntidad.GetType();
				try {
					if (DataService.DataSource != null) {
						// Tables named by EsTablaPreventivos always go to the revision data set,
						// even when DataSource also holds a table of that name; existeArchivo
						// records which set was used so the matching save method is chosen.
						if (DataService.DataSource.Tables.Contains(this.mstrTableName) && !EsTablaPreventivos(this.mstrTableName)) {
							dt = DataService.DataSource.Tables[this.mstrTableName];
							existeArchivo = true;
						} else {
							dt = DataService.DataSourceRevision.Tables[this.mstrTableName];
							existeArchivo = false;
						}
						// BeginLoadData is paired with EndLoadData once the row is added, and in the
						// catch block on failure.
						dt.BeginLoadData();
						fieldInfoList = type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance);

						row = dt.NewRow();
						row.BeginEdit();
						for (int i = 0; i <= fieldInfoList.Length - 1; i++) {
							// Field names drop their first character before the comparison, so
							// with key "IdObjeto" the field "_IdObjeto" is skipped while
							// DataService.UsarClavesAutogeneradas is true, and copied like any
							// other field when it is false.
							if ((fieldInfoList[i].Name.Substring(1, fieldInfoList[i].Name.Length - 1).ToLower() != this.mstrKeyField.ToLower()) | !DataService.UsarClavesAutogeneradas) {
								// The column is found by removing every underscore, so a field
								// "_Id_Cliente" fills column "IdCliente". Fields with no such
								// column are ignored.
								col = dt.Columns[fieldInfoList[i].Name.Replace("_", "")];
								if (col != null) {
									// Relaxing the column lets null or read-only columns take the
									// copied value. The change stays on the table's schema
									// afterwards.
									col.AllowDBNull = true;
									col.ReadOnly = false;
									if (DataService.TypeVerify(fieldInfoList[i].FieldType)) {
										row[col.ColumnName] = type.GetField(fieldInfoList[i].Name.ToString(), BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pEntidad);
									}
								}
							}
						}
						// Si no se especifica un indice en las columnas, agrego un id que en realidad 
						// no es AutoIncrement, pero simula ser una tabla con AutoIncrement y puedo borrar los ids de las filas sin problemas
						if (!dt.Columns["IdObjeto"].AutoIncrement) {
							// The same generated id fills IdObjeto, IdCliente and IdServer, so
							// those three columns must exist whenever IdObjeto is not
							// AutoIncrement.
							id = NewId();
							row["IdObjeto"] = id;
							row["IdCliente"] = id;
							row["IdServer"] = id;
						}

						// agrego id_sincro para sincronizar
						if (dt.Columns.Contains("id_sincro")) {
							// A fresh GUID on each insert gives the row its own synchronisation
							// identity.
							row["id_sincro"] = Guid.NewGuid();
						}

						row.EndEdit();
						dt.Rows.Add(row);
						dt.EndLoadData();

						// Si no es AutoIncrement hago Forzado del ID forzandolo acá
						if (!dt.Columns["IdObjeto"].AutoIncrement) {
							// Without AutoIncrement the entity gets the generated negative id;
							// with it, the value the table assigned on Rows.Add is read back from
							// the row. The order matters, since that value exists only after the
							// add.
							PropertyInfo oPropertyInfo = type.GetProperty("IdObjeto", BindingFlags.Public | BindingFlags.Instance);
							oPropertyInfo.SetValue(pEntidad, id, null);
						} else {
							PropertyInfo oPropertyInfo = type.GetProperty("IdObjeto", BindingFlags.Public | BindingFlags.Instance);
							oPropertyInfo.SetValue(pEntidad, row["IdObjeto"], null);
						}

						if (pGuardarArchivo) {
							// The save runs with PermitirGuardar raised and lowered again, so
							// saves outside these writes see it false.
							DataService.PermitirGuardar = true;
							if (!existeArchivo) {
								DataService.SaveDataSourceChanges();
							} else {
								DataService.SaveDataSourceChangesGeneral();
							}
							DataService.PermitirGuardar = false;
						}

						// The entity is marked Existente only after the row has been added and any
						// save has finished.
						PropertyInfo oProperty = type.GetProperty("Estado", BindingFlags.Public | BindingFlags.Instance);
						oProperty.SetValue(pEntidad, eEstado.Existente, null);
						// Dropping the cached list forces the next GetAll or GetById to rebuild
						// from the table, so the new row is included.
						Cache.ClearCache(dt.TableName);
						return true;
					} else {
						throw new Exception("No se ha inicializado el dataset de origen de datos");
					}
				} catch (Exception ex) {
					// dt is still null when the failure happened before a table was chosen;
					// otherwise EndLoadData closes the load mode opened above.
					if (dt != null) {
						dt.EndLoadData();
					}
					throw ex;
				} finally {
				}

			}
		}

		/// <summary>
		/// Returns one less than the smallest IdObjeto, never above -1, so locally created rows get
		/// negative ids. For example, a smallest id of -3 gives -4; a smallest id of 5 is clamped
		/// to 0 and gives -1; an empty table gives -1. It is called only from Insert, inside the
		/// lock.
		/// </summary>
		int NewId() {
			try {
				DataTable dt;

				if (DataService.DataSource.Tables.Contains(this.mstrTableName) && !EsTablaPreventivos(this.mstrTableName)) {
					dt = DataService.DataSource.Tables[this.mstrTableName];
				} else {
					dt = DataService.DataSourceRevision.Tables[this.mstrTableName];
				}
				// Setting DefaultView.Sort leaves that order on the table's default view for later
				// readers.
				dt.DefaultView.Sort = "IdObjeto ASC";
				int newId;
				if (dt.DefaultView.Count > 0) {
					newId = (int)dt.DefaultView[0]["IdObjeto"];
				} else {
					newId = 0;
				}
				if (newId > 0) {
					newId = 0;
				}
				return (newId - 1);
			} catch (Exception e) {
				throw e;
			}
		}

		/// <summary>
		/// Finds the row whose IdObjeto equals the entity's _IdObjeto field and overwrites its
		/// columns with the entity's supported fields. It optionally saves, then clears the cache.
		/// It returns false only when both data sources are null.
		/// </summary>
		public bool Update(T pEntidad, bool pGuardarArchivo = true) {
			Type type;
			FieldInfo[] fieldInfoList;
			string id = "";
			DataColumn col;
			DataTable dt = null;
			DataRow[] rowColection = null;
			bool existeArchivo = false;

			lock (lockObject) {
				try {
					if ((DataService.DataSource != null || DataService.DataSourceRevision != null)) {
						if (DataService.DataSource.Tables.Contains(this.mstrTableName) && !EsTablaPreventivos(this.mstrTableName)) {
							dt = DataService.DataSource.Tables[this.mstrTableName];
							existeArchivo = true;
						} else {
							dt = DataService.DataSourceRevision.Tables[this.mstrTableName];
							existeArchivo = false;
						}
						if (dt != null) {
							dt.BeginLoadData();
							type = pEntidad.GetType();
							fieldInfoList = type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
							DataRow foundRow = null;

							for (int i = 0; i <= fieldInfoList.Length - 1; i++) {
								// Columns are matched by removing underscores, as in Insert.
								col = dt.Columns[fieldInfoList[i].Name.Replace("_", "")];
								if (col != null) {
									col.ReadOnly = false;
									if (DataService.TypeVerify(fieldInfoList[i].FieldType)) {
										// The row is located when the loop reaches the id field.
										// Only fields that come after it in the reflected list are
										// copied, since rowColection stays null until then.
										if (fieldInfoList[i].Name.Replace("_", "").ToLower() == "idobjeto") {
											id = fieldInfoList[i].GetValue(pEntidad).ToString();
											if (id != null) {
												if (id != null) {
													rowColection = dt.Select("IdObjeto='" + id.ToString() + "'");
												} else {
													rowColection = dt.Select("IdObjeto=" + id.ToString());
												}
												if (rowColection != null) {
													if (rowColection.Length > 0) {
														// A row already in the Modified state gets a new
														// id_sincro before this edit.
														if (rowColection[0].RowState == DataRowState.Modified) {
															if (rowColection[0].Table.Columns.Contains("id_sincro")) {
																rowColection[0]["id_sincro"] = Guid.NewGuid();
															}
														}

														rowColection[0].BeginEdit();
													}
												}
											}
										}
										string name = fieldInfoList[i].Name.ToLower();
										// The id field itself is never written, so the row's key
										// is unchanged.
										if (name != "_idobjeto") {
											if (rowColection != null) {
												if (rowColection.Length > 0) {
													try {
														foundRow = rowColection[0];
														if (type.GetField(fieldInfoList[i].Name.ToString(), BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pEntidad) != null) {
														}
														rowColection[0][col.ColumnName] = type.GetField(fieldInfoList[i].Name.ToString(), BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pEntidad);
													} catch (Exception) {
														// An assignment that fails is reported by a new
														// exception whose message is the column name alone.
														throw new Exception(col.ColumnName);
													}
												}
											}
										}
									}
								}
							}

							// When no row matched, foundRow stays null; nothing is written, but
							// the save, the cache clear and the true result still happen.
							if (foundRow != null) {
								foundRow.EndEdit();

								if (mstrTableName == "ResultadoRevision") {
									// The dictionary key concatenates three ids as text, for
									// example "12" + "5" + "7" gives "1257". Remove before Add
									// refreshes an existing entry without a duplicate-key
									// exception.
									string clave = foundRow["IdObjAtributoRevision"].ToString() + foundRow["IdObjEquipamiento"].ToString() + foundRow["IdObjRevision"].ToString();
									DataService.oDicValoresRevisionEquipo.Remove(clave);
									DataService.oDicValoresRevisionEquipo.Add(clave, foundRow);
								}
							} else {
							}

							// The save method is chosen by the data set the table came from, as in
							// Insert.
							if (pGuardarArchivo) {
								DataService.PermitirGuardar = true;
								if (!existeArchivo) {
									DataService.SaveDataSourceChanges();
								} else {
									DataService.SaveDataSourceChangesGeneral();
								}
								DataService.PermitirGuardar = false;
							}
							dt.EndLoadData();
							Cache.ClearCache(dt.TableName);
							return true;
						} else {
							throw new Exception("No se ha inicializado el dataset origen de datos");
						}
					} else {
						return false;
					}
				} catch (Exception e) {
					if (dt != null) {
						dt.EndLoadData();
					}
					throw e;
				} finally {
				}
			}
		}

		/// <summary>
		/// Deletes the row whose key column equals the entity's key property. The entity is then
		/// marked Modificada, and the method optionally saves and clears the cache. When no row
		/// matches, it still returns true.
		/// </summary>
		public bool Delete(ref T pEntidad, bool pGuardarArchivo = true) {
			lock (lockObject) {
				DataTable dt;
				DataRow[] row;
				Type type = pEntidad.GetType();
				bool existeArchivo = false;
				try {
					if (DataService.DataSource != null) {
						if (DataService.DataSource.Tables.Contains(this.mstrTableName) && !EsTablaPreventivos(this.mstrTableName)) {
							dt = DataService.DataSource.Tables[this.mstrTableName];
							existeArchivo = true;
						} else {
							dt = DataService.DataSourceRevision.Tables[this.mstrTableName];
							existeArchivo = false;
						}

						// The key is read from a public property named exactly like mstrKeyField,
						// not from the private field used elsewhere.
						object id = type.GetProperty(mstrKeyField, BindingFlags.Public | BindingFlags.Instance).GetValue(pEntidad, null);
						PropertyInfo oProperty = type.GetProperty("Estado", BindingFlags.Public | BindingFlags.Instance);

						if (dt != null) {
							// The value is placed in the filter without quotes, so the key is
							// compared as a number or expression value.
							row = dt.Select(this.mstrKeyField + " = " + (id != null ? id.ToString() : null));
							if (row != null) {
								if (row.Length > 0) {
									bool bModificarGAuxCambiosRevision = false;
									// A row loaded from file is given a new id_sincro and accepted
									// first, so Delete leaves it in the Deleted state for
									// synchronisation. A row added since the last accept is
									// removed outright by DataRow.Delete.
									if (!(row[0].RowState == DataRowState.Added)) {
										if (dt.Columns.Contains("id_sincro")) {
											row[0]["id_sincro"] = Guid.NewGuid();
										}
										row[0].AcceptChanges();
									} else {
										bModificarGAuxCambiosRevision = true;
									}
									object codigo = row[0]["IdObjeto"];
									row[0].Delete();
									try {
										// For a row that was only added, its copy in the revision
										// changes file is removed by primary key. Errors in this
										// cleanup are swallowed so the delete still completes.
										if (bModificarGAuxCambiosRevision) {
											if (GestorArchivos.ArchivoCambiosRevision != null) {
												DataSet gAuxCambiosRevision = GestorArchivos.ArchivoCambiosRevision.Ds;
												if (gAuxCambiosRevision != null) {
													if (gAuxCambiosRevision.Tables.Contains(this.mstrTableName)) {
														DataTable auxTableRev = gAuxCambiosRevision.Tables[this.mstrTableName];
														if (auxTableRev.Rows.Contains(codigo)) {
															DataRow rowRev = auxTableRev.Rows.Find(codigo);
															auxTableRev.Rows.Remove(rowRev);
														}
													}
												}
											}
										}
									} catch (Exception) {
									}

									// The entity is marked Modificada, not Eliminada.
									oProperty.SetValue(pEntidad, eEstado.Modificada, null);
									// As Insert and Update do, the save raises PermitirGuardar, so the
									// delete reaches the changes file the sync sends.
									if (pGuardarArchivo) {
										DataService.PermitirGuardar = true;
										if (!existeArchivo) {
											DataService.SaveDataSourceChanges();
										} else {
											DataService.SaveDataSourceChangesGeneral();
										}
										DataService.PermitirGuardar = false;
									}
								}
							}
							// The cache is cleared even when no row matched the key.
							Cache.ClearCache(dt.TableName);
							return true;
						} else {
							throw new Exception("No se ha encontrado la tabla " + this.mstrTableName);
						}
					} else {
						throw new Exception("No se ha inicializado el dataset origen de datos");
					}
				} catch (Exception ex) {
					throw ex;
				} finally {
				}
			}
		}

		/// <summary>
		/// Clears every row of the table and saves through the method matching the data set the
		/// table came from. Clear leaves no Deleted rows behind to synchronise, and the cached
		/// list for the table is dropped.
		/// </summary>
		public bool DeleteAll() {

			lock (lockObject) {
				try {
					if (DataService.DataSource != null) {
						DataTable dt;
						bool existeArchivo = false;
						if (DataService.DataSource.Tables.Contains(this.mstrTableName) && !EsTablaPreventivos(this.mstrTableName)) {
							dt = DataService.DataSource.Tables[this.mstrTableName];
							existeArchivo = true;
						} else {
							dt = DataService.DataSourceRevision.Tables[this.mstrTableName];
						}
						if (dt != null) {
							// The save is chosen as in Insert, but without raising
							// PermitirGuardar.
							dt.Clear();
							if (!existeArchivo) {
								DataService.SaveDataSourceChanges();
							} else {
								DataService.SaveDataSourceChangesGeneral();
							}
							Cache.ClearCache(dt.TableName);
							return true;
						} else {
							throw new Exception("No se ha encontrado la tabla " + this.mstrTableName);
						}
					} else {
						throw new Exception("No se ha inicializado el dataset origen de datos");
					}
				} catch (Exception e) {
					throw e;
				} finally {
				}
			}
		}

		/// <summary>
		/// Accepts a type by its lower-cased Type.Name, so Nullable&lt;int&gt;, whose name is
		/// "Nullable`1", and decimal are rejected. The mapping code in this class calls
		/// DataService.TypeVerify rather than this method.
		/// </summary>
		public static bool TypeVerify(Type pType) {
			switch (pType.Name.ToLower()) {
				case "int16":
				case "int32":
				case "int64":
				case "string":
				case "datetime":
				case "boolean":
				case "single":
				case "double":
				case "byte":
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Returns the next ascending key as max + 1, or 1 on an empty table; the key value is
		/// converted to Int64. It returns 0 when the table or key name is empty.
		/// </summary>
		public long NewID() {
			long IdAutoIncremento = 0;
			try {
				if ((this.mstrTableName != "" & this.mstrKeyField != "")) {
					if (DataService.DataSource != null) {
						DataTable dt = null;
						if (DataService.DataSource.Tables.Contains(this.mstrTableName) && !EsTablaPreventivos(this.mstrTableName)) {
							dt = DataService.DataSource.Tables[this.mstrTableName];
						} else {
							dt = DataService.DataSourceRevision.Tables[this.mstrTableName];
						}
						if (dt != null) {
							if (dt.Rows.Count > 0) {
								// The largest key is read through a descending sort on the default
								// view, which keeps that sort afterwards.
								dt.DefaultView.Sort = this.mstrKeyField + " DESC";
								IdAutoIncremento = (Convert.ToInt64(dt.DefaultView[0][this.mstrKeyField]) + 1);
							} else {
								IdAutoIncremento = 1;
							}
						} else {
							throw new Exception("No se ha encontrado la tabla " + this.mstrTableName);
						}
					} else {
						throw new Exception("No se ha inicializado el dataset origen de datos");
					}
				}
				return IdAutoIncremento;
			} catch (Exception ex) {
				throw ex;
			}
		}

		/// <summary>
		/// Looks in the cached list first. When the table is cached, it returns the first entity
		/// whose IdObjeto text equals pId, or default when none does, without falling back to the
		/// table. Otherwise it builds the entity from its row, and empty table or key names give
		/// default. Exceptions are logged and rethrown.
		/// </summary>
		T GetById(T pEntidad, string pId) {
			try {
				if (Cache.Diccionario == null) Cache.Diccionario = new Dictionary<string, List<IBase>>();
				if ((this.mstrTableName != "" & this.mstrKeyField != "")) {
					if (typeof(IBase).IsAssignableFrom(typeof(T))) {
						if (Cache.Tipos.Contains(mstrTableName)) {
							if (Cache.Diccionario != null) {
								if (Cache.Diccionario.ContainsKey(mstrTableName)) {
									List<T> listaEntidades = Cache.Diccionario[mstrTableName].Cast<T>().ToList();
									pEntidad = listaEntidades.FirstOrDefault(item => ((IBase)item).GetPropertyValue("IdObjeto").ToString().Equals(pId));
									return pEntidad;
								}
							}
						}
					}
					// BuildObject replaces pEntidad with a fresh instance, so the value passed in
					// is never used.
					BuildObject(ref pEntidad, pId, "");
				} else {
					pEntidad = default(T);
				}
				return pEntidad;
			} catch (Exception ex) {
				Log.RegisterException(ex);
				throw ex;
			}
		}
		/// <summary>
		/// Same lookup as GetById. It contains no await, so it runs synchronously on the caller's
		/// thread and returns an already completed task.
		/// </summary>
		async Task<T> GetByIdAsync(T pEntidad, string pId) {
			try {
				if (Cache.Diccionario == null) Cache.Diccionario = new Dictionary<string, List<IBase>>();
				if ((this.mstrTableName != "" & this.mstrKeyField != "")) {
					if (typeof(IBase).IsAssignableFrom(typeof(T))) {
						if (Cache.Tipos.Contains(mstrTableName)) {
							if (Cache.Diccionario != null) {
								if (Cache.Diccionario.ContainsKey(mstrTableName)) {
									List<T> listaEntidades = Cache.Diccionario[mstrTableName].Cast<T>().ToList();
									pEntidad = listaEntidades.FirstOrDefault(item => ((IBase)item).GetPropertyValue("IdObjeto").ToString().Equals(pId));
									return pEntidad;
								}
							}
						}
					}
					BuildObject(ref pEntidad, pId, "");
				} else {
					pEntidad = default(T);
				}
				return pEntidad;
			} catch (Exception ex) {
				Log.RegisterException(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Marks a found entity Existente; a missing one is returned as default.
		/// </summary>
		public T GetByID(string pID) {
			T entidad;
			entidad = default(T);
			try {
				entidad = this.GetById(entidad, pID);

				if (entidad != null) {
					typeof(T).GetProperty("Estado", BindingFlags.Public | BindingFlags.Instance).SetValue(entidad, eEstado.Existente, null);
				}

				return entidad;
			} catch (Exception ex) {
				Log.RegisterException(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Marks a found entity Existente, as GetByID does.
		/// </summary>
		public async Task<T> GetByIDAsync(string pID) {
			T entidad;
			entidad = default(T);
			try {
				entidad = await this.GetByIdAsync(entidad, pID);

				if (entidad != null) {
					typeof(T).GetProperty("Estado", BindingFlags.Public | BindingFlags.Instance).SetValue(entidad, eEstado.Existente, null);
				}

				return entidad;
			} catch (Exception ex) {
				Log.RegisterException(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Builds the entity from the first row whose pCampo column equals pValor as text, or sets
		/// default when no row matches. Only the table name is checked for emptiness.
		/// </summary>
		protected void GetByCampoDataSet(ref T pEntidad, string pCampo, string pValor) {
			try {
				if (this.mstrTableName != "") {
					BuildObject(ref pEntidad, pValor, pCampo);
				} else {
					pEntidad = default(T);
				}
			} catch (Exception ex) {
				throw ex;
			}
		}
		// Método creado para poder ejecutar el BuildObject independientemente, 
		// si en algun caso se requiere que el hilo que principal coninue ejecutando y construya el objeto por su cuenta 
		T BuildObjectParalell(string pId, string pCampo, DataRow pFila = null) {
			Type _type;
			string strFieldNameAux = "";
			try {
				T pEntidad;
				try {
					// Same result as BuildObject, returned rather than passed by ref, with the
					// field copies run through Parallel.ForEach. The new instance comes from
					// InstanceFactory, and from Activator when the factory returns null or throws.
					pEntidad = (T)InstanceFactory.CreateInstance(typeof(T));
					if (pEntidad == null) {
						pEntidad = (T)Activator.CreateInstance(typeof(T));
					}
				} catch (Exception) {
					pEntidad = (T)Activator.CreateInstance(typeof(T));
				}

				_type = typeof(T);

				DataTable oDataTable = null;
				// Rows come from the file data sets in GestorArchivos, chosen by the same
				// EsTablaPreventivos rule as DataService.
				if (GestorArchivos.ArchivoDat.Ds != null) {
					if (GestorArchivos.ArchivoDat.Ds.Tables.Contains(this.mstrTableName) && !EsTablaPreventivos(this.mstrTableName)) {
						oDataTable = GestorArchivos.ArchivoDat.Ds.Tables[this.mstrTableName];

					} else {
						if (GestorArchivos.ArchivoDatRevision != null) {
							if (GestorArchivos.ArchivoDatRevision.Ds != null) {
								oDataTable = GestorArchivos.ArchivoDatRevision.Ds.Tables[this.mstrTableName];
							}

						}
					}
					if (oDataTable != null) {

						DataRow oFila;
						// The pId "0" means the first row of the table, which throws on an empty
						// table. An empty pCampo means a lookup by key; otherwise pCampo names the
						// column to match.
						if (pId != "0") {
							if (pCampo == "") {
								if (pFila == null) {
									try {
										// Find uses the table's primary key as an int. A
										// non-numeric pId or a table without a primary key throws
										// here and falls through to the quoted IdObjeto select.
										oFila = oDataTable.Rows.Find(Convert.ToInt32(pId));
									} catch (Exception) {
										oFila = null;
									}

									if (oFila == null) {
										DataRow[] colectionFila = oDataTable.Select("IdObjeto='" + pId.ToString() + "'");
										if (colectionFila.Length > 0) {
											oFila = colectionFila[0];
										}
									}
								} else {
									oFila = pFila;
								}
							} else {
								// A field lookup with no matching row yields no entity.
								DataRow[] filasCampo = oDataTable.Select(pCampo + "='" + pId.Trim().Replace("'", "''") + "'");
								if (filasCampo.Length > 0) {
									oFila = filasCampo[0];
								} else {
									oFila = null;
									pEntidad = default(T);
								}
							}
						} else {
							oFila = oDataTable.Rows[0];
						}

						if ((pEntidad != null && oFila != null)) {
							if (pEntidad is IGetMappedProp) {
								FieldInfo[] fieldInfoList = _type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance);

								// strFieldNameAux is shared by every iteration, so the error
								// message below shows whichever field name was written last by any
								// thread.
								Parallel.ForEach(fieldInfoList.AsEnumerable().AsParallel().AsOrdered(), oFieldInfoAux => {
									string strFieldName = "";
									string fieldName = "";
									if (DataService.TypeVerify(oFieldInfoAux.FieldType)) {
										fieldName = oFieldInfoAux.Name;
										// Reads match a column by dropping only the field's first
										// character, so "_Id_Cliente" is read from "Id_Cliente"
										// while Insert and Update write it to "IdCliente".
										if (oDataTable.Columns.Contains(fieldName.Substring(1, fieldName.Length - 1))) {
											// The entity maps a lower-cased field name to the
											// public property that receives the value. An empty
											// result skips the field.
											strFieldName = ((IGetMappedProp)(object)pEntidad).GetMappedProp(fieldName.ToLower());
											strFieldNameAux = strFieldName;
											Fasterflect.MemberSetter setter = null;

											try {
												if (!string.IsNullOrEmpty(strFieldName))
													setter = Fasterflect.Reflect.PropertySetter(_type, strFieldName, Fasterflect.FasterflectFlags.Public | Fasterflect.FasterflectFlags.Instance);
											} catch (Exception) { }

											if (setter != null) {
												try {
													// A DBNull column leaves the property at its
													// default.
													if (oFila[fieldName.Substring(1, fieldName.Length - 1)] == DBNull.Value) {
													} else {
														if (strFieldName == "PrecioUnitarioFactura") {
														}
														setter(pEntidad, CompatibilizarValor(oFila[fieldName.Substring(1, fieldName.Length - 1)]));
													}
												} catch (IndexOutOfRangeException) {
													// Esta situación se da cuando agregamos un campo que todavia no se ha especificado en el swagger y no existe en el schema
												} catch (Exception) {
													// When the compiled setter fails, the value is set
													// once more through PropertyInfo, and the failure is
													// reported on the console.
													PropertyInfo setProperty = _type.GetProperty(strFieldName);

													if (setProperty != null) {
														try {
															if (oFila[fieldName.Substring(1, fieldName.Length - 1)] == DBNull.Value) {
															} else {
																if (strFieldName == "PrecioUnitarioFactura") {
																}
																setProperty.SetValue(pEntidad, CompatibilizarValor(oFila[fieldName.Substring(1, fieldName.Length - 1)]), (object[])null);
															}
														} catch (IndexOutOfRangeException) {
															// Esta situación se da cuando agregamos un campo que todavia no se ha especificado en el swagger y no existe en el schema
														}
													}
													Consola.WriteLine("No se puedo setear con reflecion nueva el campo: " + fieldName);
												}
											}
										}
									} else {
										// el campo no estaba en el diccionario dat y es distinto de primitivo por lo tanto no se instanciara
									}
								});
							} else {
								pEntidad = default(T);
							}
						}
					}
				}
				return pEntidad;
			} catch (Exception ex) {
				// Any failure is rethrown as a new exception whose message starts with the last
				// mapped property name.
				throw new Exception(strFieldNameAux + " - " + strFieldNameAux + " -- " + ex.Message);
			}
		}

		/// <summary>
		/// Fills pEntidad from one row: the row passed in pFila, the row found by key, the first
		/// row matching pCampo, or the first row of the table when pId is "0". Entities not
		/// implementing IGetMappedProp come back as default, and no matching row leaves a fresh,
		/// unfilled instance.
		/// </summary>
		private void BuildObject(ref T pEntidad, string pId, string pCampo, DataRow pFila = null) {
			string strFieldName = "";
			string fieldName = "";
			try {
				Type _type;
				try {
					// pEntidad is overwritten here whatever the caller passed in.
					pEntidad = (T)InstanceFactory.CreateInstance(typeof(T));
					if (pEntidad == null) {
						pEntidad = (T)Activator.CreateInstance(typeof(T));
					}
				} catch (Exception) {
					pEntidad = (T)Activator.CreateInstance(typeof(T));
				}

				_type = typeof(T);

				DataTable dt = null;
				if (GestorArchivos.ArchivoDat.Ds != null) {
					if (GestorArchivos.ArchivoDat.Ds.Tables.Contains(this.mstrTableName) && !EsTablaPreventivos(this.mstrTableName)) {
						dt = GestorArchivos.ArchivoDat.Ds.Tables[this.mstrTableName];

					} else {
						if (GestorArchivos.ArchivoDatRevision != null) {
							if (GestorArchivos.ArchivoDatRevision.Ds != null) {
								dt = GestorArchivos.ArchivoDatRevision.Ds.Tables[this.mstrTableName];
							}
						}
					}
					if (dt != null) {
						DataRow dr;
						if (pId != "0") {
							if (pCampo == "") {
								if (pFila == null) {
									try {
										// A lookup by primary key as int is tried first; on
										// failure or no match, a text comparison on IdObjeto
										// follows.
										dr = dt.Rows.Find(Convert.ToInt32(pId));
									} catch (Exception) {
										dr = null;
									}
									if (dr == null) {
										DataRow[] row = dt.Select("IdObjeto='" + pId.ToString() + "'");
										if ((row.Length > 0)) {
											dr = row[0];
										}
									}
								} else {
									dr = pFila;
								}

							} else {
								// Single quotes in the value are doubled for the filter
								// expression, so O'Brien is matched as 'O''Brien'. Surrounding
								// spaces are trimmed first.
								DataRow[] filasCampo = dt.Select(pCampo + "='" + pId.Trim().Replace("'", "''") + "'");
								if (filasCampo.Length > 0) {
									dr = filasCampo[0];
								} else {
									dr = null;
									pEntidad = default(T);
								}
							}
						} else {
							// An empty table makes Rows[0] throw, and the outer catch rewraps the
							// exception.
							dr = dt.Rows[0];
						}

						if ((pEntidad != null && dr != null)) {
							if (pEntidad is IGetMappedProp) {
								FieldInfo[] fieldInfoList = _type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
								// Fields are copied one at a time, in the order reflection returns
								// them.
								for (int i = 0; i <= fieldInfoList.Length - 1; i++) {
									if (DataService.TypeVerify(fieldInfoList[i].FieldType)) {
										fieldName = fieldInfoList[i].Name;


										if (dt.Columns.Contains(fieldName.Substring(1, fieldName.Length - 1))) {
											strFieldName = ((IGetMappedProp)(object)pEntidad).GetMappedProp(fieldName.ToLower());
											Fasterflect.MemberSetter setter = null;

											try {
												if (!string.IsNullOrEmpty(strFieldName))
													setter = Fasterflect.Reflect.PropertySetter(_type, strFieldName, Fasterflect.FasterflectFlags.Public | Fasterflect.FasterflectFlags.Instance);
											} catch (Exception) { }

											if (setter != null) {
												try {
													if (dr[fieldName.Substring(1, fieldName.Length - 1)] == DBNull.Value) {
													} else {
														if (strFieldName == "PrecioUnitarioFactura") {
														}

														setter(pEntidad, CompatibilizarValor(dr[fieldName.Substring(1, fieldName.Length - 1)]));
													}
												} catch (IndexOutOfRangeException) {
													// Esta situación se da cuando agregamos un campo que todavia no se ha especificado en el swagger y no existe en el schema
												} catch (Exception) {
													PropertyInfo setProperty = _type.GetProperty(strFieldName);

													if (setProperty != null) {
														try {
															if (dr[fieldName.Substring(1, fieldName.Length - 1)] == DBNull.Value) {
															} else {
																if (strFieldName == "PrecioUnitarioFactura") {
																}

																setProperty.SetValue(pEntidad, CompatibilizarValor(dr[fieldName.Substring(1, fieldName.Length - 1)]), (object[])null);
															}
														} catch (IndexOutOfRangeException) {
															// Esta situación se da cuando agregamos un campo que todavia no se ha especificado en el swagger y no existe en el schema
														}
													}
													Consola.WriteLine("No se puedo setear con reflecion nueva el campo: " + fieldName);
												}
											}
										}
									} else {
										// el campo no estaba en el diccionario dat y es distinto de primitivo por lo tanto no se instanciara
									}
								}
							} else {
								pEntidad = default(T);
							}
						}
					}
				}
			} catch (Exception ex) {

				// The new exception carries the mapped property name and the raw field name of the
				// field being processed.
				throw new Exception(strFieldName + " - " + fieldName + " -- " + ex.Message);
			}
		}

		/// <summary>
		/// pID must be a string, since any other type fails the cast.
		/// </summary>
		T BuildObject(object pID) {
			try {
				T entidad;
				entidad = default(T);
				this.BuildObject(ref entidad, (string)pID, "");

				return entidad;
			} catch (Exception ex) {
				throw ex;
			}
		}

		/// <summary>
		/// Returns the raw rows that match the filter in the requested order, truncated to intTop
		/// when it is positive. Empty names, a missing data source or a missing table give an empty
		/// list.
		/// </summary>
		public List<DataRow> GetAllRows(string strFiltros = "", string strOrden = "", int intTop = 0) {
			DataTable dt = null;
			List<DataRow> oListDataRow = new List<DataRow>();
			DataRow[] oArrayFila;
			try {
				if (this.mstrTableName != "" & this.mstrKeyField != "") {
					if (DataService.DataSource != null) {
						if (DataService.DataSource.Tables.Contains(this.mstrTableName) && !EsTablaPreventivos(this.mstrTableName)) {
							dt = DataService.DataSource.Tables[this.mstrTableName];
						} else {
							if (DataService.DataSourceRevision != null) {
								dt = DataService.DataSourceRevision.Tables[this.mstrTableName];
							}
						}
						if (dt != null) {
							// DataTable.Select uses DataTable expression syntax and returns
							// current rows only, so rows left Deleted by Delete are not included.
							oArrayFila = dt.Select(strFiltros, strOrden);
							if (intTop > 0) oArrayFila = oArrayFila.AsEnumerable().Select(r => r).Take(intTop).ToArray();
							if (oArrayFila != null) {
								return oArrayFila.ToList();
							} else {
								return oListDataRow;
							}
						} else {
							return oListDataRow;
						}
					} else {
						return oListDataRow;
					}
				} else {
					return oListDataRow;
				}
			} catch (Exception ex) {
				Log.RegisterException(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Builds entities from filtered rows, preferring the cached list. The cache is filled only
		/// by an unfiltered call with no top, so later filtered calls intersect the cached list with
		/// the selected ids; the order then follows the cache, not strOrden.
		/// </summary>
		public List<T> GetAll(string strFiltros = "", string strOrden = "", int intTop = 0) {
			try {
				if (Cache.Diccionario == null) Cache.Diccionario = new Dictionary<string, List<IBase>>();
				DataTable dt = null;
				List<T> oListObjetos = new List<T>();
				Type _type = typeof(T);

				if (_type != null) {
					// The Estado setter is compiled once per call and reused for every row.
					Fasterflect.MemberSetter oPropertyEstado = Fasterflect.Reflect.PropertySetter(_type, "Estado", Fasterflect.FasterflectFlags.Public | Fasterflect.FasterflectFlags.Instance);

					if ((this.mstrTableName != "" & this.mstrKeyField != "")) {
						if (DataService.DataSource != null) {
							if (DataService.DataSource.Tables.Contains(this.mstrTableName) && !EsTablaPreventivos(this.mstrTableName)) {
								dt = DataService.DataSource.Tables[this.mstrTableName];
							} else {
								if (DataService.DataSourceRevision != null) {
									dt = DataService.DataSourceRevision.Tables[this.mstrTableName];
								}
							}
							if (dt != null) {
								DataRow[] arrayFilas = dt.Select(strFiltros, strOrden);
								if (intTop > 0) {
									arrayFilas = arrayFilas.AsEnumerable().Select(r => r).Take(intTop).ToArray();
								}

								if (arrayFilas != null) {
									if (Cache.Diccionario == null) Cache.Diccionario = new Dictionary<string, List<IBase>>();
									if (Cache.Tipos.Contains(dt.TableName)) {
										if (Cache.Diccionario.ContainsKey(dt.TableName)) {
											// A cached list is intersected with the ids of the
											// selected rows, compared as text, so a filter
											// matching no rows returns an empty list.
											var ids = arrayFilas.AsEnumerable().Select(d => d["IdObjeto"].ToString()).ToArray();
											oListObjetos = Cache.Diccionario[dt.TableName].Cast<T>().ToList();
											oListObjetos = oListObjetos.AsEnumerable().Where(o => ids.Contains(((IBase)o).GetPropertyValue("IdObjeto").ToString())).ToList();
											return oListObjetos;
										}
									}
									foreach (DataRow oFila in arrayFilas) {
										T entidad;
										entidad = default(T);

										// Default and positive intTop use BuildObjectParalell,
										// falling back to BuildObject when it throws; a negative
										// intTop builds sequentially and, not being positive,
										// takes no rows away.
										if (intTop >= 0) {
											try {
												entidad = BuildObjectParalell(oFila[this.mstrKeyField].ToString(), "", oFila);
											} catch (Exception) {
												BuildObject(ref entidad, oFila[this.mstrKeyField].ToString(), "", oFila);
											}
										} else {
											BuildObject(ref entidad, oFila[this.mstrKeyField].ToString(), "", oFila);
										}

										oPropertyEstado(entidad, eEstado.Existente);
										oListObjetos.Add(entidad);
									}
									if (Cache.Diccionario == null) Cache.Diccionario = new Dictionary<string, List<IBase>>();
									// Only unfiltered, untruncated results are cached, so a filtered
									// or top-N subset is never stored as the whole table.
									if (Cache.Tipos.Contains(dt.TableName) && strFiltros == "" && intTop <= 0) {
										if (!Cache.Diccionario.ContainsKey(dt.TableName)) {
											Cache.Diccionario.Add(dt.TableName, oListObjetos.Cast<IBase>().ToList());
										}
									}
								} else {
									return oListObjetos;
								}
							} else {
								return oListObjetos;
							}
						} else {
							return oListObjetos;
						}
					}
					// Null entities, such as those of a type without IGetMappedProp, are left out
					// of the returned list.
					List<T> oRes = new List<T>();
					foreach (T item in oListObjetos) {
						if (item != null) {
							oRes.Add(item);
						}
					}
					return oRes;
				}
				return oListObjetos;
			} catch (Exception ex) {
				Log.RegisterException(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Rows are built in parallel and added under a lock, so the list order is arbitrary; when
		/// strOrden is given, the list is put back in the order of the selected rows.
		/// </summary>
		public async Task<List<T>> GetAllAsync(string strFiltros = "", string strOrden = "", int intTop = 0) {
			try {
				if (Cache.Diccionario == null) Cache.Diccionario = new Dictionary<string, List<IBase>>();
				DataTable dt = null;
				List<T> oListObjetos = new List<T>();
				Type _type = typeof(T);

				if (_type != null) {
					Fasterflect.MemberSetter oPropertyEstado = Fasterflect.Reflect.PropertySetter(_type, "Estado", Fasterflect.FasterflectFlags.Public | Fasterflect.FasterflectFlags.Instance);

					if ((this.mstrTableName != "" & this.mstrKeyField != "")) {
						if (DataService.DataSource != null) {
							if (DataService.DataSource.Tables.Contains(this.mstrTableName) && !EsTablaPreventivos(this.mstrTableName)) {
								dt = DataService.DataSource.Tables[this.mstrTableName];
							} else {
								if (DataService.DataSourceRevision != null) {
									dt = DataService.DataSourceRevision.Tables[this.mstrTableName];
								}
							}
							if (dt != null) {
								DataRow[] arrayFilas = dt.Select(strFiltros, strOrden);
								if (intTop > 0) {
									arrayFilas = arrayFilas.AsEnumerable().Select(r => r).Take(intTop).ToArray();
								}
								if (arrayFilas != null) {
									if (Cache.Diccionario == null) Cache.Diccionario = new Dictionary<string, List<IBase>>();
									if (Cache.Tipos.Contains(dt.TableName)) {
										if (Cache.Diccionario.ContainsKey(dt.TableName)) {
											var ids = arrayFilas.AsEnumerable().Select(d => d["IdObjeto"].ToString()).ToArray();
											oListObjetos = Cache.Diccionario[dt.TableName].Cast<T>().ToList();
											oListObjetos = oListObjetos.AsEnumerable().Where(o => ids.Contains(((IBase)o).GetPropertyValue("IdObjeto").ToString())).ToList();
											return oListObjetos;
										}
									}
									T[] entidadesOrdenadas = new T[arrayFilas.Length];
									// Each row's entity is built on a worker thread; the index
									// stores it at the row's position as well as appending it to
									// the list.
									Parallel.ForEach(arrayFilas.AsEnumerable().AsParallel().AsOrdered(), (oFila, estadoBucle, indice) => {
										T entidad;
										entidad = default(T);

										if (intTop >= 0) {
											try {
												entidad = BuildObjectParalell(oFila[this.mstrKeyField].ToString(), "", oFila);
											} catch (Exception) {
												BuildObject(ref entidad, oFila[this.mstrKeyField].ToString(), "", oFila);
											}
										} else {
											BuildObject(ref entidad, oFila[this.mstrKeyField].ToString(), "", oFila);
										}

										oPropertyEstado(entidad, eEstado.Existente);
										entidadesOrdenadas[indice] = entidad;
										// List<T> is not safe for concurrent adds, so each append
										// is made under a lock on the list.
										lock (oListObjetos) {
											oListObjetos.Add(entidad);
										}
									});

									if (strOrden != "") {
										// The rows were selected in the requested order, so each
										// entity keeps the position of its row.
										oListObjetos = entidadesOrdenadas.ToList();
									}
									if (Cache.Diccionario == null) Cache.Diccionario = new Dictionary<string, List<IBase>>();
									if (Cache.Tipos.Contains(dt.TableName) && strFiltros == "" && intTop <= 0) {
										if (!Cache.Diccionario.ContainsKey(dt.TableName)) {
											Cache.Diccionario.Add(dt.TableName, oListObjetos.Cast<IBase>().ToList());
										}
									}
								} else {
									return oListObjetos;
								}
							} else {
								return oListObjetos;
							}
						} else {
							return oListObjetos;
						}
					}
					List<T> oRes = new List<T>();
					foreach (T item in oListObjetos) {
						if (item != null) {
							oRes.Add(item);
						} else {
							// Each null entity is reported on the console and left out.
							Consola.WriteLine("nulo");
						}
					}
					return oRes;
				}
				return oListObjetos;
			} catch (Exception ex) {
				Log.RegisterException(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Decimal values become double; every other value, byte included, is returned as it is.
		/// </summary>
		object CompatibilizarValor(object pValor) {
			try {
				switch (pValor.GetType().Name.ToLower()) {
					case "decimal":
				return Convert.ToDouble(pValor);

					case "float":
						return Convert.ToDouble(pValor);

					case "byte":
						return pValor;

					default:
						return pValor;
				}
			} catch (Exception ex) {
				throw ex;
			}
		}

		/// <summary>
		/// Counts the current rows that match the filter; an empty filter counts them all. Empty
		/// table or key names give 0, while a missing data source or table throws.
		/// </summary>
		public int GetCount(string pStrFiltros = "") {

			if ((this.mstrTableName != "" & this.mstrKeyField != "")) {
				if (DataService.DataSource != null) {
					DataTable dt;
					if (DataService.DataSource.Tables.Contains(this.mstrTableName) && !EsTablaPreventivos(this.mstrTableName)) {
						dt = DataService.DataSource.Tables[this.mstrTableName];
					} else {
						dt = DataService.DataSourceRevision.Tables[this.mstrTableName];
					}
					if (dt != null) {
						DataRow[] arrayFilas = dt.Select(pStrFiltros);
						return arrayFilas.Length;
					} else {
						throw new Exception("No se encuentra la tabla " + this.mstrTableName);
					}

				} else {
					throw new Exception("No se ha inicializado el dataset de origen de datos");
				}
			}

			return 0;
		}

		/// <summary>
		/// Names the tables that always live in the revision data set.
		/// </summary>
		public static bool EsTablaPreventivos(string tabla) {
			try {
				string[] tablaArray = new string[] { "Equipamiento", "ProgRevisionEq", "Revision", "ResultadoRevision", "ObservacionRevisionCliente", "ObservacionRevisionTecnico", "EquipamientoRevisar", "CapturaRevision", "EquipamientoRetirado", "AtributoTipoRevision", "PredefinidoResultadoRevision" };

				List<string> oTablas = tablaArray.ToList();

				// The match is exact and case-sensitive, so "equipamiento" is not routed to the
				// revision data set.
				return oTablas.Contains(tabla);
			} catch (Exception) {
				return false;
			}
		}

		/// <summary>
		/// Builds entities from rows the caller has already selected; they must have the key
		/// column. When the table's list is cached, it returns the cached entities whose ids appear
		/// in the rows instead.
		/// </summary>
		public List<T> BuildObjectsList(List<DataRow> pLista) {
			try {
				Type _type = null;
				DataTable dt = null;
				List<T> oListObjetos = new List<T>();
				DataRow[] arrayFilas = pLista.ToArray();
				T entidad;

				_type = typeof(T);

				if (_type != null) {
					Fasterflect.MemberSetter oPropertyEstado = Fasterflect.Reflect.PropertySetter(_type, "Estado", Fasterflect.FasterflectFlags.Public | Fasterflect.FasterflectFlags.Instance);

					if ((this.mstrTableName != "" & this.mstrKeyField != "")) {
						if (DataService.DataSource != null) {
							if (DataService.DataSource.Tables.Contains(this.mstrTableName) && !EsTablaPreventivos(this.mstrTableName)) {
								dt = DataService.DataSource.Tables[this.mstrTableName];
							} else {
								if (DataService.DataSourceRevision != null) {
									dt = DataService.DataSourceRevision.Tables[this.mstrTableName];
								}

							}
							if (dt != null) {

								if (arrayFilas != null) {
									if (Cache.Diccionario == null) Cache.Diccionario = new Dictionary<string, List<IBase>>();
									if (Cache.Tipos.Contains(dt.TableName)) {
										if (Cache.Diccionario.ContainsKey(dt.TableName)) {
											var ids = arrayFilas.AsEnumerable().Select(d => d["IdObjeto"].ToString()).ToArray();
											oListObjetos = Cache.Diccionario[dt.TableName].Cast<T>().ToList();
											oListObjetos = oListObjetos.AsEnumerable().Where(o => ids.Contains(((IBase)o).GetPropertyValue("IdObjeto").ToString())).ToList();
											return oListObjetos;
										}
									}
									foreach (DataRow oFila in arrayFilas) {
										entidad = default(T);

										// Rows are built sequentially with BuildObject, without
										// the parallel path, and each entity is marked Existente.
										BuildObject(ref entidad, oFila[this.mstrKeyField].ToString(), "", oFila);
										oPropertyEstado(entidad, eEstado.Existente);
										oListObjetos.Add(entidad);
									}
								} else {
									return oListObjetos;
								}
							} else {
								return oListObjetos;
							}
						} else {
							return oListObjetos;
						}
					}
					List<T> oRes = new List<T>();
					foreach (T item in oListObjetos) {
						if (item != null) {
							oRes.Add(item);
						}
					}
					return oRes;
				}
				return oListObjetos;
			} catch (Exception ex) {
				Log.RegisterException(ex);
				throw ex;
			}
		}
		#endregion
    }
}
