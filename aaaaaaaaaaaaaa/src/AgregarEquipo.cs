using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Widget;
using Datos;
using Entidades;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The form of a new equipment of a revision zone: the attributes of its type (the ConfTipoEq
    /// rows the caller's Filtro and Orden give) in the caller's columns (Columnas: the Alias and
    /// "editorValor", the value typed); tapping a row asks its value. Saving adds the equipment to
    /// the zone (IdZonaDetalle) and to the revision of its type (IdRevisionEquipo) and returns its
    /// id ("idequipo") to RevisionEquipos (request 1030). IdEquipo with Duplicar 1 starts from
    /// that equipment's values. AgregarEquipoInstalacion and MantenimientoEquipo save it their way.
    /// </summary>
    public class AgregarEquipo<T> : Activity
    {
        /// <summary>The value typed for each attribute, by its IdObjeto.</summary>
        protected Dictionary<int, string> oValores = new Dictionary<int, string>();
        protected GeneralListViewAdapter<T> oAdapter;
        protected int IdEquipo;
        protected EquipamientoNE oEquipamientoNE = new EquipamientoNE();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Consola.SetContext(this);
            SetContentView(Resource.Layout.formulario_equipo);
            Title = Intent.GetStringExtra("Titulo");
            IdEquipo = Intent.GetIntExtra("IdEquipo", 0);

            IList<string> oColumnas = Intent.GetStringArrayListExtra("Columnas") ?? new List<string> { "Alias", "editorValor" };
            oAdapter = new GeneralListViewAdapter<T>(this, this, oColumnas, GetFiltro(), Intent.GetStringExtra("Orden") ?? "Orden ASC", Title, null, false, new List<string> { "Atributo", "Valor" });
            oAdapter.Editable = false;

            // The form starts from the values of the equipment it duplicates or edits.
            DataRow drEquipo = GetEquipoOrigen();
            if (drEquipo != null)
            {
                foreach (ConfTipoEq oAtributo in oAdapter.GetItems().OfType<ConfTipoEq>())
                {
                    if (drEquipo.Table.Columns.Contains(oAtributo.NombreAtributo) && drEquipo[oAtributo.NombreAtributo] != DBNull.Value)
                    {
                        oValores[oAtributo.IdObjeto] = drEquipo[oAtributo.NombreAtributo] is DateTime ? ((DateTime)drEquipo[oAtributo.NombreAtributo]).ToShortDateString2() : drEquipo[oAtributo.NombreAtributo].ToString();
                    }
                }
            }

            oAdapter.SetFieldValueEvent += (sender, e) =>
            {
                SetFieldValueEventArgs args = (SetFieldValueEventArgs)e;
                if (args.Field == "editorValor" && oValores.ContainsKey((int)args.Parameter))
                {
                    args.CurrentValue = oValores[(int)args.Parameter];
                }
            };
            oAdapter.CreateFixedHeader(oColumnas.Count, Window.DecorView, Resource.Id.llCabeceraListado);

            ListView lstAtributos = FindViewById<ListView>(Resource.Id.lstListado);
            lstAtributos.Adapter = oAdapter;
            lstAtributos.ItemClick += (sender, e) => EditarValor(oAdapter[e.Position] as ConfTipoEq);

            FindViewById<Button>(Resource.Id.btnGuardarEquipo).Click += (sender, e) =>
            {
                try
                {
                    int idEquipoGuardado = Guardar();
                    Android.Content.Intent oResultado = new Android.Content.Intent();
                    oResultado.PutExtra("idequipo", idEquipoGuardado);
                    SetResult(Result.Ok, oResultado);
                    Finish();
                }
                catch (Exception ex)
                {
                    Consola.MostrarMensaje(ex.Message, "Telrator", 0, true);
                }
            };
            FindViewById<Button>(Resource.Id.btnCancelarEquipo).Click += (sender, e) =>
            {
                SetResult(Result.Canceled);
                Finish();
            };
        }

        /// <summary>The attributes of the form (the caller's Filtro).</summary>
        protected virtual string GetFiltro()
        {
            return Intent.GetStringExtra("Filtro") ?? "";
        }

        /// <summary>The equipment the form starts from: the one duplicated (Duplicar 1), else none.</summary>
        protected virtual DataRow GetEquipoOrigen()
        {
            return IdEquipo != 0 && Intent.GetIntExtra("Duplicar", 0) == 1 ? oEquipamientoNE.GetByID(IdEquipo.ToString(), false)?.GetDataRow() : null;
        }

        /// <summary>Asks the value of an attribute; accepting shows it in its row.</summary>
        private void EditarValor(ConfTipoEq pAtributo)
        {
            if (pAtributo == null)
            {
                return;
            }
            Dialog dialogValor = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
            dialogValor.SetTitle(pAtributo.Alias != "" ? pAtributo.Alias : pAtributo.NombreAtributo);
            dialogValor.SetContentView(Resource.Layout.TelratorDialogEditText);
            ((TextView)dialogValor.FindViewById(Resource.Id.pdiacedittext_txtcabecera)).Text = pAtributo.Alias;
            EditText edValor = (EditText)dialogValor.FindViewById(Resource.Id.pdicedit_edtxtvalor);
            edValor.Text = oValores.ContainsKey(pAtributo.IdObjeto) ? oValores[pAtributo.IdObjeto] : "";
            ((Button)dialogValor.FindViewById(Resource.Id.pdiacedit_btnok)).Click += (sender, e) =>
            {
                oValores[pAtributo.IdObjeto] = edValor.Text.Trim();
                oAdapter.NotifyDataSetChanged();
                dialogValor.Dismiss();
            };
            ((Button)dialogValor.FindViewById(Resource.Id.pdiacedit_btncancelar)).Click += (sender, e) => dialogValor.Dismiss();
            dialogValor.Show();
        }

        /// <summary>
        /// Adds the equipment to the revision file: a new Equipamiento row of the zone (a copy of the
        /// duplicated one, with its own id), the same row in the general equipment, and the
        /// EquipamientoRevisar row that puts it in the revision of its type. Returns its id.
        /// </summary>
        protected virtual int Guardar()
        {
            ZonaDetalleRevision oZonaDetalle = new ZonaDetalleRevisionNE().GetByID(Intent.GetStringExtra("IdZonaDetalle"));
            RevisionPlanificadaTecnico oRevisionPlanificada = new RevisionPlanificadaTecnicoNE().GetByID(Intent.GetIntExtra("IdRevision", 0).ToString());

            Equipamiento oEquipo = new Equipamiento(true, oZonaDetalle.IdObjZona);
            DataRow drEquipo = oEquipo.GetDataRow();
            CopiarEquipo(GetEquipoOrigen(), drEquipo);
            drEquipo["IdObjCentro"] = oZonaDetalle.IdObjCentro;
            drEquipo["IdObjZona_Centro"] = oZonaDetalle.IdObjZona;
            drEquipo["IdObjTipoEquipamiento"] = Intent.GetIntExtra("IdTipoEquipo", 0);
            drEquipo["CodigoRevision"] = oRevisionPlanificada.Codigo;
            EscribirAtributos(drEquipo);
            // Unless the form has it, the order number follows the last one of the zone.
            if (!oAdapter.GetItems().OfType<ConfTipoEq>().Any(a => string.Equals(a.NombreAtributo, "Nroorden", StringComparison.OrdinalIgnoreCase)))
            {
                drEquipo["Nroorden"] = drEquipo.Table.AsEnumerable().Where(r => r.RowState != DataRowState.Deleted && Equals(r["IdObjZona_Centro"], drEquipo["IdObjZona_Centro"]) && r["Nroorden"] != DBNull.Value)
                    .Select(r => Convert.ToInt32(r["Nroorden"])).DefaultIfEmpty(0).Max() + 1;
            }
            oEquipo.CommitRow(true);

            DataTable dtEquipamientoGeneral = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];
            DataRow drEquipoGeneral = dtEquipamientoGeneral.NewRow();
            CopiarEquipo(drEquipo, drEquipoGeneral, true);
            dtEquipamientoGeneral.Rows.Add(drEquipoGeneral);

            DataTable dtEquipamientoRevisar = GestorArchivos.ArchivoDatRevision.Ds.Tables["EquipamientoRevisar"];
            DataRow drRevisar = dtEquipamientoRevisar.NewRow();
            int idRevisar = oEquipo.NewIdRevisar();
            drRevisar["IdObjeto"] = idRevisar;
            drRevisar["IdCliente"] = idRevisar;
            drRevisar["IdServer"] = idRevisar;
            drRevisar["IdObjEquipamiento"] = oEquipo.IdObjeto;
            drRevisar["IdObjRevision"] = Intent.GetIntExtra("IdRevisionEquipo", 0);
            drRevisar["Anomalias"] = 0;
            drRevisar["Revisado"] = 0;
            Global.GenerarIDSincroAlta(drRevisar);
            dtEquipamientoRevisar.Rows.Add(drRevisar);

            // One result to rate for each attribute of the revision; the new equipment goes to the
            // server with them (SyncroServiceCliente.ControlarDatosEnviadosDependencias).
            DataTable dtResultados = new ResultadoRevisionNE().GetDataTable();
            foreach (DataRow drAtributo in new AtributoRevisionNE().GetAllByRevisionDataRow((int)drRevisar["IdObjRevision"], (int)drEquipo["IdObjTipoEquipamiento"], "Orden Asc"))
            {
                DataRow drResultado = dtResultados.NewRow();
                int idResultado = dtResultados.NewId();
                drResultado["IdObjeto"] = idResultado;
                drResultado["IdCliente"] = idResultado;
                drResultado["IdServer"] = idResultado;
                drResultado["IdObjRevision"] = drRevisar["IdObjRevision"];
                drResultado["IdObjAtributoRevision"] = drAtributo["IdObjeto"];
                drResultado["IdObjEquipamiento"] = oEquipo.IdObjeto;
                drResultado["aprobado"] = 0;
                drResultado["tipoaveria"] = "NULL";
                drResultado["idobjtecnico"] = DataProvider.IdObjTecnico;
                drResultado["resuelto"] = 0;
                drResultado["IdSincroEquipo"] = drEquipo["id_sincro"];
                Global.GenerarIDSincroAlta(drResultado);
                dtResultados.Rows.Add(drResultado);
            }

            Global.GuardarCambiosLocales();
            Global.GuardarCambiosLocalesGeneralDirecto(false);
            return oEquipo.IdObjeto;
        }

        /// <summary>
        /// The values of pOrigen (when given) into pDestino, the columns both have; the ids and the
        /// sync id of pDestino are kept unless pConIds. Numbers the list needs start at 0.
        /// </summary>
        protected static void CopiarEquipo(DataRow pOrigen, DataRow pDestino, bool pConIds = false)
        {
            string[] oIds = { "IdObjeto", "IdCliente", "IdServer", "id_sincro" };
            foreach (string strColumna in new[] { "Nroorden", "IdObjGrupoEquipamiento", "IdObjTipoEquipamiento_Padre", "IdSeguimientoInterno" })
            {
                if (pDestino.Table.Columns.Contains(strColumna) && pDestino[strColumna] == DBNull.Value)
                {
                    pDestino[strColumna] = 0;
                }
            }
            if (pDestino.Table.Columns.Contains("activo"))
            {
                pDestino["activo"] = 1;
            }
            if (pOrigen == null)
            {
                return;
            }
            foreach (DataColumn oColumna in pOrigen.Table.Columns)
            {
                if (pDestino.Table.Columns.Contains(oColumna.ColumnName) && (pConIds || !oIds.Contains(oColumna.ColumnName)))
                {
                    pDestino[oColumna.ColumnName] = pOrigen[oColumna];
                }
            }
        }

        /// <summary>
        /// Writes the values typed into the equipment's row, each converted to its attribute's data
        /// type (1 int, 2 decimal, 3 text, 4 byte, 5 date); a missing column is added as
        /// GuardarAtributoNoRevisable does. A value that doesn't convert is refused with its name.
        /// </summary>
        protected void EscribirAtributos(DataRow pEquipo)
        {
            foreach (ConfTipoEq oAtributo in oAdapter.GetItems().OfType<ConfTipoEq>())
            {
                if (!oValores.ContainsKey(oAtributo.IdObjeto))
                {
                    continue;
                }
                Type tipo = oAtributo.IdObjTipoDato == 1 ? typeof(int) : oAtributo.IdObjTipoDato == 2 ? typeof(double) : oAtributo.IdObjTipoDato == 4 ? typeof(byte) : oAtributo.IdObjTipoDato == 5 ? typeof(DateTime) : typeof(string);
                if (!pEquipo.Table.Columns.Contains(oAtributo.NombreAtributo))
                {
                    pEquipo.Table.Columns.Add(oAtributo.NombreAtributo, tipo);
                }
                string strValor = oValores[oAtributo.IdObjeto];
                try
                {
                    pEquipo[oAtributo.NombreAtributo] = strValor == "" ? (object)DBNull.Value : Convert.ChangeType(strValor, pEquipo.Table.Columns[oAtributo.NombreAtributo].DataType);
                }
                catch (FormatException)
                {
                    throw new Exception("El valor de " + oAtributo.Alias + " no es válido");
                }
            }
        }
    }
}
