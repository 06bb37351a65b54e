/*
 * Keeps equipment review data in in-memory DataSets loaded by GestorArchivos: the revision copy
 * (ArchivoDatRevision.Ds) and the general copy (ArchivoDat.Ds). RevisarEquipoPorId edits an
 * equipment's ResultadoRevision row, fills a default value, clears leftover NULL marks and then
 * sets Revisado to 2 in EquipamientoRevisar through MarcarEquipoRevisado. The search methods build
 * DataTable.Select filters from attribute names and typed text, retrying plainer comparisons when
 * a filter throws. The list and count methods join revision rows with equipment rows and drop
 * retired equipment. Data.DataService.oDicEquipos is filled by GetByID, and GetValor and
 * GetByIDDataRow see a row only after that.
 */
using Datos;
using Entidades;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Negocio
{
    /// <summary>
    /// The rows every method reads or writes live in static stores (GestorArchivos,
    /// Data.DataService), not in the instance, so two EquipamientoNE objects work on the same rows;
    /// the instance fields only hold helper objects for related entities. Most methods catch an
    /// exception and rethrow it, while BuscarEquipo, the two global searches, GetEquipoRevisado and
    /// EstablecerFechaInicioRealRevision turn a failure into null, a partial result or a console
    /// line instead.
    /// </summary>
    public class EquipamientoNE : BaseNegocio.BaseNE<Entidades.Equipamiento>
    {
        /// <summary>
        /// Shows the value of the equipment's attribute (pNombreAtributo) under its label pTitulo.
        /// The local store keeps no earlier values of an equipment's attributes, so the one it has is shown.
        /// </summary>
        public static void ShowDialogHistoricoAtributoEquipamiento(string pTitulo, string pValor, string pNombreAtributo, int pIdInstituto, string pDesde, string pHasta, Android.App.Activity pActividad, DataSet pBaseDatos, int pTipo, Equipamiento pEquipo, ConfTipoEq pAtributo)
        {
            // Show() both creates the dialog from the builder and displays it over pActividad, so
            // the call has to be made on that activity's UI thread. Only a title and a message are
            // set, so the dialog has no buttons of its own.
            new Android.App.AlertDialog.Builder(pActividad).SetTitle(pTitulo).SetMessage(pValor).Show();
        }

        #region Enums

        /// <summary>
        /// Sort direction for the list methods. They compare the caller's int with
        /// (int)eOrden.Ascendente, which is 0, so any other value sorts descending: 1 (Descendente)
        /// does, and so would 7.
        /// </summary>
        private enum eOrden
        {
            Ascendente,
            Descendente
        }

        #endregion

        #region Propiedades

            /// <summary>
            /// Helper objects for the related entities are built with each EquipamientoNE, so
            /// creating one instance creates all ten. oRevisionResultadosNE and
            /// oResultadoRevisionNE are two separate ResultadoRevisionNE objects: the count and
            /// GetAll(Revision, ...) methods use the first, while RevisarEquipoPorId,
            /// GetEquipamientosSistemaRevision and GuardarVerificacionPresencial use the second.
            /// </summary>
            private ResultadoRevisionNE oRevisionResultadosNE = new ResultadoRevisionNE();
            private TipoEquipamientoNE oTipoEquipamientoNE = new TipoEquipamientoNE();
            private CentroNE oCentroNE = new CentroNE();
            private ResultadoRevisionNE oResultadoRevisionNE = new ResultadoRevisionNE();
            private ValorPredefinidoAtribNE oValorPredefinidoAtribNE = new ValorPredefinidoAtribNE();
            private AtributoRevisionNE oAtributoRevisionNE = new AtributoRevisionNE();
            private AccionValorPredefinidoAtribNE oAccionValorPredefinidoAtribNE = new AccionValorPredefinidoAtribNE(null);
            /// <summary>
            /// Supplies the table of retired equipment. The list, count and identifier methods call
            /// Rows.Contains on it with an equipment IdObjeto, which searches by that table's
            /// primary key, so the key has to hold the equipment id for the exclusion to work.
            /// </summary>
            private EquipamientoRetiradoNE oEquipamientoRetiradoNE = new EquipamientoRetiradoNE();
            /// <summary>
            /// Finds the revision ids of a centre and system type for the system-revision methods,
            /// and supplies the Revision table whose Codigo column GetEquipamientosSistemaRevision
            /// matches against pCodigoRevision.
            /// </summary>
            private Negocio.RevisionNE oRevisionNE = new Negocio.RevisionNE();
            private EquipamientoGeneralNE oEquipamientoGeneralNE = new EquipamientoGeneralNE();

        #endregion

        #region Constructores

        /// <summary>
        /// C# runs the field initializers above before this body, so every helper object already
        /// exists by the time Iniciar is called.
        /// </summary>
        public EquipamientoNE() { Iniciar(); }

        #endregion

        #region Metodos

        /// <summary>
            /// Metodo que prepara todo para marcar un equipo como revisado, establecer su estado, validar atributos, crear la revision correspondiente
            /// </summary>
            /// <param name="pIdEquipo">Identificador del equipo</param>
            /// <param name="pIdRevision">Identificador de la revision</param>
            public bool RevisarEquipoPorId(int pIdEquipo, int pIdRevision, ref int pIntCantRevisados, List<ConfTipoEq> pListaConfTipoEq, List<DataRow> oListAtributosRevision, bool pValidarRevisado = true, Dictionary<int, Entidades.ValorPredefinidoAtrib> pDicValoresPredefinidosPorDefecto = null, bool pParcial = false)
            {
               
                // Declared before the try so that the finally block can end the bulk load on the
                // same table object that was put into load mode.
                DataTable dtResultadoRevision = null;
                DataTable dtatributorevision = null;

                // Result of the call. It turns false only when no ResultadoRevision row exists for
                // the attribute, equipment and revision; the equipment is then not marked reviewed
                // and the caller's counter is left alone. An empty attribute list leaves it true,
                // so the equipment is still marked reviewed.
                bool bolRespuesta = true;
                // Kept outside the try so the catch block can cancel a pending BeginEdit on the
                // last result row that was touched.
                DataRow drDataRowResultadoRevisionEquipo = null;

                try
                {
                    // nuevo algoritmo con Dicionario
                    #region Nuevo algoritmo

                    int intResultado = 5;
                    // intResultado and intValor are column positions, not names: the SetField
                    // calls below that take them write the ResultadoRevision columns at ordinals 5
                    // and 7. The value text goes to position 7 and the conformity flag to position
                    // 5, so reordering that table's columns changes which fields receive them.
                    int intValor = 7;

                    // Both tables come from the revision copy of the data; dtatributorevision is
                    // that copy's Equipamiento table, not the general equipment list.
                    dtResultadoRevision = GestorArchivos.ArchivoDatRevision.Ds.Tables["ResultadoRevision"];
                    dtatributorevision = GestorArchivos.ArchivoDatRevision.Ds.Tables["Equipamiento"];
                    // BeginLoadData suspends notifications, index maintenance and constraint
                    // checks on ResultadoRevision while its rows change. The finally block calls
                    // EndLoadData on each exit, which turns them back on and checks the
                    // constraints again, so a broken constraint can surface there.
                    dtResultadoRevision.BeginLoadData();

                    // Stays 0 when pValidarRevisado is false, and 0 passes the state gate below,
                    // so skipping validation always lets the edits run.
                    int intEquipoRevisado = 0;


                    // GetValor reads the equipment row through Data.DataService.oDicEquipos, so it
                    // gives null unless that row was cached earlier, for example by GetByID; a
                    // null result does not stop the method.
                    string strIdTipoEquipamiento = GetValor(pIdEquipo.ToString(), "IdObjTipoEquipamiento");
                    if(pValidarRevisado)
                    {
                        // EquipoRevisado gives the Revisado byte of the EquipamientoRevisar row: 0
                        // when there is no row, 1 after MarcarEquipoRevisadoParcial and 2 after
                        // MarcarEquipoRevisado with true.
                        intEquipoRevisado = EquipoRevisado(pIdRevision, pIdEquipo);
                    }

                    // Only states 0 and 1 go on. An equipment already at 2 skips every edit and
                    // the method returns true with pIntCantRevisados unchanged, so with validation
                    // on a second call for the same equipment and revision changes nothing.
                    if (intEquipoRevisado == 0 || intEquipoRevisado == 1)
                    {
                        // strFiltro holds the cache key of the attribute being processed; the
                        // auxiliary table is read only when the caller passes no dictionary of
                        // default values.
                        string strFiltro = "";
                        DataTable dtValoresPredefinidosPorDefectoAux = null;

                        //Recorro los atributos de la revision
                        if (oListAtributosRevision.Count > 0)
                        {
                            int idx = 0;
                            // Siempre me quedo con el último atributo de la revisión
                                // recorro la lista de atributo
                            List<DataRow> oListAtributosRevisionAux = new List<DataRow>();
                            // Only the last element of oListAtributosRevision is copied into the
                            // auxiliary list, so the loop body runs once, for that attribute
                            // alone. The attributes before it in the list get no result-row edit
                            // from this method.
                            oListAtributosRevisionAux.Add(oListAtributosRevision[oListAtributosRevision.Count - 1]);
                            foreach (DataRow drAtributoRevision in oListAtributosRevisionAux)
                            {

                                //Solo valido estos dos atributos, que estan en las primeras dos posicioones de la
                                //lista de la revisión
                                if( idx >= 2 )
                                {
                                    //Salgo del foreach porque lais variables necesarias ya fueron calculadas
                                    //en la primera vuelta por lo que basta con las primeras dos posiciones de la lista
                                    //De esta manera no perdemos tiempo en recalcular las mismas variables en cada iteración
                                    break;
                                }

                                // obtengo el atributo de la revisiòn y le aplico un choice 
                                int intIdObjAtributoRevision = drAtributoRevision.Field<int>("IdObjeto");
                                int intObligatorio = drAtributoRevision.Field<int>("TipoValores");
                                string strCodigoAtributoRevision = drAtributoRevision.Field<string>("Codigo");


                                // The cache key joins the attribute, equipment and revision ids as
                                // text with no separator between them. For example, 12, 345 and 6
                                // give "123456", as do 1, 2345 and 6. The re-inserts below build
                                // their keys the same way, so the lookup and the re-insert line up.
                                // A cached row of other ids under the same key is passed over, and
                                // the result is looked up in the table as when nothing is cached.
                                strFiltro = intIdObjAtributoRevision.ToString() + pIdEquipo.ToString() + pIdRevision.ToString();
                                // The row-state test comes first on purpose: Field reads on a
                                // Deleted row throw, and the && stops before them. A Deleted or
                                // Detached cached row is taken into the cache-hit path without
                                // comparing ids, while a live row must carry exactly the three ids
                                // asked for.
                                if (Data.DataService.oDicValoresRevisionEquipo.TryGetValue(strFiltro, out DataRow drCache)
                                    && (drCache.RowState == DataRowState.Deleted || drCache.RowState == DataRowState.Detached
                                        || (drCache.Field<int>("IdObjAtributoRevision") == intIdObjAtributoRevision && drCache.Field<int>("IdObjEquipamiento") == pIdEquipo && drCache.Field<int>("IdObjRevision") == pIdRevision)))
                                {
                                    // The indexer returns the same row TryGetValue just produced;
                                    // it becomes the working row for the rest of this pass, and
                                    // the catch block cancels its edit if a later step fails.
                                    drDataRowResultadoRevisionEquipo = Data.DataService.oDicValoresRevisionEquipo[strFiltro];
                                    #region Item encontrado

                                    // A live cached row is not edited as it stands: its IdObjeto
                                    // is used to find the row by primary key in the
                                    // ResultadoRevision table, so the edits land on the row that
                                    // table holds under that key. Rows.Find needs the table to
                                    // have a primary key.
                                    if (drDataRowResultadoRevisionEquipo.RowState != DataRowState.Deleted
                                        && drDataRowResultadoRevisionEquipo.RowState != DataRowState.Detached)
                                    {

                                        int intIdObjeto = drDataRowResultadoRevisionEquipo.Field<int>("IdObjeto");
                                        drDataRowResultadoRevisionEquipo = GestorArchivos.ArchivoDatRevision.Ds.Tables["ResultadoRevision"].Rows.Find(intIdObjeto);
                                        // Global.GenerarIDSincroModificacion is called on the row
                                        // before BeginEdit and before any field changes, in the
                                        // same order in each of the three branches that edit a
                                        // result row.
                                        Global.GenerarIDSincroModificacion(drDataRowResultadoRevisionEquipo);

                                        // From BeginEdit on, the changes are held as proposed
                                        // values: EndEdit, after the default value is filled,
                                        // commits them, and the catch block's CancelEdit throws
                                        // them away if any step in between fails.
                                        drDataRowResultadoRevisionEquipo.BeginEdit();
                                        // tipoaveria records how the equipment was reviewed: the
                                        // text REVISAR for a full review, PARCIAL when pParcial is
                                        // true. The clean-up steps below look for other rows of
                                        // the same equipment and revision still marked with the
                                        // text NULL.
                                        if (!pParcial)
                                        {
                                            drDataRowResultadoRevisionEquipo.SetField<string>("tipoaveria", "REVISAR");
                                        }
                                        else
                                        {
                                            drDataRowResultadoRevisionEquipo.SetField<string>("tipoaveria", "PARCIAL");
                                        }
                                        // The technician written here is whatever
                                        // DataProvider.IdObjTecnico holds when the call runs, not
                                        // a parameter of the method.
                                        drDataRowResultadoRevisionEquipo.SetField<int>("IdObjTecnico", DataProvider.IdObjTecnico);

                                        // FechaRevision gets the current time after the ToDMY
                                        // conversion, overwriting any earlier review date on the
                                        // row.
                                        drDataRowResultadoRevisionEquipo.SetField<DateTime>("FechaRevision", System.DateTime.Now.ToDMY());

                                        // Sets the revision's real start date when no revision
                                        // with its code has one yet. That method logs and swallows
                                        // its own errors, so it cannot abort the marking of the
                                        // equipment.
                                        EstablecerFechaInicioRealRevision(pIdRevision);

                                    }
                                    else if (drDataRowResultadoRevisionEquipo.RowState == DataRowState.Detached)
                                    {
                                        // A Detached cached row no longer belongs to the table, so
                                        // its cache entry is dropped and the row is looked up
                                        // again by its three ids, just as on a cache miss.
                                        Data.DataService.oDicValoresRevisionEquipo.Remove(strFiltro);

                                        DataRow[] drResultadoRevisionEquipo = null;

                                        // Select skips deleted rows, and the ids are ints, so the
                                        // filter needs no quoting. For attribute 12, equipment 345
                                        // and revision 6 it reads IdObjAtributoRevision=12 AND
                                        // IdObjEquipamiento=345 AND IdObjRevision=6.
                                        drResultadoRevisionEquipo = dtResultadoRevision.Select("IdObjAtributoRevision=" + intIdObjAtributoRevision.ToString() + " AND IdObjEquipamiento="
                                            + pIdEquipo.ToString() + " AND IdObjRevision=" + pIdRevision.ToString());

                                        if (drResultadoRevisionEquipo.Length > 0)
                                        {
                                            // When several rows match, only the first one Select
                                            // returns is used; the others are neither edited nor
                                            // cached.
                                            drDataRowResultadoRevisionEquipo = drResultadoRevisionEquipo[0];
                                            Global.GenerarIDSincroModificacion(drDataRowResultadoRevisionEquipo);

                                            drDataRowResultadoRevisionEquipo.BeginEdit();
                                            if (!pParcial)
                                            {
                                                drDataRowResultadoRevisionEquipo.SetField<string>("tipoaveria", "REVISAR");
                                            }
                                            else
                                            {
                                                drDataRowResultadoRevisionEquipo.SetField<string>("tipoaveria", "PARCIAL");
                                            }
                                            drDataRowResultadoRevisionEquipo.SetField<int>("IdObjTecnico", DataProvider.IdObjTecnico);
                                            drDataRowResultadoRevisionEquipo.SetField<DateTime>("FechaRevision", System.DateTime.Now.ToDMY());

                                            EstablecerFechaInicioRealRevision(pIdRevision);



                                            // desmarco todos los demás que estén marcados.
                                            var evaluar = from re in dtResultadoRevision.AsEnumerable()
                                                          where re.RowState != DataRowState.Deleted
                                                             && re.RowState != DataRowState.Detached
                                                          where re["tipoaveria"] != DBNull.Value
                                                          where re.Field<int>("IdObjEquipamiento").Equals(pIdEquipo)
                                                          where re.Field<int>("IdObjRevision").Equals(pIdRevision)
                                                            && re.Field<string>("tipoaveria").Equals("NULL")
                                                          select re;

                                            // ToList takes the matching rows before any of them is
                                            // changed, so writing tipoaveria cannot disturb the
                                            // query while it runs. Only rows of this equipment and
                                            // revision whose tipoaveria holds the literal text
                                            // NULL are set to an empty string; REVISAR, PARCIAL
                                            // and empty values stay as they are.
                                            List<DataRow> drResultadosensubicar = evaluar.ToList();
                                            foreach (DataRow re in drResultadosensubicar)
                                            {
                                                re.SetField<string>("tipoaveria", "");
                                            }


                                            // The cache key is rebuilt from the row's own id
                                            // columns in the same order as strFiltro, so for ids
                                            // 12, 345 and 6 it is again 123456 and a later lookup
                                            // for those ids finds this row.
                                            string iIdObjAtributoRevision = drDataRowResultadoRevisionEquipo["IdObjAtributoRevision"].ToString();
                                            string iIdObjEquipamiento = drDataRowResultadoRevisionEquipo["IdObjEquipamiento"].ToString();
                                            string iIdObjRevision = drDataRowResultadoRevisionEquipo["IdObjRevision"].ToString();
                                            string strFiltroa = iIdObjAtributoRevision + iIdObjEquipamiento + iIdObjRevision;

                                            // Remove before Add replaces whatever entry the key
                                            // had: Dictionary.Add throws when the key already
                                            // exists, and Remove simply returns false when it does
                                            // not.
                                            Data.DataService.oDicValoresRevisionEquipo.Remove(strFiltroa);
                                            Data.DataService.oDicValoresRevisionEquipo.Add(strFiltroa, drDataRowResultadoRevisionEquipo);
                                        }
                                        else
                                        {
                                            // No result row exists for this attribute, so
                                            // bolRespuesta becomes false and the equipment will
                                            // not be marked reviewed at the end.
                                            bolRespuesta = false;
                                        }
                                    }

                                    #endregion

                                }
                                else
                                {
                                    // Cache miss: the row is looked up in the table by its three
                                    // ids, and the same edits, NULL-mark clean-up and cache insert
                                    // as in the Detached case follow.
                                    DataRow[] drResultadoRevisionEquipo = null;

                                    drResultadoRevisionEquipo = dtResultadoRevision.Select("IdObjAtributoRevision=" + intIdObjAtributoRevision.ToString() + " AND IdObjEquipamiento=" 
                                        + pIdEquipo.ToString() + " AND IdObjRevision=" + pIdRevision.ToString());

                                    if (drResultadoRevisionEquipo.Length > 0)
                                    {
                                        drDataRowResultadoRevisionEquipo = drResultadoRevisionEquipo[0];
                                        Global.GenerarIDSincroModificacion(drDataRowResultadoRevisionEquipo);

                                        drDataRowResultadoRevisionEquipo.BeginEdit();
                                        if (!pParcial)
                                        {
                                            drDataRowResultadoRevisionEquipo.SetField<string>("tipoaveria", "REVISAR");
                                        }
                                        else
                                        {
                                            drDataRowResultadoRevisionEquipo.SetField<string>("tipoaveria", "PARCIAL");
                                        }
                                        drDataRowResultadoRevisionEquipo.SetField<int>("IdObjTecnico", DataProvider.IdObjTecnico);
                                        drDataRowResultadoRevisionEquipo.SetField<DateTime>("FechaRevision", System.DateTime.Now.ToDMY());

                                        EstablecerFechaInicioRealRevision(pIdRevision);


                                        // desmarco todos los demás que estén marcados.
                                        var evaluar = from re in dtResultadoRevision.AsEnumerable()
                                                          where re.RowState != DataRowState.Deleted
                                                             && re.RowState != DataRowState.Detached
                                                          where re["tipoaveria"] != DBNull.Value
                                                          where re.Field<int>("IdObjEquipamiento").Equals(pIdEquipo)
                                                          where re.Field<int>("IdObjRevision").Equals(pIdRevision)
                                                            && re.Field<string>("tipoaveria").Equals("NULL")
                                                          select re;

                                        // Same clean-up as in the Detached case: the rows are
                                        // collected first, then rows of this equipment and
                                        // revision holding the text NULL get an empty tipoaveria.
                                        List<DataRow> drResultadosensubicar = evaluar.ToList();
                                        foreach (DataRow re in drResultadosensubicar)
                                        {
                                            
                                                re.SetField<string>("tipoaveria", "");
                                        }

                                        string iIdObjAtributoRevision = drDataRowResultadoRevisionEquipo["IdObjAtributoRevision"].ToString();
                                        string iIdObjEquipamiento = drDataRowResultadoRevisionEquipo["IdObjEquipamiento"].ToString();
                                        string iIdObjRevision = drDataRowResultadoRevisionEquipo["IdObjRevision"].ToString();
                                        string strFiltroa = iIdObjAtributoRevision + iIdObjEquipamiento + iIdObjRevision;

                                        // Stores the found row under its key, so the next call for
                                        // the same attribute, equipment and revision is served
                                        // from the cache instead of a table Select.
                                        Data.DataService.oDicValoresRevisionEquipo.Remove(strFiltroa);
                                        Data.DataService.oDicValoresRevisionEquipo.Add(strFiltroa, drDataRowResultadoRevisionEquipo);
                                    }
                                    else
                                    {
                                        // Missing row: the same outcome as in the Detached case,
                                        // and the equipment is left unmarked.
                                        bolRespuesta = false;
                                    }
                                   
                                }

                                // Default values come from one of two sources. When the caller
                                // passes a dictionary keyed by attribute id, it is used alone, and
                                // an attribute whose id is absent gets no default at all; without
                                // a dictionary, the default is read from the ValorPredefinidoAtrib
                                // table.
                                if (pDicValoresPredefinidosPorDefecto != null)
                                {
                                    if (pDicValoresPredefinidosPorDefecto.ContainsKey(intIdObjAtributoRevision))
                                    {
                                        Entidades.ValorPredefinidoAtrib pValorPredefinidoAtrib = pDicValoresPredefinidosPorDefecto[intIdObjAtributoRevision];
                                        
                                        string pValorAceptar = pValorPredefinidoAtrib.Valor;


                                        // Nothing is filled when no result row was found for the
                                        // attribute.
                                        if (drDataRowResultadoRevisionEquipo != null)
                                        {
                                            // Only an empty value is filled, so a value already
                                            // stored on the row survives a second review of the
                                            // same equipment.
                                            if (drDataRowResultadoRevisionEquipo["ValorRevision"] == System.DBNull.Value || drDataRowResultadoRevisionEquipo["ValorRevision"] == null)
                                            {
                                                try
                                                {

                                                    int intIdObjResultadoRevision = drDataRowResultadoRevisionEquipo.Field<int>("IdObjeto");
                                                    byte bolConforme = 0;

                                                    // GetValorPorDefectoResultadoRevision returns a
                                                    // default text for the result row and sets
                                                    // bolConforme through ref. An empty string means it
                                                    // has none, and the attribute's predefined value and
                                                    // its Conforme are written instead; otherwise the
                                                    // row's own default and flag win, so a returned OK
                                                    // with flag 1 writes OK and 1 whatever the
                                                    // predefined value is.
                                                    string strvalorporDefecto = oResultadoRevisionNE.GetValorPorDefectoResultadoRevision(intIdObjResultadoRevision, ref bolConforme);
                                                    if (strvalorporDefecto == "")
                                                    {
                                                        drDataRowResultadoRevisionEquipo.SetField<string>(intValor, pValorAceptar);
                                                        // Conforme is cast to int because the column at
                                                        // intResultado is written with SetField<int>.
                                                        drDataRowResultadoRevisionEquipo.SetField<int>(intResultado, (int)pValorPredefinidoAtrib.Conforme);
                                                    }
                                                    else
                                                    {
                                                        drDataRowResultadoRevisionEquipo.SetField<string>(intValor, strvalorporDefecto);
                                                        drDataRowResultadoRevisionEquipo.SetField<int>(intResultado, bolConforme);
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    // Any failure while asking for the row's own default
                                                    // falls back to the attribute's predefined value and
                                                    // Conforme, so one failed lookup does not abort the
                                                    // review.
                                                    drDataRowResultadoRevisionEquipo.SetField<string>(intValor, pValorAceptar);
                                                    drDataRowResultadoRevisionEquipo.SetField<int>(intResultado, (int)pValorPredefinidoAtrib.Conforme);
                                                }

                                            }
                                        }

                                    }
                                }
                                else
                                {

                                    // lectura de los valores por defecto
                                    dtValoresPredefinidosPorDefectoAux = GestorArchivos.ArchivoDat.Ds.Tables["ValorPredefinidoAtrib"];

                                    // Defecto=True picks the predefined values flagged as default
                                    // for this attribute; with several, the first one Select
                                    // returns is used, and with none the else branch further down
                                    // runs.
                                    DataRow[] drValorDefectoEquipo = dtValoresPredefinidosPorDefectoAux.Select("Defecto=True And IdObjAtributoRevision="
                                        + intIdObjAtributoRevision.ToString());

                                    if (drValorDefectoEquipo.Length > 0)
                                    {
                                        // The cast needs Valor to be a string; a DBNull there
                                        // throws InvalidCastException, which reaches the outer
                                        // catch, cancels the pending edit and is rethrown to the
                                        // caller.
                                        string strValor = (string)drValorDefectoEquipo[0]["Valor"];

                                        if (drDataRowResultadoRevisionEquipo != null)
                                        {
                                            if (drDataRowResultadoRevisionEquipo["ValorRevision"] == System.DBNull.Value
                                                || drDataRowResultadoRevisionEquipo["ValorRevision"] == null)
                                            {
                                                try
                                                {

                                                    int intIdObjResultadoRevision = drDataRowResultadoRevisionEquipo.Field<int>("IdObjeto");
                                                    byte bolConforme = 0;

                                                    // Same precedence as with the dictionary: the result
                                                    // row's own default first, the table's default row
                                                    // second, with its Conforme read as int.
                                                    string strvalorporDefecto = oResultadoRevisionNE.GetValorPorDefectoResultadoRevision(intIdObjResultadoRevision, ref bolConforme);
                                                    if (strvalorporDefecto == "")
                                                    {
                                                        drDataRowResultadoRevisionEquipo.SetField<string>(intValor, strValor);
                                                        drDataRowResultadoRevisionEquipo.SetField<int>(intResultado, drValorDefectoEquipo[0].Field<int>("Conforme"));
                                                    }
                                                    else
                                                    {
                                                        drDataRowResultadoRevisionEquipo.SetField<string>(intValor, strvalorporDefecto);
                                                        drDataRowResultadoRevisionEquipo.SetField<int>(intResultado, bolConforme);
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                    // Fallback to the table's default row when asking
                                                    // for the row's own default throws.
                                                    drDataRowResultadoRevisionEquipo.SetField<string>(intValor, strValor);
                                                    drDataRowResultadoRevisionEquipo.SetField<int>(intResultado, drValorDefectoEquipo[0].Field<int>("Conforme"));
                                                }

                                            }
                                        }

                                    }
                                    else
                                        if (drDataRowResultadoRevisionEquipo != null)
                                        {
                                            // With no default row for the attribute, the column at
                                            // intValor is set to a single space. Unlike the
                                            // branches above, this happens whether or not
                                            // ValorRevision already holds a value.
                                            drDataRowResultadoRevisionEquipo.SetField<string>(intValor, " ");
                                        }
                                }

                                if (drDataRowResultadoRevisionEquipo != null)
                                {
                                    // EndEdit commits the proposed values of this pass, so from
                                    // here on the catch block can no longer undo them.
                                    drDataRowResultadoRevisionEquipo.EndEdit();
                                    List<DataRow> pListFilas = Data.DataService.oListFilas;
                                }

                                idx++;
                            }


                        }

                        // The closing step runs only when the processed attribute found its result
                        // row.
                        if (bolRespuesta)
                        {
                            DataRow[] drResultadoRevisionEquipo = null;

                            // This last clean-up looks only at Added or Modified rows of the
                            // equipment and revision, so a row loaded unchanged from the file and
                            // still holding the text NULL is left alone by this query.
                            IEnumerable<DataRow> test = from x in dtResultadoRevision.AsEnumerable()
                                                        where x["tipoaveria"] != DBNull.Value
                                                        && (x.RowState == DataRowState.Modified || x.RowState == DataRowState.Added)
                                                            where x.Field<int>("IdObjEquipamiento").Equals(pIdEquipo)
                                                            where x.Field<int>("IdObjRevision").Equals(pIdRevision)
                                                            where x.Field<string>("tipoaveria").Equals("NULL")
                                                            select x;

                            if (test != null)
                            {
                                // ToArray runs the query once, before the loop below changes any
                                // row.
                                drResultadoRevisionEquipo = test.ToArray<DataRow>();
                            }

                            if (drResultadoRevisionEquipo != null)
                            {
                                // desmarco todos los demás que estén marcados.
                                foreach (DataRow re in drResultadoRevisionEquipo)
                                {
                                    re.SetField<string>("tipoaveria", "");
                                }
                            }

                            // MarcarEquipoRevisado sets Revisado to 2 and stamps Fecha. If the
                            // equipment has no EquipamientoRevisar row it changes nothing, yet the
                            // counter below still goes up by one.
                            MarcarEquipoRevisado(pIdEquipo, pIdRevision, true);
                            // pIntCantRevisados is the caller's running total, passed by ref:
                            // three successful calls starting from 0 leave it at 3, while calls
                            // that return false or skip an already reviewed equipment leave it as
                            // it was.
                            pIntCantRevisados++;
                        }

                    }

                    return bolRespuesta;

                    #endregion
                    // fin del nuevo algoritmo con Diccionario
                }
                catch (Exception ex)
                {
                    // Writes the error to the console and then rethrows, so the caller still sees
                    // the failure.
                    Consola.WriteLine("Error al marcar como revisado el equipo:" + ex.Message);

                    if (drDataRowResultadoRevisionEquipo != null)
                    {
                        // CancelEdit drops only the proposed values of the row still in edit;
                        // cleared NULL marks, cache entries and revision dates set earlier in the
                        // call stay in place.
                        drDataRowResultadoRevisionEquipo.CancelEdit();
                    }

                    throw ex;
                }
                finally
                {
                    // Runs on each exit, including the rethrow and the normal return, so the table
                    // leaves load mode once it has entered it.
                    dtResultadoRevision.EndLoadData();

                }
                   
            }

        /// <summary>
        ///     /// Estableciendo fecha
        /// </summary>
        /// <param name="pIdRevision"></param>
        public void EstablecerFechaInicioRealRevision(int pIdRevision)
        {
            try
            {
                DataTable dtRevisiones = GestorArchivos.ArchivoDatRevision.Ds.Tables["Revision"];
                // Rows.Contains and Rows.Find both search by the Revision table's primary key; an
                // unknown revision id leaves everything unchanged.
                if (dtRevisiones.Rows.Contains(pIdRevision))
                {
                    DataRow drRevision = dtRevisiones.Rows.Find(pIdRevision);

                    // The start-date check below covers every Revision row sharing this code, not
                    // only the row of pIdRevision.
                    string strCodigoRevision = drRevision.Field<string>("Codigo");


                    // A row counts as started when fechainicioreal is not DBNull and is neither of
                    // the two placeholder values. The placeholder tests compare with text, so they
                    // match only when the column holds strings.
                    var q = from rev in dtRevisiones.AsEnumerable()
                            where rev["fechainicioreal"] != DBNull.Value
                            where rev["codigo"].Equals(strCodigoRevision)
                            where !(rev["fechainicioreal"].Equals("01/01/1900") || rev["fechainicioreal"].Equals(""))
                            select rev;

                    // For example, if another revision with the same code already has a real start
                    // date, nothing at all is written.
                    bool bolAnyFecha = q.Any();
                    if (!bolAnyFecha)
                    {
                        DataTable dtRevisionesPalntificadasSO = null;
                        // actualizando becomes true only when the planned-revision row receives a
                        // new start date, and the Revision row is updated only in that case.
                        bool actualizando = false;

                        if (GestorArchivos.ArchivoDat.Ds != null)
                        {
                            //Actualizando
                            if (GestorArchivos.ArchivoDat.Ds.Tables.Contains("RevisionesPlanificadasTecnico"))
                            {
                                dtRevisionesPalntificadasSO = GestorArchivos.ArchivoDat.Ds.Tables["RevisionesPlanificadasTecnico"];
                                // The planned row is matched by the same revision code; with
                                // several, the first is used, and with none nothing is updated.
                                DataRow drPlanificacionRevisiongc = (from r in dtRevisionesPalntificadasSO.AsEnumerable()
                                                                     where r["codigo"].Equals(drRevision["codigo"])
                                                                     select r).FirstOrDefault();

                                if (drPlanificacionRevisiongc != null)
                                {
                                    if (drPlanificacionRevisiongc["fecharealinicio"] != System.DBNull.Value)
                                    {
                                        DateTime dtFecha = drPlanificacionRevisiongc.Field<DateTime>("fecharealinicio");
                                        // An existing planned start date is replaced only when its
                                        // short text is empty or one of the two placeholder dates.
                                        // A real planned date is kept, and then the Revision row
                                        // also stays without a start date.
                                        if (dtFecha.ToShortDateString2() == "" || dtFecha.ToShortDateString2() == "01/01/1900" || dtFecha.ToShortDateString2() == "01/01/0001")
                                        {
                                            drPlanificacionRevisiongc["fecharealinicio"] = System.DateTime.Now.ToDMY();
                                            actualizando = true;
                                        }
                                    }
                                    else
                                    {
                                        // A DBNull planned start date is always replaced by the
                                        // current time.
                                        drPlanificacionRevisiongc["fecharealinicio"] = System.DateTime.Now.ToDMY(); ;
                                        actualizando = true;
                                    }
                                }

                            }
                            if (actualizando)
                            {
                                // The general file is saved right away with the changed planned
                                // row. The Revision row edited below lives in the revision copy
                                // and is not saved by this call.
                                Global.GuardarCambiosLocalesGeneralDirecto(false);
                            }
                        }

                        if (actualizando)
                        {

                            Global.GenerarIDSincroModificacion(drRevision);
                            // Stamped with the full date and time only after the planned row
                            // changed, so both records get their start in the same call.
                            drRevision["fechainicioreal"] = System.DateTime.Now.ToFullDateString();

                            try
                            {
                                if (drRevision["PreCerrado"] != System.DBNull.Value)
                                {
                                    // The cast needs PreCerrado to be a byte; any failure here is
                                    // swallowed by the empty catch and PreCerrado stays as it was.
                                    // Only the value 3 is set back to 0; every other value is
                                    // kept.
                                    byte PreCerrado = (byte)drRevision["PreCerrado"];
                                    if (PreCerrado == 3)
                                    {
                                        drRevision["PreCerrado"] = 0;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so callers such as RevisarEquipoPorId carry on
                // as if the call had returned normally.
                Consola.WriteLine("Error al establecer fecha inicio real revision: " + ex.Message);

            }

        }

        /// <summary>
        ///     Establece la fecha de fin real de la revision
        /// </summary>
        /// <param name="pIdRevision">Identificador de la revision</param>
        public void EstablecerFechaFinRealRevision(int pIdRevision)
        {
            try
            {
                DataTable dtRevisiones = GestorArchivos.ArchivoDatRevision.Ds.Tables["Revision"];
                // Unlike the start date, the end date is written on every call, so the last call's
                // time wins; an unknown revision id changes nothing, and any error is rethrown.
                if (dtRevisiones.Rows.Contains(pIdRevision))
                {
                    DataRow drRevision = dtRevisiones.Rows.Find(pIdRevision);
                    Global.GenerarIDSincroModificacion(drRevision);
                    drRevision["fechafinreal"] = System.DateTime.Now.ToFullDateString();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

            /// <summary>
            ///     Obtiene una lista de identificadores de equipo a partir del numero de orden, campo de busqueda, tipo de equipamiento y el centro.
            /// </summary>
            /// <param name="pNroOrden">Nro de orden del equipo a buscar</param>
            /// <param name="pCampoBusqueda">Campo de busqueda</param>
            /// <param name="pIdTipoEquipamiento">Identificador del Tipo de equipamiento del equipo</param>
            /// <param name="pIdCentro">Id del Centro</param>
            /// <returns>Devuelve un array con los identificadores encontrados, o null si ocurre un error</returns>
            public int[] BuscarEquipo(string pNroOrden, string pCampoBusqueda, int pIdTipoEquipamiento, int pIdCentro)
            {
                try
                {
                    List<int> oIntEquipamiento = new List<int>();
                    DataRow[] drEquipamiento = null;
                    //No se debe buscar en la copia de revision, pues el equipo pudo haber sido cambiado,
                    //debe hacerse en el JSON original de equipos.
                    DataTable dtEquipamiento = GetDataTable();
                    // Falls back to the general EquipamientoGeneral table when GetDataTable gives
                    // no table.
                    if (dtEquipamiento == null) dtEquipamiento = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];


                    // The type is read to learn whether it is an inheritable system type; its
                    // result is used directly, so the type has to exist or the outer catch returns
                    // null.
                    TipoEquipamiento oTipoEquipamientoAux = oTipoEquipamientoNE.GetByID(pIdTipoEquipamiento.ToString());
                    String pIdTiposEquipamientos = "";
                    if (oTipoEquipamientoAux.SistemaHeredable == 1)
                    {
                        DataTable dtTipoEquipamientoNE = oTipoEquipamientoNE.GetDataTable();
                        // Child types are the rows whose IdObjTipoEquipamiento_Padre equals the
                        // given id. With children 4 and 9 the text becomes 4,9 and the filters use
                        // IdObjTipoEquipamiento in (4,9); with no children it stays empty and only
                        // the given type is searched.
                        int[] tiposEquipamientosHijos = (from x in dtTipoEquipamientoNE.AsEnumerable()
                                                         where x["IdObjTipoEquipamiento_Padre"] != DBNull.Value
                                                         where x.Field<int>("IdObjTipoEquipamiento_Padre").Equals(pIdTipoEquipamiento)
                                                         select x.Field<int>("IdObjeto")).ToArray();
                        if (tiposEquipamientosHijos.Length > 0)
                        {
                            pIdTiposEquipamientos = String.Join(",", tiposEquipamientosHijos);
                        }


                    }

                    // A column name the table lacks skips the search entirely, and an empty array
                    // is returned.
                    if (dtEquipamiento.Columns.Contains(pCampoBusqueda))
                    {
                        if (pIdTiposEquipamientos != "")
                        {
                            // A % in the value means a pattern, so LIKE is tried first; if that
                            // filter throws, the same text is compared with = in quotes.
                            if (pNroOrden.Contains("%"))
                            {
                                try
                                {
                                    // Every filter in this method also requires the equipment's
                                    // centre and activo=1, so inactive equipment is never returned
                                    // here.
                                    drEquipamiento = dtEquipamiento.Select(pCampoBusqueda + " like '"
                                                                           + pNroOrden
                                                                           + "'  AND IdObjCentro="
                                                                           + pIdCentro.ToString() + " AND activo=1 AND IdObjTipoEquipamiento in (" + pIdTiposEquipamientos + ")");

                                }
                                catch (Exception)
                                {
                                    drEquipamiento = dtEquipamiento.Select(pCampoBusqueda + " = '"
                                                                           + pNroOrden
                                                                           + "'  AND IdObjCentro="
                                                                           + pIdCentro.ToString() + " AND activo=1 AND IdObjTipoEquipamiento in (" + pIdTiposEquipamientos + ")");
                                }


                            }
                            else
                            {
                                // Without %, quoted equality is the only attempt for inherited
                                // types; if it throws, the outer catch returns null.
                                drEquipamiento = dtEquipamiento.Select(pCampoBusqueda + " = '"
                                                                       + pNroOrden
                                                                       + "'  AND IdObjCentro="
                                                                       + pIdCentro.ToString() + " AND activo=1 AND IdObjTipoEquipamiento in (" + pIdTiposEquipamientos + ")");

                            }

                        }
                        else
                        {
                            if (pNroOrden.Contains("%"))
                            {
                                try
                                {
                                    drEquipamiento = dtEquipamiento.Select(pCampoBusqueda + " like '"
                                                                             + pNroOrden
                                                                             + "'  AND IdObjCentro="
                                                                             + pIdCentro.ToString() + " AND activo=1 AND IdObjTipoEquipamiento=" + pIdTipoEquipamiento.ToString());

                                }
                                catch (Exception)
                                {
                                    drEquipamiento = dtEquipamiento.Select(pCampoBusqueda + " = '"
                                                                             + pNroOrden
                                                                             + "'  AND IdObjCentro="
                                                                             + pIdCentro.ToString() + " AND activo=1 AND IdObjTipoEquipamiento=" + pIdTipoEquipamiento.ToString());
                                }



                            }
                            else
                            {
                                try
                                {
                                    // For a single type the quoted comparison is tried first and,
                                    // if it throws, the unquoted one, which suits numeric columns:
                                    // value 15 gives Nroorden = 15.
                                    drEquipamiento = dtEquipamiento.Select(pCampoBusqueda + " = '"
                                                                         + pNroOrden
                                                                         + "'  AND IdObjCentro="
                                                                         + pIdCentro.ToString() + " AND activo=1 AND IdObjTipoEquipamiento=" + pIdTipoEquipamiento.ToString());
                                }
                                catch (Exception)
                                {
                                    drEquipamiento = dtEquipamiento.Select(pCampoBusqueda + " = " + pNroOrden
                                                                        + "  AND IdObjCentro="
                                                                        + pIdCentro.ToString() + " AND activo=1 AND IdObjTipoEquipamiento=" + pIdTipoEquipamiento.ToString());
                                }
                            }
                        }

                        // Si hay o más equipamientos encontrados se apila en una la lista de enteros
                        foreach (DataRow dtEquipo in drEquipamiento)
                        {
                            // Each matching row adds its IdObjeto, so several matches give several
                            // ids, in the order Select returned the rows.
                            oIntEquipamiento.Add(dtEquipo.Field<int>("IdObjeto"));
                        }
                    }
                    // A search with no match, or with an unknown column, returns an empty array.
                    if (oIntEquipamiento != null)
                        return oIntEquipamiento.ToArray();
                    else
                        return new List<int>().ToArray();
                }
                catch (Exception)
                {
                    // Any error not handled by an inner fallback returns null, which callers can
                    // tell apart from the empty array of a search without matches.
                    return null;
                }

            }


        /// <summary>
        /// Searches every searchable attribute of every equipment type in the centre for the value
        /// and returns the distinct ids of the equipment that match on any of them.
        /// </summary>
        public async Task<int[]> BuscarEquipoGlobalAsyc(string pValorBuscar, int pIdCentro)
        {
            // Declared before the try so that the catch can still return the ids gathered before a
            // failure.
            List<DataRow> oListDataRows = new List<DataRow>();
            try
            {
                ConfTipoEqNE oConfTipoEqNE = new ConfTipoEqNE();
                List<int> oIntEquipamiento = new List<int>();
                DataRow[] drEquipamiento = null;
                List<ConfTipoEq> oListCamposBuscar = new List<ConfTipoEq>();

                //No se debe buscar en la copia de revision, pues el equipo pudo haber sido cambiado,
                //debe hacerse en el JSON original de equipos.
                DataTable tbDataTable = GetDataTable();
                // Falls back to the general EquipamientoGeneral table when GetDataTable gives no
                // table.
                if (tbDataTable == null) tbDataTable = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];

                // Collects each equipment type present in the centre once: equipment of types 3, 3
                // and 7 yields 3 and 7, joined as 3,7 for the IN filter.
                int[] oIntTiposEquipos = (from e in tbDataTable.AsEnumerable()
                                          where e.Field<int>("IdObjCentro").Equals(pIdCentro)
                                          select e.Field<int>("IdObjTipoEquipamiento")).Distinct().ToArray();
                string strIdTiposEquipos = string.Join(",", oIntTiposEquipos);

                List<TipoEquipamiento> oListTipoEquipamientoAux = await oTipoEquipamientoNE.GetAllAsync("IdObjeto in (" + strIdTiposEquipos + ")");
                foreach (TipoEquipamiento oTipoEquipamientoAux in oListTipoEquipamientoAux)
                {

                    List<ConfTipoEq> oListConfTipoEq = null;
                    // For each type the parent type is read. When the parent is an inheritable
                    // system, the searchable attributes (defectobusqueda=1) come from the parent's
                    // configuration; otherwise they come from the type's own.
                    TipoEquipamiento oTipoEquipamientoAux2 = await oTipoEquipamientoNE.GetByIDAsync(oTipoEquipamientoAux.IdObjTipoEquipamiento_Padre.ToString());
                    if (oTipoEquipamientoAux2.SistemaHeredable == 1)
                    {
                        oListConfTipoEq = await oConfTipoEqNE.GetAllAsync("idObjTipoEquipamiento=" + oTipoEquipamientoAux2.IdObjeto.ToString() + " and defectobusqueda=1");
                    }
                    else
                    {
                        oListConfTipoEq = await oConfTipoEqNE.GetAllAsync("idObjTipoEquipamiento=" + oTipoEquipamientoAux.IdObjeto.ToString() + " and defectobusqueda=1");
                    }

                    // A null list adds nothing, so a type without searchable attributes is simply
                    // passed over.
                    if (oListConfTipoEq != null)
                    {
                        oListCamposBuscar.AddRange(oListConfTipoEq);
                    }

                }


                // Attribute names are taken once each, so a field shared by several types is
                // searched only once.
                string[] oStrCampoBuscar = oListCamposBuscar.AsEnumerable().Select(c => c.NombreAtributo).Distinct().ToArray();
                foreach (String pNombreAtributo in oStrCampoBuscar)
                {

                    // Three levels of comparison: LIKE for a % pattern, then quoted equality, then
                    // unquoted equality for numeric columns. A value without % starts at quoted
                    // equality and falls back to the unquoted form.
                    if (pValorBuscar.Contains("%"))
                    {
                        try
                        {
                            drEquipamiento = tbDataTable.Select(pNombreAtributo + " like '"
                                                                  + pValorBuscar
                                                                  + "'  AND IdObjCentro="
                                                                  + pIdCentro.ToString());
                        }
                        catch (Exception)
                        {
                            try
                            {
                                drEquipamiento = tbDataTable.Select(pNombreAtributo + " = '"
                                                                  + pValorBuscar
                                                                  + "'  AND IdObjCentro="
                                                                  + pIdCentro.ToString());
                            }
                            catch (Exception)
                            {
                                // If this last form also throws, the exception ends the loop, and
                                // the catch returns what the earlier attributes found.
                                drEquipamiento = tbDataTable.Select(pNombreAtributo + " = "
                                                                  + pValorBuscar
                                                                  + "  AND IdObjCentro="
                                                                  + pIdCentro.ToString());
                            }

                        }
                    }
                    else
                    {
                        try
                        {
                            drEquipamiento = tbDataTable.Select(pNombreAtributo + " = '"
                                                         + pValorBuscar
                                                         + "'  AND IdObjCentro="
                                                         + pIdCentro.ToString());

                        }
                        catch (Exception)
                        {
                            drEquipamiento = tbDataTable.Select(pNombreAtributo + " = "
                                                         + pValorBuscar
                                                         + "  AND IdObjCentro="
                                                         + pIdCentro.ToString());
                        }

                    }

                    if (drEquipamiento != null)
                    {
                        // Rows from every attribute are pooled, so one equipment may appear once
                        // for each attribute it matches.
                        oListDataRows.AddRange(drEquipamiento);
                    }
                }

                // Distinct ids remove those repeats: equipment 10 matching on two attributes is
                // returned once.
                int[] intIdDataRows = (from e in oListDataRows.AsEnumerable()
                                       select e.Field<int>("IdObjeto")).Distinct().ToArray();

                return intIdDataRows;
            }
            catch (Exception)
            {
                // On any failure the ids collected so far are returned instead of an error, so a
                // partial result and a complete one look the same to the caller.
                int[] intIdDataRows = (from e in oListDataRows.AsEnumerable()
                                       select e.Field<int>("IdObjeto")).Distinct().ToArray();

                return intIdDataRows;
            }
        }


        /// <summary>
        /// Same search as BuscarEquipoGlobalAsyc, with an extra IdObjZona_Centro condition in every
        /// filter.
        /// </summary>
        public async Task<int[]> BuscarEquipoGlobalConZonaAsyc(string pValorBuscar, int pIdCentro, int pIdZona)
        {
            List<DataRow> oListDataRows = new List<DataRow>();

            try
            {
                // Zone 0 means no zone: the call is handed to BuscarEquipoGlobalAsyc with the same
                // value and centre.
                if (pIdZona != 0)
                {
                    ConfTipoEqNE oConfTipoEqNE = new ConfTipoEqNE();
                    List<int> oIntEquipamiento = new List<int>();
                    DataRow[] drEquipamiento = null;
                    List<ConfTipoEq> oListCamposBuscar = new List<ConfTipoEq>();

                    //No se debe buscar en la copia de revision, pues el equipo pudo haber sido cambiado,
                    //debe hacerse en el JSON original de equipos.
                    DataTable tbDataTable = GetDataTable();
                    if (tbDataTable == null) tbDataTable = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];

                    // The searchable attributes still come from every type in the whole centre,
                    // not only the types present in the zone; the zone limits only which rows
                    // match.
                    int[] oIntTiposEquipos = (from e in tbDataTable.AsEnumerable()
                                              where e.Field<int>("IdObjCentro").Equals(pIdCentro)
                                              select e.Field<int>("IdObjTipoEquipamiento")).Distinct().ToArray();
                    string strIdTiposEquipos = string.Join(",", oIntTiposEquipos);

                    List<TipoEquipamiento> oListTipoEquipamientoAux = await oTipoEquipamientoNE.GetAllAsync("IdObjeto in (" + strIdTiposEquipos + ")");
                    foreach (TipoEquipamiento oTipoEquipamientoAux in oListTipoEquipamientoAux)
                    {

                        List<ConfTipoEq> oListConfTipoEq = null;
                        TipoEquipamiento oTipoEquipamientoAux2 = await oTipoEquipamientoNE.GetByIDAsync(oTipoEquipamientoAux.IdObjTipoEquipamiento_Padre.ToString());
                        if (oTipoEquipamientoAux2.SistemaHeredable == 1)
                        {
                            oListConfTipoEq = await oConfTipoEqNE.GetAllAsync("idObjTipoEquipamiento=" + oTipoEquipamientoAux2.IdObjeto.ToString() + " and defectobusqueda=1");
                        }
                        else
                        {
                            oListConfTipoEq = await oConfTipoEqNE.GetAllAsync("idObjTipoEquipamiento=" + oTipoEquipamientoAux.IdObjeto.ToString() + " and defectobusqueda=1");
                        }

                        if (oListConfTipoEq != null)
                        {
                            oListCamposBuscar.AddRange(oListConfTipoEq);
                        }

                    }


                    string[] oStrCampoBuscar = oListCamposBuscar.AsEnumerable().Select(c => c.NombreAtributo).Distinct().ToArray();
                    foreach (String pNombreAtributo in oStrCampoBuscar)
                    {

                        if (pValorBuscar.Contains("%"))
                        {
                            try
                            {
                                // Each filter adds the zone: value A% for centre 2 and zone 4
                                // gives attribute like 'A%' AND IdObjCentro=2 AND
                                // IdObjZona_Centro=4.
                                drEquipamiento = tbDataTable.Select(pNombreAtributo + " like '"
                                                                      + pValorBuscar
                                                                      + "'  AND IdObjCentro="
                                                                      + pIdCentro.ToString()
                                                                      + " AND IdObjZona_Centro="
                                                                      + pIdZona.ToString());
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    drEquipamiento = tbDataTable.Select(pNombreAtributo + " = '"
                                                                      + pValorBuscar
                                                                      + "'  AND IdObjCentro="
                                                                      + pIdCentro.ToString()
                                                                      + " AND IdObjZona_Centro="
                                                                      + pIdZona.ToString());
                                }
                                catch (Exception)
                                {
                                    drEquipamiento = tbDataTable.Select(pNombreAtributo + " = "
                                                                      + pValorBuscar
                                                                      + "  AND IdObjCentro="
                                                                      + pIdCentro.ToString()
                                                                      + " AND IdObjZona_Centro="
                                                                      + pIdZona.ToString());
                                }
                            }
                        }
                        else
                        {

                            try
                            {


                                drEquipamiento = tbDataTable.Select(pNombreAtributo + " = '"
                                                             + pValorBuscar
                                                             + "'  AND IdObjCentro="
                                                             + pIdCentro.ToString()
                                                             + " AND IdObjZona_Centro="
                                                             + pIdZona.ToString());

                            }
                            catch (Exception)
                            {
                                drEquipamiento = tbDataTable.Select(pNombreAtributo + " = "
                                                             + pValorBuscar
                                                             + "  AND IdObjCentro="
                                                             + pIdCentro.ToString()
                                                             + " AND IdObjZona_Centro="
                                                             + pIdZona.ToString());
                            }
                        }

                        if (drEquipamiento != null)
                        {
                            oListDataRows.AddRange(drEquipamiento);
                        }
                    }

                    // Distinct ids across all attributes, as in the search without zone.
                    int[] intIdDataRows = (from e in oListDataRows.AsEnumerable()
                                           select e.Field<int>("IdObjeto")).Distinct().ToArray();

                    return intIdDataRows;

                }
                else
                {
                    int[] intIdDataRows = await BuscarEquipoGlobalAsyc(pValorBuscar, pIdCentro);

                    return intIdDataRows;
                }
            }
            catch (Exception)
            {
                // On failure, the ids gathered before it are returned, as in the search without
                // zone.
                int[] intIdDataRows = (from e in oListDataRows.AsEnumerable()
                                       select e.Field<int>("IdObjeto")).Distinct().ToArray();

                return intIdDataRows;
            }
        }

        /// <summary>
        /// Finds one equipment of a given type and centre by a single field, searching only the
        /// general equipment list.
        /// </summary>
        public int BuscarEquipoGeneral(string pNroOrden, string pCampoBusqueda, int pIdCentro, int pIdTipoEquipamiento)
            {

                try
                {
                    int intIdDataRow = 0;
                    DataRow[] drEquipamiento = null;
                    // Se extrae el archivo equipamiento general
                    DataTable dtEquipamiento = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];

                    // Se realiza la consulta 
                    try
                    {
                        // Searches only the general EquipamientoGeneral table, with no activo
                        // condition. LIKE without a % matches the whole text, so a plain value
                        // still behaves as an exact match.
                        drEquipamiento = dtEquipamiento.Select(pCampoBusqueda + " like '"
                                                                + pNroOrden
                                                                + "'  AND IdObjTipoEquipamiento="
                                                                + pIdTipoEquipamiento.ToString() + " AND IdObjCentro="
                                                                + pIdCentro.ToString());
                    }
                    catch (Exception)
                    {
                        // If LIKE throws, the value is compared unquoted, which fits numeric
                        // columns such as an order number of 15.
                        drEquipamiento = dtEquipamiento.Select(pCampoBusqueda + " = "
                                                        + pNroOrden
                                                        + "  AND IdObjTipoEquipamiento="
                                                        + pIdTipoEquipamiento.ToString() + " AND IdObjCentro="
                                                        + pIdCentro.ToString());

                    }
                    // Si hay o más equipamientos encontrados se asigna el valro encontrado
                    if (drEquipamiento.Length > 0)
                    {
                        // Only the first matching row's IdObjeto is returned; 0 means no match, so
                        // callers must treat 0 as not found.
                        intIdDataRow = drEquipamiento[0].Field<int>("IdObjeto");
                    }
                    return intIdDataRow;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
        }

        #region workaround

        /// <summary>
        /// Same filters as the single-result BuscarEquipoGeneral, but returns the IdObjeto of every
        /// match, or an empty array when nothing matches.
        /// </summary>
        public int[] BuscarEquipoGeneralVarios(string pNroOrden, string pCampoBusqueda, int pIdCentro, int pIdTipoEquipamiento)
        {
            try
            {
                int intIdDataRow = 0;
                List<int> Listequipos = new List<int>();
                DataRow[] drEquipamiento = null;
                // Se extrae el archivo equipamiento general
                DataTable dtEquipamiento = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];

                // Se realiza la consulta 
                try
                {
                    drEquipamiento = dtEquipamiento.Select(pCampoBusqueda + " like '"
                                                            + pNroOrden
                                                            + "'  AND IdObjTipoEquipamiento="
                                                            + pIdTipoEquipamiento.ToString() + " AND IdObjCentro="
                                                            + pIdCentro.ToString());
                }
                catch (Exception)
                {
                    drEquipamiento = dtEquipamiento.Select(pCampoBusqueda + " = "
                                                    + pNroOrden
                                                    + "  AND IdObjTipoEquipamiento="
                                                    + pIdTipoEquipamiento.ToString() + " AND IdObjCentro="
                                                    + pIdCentro.ToString());

                }
                
                // Si hay o más equipamientos encontrados se asigna el valro encontrado
                if (drEquipamiento.Length > 0)
                {
                    foreach (DataRow equipo in drEquipamiento)
                    {
                        intIdDataRow = equipo.Field<int>("IdObjeto");
                        Listequipos.Add(intIdDataRow);
                    }
                    
                }
                // An empty array when nothing matched; the ids otherwise follow the order Select
                // returned the rows.
                return Listequipos.ToArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        /// <summary>
        /// Finds one equipment of a type in the general list by one field or by several
        /// comma-separated fields, covering the child types of an inheritable system type.
        /// </summary>
        public int BuscarEquipoGeneral(string pNroOrden, string pCampoBusqueda, int pIdCentro, TipoEquipamiento pTipoEquipamiento)
            {

                try
                {
                    // strWhere is the pattern form and strWhere2 the equality form; both quote the
                    // value, and with a single field they are used as they stand.
                    String strWhere = pCampoBusqueda + " like '"
                                                                    + pNroOrden
                                                                    + "'";
                    String strWhere2 = pCampoBusqueda + " = '"
                                                                    + pNroOrden
                                                                    + "'";

                    // A comma-separated field list becomes an OR over all fields: Nroorden,Codigo
                    // with value ABC gives Nroorden like 'ABC' or Codigo like 'ABC', plus the
                    // matching = form.
                    if (pCampoBusqueda.Contains(","))
                    {
                        strWhere = "";
                        strWhere2 = "";

                        String[] arrCampos = pCampoBusqueda.Split(",");

                        foreach (String pCampo in arrCampos)
                        {
                            String pValor = pNroOrden;
                            pValor = "'" + pValor + "'";
                            String pCampoAux = pCampo;
                            Boolean esDate = true;
                            // A dt prefix marks a date field: the text dt is removed from the name
                            // to get the column, and the value is wrapped in # as a DataTable date
                            // literal. If the value does not parse as a date that field is left
                            // out of both conditions, so for value ABC a dtFechaAlta field adds
                            // nothing.
                            if (pCampo.StartsWith("dt"))
                            {
                                pCampoAux = pCampo.Replace("dt", "");
                                pValor = "#" + pNroOrden + "#";
                                esDate = DateTime.TryParse(pNroOrden, out DateTime dummy);
                            }
                            

                            if (esDate)
                            {
                                
                                if (strWhere == "")
                                {
                                    strWhere = pCampoAux + " like " + pValor;
                                }
                                else
                                {
                                    strWhere = strWhere + " or " + pCampoAux + " like " + pValor;
                                }

                                if (strWhere2 == "")
                                {
                                    strWhere2 = pCampoAux + " = " + pValor;
                                }
                                else
                                {
                                    strWhere2 = strWhere2 + " or " + pCampoAux + " = " + pValor;
                                }
                            }
                        }
                    }

                    DataTable oTablaTipoEquipamiento = oTipoEquipamientoNE.GetDataTable();
                    String pTipoEquipamientos = "";

                    // For a type that is both a system and inheritable, the search covers its
                    // child types joined as an IN list; any other type searches only itself, for
                    // example IN (12).
                    if (pTipoEquipamiento.Sistema == 1 && pTipoEquipamiento.SistemaHeredable == 1)
                    {
                        int[] tiposEquipamientosHijos = (from x in oTablaTipoEquipamiento.AsEnumerable()
                                                         where x["IdObjTipoEquipamiento_Padre"] != DBNull.Value
                                                         where x.Field<int>("IdObjTipoEquipamiento_Padre").Equals(pTipoEquipamiento.IdObjeto)
                                                         select x.Field<int>("IdObjeto")).ToArray();

                        pTipoEquipamientos = String.Join(",", tiposEquipamientosHijos);
                    }
                    else
                    {
                        int pId = pTipoEquipamiento.IdObjeto;
                        pTipoEquipamientos = pId.ToString();
                    }

                    int intIdDataRow = 0;
                    DataRow[] drEquipamiento = null;
                    // Se extrae el archivo equipamiento general
                    DataTable dtEquipamiento = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];

                    // Se realiza la consulta 
                    if (pNroOrden.Contains("%"))
                    {
                        // A % tries the pattern filter first and falls back to equality if it
                        // throws; without % only equality is used.
                        try
                        {
                            drEquipamiento = dtEquipamiento.Select("(" + strWhere + ")"
                                                                    + " AND IdObjTipoEquipamiento IN (" + pTipoEquipamientos + ") AND IdObjCentro="
                                                                    + pIdCentro.ToString());
                        }
                        catch (Exception)
                        {
                            drEquipamiento = dtEquipamiento.Select("(" + strWhere2 + ")"
                                                            + " AND IdObjTipoEquipamiento IN (" + pTipoEquipamientos + ") AND IdObjCentro="
                                                            + pIdCentro.ToString());

                        }

                    }
                    else
                    {
                        drEquipamiento = dtEquipamiento.Select("(" + strWhere2 + ")"
                                                                + " AND IdObjTipoEquipamiento IN (" + pTipoEquipamientos + ") AND IdObjCentro="
                                                                + pIdCentro.ToString());

                    }


                    // Si hay o más equipamientos encontrados se asigna el valro encontrado
                    if (drEquipamiento.Length > 0)
                    {
                        // The first match's IdObjeto, or 0 when nothing matches.
                        intIdDataRow = drEquipamiento[0].Field<int>("IdObjeto");
                    }

                    return intIdDataRow;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
        }



        /// <summary>
        /// Retorna una entidad de Equipamiento dador su identificador.
        /// </summary>
        /// <param name="strId">Identificador del equipo a buscar</param>
        /// <param name="completo">parametro para cargar en iteracion entidades asociadas al baseModel, sistema,centro</param>
        /// <returns>Entidad del equipo</returns>
        public Equipamiento GetByID(string strId, bool completo = true)
        {
            try
            {
                Equipamiento oEquipamientoAux = null;
                // The revision copy wins whenever it is loaded: if its Equipamiento table lacks
                // the id, the general table is not consulted and no entity is built.
                if (GestorArchivos.ArchivoDatRevision.Ds != null)
                {
                    DataTable dtEquipamiento = GestorArchivos.ArchivoDatRevision.Ds.Tables["Equipamiento"];

                    // Find searches by primary key; Convert.ToInt32 throws FormatException on a
                    // non-numeric id, which is rethrown.
                    DataRow drEquipamientoReg = dtEquipamiento.Rows.Find(Convert.ToInt32(strId));

                    if (drEquipamientoReg != null)
                    {
                        oEquipamientoAux = new Equipamiento();
                        oEquipamientoAux.IdObjeto = drEquipamientoReg.Field<int>("IdObjeto");
                        oEquipamientoAux.SetDataRow(drEquipamientoReg);

                        // Caches the row under its id so GetValor and GetByIDDataRow can reach it
                        // later; an id already cached keeps the row stored first.
                        if (!Data.DataService.oDicEquipos.ContainsKey(Convert.ToInt32(strId)))
                        {
                            Data.DataService.oDicEquipos.Add(Convert.ToInt32(strId), drEquipamientoReg);
                        }
                    }
                }
                else if (GestorArchivos.ArchivoDat.Ds != null && GestorArchivos.ArchivoDat.Ds.Tables.Contains("EquipamientoGeneral"))
                {
                    DataTable dtEquipamiento = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];

                    DataRow drEquipamientoReg =dtEquipamiento.Rows.Find(Convert.ToInt32(strId));

                    if (drEquipamientoReg != null)
                    {
                        oEquipamientoAux = new Equipamiento();
                        oEquipamientoAux.IdObjeto = drEquipamientoReg.Field<int>("IdObjeto");
                        oEquipamientoAux.SetDataRow(drEquipamientoReg);
                    }
                }

                // completo also loads the type and centre entities. With an unknown id
                // oEquipamientoAux is still null here and the call throws NullReferenceException,
                // so a caller that may pass a missing id uses completo false, as GetAll(Revision,
                // ...) does before testing for null.
                if (completo)
                {
                    oEquipamientoAux.TipoEquipamiento = oTipoEquipamientoNE.GetByID(oEquipamientoAux.GetValor<int>("IdObjTipoEquipamiento").ToString());
                    oEquipamientoAux.Centro = oCentroNE.GetByID(oEquipamientoAux.GetValor<int>("IdObjCentro").ToString());
                }


                return oEquipamientoAux;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Retorna una entidad de Equipamiento dador su identificador.
        /// </summary>
        /// <param name="strId">Identificador del equipo a buscar</param>
        /// <param name="completo">parametro para cargar en iteracion entidades asociadas al baseModel, sistema,centro</param>
        /// <returns>Entidad del equipo</returns>
        public async Task<Equipamiento> GetByIDAsync(string strId, bool completo = true)
        {
            try
            {
                Equipamiento oEquipamientoAux = null;
                // Same lookup and caching as GetByID; only the loads of the type and centre are
                // awaited.
                if (GestorArchivos.ArchivoDatRevision.Ds != null)
                {
                    DataTable dtEquipamiento = GestorArchivos.ArchivoDatRevision.Ds.Tables["Equipamiento"];

                    DataRow drEquipamientoReg = dtEquipamiento.Rows.Find(Convert.ToInt32(strId));

                    if (drEquipamientoReg != null)
                    {
                        oEquipamientoAux = new Equipamiento();
                        oEquipamientoAux.IdObjeto = drEquipamientoReg.Field<int>("IdObjeto");
                        oEquipamientoAux.SetDataRow(drEquipamientoReg);

                        if (!Data.DataService.oDicEquipos.ContainsKey(Convert.ToInt32(strId)))
                        {
                            Data.DataService.oDicEquipos.Add(Convert.ToInt32(strId), drEquipamientoReg);
                        }
                    }
                }
                else if (GestorArchivos.ArchivoDat.Ds != null && GestorArchivos.ArchivoDat.Ds.Tables.Contains("EquipamientoGeneral"))
                {
                    DataTable dtEquipamiento = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];

                    DataRow drEquipamientoReg = dtEquipamiento.Rows.Find(Convert.ToInt32(strId));

                    if (drEquipamientoReg != null)
                    {
                        oEquipamientoAux = new Equipamiento();
                        oEquipamientoAux.IdObjeto = drEquipamientoReg.Field<int>("IdObjeto");
                        oEquipamientoAux.SetDataRow(drEquipamientoReg);
                    }
                }

                if (completo)
                {
                    // Awaited one after the other, the type first and then the centre.
                    oEquipamientoAux.TipoEquipamiento = await oTipoEquipamientoNE.GetByIDAsync(oEquipamientoAux.GetValor<int>("IdObjTipoEquipamiento").ToString());
                    oEquipamientoAux.Centro = await oCentroNE.GetByIDAsync(oEquipamientoAux.GetValor<int>("IdObjCentro").ToString());
                }


                return oEquipamientoAux;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gives the raw equipment row of the revision copy, but only for equipment already cached
        /// by GetByID.
        /// </summary>
        public DataRow GetByIDDataRow(int Id)
        {
            try
            {
                DataRow drDataRowEquipo = null;
                if (GestorArchivos.ArchivoDatRevision.Ds != null)
                {

                    DataTable dtEquipamiento = GestorArchivos.ArchivoDatRevision.Ds.Tables["Equipamiento"];
                    // The cache decides whether to look, yet the row itself is fetched from the
                    // revision table by primary key, so a cached id whose row has left the table
                    // gives null.
                    if (Data.DataService.oDicEquipos.ContainsKey(Id))
                    {
                        drDataRowEquipo = dtEquipamiento.Rows.Find(Id);
                    }

                }

                // null when the revision copy is not loaded or the id was never cached.
                return drDataRowEquipo;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Obtiene una lista con todos los equipamientos que pertenezañ a cierto centro y cierto tipo de
        /// equipamiento existentes
        /// </summary>
        /// <param name="pCentro">Valor del Centro</param>
        /// <param name="pTipoEquipamiento">Valor del TipoEquipamiento</param>
        /// <returns></returns>
        public List<Equipamiento> GetAll(Entidades.Centro pCentro, TipoEquipamiento pTipoEquipamiento)
        {
            try
            {
                DataTable dtSource = GetDataTable();
                List<Equipamiento> oListEquipamiento = new List<Equipamiento>();
                // Without a revision data source the list is empty even when GetDataTable has
                // rows.
                if (Data.DataService.DataSourceRevision != null)
                {
                    // Both ids go into the filter unquoted, and the empty sort argument leaves the
                    // rows in the order Select returns them.
                    DataRow[] drTablas = dtSource.Select("IdObjCentro=" + pCentro.IdObjeto.ToString() + " And IdObjTipoEquipamiento=" + pTipoEquipamiento.IdObjeto.ToString(), "");

                    foreach (DataRow drdataRow in drTablas)
                    {
                        Entidades.Equipamiento odbddTabla = null;
                        odbddTabla = new Equipamiento();

                        odbddTabla.IdObjeto = drdataRow.Field<int>("IdObjeto");
                        // Each entity gets IdObjeto copied from the row and the row itself through
                        // SetDataRow.
                        odbddTabla.SetDataRow(drdataRow);

                        oListEquipamiento.Add(odbddTabla);
                    }
                }



                return oListEquipamiento;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        ///     Obtiene la lista de equipamientos de la revision que cumplen el filtro, en el orden indicado.
        /// </summary>
        /// <param name="filtro">String del filtro a realizar sobre el dataset</param>
        /// <param name="orden">String del order a realizar sobre el dataset</param>
        /// <param name="intTop">Int32 del top</param>
        /// <returns>Lista de equipamientos</returns>
        public override List<Equipamiento> GetAll(string filtro = "", string orden = "", int intTop = 0)
        {
            try
            {
                List<Equipamiento> oListEquipamiento = new List<Equipamiento>();
                if(Data.DataService.DataSourceRevision != null)
                {
                    // filtro and orden follow DataTable.Select syntax: an empty filter returns
                    // every current row of the revision Equipamiento table, and an invalid one
                    // throws and is rethrown.
                    DataRow[] drTablas = Data.DataService.DataSourceRevision.Tables["Equipamiento"].Select(filtro, orden);

                    foreach (DataRow drdataRow in drTablas)
                    {
                        Equipamiento odbddTabla = null;
                        odbddTabla = new Equipamiento();
                        odbddTabla.IdObjeto = drdataRow.Field<int>("IdObjeto");
                        odbddTabla.SetDataRow(drdataRow);

                        oListEquipamiento.Add(odbddTabla);
                    }
                }

                

                return oListEquipamiento;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Obtiene el valor de una propiedad de un equipo de la revision.
        /// </summary>
        /// <param name="strId">Identificador del equipo</param>
        /// <param name="pPropiedad">Nombre de la propiedad</param>
        /// <param name="pTipoDato">Tipo de dato de la propiedad</param>
        /// <returns>Cadena con el valor buscado, vacio si no tiene valor, o null si no se encuentra el equipo.</returns>
        public string GetValor(string strId, string pPropiedad, int pTipoDato = 0)
        {
            try
            {
                string strValorAtributo = null;
                // The revision data source only has to exist; the row itself comes from
                // oDicEquipos, so equipment never cached by GetByID yields null.
                if (Data.DataService.DataSourceRevision != null)
                {
                    DataTable dtEquipamiento = Data.DataService.DataSourceRevision.Tables["Equipamiento"];

                    DataRow drRegistroEquipo = null;

                    if (Data.DataService.oDicEquipos.ContainsKey(Convert.ToInt32(strId)))
                    {
                        drRegistroEquipo = Data.DataService.oDicEquipos[Convert.ToInt32(strId)];

                        if (drRegistroEquipo != null)
                        {
                            // Reading a column the row lacks throws ArgumentException, which is
                            // rethrown to the caller.
                            if (drRegistroEquipo[pPropiedad] != DBNull.Value)
                            {
                                strValorAtributo = drRegistroEquipo[pPropiedad].ToString();

                                // Type 4 maps the texts 0 and 1 to NO and SI; any other text, such
                                // as 2 or True, is returned unchanged.
                                if (pTipoDato == 4)
                                {
                                    if (strValorAtributo == "0")
                                    {
                                        strValorAtributo = "NO";
                                    }
                                    else
                                        if (strValorAtributo == "1")
                                    {
                                        strValorAtributo = "SI";
                                    }
                                }
                            }
                            else
                            {
                                // An empty string marks a column without value, unlike the null
                                // returned for an equipment that was never cached.
                                strValorAtributo = "";
                            }
                        }
                    }
                }

                return strValorAtributo;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Convierte un valor al tipo de dato compatible correspondiente.
        /// </summary>
        /// <param name="pValor">Valor a convertir</param>
        /// <returns></returns>
        private object CompatibilizarValor(object pValor)
            {
                try
                {
                    object objResultado;
                    string nameType = pValor.GetType().Name;
                    // Chooses by the lower-cased runtime type name of pValor, so a null argument
                    // throws NullReferenceException here, which is rethrown.
                    switch (nameType.ToLower())
                    {
                        case "decimal":
                            objResultado = (Double)pValor;
                            break;
                        case "float":
                            objResultado = (Double)pValor;
                            break;
                        case "byte":
                            objResultado = pValor;
                            break;
                        case "datetime":
                            try
                            {
                                // DateTime values become text through ToShortDateString2; if that
                                // conversion throws, the value's text is parsed back with
                                // ToDateTime and formatted the same way.
                                objResultado = Convert.ToDateTime(pValor).ToShortDateString2();
                            }
                            catch (Exception)
                            {
                                objResultado = pValor.ToString().ToDateTime().ToShortDateString2();
                            }
                            break;
                        // Any other type, such as string or int, comes back unchanged, as does a
                        // byte above.
                        default:
                            objResultado = pValor;
                            break;
                    }

                    return objResultado;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            /// <summary>
            ///     Método que devuelve los equipamientos, que tienen al menos un ResultadoRevision pre-cargado, de una revision y cierto estado, del tipo de equipamiento pasado como parámetro
            /// </summary>
            /// <param name="pRevision">Revision de donde se obtendran los equipamientos</param>
            /// <param name="pTipoEquipamiento">Tipo de equipamiento de los equipamientos a devolver</param>
            /// <returns></returns>
            public List<Equipamiento> GetAll(Revision pRevision, TipoEquipamiento pTipoEquipamiento)
            {
                try
                {
                    Dictionary<int, Equipamiento> dicIdEquipamiento = new Dictionary<int, Equipamiento>();
                    // Obtenemos todos los resultados que esten relacionados con la revision
                    List<ResultadoRevision> oListResultadoRevisionAux = new List<ResultadoRevision>();
                    // Starts from every result row of the revision, so only equipment with at
                    // least one ResultadoRevision row can appear.
                    oListResultadoRevisionAux = oRevisionResultadosNE.GetAll2("IdObjRevision=" +
                                                                                                        pRevision.IdObjeto.ToString());

                    List<Equipamiento> oListEquipamientoAux = new List<Equipamiento>();

                    // Extraemos los equipamientos que apuntan a esos resultadorevision y marcamos en un Dictionary para no repetir
                    foreach (ResultadoRevision oResultadoRevisionItem in oListResultadoRevisionAux)
                    {
                        // completo false skips loading type and centre, and makes a missing
                        // equipment come back as null instead of throwing.
                        oResultadoRevisionItem.Equipamiento = GetByID(oResultadoRevisionItem.GetValor<int>("idObjEquipamiento").ToString(),false);
                        // The dictionary keeps each equipment once, in first-seen order: results
                        // for equipment 5, 5 and 8 of the wanted type give 5 and 8.
                        if (oResultadoRevisionItem.Equipamiento != null)
                        {
                            //Comprobamos que el tipo de equipamiento que poseen, es igual al pasado como parámetro y que no lo hayamos agregado antes, de
                            //ser asi, lo agregamos
                            if ((oResultadoRevisionItem.Equipamiento.GetValor<int>("IdObjTipoEquipamiento")) == pTipoEquipamiento.IdObjeto && !dicIdEquipamiento.ContainsKey(oResultadoRevisionItem.Equipamiento.IdObjeto))
                            {
                                //Agregamos el equipo
                                oListEquipamientoAux.Add(oResultadoRevisionItem.Equipamiento);
                                //Lo almacenamos en el diccionario
                                dicIdEquipamiento.Add(oResultadoRevisionItem.Equipamiento.IdObjeto, oResultadoRevisionItem.Equipamiento);
                            }
                        }
                    }

                    return oListEquipamientoAux;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            /// <summary>
            /// Obtiene un numerico con la cantidad de equipamientos distintos con resultados en la revisión indicada.
            /// </summary>
            /// <param name="pRevision">Revisión en curso</param>
            /// <param name="pTipoEquipamiento">Entidad Tipo de Equipamiento</param>
            /// <returns>Cantidad de equipos revisados en la filtracion en curso.</returns>
            public int CountRevisados(Revision pRevision, TipoEquipamiento pTipoEquipamiento)
            {
                try
                {
                    int cantRevisados = 0;
                    DataTable dtResultadosRevision = oRevisionResultadosNE.GetDataTable();

                    // Counts distinct equipment ids among live result rows of the revision: rows
                    // for equipment 5, 5 and 8 give 2. The state test comes before the Field
                    // reads, which throw on a Deleted row.
                    var q = from dataRow in dtResultadosRevision.AsEnumerable()
                                where dataRow.RowState != DataRowState.Deleted
                                   && dataRow.RowState != DataRowState.Detached
                            where dataRow.Field<int>("IdObjRevision").Equals(pRevision.IdObjeto)
                            select dataRow.Field<int>("IdObjEquipamiento");

                    int listaRevisados = q.Distinct().Count();

                    cantRevisados = listaRevisados;

                    return cantRevisados;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        /// <summary>
        /// Counts distinct equipment with result rows in one revision, joined to the equipment
        /// table and without retired equipment. A zone or group of 0 turns that filter off, so four
        /// query variants cover the combinations.
        /// </summary>
        public int GetCountEnRevision(int pRevision, int pTipoEquipamiento, int pZona = 0, int pConjunto = 0)
        {
            try
            {
                int cantRevisados = 0;
                Dictionary<int, int> dicIdEquipamiento = new Dictionary<int, int>();

                DataTable dtEquipos = GetDataTable();
                // Retired equipment is excluded through this table's primary key, compared with
                // the equipment IdObjeto.
                DataTable oDataTableEquiposRetirados = oEquipamientoRetiradoNE.GetDataTableRetiradosRevision();
                int listaRevisados = 0;

                if (pZona == 0)
                {
                    if (pConjunto == 0)
                    {
                        DataTable dtResultadosRevision = oRevisionResultadosNE.GetDataTable();
                        // The two from clauses pair every result row with every equipment row
                        // before filtering, so the work grows with the product of both table
                        // sizes.
                        listaRevisados = (from r in dtResultadosRevision.AsEnumerable()
                                          where r.RowState != DataRowState.Deleted
                                             && r.RowState != DataRowState.Detached
                                          from e in dtEquipos.AsEnumerable()
                                          where e.RowState != DataRowState.Deleted
                                             && e.RowState != DataRowState.Detached
                                          where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                                          where r.Field<int>("IdObjRevision").Equals(pRevision)
                                          where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                                          select r.Field<int>("IdObjEquipamiento")).Distinct().Count();
                    }
                    else
                    {
                        DataTable dtResultadosRevision = oRevisionResultadosNE.GetDataTable();
                        // With group 4, only equipment whose IdObjGrupoEquipamiento is 4 is
                        // counted.
                        listaRevisados = (from r in dtResultadosRevision.AsEnumerable()
                                          where r.RowState != DataRowState.Deleted
                                             && r.RowState != DataRowState.Detached
                                          from e in dtEquipos.AsEnumerable()
                                          where e.RowState != DataRowState.Deleted
                                             && e.RowState != DataRowState.Detached
                                          where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                                          where r.Field<int>("IdObjRevision").Equals(pRevision)
                                          where e.Field<int>("IdObjGrupoEquipamiento").Equals(pConjunto)
                                          where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                                          select r.Field<int>("IdObjEquipamiento")).Distinct().Count();
                    }
                }
                else
                {
                    if (pConjunto == 0)
                    {
                        DataTable dtResultadosRevision = oRevisionResultadosNE.GetDataTable();
                        // With zone 4, only equipment whose IdObjZona_Centro is 4 is counted.
                        listaRevisados = (from r in dtResultadosRevision.AsEnumerable()
                                          where r.RowState != DataRowState.Deleted
                                             && r.RowState != DataRowState.Detached
                                          from e in dtEquipos.AsEnumerable()
                                          where e.RowState != DataRowState.Deleted
                                             && e.RowState != DataRowState.Detached
                                          where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                                          where r.Field<int>("IdObjRevision").Equals(pRevision)
                                          where e.Field<int>("IdObjZona_Centro").Equals(pZona)
                                          where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                                          select r.Field<int>("IdObjEquipamiento")).Distinct().Count();
                    }
                    else
                    {
                        DataTable dtResultadosRevision = oRevisionResultadosNE.GetDataTable();
                        // Both filters apply: the equipment has to be in the group and in the
                        // zone.
                        listaRevisados = (from r in dtResultadosRevision.AsEnumerable()
                                          where r.RowState != DataRowState.Deleted
                                             && r.RowState != DataRowState.Detached
                                          from e in dtEquipos.AsEnumerable()
                                          where e.RowState != DataRowState.Deleted
                                             && e.RowState != DataRowState.Detached
                                          where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                                          where r.Field<int>("IdObjRevision").Equals(pRevision)
                                          where e.Field<int>("IdObjGrupoEquipamiento").Equals(pConjunto)
                                          where e.Field<int>("IdObjZona_Centro").Equals(pZona)
                                          where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                                          select r.Field<int>("IdObjEquipamiento")).Distinct().Count();
                    }
                }

                cantRevisados = listaRevisados;
               

                return cantRevisados;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Same count as the single-revision overload over every revision in pListRevision; an
        /// equipment with results in two listed revisions is counted once.
        /// </summary>
        public int GetCountEnRevision(List<int> pListRevision, int pTipoEquipamiento, int pZona = 0, int pConjunto = 0)
        {
            try
            {
                int cantRevisados = 0;
                Dictionary<int, int> dicIdEquipamiento = new Dictionary<int, int>();

                DataTable dtEquipos = GetDataTable();
                DataTable oDataTableEquiposRetirados = oEquipamientoRetiradoNE.GetDataTableRetiradosRevision();
                int listaRevisados = 0;

                //Si no se filtra por zona ni conjunto le paso todos los equipos para que busque por todos
                if (pZona == 0)
                {
                    //Si no se filtra por conjunto le paso todos los equipos para que busque por todos
                    if (pConjunto == 0)
                    {
                        DataTable dtResultadosRevision = oRevisionResultadosNE.GetDataTable();
                        listaRevisados = (from r in dtResultadosRevision.AsEnumerable()
                                          where r.RowState != DataRowState.Deleted
                                             && r.RowState != DataRowState.Detached
                                          from e in dtEquipos.AsEnumerable()
                                          where e.RowState != DataRowState.Deleted
                                             && e.RowState != DataRowState.Detached
                                          where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                                          where pListRevision.Contains(r.Field<int>("IdObjRevision"))
                                          where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                                          select r.Field<int>("IdObjEquipamiento")).Distinct().Count();
                    }
                    else
                    {
                        DataTable dtResultadosRevision = oRevisionResultadosNE.GetDataTable();
                        listaRevisados = (from r in dtResultadosRevision.AsEnumerable()
                                          where r.RowState != DataRowState.Deleted
                                             && r.RowState != DataRowState.Detached
                                          from e in dtEquipos.AsEnumerable()
                                          where e.RowState != DataRowState.Deleted
                                             && e.RowState != DataRowState.Detached
                                          where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                                          where pListRevision.Contains(r.Field<int>("IdObjRevision"))
                                          where e.Field<int>("IdObjGrupoEquipamiento").Equals(pConjunto)
                                          where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                                          select r.Field<int>("IdObjEquipamiento")).Distinct().Count();
                    }
                }
                else
                {
                    //Si no se filtra por conjunto le paso todos los equipos para que busque por todos
                    if (pConjunto == 0)
                    {
                        DataTable dtResultadosRevision = oRevisionResultadosNE.GetDataTable();
                        listaRevisados = (from r in dtResultadosRevision.AsEnumerable()
                                          where r.RowState != DataRowState.Deleted
                                             && r.RowState != DataRowState.Detached
                                          from e in dtEquipos.AsEnumerable()
                                          where e.RowState != DataRowState.Deleted
                                             && e.RowState != DataRowState.Detached
                                          where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                                          where pListRevision.Contains(r.Field<int>("IdObjRevision"))
                                          where e.Field<int>("IdObjZona_Centro").Equals(pZona)
                                          where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                                          select r.Field<int>("IdObjEquipamiento")).Distinct().Count();
                    }
                    else
                    {
                        DataTable dtResultadosRevision = oRevisionResultadosNE.GetDataTable();
                        listaRevisados = (from r in dtResultadosRevision.AsEnumerable()
                                          where r.RowState != DataRowState.Deleted
                                             && r.RowState != DataRowState.Detached
                                          from e in dtEquipos.AsEnumerable()
                                          where e.RowState != DataRowState.Deleted
                                             && e.RowState != DataRowState.Detached
                                          where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                                          where pListRevision.Contains(r.Field<int>("IdObjRevision"))
                                          where e.Field<int>("IdObjGrupoEquipamiento").Equals(pConjunto)
                                          where e.Field<int>("IdObjZona_Centro").Equals(pZona)
                                          where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                                          select r.Field<int>("IdObjEquipamiento")).Distinct().Count();
                    }
                }

                cantRevisados = listaRevisados;


                return cantRevisados;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Obtenemos la lista de equipamientos con sus respectivos resultados y revisiones cargados
        /// </summary>
        /// <param name="pRevision">Revision de donde se obtendran los equipamientos</param>
        /// <param name="pTipoEquipamiento">Tipo de equipamiento de los equipamientos a devolver</param>
        /// <returns>Lista de equipamientos</returns>
        public List<Equipamiento> GetAll2(int pRevision, TipoEquipamiento pTipoEquipamiento, string pAtributoOrden = "Nroorden", int pOrden = (int)eOrden.Ascendente, int pZona = 0, int pConjunto = 0)
        {
            try
            {

                Dictionary<int, int> dicIdEquipamiento = new Dictionary<int, int>();
                // Obtenemos todos los resultados que esten relacionados con la revision
                List<Equipamiento> oListEquipamientoAux = new List<Equipamiento>();

                // The list comes from EquipamientoRevisar rows, so equipment assigned to the
                // revision appears even before any result is recorded for it.
                DataTable dtEquipos = GestorArchivos.ArchivoDatRevision.Ds.Tables["EquipamientoRevisar"];
                DataTable oDataTableEquiposRetirados = oEquipamientoRetiradoNE.GetDataTableRetiradosRevision();
                DataTable oDataTableEquipos = GetDataTable();
                IEnumerable<DataRow> q = null;

                if (pZona == 0)
                {
                    if (pConjunto == 0)
                    {
                        // Distinct compares DataRow references, so each equipment row appears once
                        // even when EquipamientoRevisar lists it more than once for the revision.
                        q = (from r in dtEquipos.AsEnumerable()
                             where r.RowState != DataRowState.Deleted
                                && r.RowState != DataRowState.Detached
                             from e in oDataTableEquipos.AsEnumerable()
                             where e.RowState != DataRowState.Deleted
                                && e.RowState != DataRowState.Detached
                             where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                             where r.Field<int>("IdObjRevision").Equals(pRevision)
                            where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                            select e).Distinct<DataRow>();
                    }
                    else
                    {
                        q = (from r in dtEquipos.AsEnumerable()
                             where r.RowState != DataRowState.Deleted
                             && r.RowState != DataRowState.Detached
                             from e in oDataTableEquipos.AsEnumerable()
                             where e.RowState != DataRowState.Deleted
                             && e.RowState != DataRowState.Detached
                             where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                             where r.Field<int>("IdObjRevision").Equals(pRevision)
                             where e.Field<int>("IdObjGrupoEquipamiento").Equals(pConjunto)
                             where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                             select e).Distinct<DataRow>();
                    }
                }
                else
                {
                    if (pConjunto == 0)
                    {
                        q = (from r in dtEquipos.AsEnumerable()
                             where r.RowState != DataRowState.Deleted
                                && r.RowState != DataRowState.Detached
                             from e in oDataTableEquipos.AsEnumerable()
                             where e.RowState != DataRowState.Deleted
                                && e.RowState != DataRowState.Detached
                             where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                             where r.Field<int>("IdObjRevision").Equals(pRevision)
                            where e.Field<int>("IdObjZona_Centro").Equals(pZona)
                             where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                            select e).Distinct<DataRow>();
                    }
                    else
                    {
                        q = (from r in dtEquipos.AsEnumerable()
                             where r.RowState != DataRowState.Deleted
                                && r.RowState != DataRowState.Detached
                             from e in oDataTableEquipos.AsEnumerable()
                             where e.RowState != DataRowState.Deleted
                                && e.RowState != DataRowState.Detached
                             where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                             where r.Field<int>("IdObjRevision").Equals(pRevision)
                             where e.Field<int>("IdObjGrupoEquipamiento").Equals(pConjunto)
                             where e.Field<int>("IdObjZona_Centro").Equals(pZona)
                             where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                             select e).Distinct<DataRow>();
                    }
                }

                DataRow[] datarows = null;
                // Materialised once so the fallback below can reuse the same rows without running
                // the join again.
                datarows = q.ToArray();

                IOrderedEnumerable<DataRow> result = null;
                // Sorted by the value of the pAtributoOrden column, ascending only when pOrden is
                // 0.
                if (pOrden == (int)eOrden.Ascendente)
                {
                    result = from row in datarows
                             orderby row[pAtributoOrden]
                             select row;
                }
                else
                {
                    result = from row in datarows
                             orderby row[pAtributoOrden] descending
                             select row;
                }

                Equipamiento oEquipamientoAux = null;

                // The ordering runs in full at the first step of the foreach, so if it throws, for
                // an unknown column or values that cannot be compared with each other, no entity
                // has been added yet and the catch builds the list from the unsorted rows instead.
                try
                {
                    foreach (DataRow dtEquipo in result)
                    {
                        oEquipamientoAux = new Equipamiento();
                        oEquipamientoAux.IdObjeto = dtEquipo.Field<int>("IdObjeto");
                        oEquipamientoAux.SetDataRow(dtEquipo);
                        oListEquipamientoAux.Add(oEquipamientoAux);
                    }
                }
                catch
                {

                    // Unsorted fallback, in the order the join produced the rows.
                    foreach (DataRow dtEquipo in datarows)
                    {


                        oEquipamientoAux = new Equipamiento();
                        oEquipamientoAux.IdObjeto = dtEquipo.Field<int>("IdObjeto");
                        oEquipamientoAux.SetDataRow(dtEquipo);
                        oListEquipamientoAux.Add(oEquipamientoAux);
                    }
                }

                return oListEquipamientoAux;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// True when a type with this id names the given parent directly; a grandchild two levels
        /// down gives false.
        /// </summary>
        private bool esTipoEquipamientoHijo(int pIdTipoEquipoHijo, int pIdTipoEquipamientoPadre)
        {
            try
            {
                int cantidadEquiposHijos = oTipoEquipamientoNE.GetCount("IdObjeto=" + pIdTipoEquipoHijo.ToString() + " AND "
                                                                         + " IdObjTipoEquipamiento_Padre=" + pIdTipoEquipamientoPadre.ToString());
                if (cantidadEquiposHijos > 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Counts distinct equipment with results in any revision oRevisionNE finds for the centre,
        /// system type, planned date, periodicity and code, with the usual zone and group filters.
        /// </summary>
        public int GetCantEquipamientosSistemaRevision(DateTime pFechaPrevista, int pCentro, int pPeriodicidad, int pIdTipoEquipamientoSistema, int pOrden = (int)eOrden.Ascendente, int pZona = 0, int pConjunto = 0, string pCodigoRevision = "")
        {
            try
            {
                int cantRevisados = 0;
                // revisiones holds the ids of the revisions oRevisionNE finds for these arguments;
                // the zone and group filters are applied in the queries below.
                int[] revisiones = oRevisionNE.GetRevisionesCentroTipoEquipamientoSistema(pCentro,
                    pIdTipoEquipamientoSistema, pFechaPrevista, pPeriodicidad, 0, pCodigoRevision);

                DataTable oDataTableEquiposRetirados = oEquipamientoRetiradoNE.GetDataTableRetiradosRevision();

                DataTable dtResultadosRevision = oRevisionResultadosNE.GetDataTable();
                DataTable dtEquipos = GetDataTable();
                IEnumerable<DataRow> q = null;
                if (pZona == 0)
                {
                    if (pConjunto == 0)
                    {
                        // Counts distinct equipment rows with at least one live result in any of
                        // these revisions, minus retired equipment, with zone and group filters as
                        // in GetCountEnRevision.
                        q = (from r in dtResultadosRevision.AsEnumerable()
                             where r.RowState != DataRowState.Deleted
                                 && r.RowState != DataRowState.Detached
                             from e in dtEquipos.AsEnumerable()
                             where e.RowState != DataRowState.Deleted
                                 && e.RowState != DataRowState.Detached
                             where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                             where revisiones.Contains(r.Field<int>("IdObjRevision"))
                            where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                            select e).Distinct<DataRow>();
                    }
                    else
                    {
                        q = (from r in dtResultadosRevision.AsEnumerable()
                             where r.RowState != DataRowState.Deleted
                                && r.RowState != DataRowState.Detached
                             from e in dtEquipos.AsEnumerable()
                             where e.RowState != DataRowState.Deleted
                                && e.RowState != DataRowState.Detached
                             where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                             where revisiones.Contains(r.Field<int>("IdObjRevision"))
                             where e.Field<int>("IdObjGrupoEquipamiento").Equals(pConjunto)
                            where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                            select e).Distinct<DataRow>();
                    }

                }
                else
                {
                    if (pConjunto == 0)
                    {
                        q = (from r in dtResultadosRevision.AsEnumerable()
                             where r.RowState != DataRowState.Deleted
                             from e in dtEquipos.AsEnumerable()
                             where e.RowState != DataRowState.Deleted
                                && e.RowState != DataRowState.Detached
                             where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                             where revisiones.Contains(r.Field<int>("IdObjRevision"))
                             where e.Field<int>("IdObjZona_Centro").Equals(pZona)
                            where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                            select e).Distinct<DataRow>();
                    }
                    else
                    {
                        q = (from r in dtResultadosRevision.AsEnumerable()
                             where r.RowState != DataRowState.Deleted
                                 && r.RowState != DataRowState.Detached
                             from e in dtEquipos.AsEnumerable()
                             where e.RowState != DataRowState.Deleted
                                 && e.RowState != DataRowState.Detached
                             where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                             where revisiones.Contains(r.Field<int>("IdObjRevision"))
                             where e.Field<int>("IdObjGrupoEquipamiento").Equals(pConjunto)
                             where e.Field<int>("IdObjZona_Centro").Equals(pZona)
                            where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                            select e).Distinct<DataRow>();
                    }
                }
                // Equipment with results in three of the revisions still counts once.
                cantRevisados = q.Distinct().Count();

                return cantRevisados;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Obtenemos la lista de equipamientos de las revisiones generadas por el sistema para un centro y tipo de equipamiento
        /// </summary>
        /// <param name="pEquipos">Identificadores de los equipos obtenidos</param>
        /// <param name="pDicRevisiones">Revision a la que pertenece cada equipo</param>
        /// <param name="pRevisiones">Revisiones generadas por el sistema</param>
        /// <returns>Lista de equipamientos</returns>
        public List<Equipamiento> GetEquipamientosSistemaRevision(DateTime pFechaPrevista, int pCentro, int pPeriodicidad,
                                                                    int pIdTipoEquipamientoSistema, ref int[] pEquipos, ref Dictionary<int, int> pDicRevisiones,
                                                                    string pAtributoOrden = "Nroorden", int pOrden = (int)eOrden.Ascendente,
                                                                    int pZona = 0, int pConjunto = 0, int[] pRevisiones = null,
                                                                    bool pCrearListaEquipos = true, string pCodigoRevision = "")
        {
            try
            {
                int[] revisiones = null;
                // A caller can pass revision ids it already has; otherwise they are looked up,
                // here with pZona passed on.
                if (pRevisiones != null)
                {
                    revisiones = pRevisiones;
                }
                else
                {
                    revisiones = oRevisionNE.GetRevisionesCentroTipoEquipamientoSistemaNew(pCentro,
                        pIdTipoEquipamientoSistema, pFechaPrevista, pPeriodicidad, pZona, pCodigoRevision);
                }

                DataTable oDataTableEquiposRetirados = oEquipamientoRetiradoNE.GetDataTableRetiradosRevision();

                // Obtenemos todos los resultados que esten relacionados con la revision
                List<Equipamiento> oListEquipamientoAux = new List<Equipamiento>();
                DataRow[] result = null;

                //Estas 3 tablas un problema muy grave de concurrencia, pues pueden cambiar sus valores entre las distintas llamadas a este 
                //método, por lo que hay que verificar, antes de usarlo, que la tabla tenga valores y se le pasan como parámetros.
                //Ej si se está ejecutando esto dentro de un ciclo, se corre el riesgo de que nunca haya valores en el o los momentos de la carga
                //de la tabal y por lo tanto los parámetros calculados a través de éstas tablas no sirvan.
                DataTable dtResultadosRevision = oResultadoRevisionNE.GetDataTable();
                DataTable dtEquipos = GetDataTable();
                DataTable tablaRevisiones = oRevisionNE.GetDataTable();

                string equipfiltro = "";

                // Equipment comes from EquipamientoRevisar rows of these revisions joined to the
                // equipment table, minus retired equipment.
                DataTable dtEquiposRevisar = GestorArchivos.ArchivoDatRevision.Ds.Tables["EquipamientoRevisar"];
                DataTable Tbl_RevisionesDataTable = GetDataTable();
                IEnumerable<DataRow> q = null;
                Dictionary<int, int> dic_grupo_revicion_Actualizado = null;
                if (pZona == 0)
                {
                    if (pConjunto == 0)
                    {
                        // The dictionary built next maps each equipment id to the IdObjRevision of
                        // its first EquipamientoRevisar row among revisions whose Codigo equals
                        // pCodigoRevision; it is filtered by that code, not by the revisiones
                        // array. Equipment 5 listed under revisions 11 and 12 of that code maps to
                        // whichever row comes first in the table.
                        q = (from r in dtEquiposRevisar.AsEnumerable()
                             where r.RowState != DataRowState.Deleted
                                 && r.RowState != DataRowState.Detached
                             from e in dtEquipos.AsEnumerable()
                             where e.RowState != DataRowState.Deleted
                                 && e.RowState != DataRowState.Detached
                             where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                             where revisiones.Contains(r.Field<int>("IdObjRevision"))
                             where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                             select e);

                        //Contruyendo el diccionario que contiene a cuál grupo revisión pertenece cada equipo
                        dic_grupo_revicion_Actualizado = (from r in dtEquiposRevisar.AsEnumerable()
                                                          where r.RowState != DataRowState.Deleted
                                                              && r.RowState != DataRowState.Detached
                                                          from e in dtEquipos.AsEnumerable()
                                                          where e.RowState != DataRowState.Deleted
                                                              && e.RowState != DataRowState.Detached
                                                          where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                                                          where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                                                          from rev in tablaRevisiones.AsEnumerable()
                                                          where rev.Field<int>("IdObjeto") == r.Field<int>("IdObjRevision")
                                                          where rev.Field<string>("Codigo").Equals(pCodigoRevision)
                                                          group r by r.Field<int>("IdObjEquipamiento") into g
                                                          select new { IdObjEquipamiento = g.Key, IdObjRevision = g.First().Field<int>("IdObjRevision") }).ToDictionary(x => x.IdObjEquipamiento, x => x.IdObjRevision);

                    }
                    else
                    {
                        q = (from r in dtEquiposRevisar.AsEnumerable()
                             where r.RowState != DataRowState.Deleted
                                 && r.RowState != DataRowState.Detached
                             from e in dtEquipos.AsEnumerable()
                             where e.RowState != DataRowState.Deleted
                                 && e.RowState != DataRowState.Detached
                             where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                             where revisiones.Contains(r.Field<int>("IdObjRevision"))
                             where e.Field<int>("IdObjGrupoEquipamiento").Equals(pConjunto)
                             where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                             select e);

                        //Contruyendo el diccionario que contiene a cuál grupo revisión pertenece cada equipo
                        dic_grupo_revicion_Actualizado = (from r in dtEquiposRevisar.AsEnumerable()
                                                          where r.RowState != DataRowState.Deleted
                                                              && r.RowState != DataRowState.Detached
                                                          from e in dtEquipos.AsEnumerable()
                                                          where e.RowState != DataRowState.Deleted
                                                              && e.RowState != DataRowState.Detached
                                                          where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                                                          where e.Field<int>("IdObjGrupoEquipamiento").Equals(pConjunto)
                                                          where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                                                          from rev in tablaRevisiones.AsEnumerable()
                                                          where rev.Field<int>("IdObjeto") == r.Field<int>("IdObjRevision")
                                                          where rev.Field<string>("Codigo").Equals(pCodigoRevision)
                                                          group r by r.Field<int>("IdObjEquipamiento") into g
                                                          select new { IdObjEquipamiento = g.Key, IdObjRevision = g.First().Field<int>("IdObjRevision") }).ToDictionary(x => x.IdObjEquipamiento, x => x.IdObjRevision);

                    }

                }
                else
                {
                    if (pConjunto == 0)
                    {
                        q = (from r in dtEquiposRevisar.AsEnumerable()
                             where r.RowState != DataRowState.Deleted
                                 && r.RowState != DataRowState.Detached
                             from e in dtEquipos.AsEnumerable()
                             where e.RowState != DataRowState.Deleted
                                 && e.RowState != DataRowState.Detached
                             where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                             where revisiones.Contains(r.Field<int>("IdObjRevision"))
                             where e.Field<int>("IdObjZona_Centro").Equals(pZona)
                             where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                             select e);

                        //Contruyendo el diccionario que contiene a cuál grupo revisión pertenece cada equipo
                        dic_grupo_revicion_Actualizado = (from r in dtEquiposRevisar.AsEnumerable()
                                                          where r.RowState != DataRowState.Deleted
                                                              && r.RowState != DataRowState.Detached
                                                          from e in dtEquipos.AsEnumerable()
                                                          where e.RowState != DataRowState.Deleted
                                                              && e.RowState != DataRowState.Detached
                                                          where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                                                          where e.Field<int>("IdObjZona_Centro").Equals(pZona)
                                                          where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                                                          from rev in tablaRevisiones.AsEnumerable()
                                                          where rev.Field<int>("IdObjeto") == r.Field<int>("IdObjRevision")
                                                          where rev.Field<string>("Codigo").Equals(pCodigoRevision)
                                                          group r by r.Field<int>("IdObjEquipamiento") into g
                                                          select new { IdObjEquipamiento = g.Key, IdObjRevision = g.First().Field<int>("IdObjRevision") }).ToDictionary(x => x.IdObjEquipamiento, x => x.IdObjRevision);

                    }
                    else
                    {
                        q = (from r in dtEquiposRevisar.AsEnumerable()
                             where r.RowState != DataRowState.Deleted
                             from e in dtEquipos.AsEnumerable()
                             where e.RowState != DataRowState.Deleted
                                 && e.RowState != DataRowState.Detached
                             where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                             where revisiones.Contains(r.Field<int>("IdObjRevision"))
                             where e.Field<int>("IdObjGrupoEquipamiento").Equals(pConjunto)
                             where e.Field<int>("IdObjZona_Centro").Equals(pZona)
                             where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                             select e);

                        //Contruyendo el diccionario que contiene a cuál grupo revisión pertenece cada equipo
                        dic_grupo_revicion_Actualizado = (from r in dtEquiposRevisar.AsEnumerable()
                                                          where r.RowState != DataRowState.Deleted
                                                          from e in dtEquipos.AsEnumerable()
                                                          where e.RowState != DataRowState.Deleted
                                                              && e.RowState != DataRowState.Detached
                                                          where r.Field<int>("IdObjEquipamiento") == e.Field<int>("IdObjeto")
                                                          where e.Field<int>("IdObjGrupoEquipamiento").Equals(pConjunto)
                                                          where e.Field<int>("IdObjZona_Centro").Equals(pZona)
                                                          where !oDataTableEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto"))
                                                          from rev in tablaRevisiones.AsEnumerable()
                                                          where rev.Field<int>("IdObjeto") == r.Field<int>("IdObjRevision")
                                                          where rev.Field<string>("Codigo").Equals(pCodigoRevision)
                                                          group r by r.Field<int>("IdObjEquipamiento") into g
                                                          select new { IdObjEquipamiento = g.Key, IdObjRevision = g.First().Field<int>("IdObjRevision") }).ToDictionary(x => x.IdObjEquipamiento, x => x.IdObjRevision);

                    }
                }




                // The caller's dictionary is replaced, not merged, through the ref parameter.
                pDicRevisiones = dic_grupo_revicion_Actualizado;


                // The unsorted sequence is kept for the fallback; like q it is deferred, so it
                // runs again when the fallback enumerates it.
                IEnumerable<DataRow> qSinOrden = q;
                if (pOrden == (int)eOrden.Ascendente)
                {
                    q = from d in q
                        orderby d[pAtributoOrden]
                        select d;
                }
                else
                {
                    q = from d in q
                        orderby d[pAtributoOrden] descending
                        select d;
                }
                Equipamiento oEquipamientoAux = null;
                List<int> oListInt = new List<int>();

                try
                {
                    // As in GetAll2, the sort runs in full before the first row is handed out, so
                    // a failing comparison sends the catch to the unsorted sequence with nothing
                    // added yet.
                    foreach (DataRow dtEquipo in q)
                    {
                        int idObjEq = dtEquipo.Field<int>("IdObjeto");
                        // With pCrearListaEquipos false no entities are built; only the ids are
                        // collected and the returned list is empty.
                        if (pCrearListaEquipos)
                        {
                            oEquipamientoAux = new Equipamiento();
                            oEquipamientoAux.IdObjeto = idObjEq;
                            oEquipamientoAux.SetDataRow(dtEquipo);
                            oListEquipamientoAux.Add(oEquipamientoAux);
                        }

                        // Builds an OR filter over the ids: equipment 5 and 8 give
                        // (IdObjEquipamiento=5 OR IdObjEquipamiento=8) once the closing
                        // parenthesis is added after the loop.
                        if (equipfiltro == "")
                        {
                            equipfiltro = "(IdObjEquipamiento=" + idObjEq.ToString();
                        }
                        else
                        {
                            equipfiltro = equipfiltro + " OR IdObjEquipamiento=" + idObjEq.ToString();
                        }
                        oListInt.Add(idObjEq);
                    }
                }
                catch
                {

                    foreach (DataRow dtEquipo in qSinOrden)
                    {
                        int idObjEq = dtEquipo.Field<int>("IdObjeto");
                        if (pCrearListaEquipos)
                        {
                            oEquipamientoAux = new Equipamiento();
                            oEquipamientoAux.IdObjeto = idObjEq;
                            oEquipamientoAux.SetDataRow(dtEquipo);
                            oListEquipamientoAux.Add(oEquipamientoAux);
                        }

                        if (equipfiltro == "")
                        {
                            equipfiltro = "(IdObjEquipamiento=" + idObjEq.ToString();
                        }
                        else
                        {
                            equipfiltro = equipfiltro + " OR IdObjEquipamiento=" + idObjEq.ToString();
                        }
                        oListInt.Add(idObjEq);
                    }
                }

                if (equipfiltro != "")
                {
                    equipfiltro = equipfiltro + ")";
                }
                // pEquipos receives the ids in output order, which is sorted when the sort
                // succeeded.
                pEquipos = oListInt.ToArray();

                return oListEquipamientoAux;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #region ResultadosRevision

        /// <summary>
        /// Reestablece el valor de NumAnomalias de un DataRow de un EquipamientoRevisado
        /// </summary>
        /// <param name="pIdEquipo">Identifcador del equipo</param>
        /// <param name="pIdRevision">Identifcador de la revisión</param>
        public static void ResetAnomalias(int pIdEquipo, int pIdRevision)
        {
            try
            {
                if (GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains("EquipamientoRevisar"))
                {
                    DataTable dtEquiposRevisados = GestorArchivos.ArchivoDatRevision.Ds.Tables["EquipamientoRevisar"];

                    if (dtEquiposRevisados != null)
                    {

                        // GetEquipoRevisado gives the live row of this equipment and revision, or
                        // null, in which case nothing changes.
                        DataRow drEquipoRevisado = GetEquipoRevisado(pIdEquipo, pIdRevision);

                        if (drEquipoRevisado != null)
                        {
                            drEquipoRevisado.SetField<int>("Anomalias", 0);
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Obtiene la cantidad de equipos revisados de cierta revisión
        /// </summary>
        /// <param name="pIdEquipos">Identifcadores de los equipos</param>
        /// <param name="pIdRevision">Identifcadores de las revisiones</param>
        public static int GetCantEquiposRevisados(int[] pIdEquipos, int[] pIdRevision)
        {
            try
            {
                int intCantRevisados = 0;
                if (GestorArchivos.ArchivoDatRevision.Ds != null && GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains("EquipamientoRevisar"))
                {
                    DataTable dtEquiposRevisados = GestorArchivos.ArchivoDatRevision.Ds.Tables["EquipamientoRevisar"];
                    if (dtEquiposRevisados != null)
                    {
                        // Counts EquipamientoRevisar rows with Revisado 2 whose equipment and
                        // revision are both in the arrays. It counts rows, so equipment 5 fully
                        // reviewed in revisions 11 and 12 adds 2. Field<byte> needs the column to
                        // be byte.
                        var q = dtEquiposRevisados.AsEnumerable()
                            .Where(e => e.Field<byte>("Revisado").Equals((byte)2)
                            && pIdEquipos.Contains(e.Field<int>("IdObjEquipamiento"))
                            && pIdRevision.Contains(e.Field<int>("IdObjRevision")));

                        intCantRevisados = q.Count();
                    }
                }

                // 0 when the revision copy or its EquipamientoRevisar table is missing.
                return intCantRevisados;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Obtencion del número de anomalías de un equipamiento durante una revisión. Cambio realizado para eliminar la antigua lectura de este campo
        /// que se contaba equipo por equipo (con sus anomalias). Desde hace rato no se guarda ahi esta informacion, pero el sistema la dejó de usar
        /// sin darse cuenta de momento
        /// </summary>
        /// <param name="pIdEquipo"></param>
        /// <param name="pIdRevision"></param>
        /// <returns></returns>
        public static int GetCantAnomaliasEquipo(int pIdEquipo, int pIdRevision)
        {
            //En base a ResultadoRevisionNE.CantAnomaliasRevision
            try
            {
                int cantAnomalias = 0;
                if (GestorArchivos.ArchivoDatRevision.Ds != null && GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains("EquipamientoRevisar"))
                {
                    DataTable dtEquiposRevisados = GestorArchivos.ArchivoDatRevision.Ds.Tables["EquipamientoRevisar"];
                    if (dtEquiposRevisados != null)
                    {
                        DataRow drEquipoRevisado = GetEquipoRevisado(pIdEquipo, pIdRevision);
                        if (drEquipoRevisado != null)
                        {
                            // Anomalias of the single live row; 0 when there is none.
                            cantAnomalias = drEquipoRevisado.Field<int>("Anomalias");
                        }
                    }
                }
                return cantAnomalias;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Sums Anomalias over every row whose equipment and revision both appear in the arrays:
        /// rows for (5, 11) holding 2 and (8, 11) holding 1 give 3. Empty arrays give 0.
        /// </summary>
        public static int GetCantAnomaliasEquipos(int[] pIdEquipos, int[] pIdRevision)
        {
            //En base a ResultadoRevisionNE.CantAnomaliasRevision
            try
            {
                int cantAnomalias = 0;
                if (GestorArchivos.ArchivoDatRevision.Ds != null && GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains("EquipamientoRevisar"))
                {
                    DataTable dtEquiposRevisados = GestorArchivos.ArchivoDatRevision.Ds.Tables["EquipamientoRevisar"];
                    if (dtEquiposRevisados != null)
                    {
                        // Unlike GetEquipoRevisado, this query has no row-state test.
                        cantAnomalias = (from e in dtEquiposRevisados.AsEnumerable()
                                         where pIdEquipos.Contains(e.Field<int>("IdObjEquipamiento"))
                                         where pIdRevision.Contains(e.Field<int>("IdObjRevision"))
                                         select e.Field<int>("Anomalias")).Sum();
                    }
                }
                return cantAnomalias;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Incrementa el número de anomalías de un equipamiento durante una revisión
        /// </summary>
        /// <param name="pIdEquipo"></param>
        /// <param name="pIdRevision"></param>
        public static void IncrementarAnomalias(int pIdEquipo, int pIdRevision)
        {
            try
            {
                if (GestorArchivos.ArchivoDatRevision.Ds != null && GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains("EquipamientoRevisar"))
                {
                    DataTable dtEquiposRevisados = GestorArchivos.ArchivoDatRevision.Ds.Tables["EquipamientoRevisar"];
                    if (dtEquiposRevisados != null)
                    {
                        DataRow drEquipoRevisado = GetEquipoRevisado(pIdEquipo, pIdRevision);
                        if (drEquipoRevisado != null)
                        {
                            // Adds one to the stored count; a missing row leaves nothing to
                            // change.
                            drEquipoRevisado.SetField<int>("Anomalias", drEquipoRevisado.Field<int>("Anomalias") + 1);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Decrementa el número de anomalías de un equipamiento durante una revisión
        /// </summary>
        /// <param name="pIdEquipo"></param>
        /// <param name="pIdRevision"></param>
        public static void DecrementarAnomalias(int pIdEquipo, int pIdRevision)
        {
            try
            {
                if (GestorArchivos.ArchivoDatRevision.Ds != null && GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains("EquipamientoRevisar"))
                {
                    DataTable dtEquiposRevisados = GestorArchivos.ArchivoDatRevision.Ds.Tables["EquipamientoRevisar"];
                    if (dtEquiposRevisados != null)
                    {
                        DataRow drEquipoRevisado = GetEquipoRevisado(pIdEquipo, pIdRevision);
                        if (drEquipoRevisado != null)
                        {
                            int numAnomAct = drEquipoRevisado.Field<int>("Anomalias");
                            // The count never goes below zero: at 0 the call does nothing, and at
                            // 3 it leaves 2.
                            if (numAnomAct > 0)
                            {
                                drEquipoRevisado.SetField<int>("Anomalias", drEquipoRevisado.Field<int>("Anomalias") - 1);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Modifica el número de anomalías de un equipamiento durante una revisión
        /// </summary>
        /// <param name="pIdEquipo"></param>
        /// <param name="pIdRevision"></param>
        public static void SetCantAnomalias(int pIdEquipo, int pIdRevision, int pAnomalias)
        {
            try
            {
                if (GestorArchivos.ArchivoDatRevision.Ds != null && GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains("EquipamientoRevisar"))
                {
                    DataTable dtEquiposRevisados = GestorArchivos.ArchivoDatRevision.Ds.Tables["EquipamientoRevisar"];
                    if (dtEquiposRevisados != null)
                    {
                        DataRow drEquipoRevisado = GetEquipoRevisado(pIdEquipo, pIdRevision);
                        if (drEquipoRevisado != null)
                        {
                            // The value is stored as given, with no range check.
                            drEquipoRevisado.SetField<int>("Anomalias", pAnomalias);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Obtiene el estado de revisión del equipo (no revisado, parcial o totalmente), y así evitar rehacer la revisión
        /// </summary>
        /// <param name="pIdRevision">Identifcador de la revisión</param>
        /// <param name="pIdEquipo">Identifcador del equipo</param>
        public byte EquipoRevisado(int pIdRevision, int pIdEquipo)
        {
            try
            {
                if (GestorArchivos.ArchivoDatRevision.Ds != null)
                {
                    if (GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains("EquipamientoRevisar"))
                    {
                        DataTable dtEquiposRevisados = GestorArchivos.ArchivoDatRevision.Ds.Tables["EquipamientoRevisar"];
                        if (dtEquiposRevisados != null)
                        {
                            DataRow drEquipoRevisado = GetEquipoRevisado(pIdEquipo, pIdRevision);

                            if (drEquipoRevisado != null)
                            {
                                // The stored byte is returned as is: 0 not reviewed, 1 partial, 2
                                // full, as the marking methods set it. The cast needs a non-null
                                // byte; DBNull throws InvalidCastException, which is rethrown.
                                return (byte)drEquipoRevisado["Revisado"];
                            }
                            else
                            {
                                // No row reads as 0, the same as an equipment not yet reviewed.
                                return 0;
                            }
                        }
                        else
                        {
                            return 0;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Obtiene la fila del equipo a revisar en la revisión indicada, o null si no existe
        /// </summary>
        /// <param name="pIdEquipo">Identifcador del equipo</param>
        /// <param name="pIdRevision">Identifcador de la revisión</param>
        public static DataRow GetEquipoRevisado(int pIdEquipo, int pIdRevision)
        {
            try
            {

                if (GestorArchivos.ArchivoDatRevision.Ds != null)
                {
                    if (GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains("EquipamientoRevisar"))
                    {
                        DataTable dtEquiposRevisados = GestorArchivos.ArchivoDatRevision.Ds.Tables["EquipamientoRevisar"];


                        // The state filter runs first, so the Field reads never meet a Deleted
                        // row, which would throw.
                        var q = dtEquiposRevisados.AsEnumerable()
                            .Where(dataRow => dataRow.RowState != DataRowState.Deleted
                                && dataRow.RowState != DataRowState.Detached)
                            .Where(er => er.Field<int>("IdObjRevision").Equals(pIdRevision)
                                              && er.Field<int>("IdObjEquipamiento").Equals(pIdEquipo));

                        DataRow drEquipoRevisado = q.FirstOrDefault();
                        return drEquipoRevisado;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Any exception also yields null, so callers cannot tell a failure from a missing
                // row.
                return null;
            }
        }

        /// <summary>
        /// Marca en base a un parámetro, si ya ha sido revisado o no el equipo
        /// </summary>
        /// <param name="pIdEquipo">Identifcador del equipo</param>
        /// <param name="pIdRevision">Identifcador de la revisión</param>
        /// <param name="pEstado">Estado a marcar</param>
        public void MarcarEquipoRevisado(int pIdEquipo, int pIdRevision, bool pEstado)
        {
            try
            {
                DataRow drEquipoRevisado = GetEquipoRevisado(pIdEquipo, pIdRevision);

                if (drEquipoRevisado != null)
                {
                    Global.GenerarIDSincroModificacion(drEquipoRevisado);
                    // true sets Revisado 2 and stamps Fecha; false puts Revisado back to 0 and
                    // clears the presential-check fields as well.
                    if (pEstado)
                    {
                        drEquipoRevisado["Revisado"] = 2;
                        drEquipoRevisado.SetField<DateTime>("Fecha", System.DateTime.Now.ToDMY());
                    }
                    else
                    {
                        drEquipoRevisado["Revisado"] = 0;
                        drEquipoRevisado["VerificacionPresencial"] = 0;
                        drEquipoRevisado["IdObjTecnicoVerificacionPresencial"] = 0;
                        drEquipoRevisado["FechaVerificacionPresencial"] = DBNull.Value;
                        // Fecha gets DateTime.MinValue, while FechaVerificacionPresencial gets
                        // DBNull.
                        drEquipoRevisado["Fecha"] = DateTime.MinValue;


                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Marca en base a un parámetro, si ya ha sido revisado o no el equipo parcialmente
        /// </summary>
        /// <param name="pIdEquipo">Identifcador del equipo</param>
        /// <param name="pIdRevision">Identifcador de la revisión</param>
        /// <param name="pForzarParcial">Fuerza la marca parcial aunque ya este revisado</param>
        public void MarcarEquipoRevisadoParcial(int pIdEquipo, int pIdRevision, bool pForzarParcial = false)
        {
            try
            {
                DataRow drEquipoRevisado = GetEquipoRevisado(pIdEquipo, pIdRevision);

                if (drEquipoRevisado != null)
                {
                    // A full review is not downgraded unless forced: state 2 stays 2, state 0 or 1
                    // becomes 1, and with pForzarParcial a 2 also becomes 1.
                    if ((byte)drEquipoRevisado["Revisado"] != 2 || pForzarParcial)
                    {
                        Global.GenerarIDSincroModificacion(drEquipoRevisado);
                        drEquipoRevisado["Revisado"] = 1;
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Obtiene el siguiente identificador de una cadena.
        /// </summary>
        /// <param name="pTipoEquipo">Entidad TipoEquipamiento</param>
        /// <param name="pAtributo">Entidad ConfTipoEquipo</param>
        /// <returns></returns>
        public string GetSiguienteIdentificador(Entidades.TipoEquipamiento pTipoEquipo, Entidades.ConfTipoEq pAtributo)
            {
                try
                {
                    DataTable dtEquipamiento = GetDataTable();
                    DataTable dtEquiposRetirados = oEquipamientoRetiradoNE.GetDataTable();
                    int intIdTipoEquipo = pTipoEquipo.IdObjeto;
                    int intIdMayor = 0;
                    string strValorRetorno = "";
                    int intValorSub = 0;

                    // Reads the chosen attribute of every non-retired equipment of the type whose
                    // text contains a hyphen; a DBNull value turns into an empty text and is
                    // skipped.
                    try
                    {
                        //Obtener los identificadores existentes de ese tipo de equipamiento
                        List<string> EquipamientosList = dtEquipamiento.AsEnumerable()
                                                        .Where(e => e.Field<int>("IdObjTipoEquipamiento").Equals(intIdTipoEquipo)
                                                               && e[pAtributo.NombreAtributo].ToString().LastIndexOf("-") >= 0
                                                               && !dtEquiposRetirados.Rows.Contains(e.Field<int>("IdObjeto")))
                                                        .Select(e => e[pAtributo.NombreAtributo].ToString()).ToList();

                        //Obtener de que tipo valor es, si mayor o igual que 0 o menor que 0
                        foreach (string strSerieIdentificadores in EquipamientosList)
                        {
                            // The suffix is the text after the last hyphen: EXT-007 gives 007,
                            // parsed as 7. Suffixes that do not parse as int are ignored.
                            String strValorSub = strSerieIdentificadores.Substring(strSerieIdentificadores.LastIndexOf("-") + 1, strSerieIdentificadores.Length - strSerieIdentificadores.LastIndexOf("-") - 1);
                            // Strictly greater, so among equal highest suffixes the first value
                            // seen sets the prefix.
                            if (Int32.TryParse(strValorSub, out intValorSub) && intValorSub > intIdMayor)
                            {
                                intIdMayor = intValorSub;
                                // The prefix is the value with its hyphen and suffix removed; the
                                // next number is padded by its digit count: one or two digits to
                                // at least two (8 gives 08), three to three, more to at least
                                // four. EXT-007 thus yields EXT-08, and EXT-099 yields EXT-100.
                                strValorRetorno = strSerieIdentificadores.Replace("-" + strValorSub, "");

                                String strCerosExtra = "";
                                switch ((intIdMayor + 1).ToString().Length)
                                {
                                    case 1:
                                        strCerosExtra = "00";
                                        break;
                                    case 2:
                                        strCerosExtra = "00";
                                        break;
                                    case 3:
                                        strCerosExtra = "000";
                                        break;
                                    default:
                                        strCerosExtra = "0000";
                                        break;
                                }

                                String strNuevoValorSub = (intIdMayor + 1).ToString(strCerosExtra);

                                strValorRetorno = strValorRetorno + "-" + strNuevoValorSub;
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Any failure in the scan returns an empty text, the same as when no value
                        // had a numeric suffix.
                        strValorRetorno = "";

                    }

                    return strValorRetorno;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
        }

        #region ordenarLista

        /// <summary>
        /// Metodo para ordenar la lista de equipos por el (NroOrden y/o TipoEquipamiento en forma alfabetica o descendente, por defecto por NroOrden
        /// </summary>
        /// <returns></returns>
        public List<Equipamiento> OrdenarLista(ref List<Equipamiento> pListaEquipos, string pPropiedadOrden = "Nroorden", int pTipoOrden = (int)eOrden.Ascendente)
            {
                try
                {
                    List<DataRow> dataRows = new List<DataRow>();
                    TipoEquipamientoNE TipoEquipamientoNE = new TipoEquipamientoNE();
                    foreach (Equipamiento eq in pListaEquipos)
                    {
                        // The list is rebuilt from each entity's row, so the sort works on row
                        // values and the result holds new Equipamiento objects built from those
                        // rows.
                        dataRows.Add(eq.GetDataRow());
                    }

                    DataRow[] result = dataRows.ToArray();

                    IEnumerable<DataRow> pQOrder = null;
                    DataTable tipoequipamiento = TipoEquipamientoNE.GetDataTable();
                    // Any property name other than TipoEquipamiento is taken as a column of the
                    // equipment rows and sorted on directly.
                    if (pPropiedadOrden != "TipoEquipamiento")
                    {
                        if (pTipoOrden == (int)eOrden.Ascendente)
                        {
                            pQOrder = from row in (result.Select(row => row))
                                      orderby row[pPropiedadOrden]
                                      select row;
                        }
                        else
                        {
                            pQOrder = from row in (result.Select(row => row))
                                      orderby row[pPropiedadOrden] descending
                                      select row;
                        }
                    }
                    else
                    {
                        // Solución para ordenar por descripción de tipo equipamiento
                        if (pTipoOrden == (int)eOrden.Ascendente)
                        {
                            // Sorting by type joins each row to the type table and orders by its
                            // Descripcion. It is an inner join, so equipment whose type is missing
                            // from the type table drops out, and the result can be shorter than
                            // the input.
                            pQOrder = from e in result.AsEnumerable()
                                      join t in tipoequipamiento.AsEnumerable() on e.Field<int>("IdObjTipoEquipamiento") equals t.Field<int>("IdObjeto")
                                      where e.RowState != DataRowState.Deleted
                                        && e.RowState != DataRowState.Detached
                                      where t.RowState != DataRowState.Deleted
                                      && t.RowState != DataRowState.Detached
                                      orderby t["Descripcion"]
                                      select e;
                        }
                        else
                        {
                            pQOrder = from e in result.AsEnumerable()
                                      join t in tipoequipamiento.AsEnumerable() on e.Field<int>("IdObjTipoEquipamiento") equals t.Field<int>("IdObjeto")
                                      where e.RowState != DataRowState.Deleted
                                        && e.RowState != DataRowState.Detached
                                      where t.RowState != DataRowState.Deleted
                                      && t.RowState != DataRowState.Detached
                                      orderby t["Descripcion"] descending
                                      select e;
                        }

                    }

                    List<Equipamiento> oListEquipoOrdenado = new List<Equipamiento>();
                    Entidades.Equipamiento oEquipamientoItem = null;
                    foreach (DataRow eq in pQOrder)
                    {

                        oEquipamientoItem = new Equipamiento();
                        oEquipamientoItem.IdObjeto = eq.Field<int>("IdObjeto");
                        oEquipamientoItem.SetDataRow(eq);
                        oListEquipoOrdenado.Add(oEquipamientoItem);
                    }

                    return oListEquipoOrdenado;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            #endregion

            #region verificacion presencial

            /// <summary>
            /// Obtiene si en una revisión un equipamiento tiene Verificación presencial o no.
            /// </summary>
            /// <param name="pIdRevision">Identifcador de la revisión</param>
            /// <param name="pIdEquipo">Identifcador del equipo</param>
            public bool TieneVerificacionPresencial(int pIdRevision, int pIdEquipo)
            {
                try
                {
                    if (GestorArchivos.ArchivoDatRevision.Ds != null)
                    {
                        if (GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains("EquipamientoRevisar"))
                        {
                            DataTable dtEquiposRevisados = GestorArchivos.ArchivoDatRevision.Ds.Tables["EquipamientoRevisar"];
                            if (dtEquiposRevisados != null)
                            {
                                DataRow drEquipoRevisado = GetEquipoRevisado(pIdEquipo, pIdRevision);

                                if (drEquipoRevisado != null)
                                {
                                // True only when VerificacionPresencial is non-null and equals 1;
                                // a missing table, row or value gives false.
                                if (drEquipoRevisado["VerificacionPresencial"] != DBNull.Value)
                                {
                                    return (byte)drEquipoRevisado["VerificacionPresencial"] == 1;
                                }
                                else
                                {
                                    return false;
                                }
                                    
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        /// <summary>
        /// Guarda la verificación presencial en un equipo de la revisión en curso. 
        /// </summary>
        /// <param name="pIdRevision">Identifcador de la revisión</param>
        /// <param name="pIdEquipo">Identifcador del equipo</param>
        /// <param name="pIdTecnico">Identifcador del técnico que verifica</param>
        public bool GuardarVerificacionPresencial(int pIdRevision, int pIdEquipo, int pIdTecnico)
            {
                try
                {
                    if (GestorArchivos.ArchivoDatRevision.Ds.Tables.Contains("EquipamientoRevisar"))
                    {
                        DataTable dtEquiposRevisados = GestorArchivos.ArchivoDatRevision.Ds.Tables["EquipamientoRevisar"];
                        if (dtEquiposRevisados != null)
                        {
                            DataRow drEquipoRevisado = GetEquipoRevisado(pIdEquipo, pIdRevision);

                            if (drEquipoRevisado != null)
                            {
                                // Marks the EquipamientoRevisar row with flag 1, pIdTecnico and
                                // the current time.
                                drEquipoRevisado.SetField<byte>("VerificacionPresencial", 1);
                                drEquipoRevisado.SetField<int>("IdObjTecnicoVerificacionPresencial", pIdTecnico);
                                drEquipoRevisado.SetField<DateTime>("FechaVerificacionPresencial", System.DateTime.Now);


                                DataTable dtResultadosRevision = oResultadoRevisionNE.GetDataTable();
                                // The result row chosen is the first Added ResultadoRevision row
                                // of the equipment, whatever its revision; rows in any other state
                                // are not touched.
                                List<DataRow> qr = dtResultadosRevision.AsEnumerable().Where(dataRow => dataRow.RowState == DataRowState.Added).Where(rr => rr.Field<int>("IdObjEquipamiento").Equals(pIdEquipo)).ToList();

                                if (qr.Count>0)
                                {
                                    DataRow dvaux = qr[0];
                                    dvaux.SetField<string>("solucion", "VERIFICACION_PRESENCIAL");
                                    // This result row records DataProvider.IdObjTecnico, while the
                                    // equipment row above records pIdTecnico.
                                    dvaux.SetField<int>("IdObjTecnicoVerifica", DataProvider.IdObjTecnico);
                                    dvaux.SetField<DateTime>("FechaVerificacionPresencial", System.DateTime.Now);
                                }



                                string strRetorno = "";
                                // PermitirGuardar is switched on just around the save call and
                                // switched off right after it.
                                Data.DataService.PermitirGuardar = true;
                                // The method returns true once the equipment row exists and the
                                // save call has come back.
                                bool bolValor = Data.DataService.SaveDataSourceChangesRevision(ref strRetorno, 0, false);
                                Data.DataService.PermitirGuardar = false;

                                return true;
                           

                            }
                        }
                    }
                   
                    // false when there is no EquipamientoRevisar table or no row for this
                    // equipment and revision.
                    return false;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        #endregion

        /// <summary>
        ///     Comprueba si ya fue realizado algún consumo al equipo en esta revisión
        /// </summary>
        /// <param name="pIdEquipamiento">Identificador del Equipamiento</param>
        /// <param name="pIdRevision">Identificador de la Revisión</param>
        /// <returns></returns>
        public bool TieneConsumosEnRevision(int pIdEquipamiento, int pIdRevision)
        {
            try
            {
                MaterialRevisionNE oMaterialRevisionNE = new MaterialRevisionNE();
                // True when at least one MaterialRevision row names this equipment and revision.
                int cantidadConsumos = oMaterialRevisionNE.GetCount("IdObjEquipamiento=" + pIdEquipamiento.ToString() + " and IdObjRevision=" + pIdRevision.ToString());
                return (cantidadConsumos > 0);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>The rows of a downloaded answer (DataProvider.Respuesta), table by table.</summary>
        public List<DataRow> GetListaPorGrupoID(DataSet pDatos)
        {
            // Cast is needed because the table collection is not generic. Rows come table by
            // table, then row by row: tables of 2 and 3 rows give 5 rows, the first table's first.
            return pDatos.Tables.Cast<DataTable>().SelectMany(t => t.Rows.Cast<DataRow>()).ToList();
        }

        /// <summary>
        /// Writes downloaded equipment rows into the general list (EquipamientoGeneral): a row with
        /// the same IdObjeto takes their values, else a new one is added; only columns of the same
        /// name and type are copied. The general file is then saved.
        /// </summary>
        public void ActualizarListaItems(List<DataRow> pFilas)
        {
            DataTable dtEquipos = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"];
            foreach (DataRow fila in pFilas)
            {
                // Find needs a primary key on EquipamientoGeneral and matches the incoming
                // IdObjeto against it.
                DataRow drEquipo = dtEquipos.Rows.Find(fila["IdObjeto"]);
                bool nuevo = drEquipo == null;
                if (nuevo)
                {
                    drEquipo = dtEquipos.NewRow();
                }
                // Columns are matched by name and type, so a source column of another type, or one
                // the target lacks, is skipped and the target keeps its value, or its default on a
                // new row.
                foreach (DataColumn dc in fila.Table.Columns)
                {
                    if (dtEquipos.Columns.Contains(dc.ColumnName) && dtEquipos.Columns[dc.ColumnName].DataType == dc.DataType)
                    {
                        drEquipo[dc.ColumnName] = fila[dc];
                    }
                }
                if (nuevo)
                {
                    // The new row is added only after its values are set, because Rows.Add checks
                    // constraints such as the primary key at that moment. With two incoming rows
                    // of the same IdObjeto, the second finds the row added by the first and
                    // overwrites it, so the last one wins.
                    dtEquipos.Rows.Add(drEquipo);
                }
            }
            // One save after the whole batch, not one per row.
            Global.GuardarCambiosLocalesGeneralDirecto(false);
        }

        #endregion

        #endregion

    }

    /// <summary>
    /// Typed readers over the untyped GetValor(string) of Equipamiento and ResultadoRevision; both
    /// overloads share one conversion rule.
    /// </summary>
    public static class GetValorExtensions
    {
        /// <summary>
        /// GetValor of the entity's row converted to T; default(T) when the column is empty.
        /// </summary>
        public static T GetValor<T>(this Equipamiento pEntidad, string pPropiedad)
        {
            return ConvertirValor<T>(pEntidad.GetValor(pPropiedad));
        }

        public static T GetValor<T>(this ResultadoRevision pEntidad, string pPropiedad)
        {
            return ConvertirValor<T>(pEntidad.GetValor(pPropiedad));
        }

        static T ConvertirValor<T>(object pValor)
        {
            // null, DBNull and, for any T except string, an empty text all give default(T):
            // GetValor<int> on an empty column gives 0 and GetValor<DateTime> gives
            // DateTime.MinValue.
            if (pValor == null || pValor is DBNull || (pValor is string && (string)pValor == "" && typeof(T) != typeof(string)))
                return default(T);
            // Convert.ChangeType needs an IConvertible value and uses the current culture: the
            // text 12 becomes 12, a boxed byte becomes an int, and the text abc throws
            // FormatException when T is int.
            return (T)Convert.ChangeType(pValor, typeof(T));
        }
    }
}
