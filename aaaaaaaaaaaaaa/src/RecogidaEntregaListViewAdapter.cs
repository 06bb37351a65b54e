/*
 * Binds a list of DataRow records to an Android ListView, where each row is a pickup (Recogida)
 * when FichasRecogidaEntrega.tipoTrabajo is 1 and a delivery (Entrega) otherwise. GetView inflates
 * or recycles a row view, caches its child views in a ViewHolder, and fills them with data from
 * business-layer helpers: the centre, equipment counts, planned dates and workshop state. Each
 * row's enter icon is mapped to its current DataRow through dicItemsImg. Clicking the icon loads
 * the full Recogida or Entrega by IdObjeto and raises RecogidaClickEvent or EntregaClickEvent.
 * ActualizarLista uses the ListView that GetView captured from its parent to refresh and scroll
 * the list.
 */
using System;
using System.Collections.Generic;

using Android.OS;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using System.Data;
using Java.Lang;

using Datos;
using Negocio;
using Entidades;
using Plugin.FirebaseCrashlytics;

namespace aaaaaaaaaaaaaa
{
    public class RecogidaEntregaListViewAdapter : BaseAdapter
	{
		internal Context _context;

		/// <summary>
		/// Obtained in the constructor. If oConfigNE.Get throws first, the constructor's catch
		/// leaves this and the other fields unset.
		/// </summary>
		LayoutInflater li = null;
		Activity _activity;

		List<DataRow> _listRecogidaEntrega;

		ListView oListView = null;

		Dictionary<int, int> dicEstadoRecotidaEntrega = new Dictionary<int, int>();
		Dictionary<int, int> dicCantEquiposRecogidaEntrega = new Dictionary<int, int>();

		Color[] colors = { Color.Aqua, Color.AntiqueWhite };
		/// <summary>
		/// Set while a click handler runs so a second click arriving meanwhile is ignored. It is
		/// cleared again in the finally block, so an exception cannot leave it stuck.
		/// </summary>
		private bool click = false;

		public List<DataRow> ListaRecogidaEntrega
		{
			get { return this._listRecogidaEntrega; }
			set { this._listRecogidaEntrega = value; }
		}

		/// <summary>
		/// The setter swaps the whole dictionary instance, so LimpiarDiccionarios clears whichever
		/// instance was assigned last.
		/// </summary>
		public Dictionary<int, int> EstadosRecogidaEntrega
		{
			get { return this.dicEstadoRecotidaEntrega; }
			set { this.dicEstadoRecotidaEntrega = value; }
		}

		public Dictionary<int, int> CantEquiposRecogidaEntrega
		{
			get { return this.dicCantEquiposRecogidaEntrega; }
			set { this.dicCantEquiposRecogidaEntrega = value; }
		}

		public delegate void RecogidaClickEventHandler(object sender, RecogidaClickEventArgs e);
		/// <summary>
		/// Maps each enter icon to the row it currently displays. Recycled views are rebound in
		/// GetView, so the click handler looks the row up here at click time instead of using the
		/// row captured when the view was created.
		/// </summary>
		Dictionary<ImageView, DataRow> dicItemsImg = new Dictionary<ImageView, DataRow>();

		RecogidaNE oRecogidaNE = new RecogidaNE();
		EntregaNE oEntregaNE = new EntregaNE();
		ConfigNE oConfigNE = new ConfigNE();
		PlanificacionTrabajoTecnicoNE oPlanificarTrabajosNE = new PlanificacionTrabajoTecnicoNE();
		CentroNE oCentroNE = new CentroNE();
		/// <summary>
		/// Loaded once in the constructor; GetView reads RequierePlanificacionTrabajoTecnico from
		/// it on every bind.
		/// </summary>
		ConfigApp oConfig;

		/// <summary>
		/// Any exception thrown by the base dispose is discarded.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				base.Dispose(disposing);
			}
			catch (System.Exception) { }
		}

		public event RecogidaClickEventHandler RecogidaClickEvent;

		/// <summary>
		/// Carries the loaded Recogida as a plain object, so subscribers must cast Objeto back.
		/// </summary>
		public class RecogidaClickEventArgs : System.EventArgs
		{
			private object _objeto;

			public RecogidaClickEventArgs(object o)
			{
				this._objeto = o;
			}

			public object Objeto
			{
				get { return this._objeto; }
			}
		}

		public delegate void EntregaClickEventHandler(object sender, EntregaClickEventArgs e);
		public event EntregaClickEventHandler EntregaClickEvent;

		public class EntregaClickEventArgs : System.EventArgs
		{
			private object _objeto;

			public EntregaClickEventArgs(object o)
			{
				this._objeto = o;
			}

			public object Objeto
			{
				get { return this._objeto; }
			}
		}

		/// <summary>
		/// The list is stored by reference, so rows the caller later adds or removes show up after
		/// ActualizarLista.
		/// </summary>
		public RecogidaEntregaListViewAdapter(Context context, Activity activity, List<DataRow> items)
		{
			try
			{
				this.oConfig = this.oConfigNE.Get();

				_context = context;
				_activity = activity;
				_listRecogidaEntrega = items;
				li = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
			}
			catch (System.Exception) { }
		}

		/// <summary>
		/// Derives from Java.Lang.Object because it is stored in View.Tag, which only accepts Java
		/// objects.
		/// </summary>
		private class ViewHolder : Java.Lang.Object
		{
			private readonly RecogidaEntregaListViewAdapter outerInstance;

			internal ImageView imgEntrarRecogidaEntrega;
			internal TextView txtCodigoRecogidaEntrega;
			internal TextView txtCliente;
			internal TextView txtCentro;
			internal TextView txtUrgencia;
			internal TextView txtFechaPrevista;
			internal TextView txtDescripcion;
			internal TextView txtZonas;
			internal TextView txtTotalEquipos;
			internal TextView txtDireccionCentro;
			internal ImageView imgVerificaTaller;

			public ViewHolder(RecogidaEntregaListViewAdapter outerInstance)
			{
				this.outerInstance = outerInstance;
			}
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			try
			{
				// Kept so that ActualizarLista can refresh and scroll the same ListView later.
				this.oListView = (ListView)parent;
				ViewHolder holder = null;

				// The row is null for an empty list or an out-of-range position; the incoming
				// convertView is then returned unchanged.
				DataRow row = this.GetItemDataRow(position);
				if (row != null)
				{
					Centro oCentro = this.oCentroNE.GetByID(row.Field<int>("IdObjCentro").ToString());

					if (convertView == null)
					{
						convertView = li.Inflate(Resource.Layout.itemRecogidaEntrega, null);

						holder = new ViewHolder(this);
						holder.txtCodigoRecogidaEntrega = (TextView)convertView.FindViewById(Resource.Id.txtCodigoRecogidaEntrega);
						holder.txtFechaPrevista = (TextView)convertView.FindViewById(Resource.Id.txtFechaPrevista);
						holder.txtCliente = (TextView)convertView.FindViewById(Resource.Id.txtCliente);
						holder.txtCentro = (TextView)convertView.FindViewById(Resource.Id.txtCentro);
						holder.txtUrgencia = (TextView)convertView.FindViewById(Resource.Id.txtUrgencia);
						holder.imgEntrarRecogidaEntrega = (ImageView)convertView.FindViewById(Resource.Id.imgEntrarRecogidaEntrega);
						holder.txtDescripcion = (TextView)convertView.FindViewById(Resource.Id.txtDescripcion);
						holder.txtDireccionCentro = (TextView)convertView.FindViewById(Resource.Id.txtDireccionCentro);
						holder.txtTotalEquipos = (TextView)convertView.FindViewById(Resource.Id.txtTotalCantidadEquiposPendRecoEnt);
						holder.imgVerificaTaller = (ImageView)convertView.FindViewById(Resource.Id.imgVerificaTaller);

						// A focusable child inside a ListView item takes focus away from the row.
						// The icon is made non-focusable but still clickable so it gets its own
						// clicks.
						holder.imgEntrarRecogidaEntrega.Focusable = false;
						holder.imgEntrarRecogidaEntrega.FocusableInTouchMode = false;
						holder.imgEntrarRecogidaEntrega.Clickable = true;

						if (holder.imgEntrarRecogidaEntrega != null)
						{
							// The old entry is removed before adding, because Dictionary.Add
							// throws on a duplicate key.
							this.dicItemsImg.Remove(holder.imgEntrarRecogidaEntrega);
							this.dicItemsImg.Add(holder.imgEntrarRecogidaEntrega, row);

							holder.imgEntrarRecogidaEntrega.Touch += Global.TouchIconHighLight;

							// Attaches the handler only once per inflated view; recycled views
							// reuse it.
							if (!holder.imgEntrarRecogidaEntrega.HasOnClickListeners)
							{
								holder.imgEntrarRecogidaEntrega.Click += delegate
								{
									try
									{
										if (!this.click)
										{
											this.click = true;

											DataRow row2 = this.dicItemsImg[holder.imgEntrarRecogidaEntrega];
											if (row2 != null)
											{
												int idItem = row2.Field<int>("IdObjeto");
												// 1 selects a pickup, any other value a delivery.
												// The flag is read at click time, not at inflation
												// time.
												if (FichasRecogidaEntrega.tipoTrabajo == 1)
												{
													Recogida oRecogida = this.oRecogidaNE.GetByID(idItem.ToString());

													RecogidaClickEventArgs args = null;
													args = new RecogidaClickEventArgs(oRecogida);

													// The event is raised only when someone has
													// subscribed, with the icon as sender.
													if (this.RecogidaClickEvent != null)
													{
														this.RecogidaClickEvent(holder.imgEntrarRecogidaEntrega, args);
													}
												}
												else
												{
													Entrega oEntrega = this.oEntregaNE.GetByID(idItem.ToString());

													EntregaClickEventArgs args = null;
													args = new EntregaClickEventArgs(oEntrega);

													if (this.EntregaClickEvent != null)
													{
														this.EntregaClickEvent(holder.imgEntrarRecogidaEntrega, args);
													}
												}
											}

											this.click = false;
										}
									}
									catch (System.Exception ex)
									{
										Consola.MostrarMensaje(ex.Message, "Telrator", 0, true, false, false, false);
									}
									finally
									{
										this.click = false;
									}
								};
							}

							// This handler is attached only when the view is inflated outside
							// pickup mode. A view inflated while tipoTrabajo is 1 never gets it.
							if (FichasRecogidaEntrega.tipoTrabajo != 1)
							{
								holder.imgVerificaTaller.Click += delegate
								{
									try
									{
										// The message says the number of complete equipment items
										// in the linked workshop job differs from the delivery
										// record.
										Android.Widget.Toast.MakeText(this._activity, "La cantidad de equipos completos en el trabajo de taller viculado es diferente de los que estan en el registro de entrega", Android.Widget.ToastLength.Short).Show();
									}
									catch (System.Exception) { }
								};
							}
						}

						convertView.Tag = holder;
					}
					else
					{
						holder = (ViewHolder)convertView.Tag;
					}

					// Rebinds the icon on every call, so recycled views also point at their new
					// row.
					this.dicItemsImg.Remove(holder.imgEntrarRecogidaEntrega);
					this.dicItemsImg.Add(holder.imgEntrarRecogidaEntrega, row);

					ImageView imgEntrar = holder.imgEntrarRecogidaEntrega;
					if (imgEntrar != null)
					{
						imgEntrar.Tag = row.Field<int>("IdObjeto");
					}

					holder.txtCodigoRecogidaEntrega.Text = row.Field<string>("Codigo");

					// The date is blank for DBNull, null or DateTime.MinValue. Any other value is
					// formatted with ToDateTimeString.
					if (row["FechaPrevista"] != System.DBNull.Value && row["FechaPrevista"] != null)
					{
						if ((DateTime)row["FechaPrevista"] != DateTime.MinValue)
						{
							holder.txtFechaPrevista.Text = row.Field<DateTime>("FechaPrevista").ToDateTimeString();
						}
						else
						{
							holder.txtFechaPrevista.Text = "";
						}
					}
					else
					{
						holder.txtFechaPrevista.Text = "";
					}

					// When the flag equals 1, the stored date is replaced by GetMinMaxFechaPlan
					// for the row's Codigo. It passes 105 for pickups and 107 otherwise.
					if (this.oConfig.RequierePlanificacionTrabajoTecnico == 1)
					{
						int tipoTrabajo = 105;
						if (FichasRecogidaEntrega.tipoTrabajo != 1)
						{
							tipoTrabajo = 107;
						}

						holder.txtFechaPrevista.Text = this.oPlanificarTrabajosNE.GetMinMaxFechaPlan(row.Field<string>("Codigo"), tipoTrabajo);
					}

					// Client, centre, address and description are set only when the centre lookup
					// returns a value.
					if (oCentro != null)
					{
						holder.txtCliente.Text = oCentro.Cliente.IdObjeto + " - " + oCentro.Cliente.RazonSocial;
						string direccionCentro = CentroNE.GetDireccionCompleta(oCentro);

						if (FichasRecogidaEntrega.tipoTrabajo != 1)
						{
							// For deliveries with a non-empty workshop, the workshop goes on a new
							// line under the address. The workshop icon is then tinted by
							// idObjEstadoTaller.
							string taller = this.oEntregaNE.GetTaller(row.Field<int>("IdObjeto"));

							if (taller != null && taller != "")
							{
								direccionCentro += System.Environment.NewLine + taller;

								ImageView imgIconTaller = (ImageView)convertView.FindViewById(Resource.Id.imgIconTaller);
								if (imgIconTaller != null)
								{
									// Status values 1 to 4 map to grey, gold, blue and green. Any
									// other value hides the icon.
									switch ((int)row["idObjEstadoTaller"])
									{
										case 1:
											imgIconTaller.Visibility = ViewStates.Visible;
											imgIconTaller.SetColorFilter(Color.DarkGray, PorterDuff.Mode.Multiply);
											break;
										case 2:
											imgIconTaller.Visibility = ViewStates.Visible;
											imgIconTaller.SetColorFilter(Color.Gold, PorterDuff.Mode.Multiply);
											break;
										case 3:
											imgIconTaller.Visibility = ViewStates.Visible;
											imgIconTaller.SetColorFilter(Color.RoyalBlue, PorterDuff.Mode.Multiply);
											break;
										case 4:
											imgIconTaller.Visibility = ViewStates.Visible;
											imgIconTaller.SetColorFilter(Color.DarkGreen, PorterDuff.Mode.Multiply);
											break;
										default:
											imgIconTaller.Visibility = ViewStates.Gone;
											break;
									}
								}
							}
							else
							{
								// Hidden explicitly because a recycled view may still show the
								// icon from an earlier row.
								ImageView imgIconTaller = (ImageView)convertView.FindViewById(Resource.Id.imgIconTaller);
								if (imgIconTaller != null)
								{
									imgIconTaller.Visibility = ViewStates.Gone;
								}
							}
						}
						else
						{
							ImageView imgIconTaller = (ImageView)convertView.FindViewById(Resource.Id.imgIconTaller);
							if (imgIconTaller != null)
							{
								imgIconTaller.Visibility = ViewStates.Gone;
							}
						}

						holder.txtCentro.Text = oCentro.Codigo + " - " + oCentro.Descripcion;

						holder.txtDireccionCentro.Text = direccionCentro;
						holder.txtDescripcion.Text = row.Field<string>("Descripcion");
					}

					// The status column is IdObjEstadoRecogida for pickups and IdObjEstadoEntrega
					// otherwise. Values 1 to 4 give orange, yellow, blue and green; any other
					// value falls back to orange.
					LinearLayout llayColorEstado = (LinearLayout)convertView.FindViewById(Resource.Id.llayColorEstado);
					if (llayColorEstado != null)
					{
						int idEstado = 0;
						if (FichasRecogidaEntrega.tipoTrabajo == 1)
						{
							idEstado = row.Field<int>("IdObjEstadoRecogida");
						}
						else
						{
							idEstado = row.Field<int>("IdObjEstadoEntrega");
						}

						switch (idEstado)
						{
							case 1:
								llayColorEstado.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.OrangeButton));
								break;
							case 2:
								llayColorEstado.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.YellowButton));
								break;
							case 3:
								llayColorEstado.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.BlueButton));
								break;
							case 4:
								llayColorEstado.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.GreenButton));
								break;
							default:
								llayColorEstado.SetBackgroundDrawable(_activity.Resources.GetDrawable(Resource.Drawable.OrangeButton));
								break;
						}
					}

					// Both counts start at 0, so a failed lookup still shows a total. If only the
					// second query throws, the first count is shown alone.
					int cantEq = 0;
					int cantEqPropios = 0;

					try
					{
						if (FichasRecogidaEntrega.tipoTrabajo == 1)
						{
							cantEq = this.oRecogidaNE.GetCantidadEquipamientos(row.Field<int>("IdObjeto"));
							cantEqPropios = this.oRecogidaNE.GetCantidadEquipamientosPropios(row.Field<int>("IdObjeto"));
						}
						else
						{
							cantEq = this.oEntregaNE.GetCantidadEquipamientos(row.Field<int>("IdObjeto"));
							cantEqPropios = this.oEntregaNE.GetCantidadEquipamientosPropios(row.Field<int>("IdObjeto"));

							try
							{
								// This compares only cantEq, not the own-equipment count. For
								// example, cantEq 3 and EquiposCompletosTaller 2 show the icon. If
								// the column is missing or null, Field<int> throws and the icon
								// keeps its previous visibility.
								int cantEquiposCompletosTaller = row.Field<int>("EquiposCompletosTaller");
								// The warning icon is shown only when the counts differ.
								if (cantEq != cantEquiposCompletosTaller)
								{
									holder.imgVerificaTaller.Visibility = ViewStates.Visible;
								}
								else
								{
									holder.imgVerificaTaller.Visibility = ViewStates.Gone;
								}
							}
							catch (System.Exception) { }
						}
                    }
                    catch (System.Exception ex)
                    {
						// The error is logged locally and also sent to Crashlytics, and binding
						// continues.
						Log.RegisterException(ex);
						CrossFirebaseCrashlytics.Current.RecordException(ex);
					}

					// Example: 3 equipment items plus 2 own items shows "5".
					holder.txtTotalEquipos.Text = (cantEq + cantEqPropios).ToString();
				}

				return convertView;
			}
			catch (System.Exception)
			{
				if (convertView != null)
				{
					return convertView;
				}
				else
				{
					convertView = li.Inflate(Resource.Layout.itemRecogidaEntrega, null);
					return convertView;
				}
			}
		}

		/// <summary>
		/// Returns the row's index in the list, which matches position when it is in range. DataRow
		/// is compared by reference, so a row present twice gives its first index. A null row gives
		/// the index of the first null entry, or -1 if there is none.
		/// </summary>
		public override long GetItemId(int position)
		{
			try
			{
				DataRow dr = null;
				dr = this.GetItemDataRow(position);

				return this._listRecogidaEntrega.IndexOf(dr);
			}
			catch (System.Exception)
			{
				// Any exception yields id 0.
				return 0;
			}
		}

		#region implemented abstract members of BaseAdapter

		public override int Count
		{
			get
			{
				return _listRecogidaEntrega.Count;
			}
		}

		public override Java.Lang.Object GetItem(int position)
		{
			int tam = this._listRecogidaEntrega.Count;

			return null;
		}

		#endregion

		/// <summary>
		/// Returns null for an empty list. An index out of range, including a negative one, throws,
		/// is caught here and also returns null.
		/// </summary>
		public DataRow GetItemDataRow(int position)
		{
			try
			{
				if (this._listRecogidaEntrega.Count > 0)
				{
					return this._listRecogidaEntrega[position];
				}
				else
				{
					return null;
				}
			}
			catch (System.Exception)
			{
				return null;
			}
		}

		public void ActualizarLista()
		{
			try
			{
				// Notifies observers first so the ListView asks GetView for fresh views before it
				// is redrawn.
				this.NotifyDataSetChanged();

				if (this.oListView == null)
				{
					Consola.WriteLine("La lista es nula");
				}
				else
				{
					try
					{
						this.oListView.RefreshDrawableState();
					}
					catch (System.Exception) { }
				}

				this.oListView.Invalidate();

				// A single row is selected directly. Any non-empty list is scrolled to its last
				// position, for example position 9 for 10 rows, and then back to the top.
				if (this._listRecogidaEntrega.Count > 0)
				{
					if (this._listRecogidaEntrega.Count == 1)
					{
						this.oListView.SetSelection(0);
					}

					this.oListView.SmoothScrollToPosition(this._listRecogidaEntrega.Count - 1);

					while (!this.AreAllItemsEnabled()) { }

					this.oListView.SmoothScrollToPosition(0);
				}
			}
			catch (System.Exception) { }
		}

		/// <summary>
		/// Empties only the status dictionary; the equipment count dictionary keeps its entries.
		/// </summary>
		public void LimpiarDiccionarios()
		{
			this.dicEstadoRecotidaEntrega.Clear();
		}
	}
}
