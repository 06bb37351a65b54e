/*
 * Entity classes for inspections, stock, equipment and expense types, regulations and technicians.
 * Each holds fields behind get/set properties and derives from a generic Base type. Every class
 * implements IGetMappedProp and IDisplayName in the same pattern. GetMappedProp trims a column
 * name, removes its underscores, lower-cases it in some classes only, and returns the matching
 * property name or an empty string. DisplayName turns an exact key into a Spanish label or returns
 * the input unchanged. Only Revision reads shared state, looking up ResultadoRevision rows in the
 * static data sets of DataService, and no call order is required.
 */
using System;
using Datos;
namespace Entidades;

/// <summary>
/// Inspection record. Each scalar property has a matching database column, resolved through
/// GetMappedProp. ProgRevisionEq, TipoRevision and Tecnico are object references next to their
/// IdObj* keys, and nothing in this class keeps the two in step.
/// </summary>
public class Revision : Base<Revision>, IGetMappedProp, IDisplayName
    {
        /// <summary>
        /// Record key that GetDescripcionAdicionalByIdResultadoRevision filters on, so it must be
        /// set before that call.
        /// </summary>
        private int _idObjeto;
        private int _idObjProgRevisionEq;
        /// <summary>
        /// Plain int, filled from a column named tiemposeg or tiempo_seg in any letter case.
        /// </summary>
        private int _tiemposeg;
        /// <summary>
        /// CantEquipos and CantEquiposRevisados are independent counters, and no code here keeps
        /// the second at or below the first.
        /// </summary>
        private int _cantequipos;
        private int _cantequiposrevisados;
        private ProgRevisionEq _ProgRevisionEq;
        private int _idObjTipoRevision;
        private TipoRevision _TipoRevision;
        private int _idObjTecnico;
        /// <summary>
        /// The property returns and stores this array by reference, so edits made to a returned
        /// array change the bytes held here.
        /// </summary>
        private Byte[] _firma;
        private int _idObjGrupoTecnico;
        private Tecnico _Tecnico;
        /// <summary>
        /// The three dates are kept as text. Nothing here parses or validates them, so their format
        /// is whatever the source supplied.
        /// </summary>
        private string _fechaFinReal;
        private string _fechaInicioReal;
        private string _fechaPrevista;
        private string _codigo;
        private string _observacion;
        private string _fechaRevision;
        /// <summary>
        /// Cerrado, PreCerrado and Facturado are byte flags. Any value from 0 to 255 is accepted,
        /// because nothing narrows them to 0 or 1.
        /// </summary>
        private byte _cerrado;
        private byte _precerrado;
        private string _codigoBarra;
        private byte _facturado;
        private string _codigofactura;
        private string _descripcionfactura;
        /// <summary>
        /// Stored as a double. The positional constructor fills it from a float argument, while the
        /// property setter takes any double.
        /// </summary>
        private double _precioUnitarioFactura;
        private string _observaciontecnico;
        private string _observacionesinternas;

        /// <summary>
        /// Leaves every field at its default: ids, counts and flags are 0, PrecioUnitarioFactura is
        /// 0.0, and strings, Firma and the object references are null.
        /// </summary>
        public Revision()
        {
        }

        public int IdObjeto
        {
            get
            {
                return _idObjeto;
            }
            set
            {
                _idObjeto = value;
            }
        }

        /// <summary>The row of the correction being made in the revision, while a screen holds one.</summary>
        public System.Data.DataRow dtRowCorreccion { get; set; }

        /// <summary>The note (Observacion) of the result of that equipment and attribute in this revision, or "".</summary>
        public string GetDescripcionAdicionalByIdResultadoRevision(Equipamiento pEquipo, int pIdAtributoRevision)
        {
            // Tries the general shared data set first; the revision-specific one is only a
            // fallback.
            System.Data.DataSet ds = Data.DataService.DataSource;
            // The fallback is taken both when DataSource is null and when it lacks the table.
            // DataSourceRevision itself is not tested here, and the null-conditional operators
            // below absorb a null or tableless fallback.
            if (ds == null || !ds.Tables.Contains("ResultadoRevision"))
                ds = Data.DataService.DataSourceRevision;
            // Builds a DataTable.Select filter from three integers. For example, IdObjeto 12,
            // equipment 40 and attribute 7 give IdObjRevision=12 AND IdObjEquipamiento=40 AND
            // IdObjAtributoRevision=7. oFilas becomes null when the chosen data set is null or has
            // no ResultadoRevision table, because the string indexer of a table collection yields
            // null for a missing name. pEquipo is dereferenced directly, so it must not be null.
            System.Data.DataRow[] oFilas = ds?.Tables["ResultadoRevision"]?.Select("IdObjRevision=" + IdObjeto + " AND IdObjEquipamiento=" + pEquipo.IdObjeto + " AND IdObjAtributoRevision=" + pIdAtributoRevision);
            // Uses only the first row when several match. No row, a missing table or a DBNull note
            // all yield the empty string rather than null.
            return oFilas != null && oFilas.Length > 0 && oFilas[0]["Observacion"] != System.DBNull.Value ? oFilas[0]["Observacion"].ToString() : "";
        }
        public int IdObjProgRevisionEq
        {
            get
            {
                return _idObjProgRevisionEq;
            }
            set
            {
                _idObjProgRevisionEq = value;
            }

        }

        public int TiempoSeg
        {
            get
            {
                return _tiemposeg;
            }
            set
            {
                _tiemposeg = value;
            }

        }

        public int CantEquipos
        {
            get
            {
                return _cantequipos;
            }
            set
            {
                _cantequipos = value;
            }
        }

        public int CantEquiposRevisados
        {
            get
            {
                return _cantequiposrevisados;
            }
            set
            {
                _cantequiposrevisados = value;
            }
        }

        /// <summary>
        /// No mapping case returns this name, so a column value can only reach IdObjProgRevisionEq;
        /// this object is set only by assignment.
        /// </summary>
        public ProgRevisionEq ProgRevisionEq
        {
            get
            {
                return _ProgRevisionEq;
            }
            set
            {
                _ProgRevisionEq = value;
            }
        }


        public int IdObjTipoRevision
        {
            get
            {
                return _idObjTipoRevision;
            }
            set
            {
                _idObjTipoRevision = value;
            }

        }

        /// <summary>
        /// Like ProgRevisionEq, no mapping case returns this name, and it stays null unless
        /// assigned.
        /// </summary>
        public TipoRevision TipoRevision
        {
            get
            {
                return _TipoRevision;
            }
            set
            {
                _TipoRevision = value;
            }
        }

        public int IdObjTecnico
        {
            get
            {
                return _idObjTecnico;
            }
            set
            {
                _idObjTecnico = value;
            }

        }

        public Byte[] Firma
        {
            get
            {
                return _firma;
            }
            set
            {
                _firma = value;
            }
        }

        /// <summary>
        /// Unlike the other three ids, this one has no object-reference property beside it in this
        /// class.
        /// </summary>
        public int IdObjGrupoTecnico
        {
            get
            {
                return _idObjGrupoTecnico;
            }
            set
            {
                _idObjGrupoTecnico = value;
            }

        }

        /// <summary>
        /// Null unless assigned. The positional constructor does not fill IdObjTecnico either, so
        /// both stay unset after it.
        /// </summary>
        public Tecnico Tecnico
        {
            get
            {
                return _Tecnico;
            }
            set
            {
                _Tecnico = value;
            }
        }

        /// <summary>
        /// FechaFinReal and FechaInicioReal are never set by the positional constructor. They only
        /// get a value through assignment or through the names GetMappedProp returns.
        /// </summary>
        public string FechaFinReal
        {
            get
            {
                return _fechaFinReal;
            }
            set
            {
                _fechaFinReal = value;
            }
        }


        public string FechaInicioReal
        {
            get
            {
                return _fechaInicioReal;
            }
            set
            {
                _fechaInicioReal = value;
            }
        }


        public string FechaPrevista
        {
            get
            {
                return _fechaPrevista;
            }
            set
            {
                _fechaPrevista = value;
            }
        }

        public string Codigo
        {
            get
            {
                return _codigo;
            }
            set
            {
                _codigo = value;
            }

        }

        /// <summary>
        /// Holds this record's own note. GetDescripcionAdicionalByIdResultadoRevision reads a
        /// column of the same name from ResultadoRevision rows instead.
        /// </summary>
        public string Observacion
        {
            get
            {
                return _observacion;
            }
            set
            {
                _observacion = value;
            }

        }
        public string FechaRevision
        {
            get
            {
                return _fechaRevision;
            }
            set
            {
                _fechaRevision = value;
            }

        }

        /// <summary>
        /// Set by the positional constructor, while PreCerrado stays 0 after that constructor.
        /// </summary>
        public Byte Cerrado
        {
            get
            {
                return _cerrado;
            }
            set
            {
                _cerrado = value;
            }

        }

        /// <summary>
        /// A separate flag from Cerrado, and nothing here updates one when the other changes.
        /// </summary>
        public Byte PreCerrado
        {
            get
            {
                return _precerrado;
            }
            set
            {
                _precerrado = value;
            }
        }

        public string CodigoBarra
        {
            get
            {
                return _codigoBarra;
            }
            set
            {
                _codigoBarra = value;
            }

        }

        public Byte Facturado
        {
            get
            {
                return _facturado;
            }
            set
            {
                _facturado = value;
            }

        }


        public string CodigoFactura
        {
            get
            {
                return _codigofactura;
            }
            set
            {
                _codigofactura = value;
            }

        }

        public string DescripcionFactura
        {
            get
            {
                return _descripcionfactura;
            }
            set
            {
                _descripcionfactura = value;
            }

        }

        /// <summary>
        /// Any double assigned here is kept as given; only the constructor path passes the value
        /// through float.
        /// </summary>
        public double PrecioUnitarioFactura
        {
            get
            {
                return _precioUnitarioFactura;
            }
            set
            {
                _precioUnitarioFactura = value;
            }

        }

        public string ObservacionTecnico
        {
            get
            {
                return _observaciontecnico;
            }
            set
            {
                _observaciontecnico = value;
            }

        }

        public string ObservacionesInternas
        {
            get
            {
                return _observacionesinternas;
            }
            set
            {
                _observacionesinternas = value;
            }
        }

        /// <summary>
        /// Turns a database column name into a property name. The name is trimmed, its underscores
        /// are removed and it is lower-cased, so the match ignores case and underscores. For
        /// example, " Id_Obj_Tecnico" becomes "idobjtecnico", which maps to "IdObjTecnico". A
        /// column with no case here, such as observacionesinternas, gives an empty string.
        /// </summary>
        string Datos.IGetMappedProp.GetMappedProp(string pFieldName)
        {
            // A null pFieldName throws NullReferenceException at Trim before any case is tried. An
            // empty or all-underscore name falls to the default.
            string strValores = "";
            // Because of this normalisation, two columns that differ only by case or underscores
            // map to the same property.
            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                // Keys are written in normalised form, lower case with no underscores, so for
                // example Id_Objeto reaches this case.
                case ("idobjeto"):
                    strValores = "IdObjeto";
                    break;
                // The only binary column in this mapping. The mapper returns only the property
                // name, never a value.
                case ("firma"):
                    strValores = "Firma";
                    break;
                // Each case is an exact match on the whole normalised name. "cantequipos"
                // therefore never matches "cantequiposrevisados", whatever order the cases are in.
                case ("cantequiposrevisados"):
                    strValores = "CantEquiposRevisados";
                    break;
                case ("cantequipos"):
                    strValores = "CantEquipos";
                    break;
                // Only id columns have cases here. No key returns ProgRevisionEq, TipoRevision or
                // Tecnico, so those objects are never reached through this mapper.
                case ("idobjprogrevisioneq"):
                    strValores = "IdObjProgRevisionEq";
                    break;
                // Id_Obj_Grupo_Tecnico and IDOBJGRUPOTECNICO both normalise to this key.
                case ("idobjgrupotecnico"):
                    strValores = "IdObjGrupoTecnico";
                    break;
                case ("idobjtiporevision"):
                    strValores = "IdObjTipoRevision";
                    break;
                case ("idobjtecnico"):
                    strValores = "IdObjTecnico";
                    break;
                // Date columns map to string properties. This method only names the target, so no
                // date conversion happens here.
                case ("fechaprevista"):
                    strValores = "FechaPrevista";
                    break;
                // Matches only the whole name observacion. observaciontecnico has its own case
                // further down, and observacionesinternas has none.
                case ("observacion"):
                    strValores = "Observacion";
                    break;
                case ("codigo"):
                    strValores = "Codigo";
                    break;
                case ("fecharevision"):
                    strValores = "FechaRevision";
                    break;
                case ("fechainicioreal"):
                    strValores = "FechaInicioReal";
                    break;
                case ("fechafinreal"):
                    strValores = "FechaFinReal";
                    break;
                // Exact match, so precerrado, which ends in the same letters, goes to its own case
                // below.
                case ("cerrado"):
                    strValores = "Cerrado";
                    break;
                case ("precerrado"):
                    strValores = "PreCerrado";
                    break;
                case ("codigobarra"):
                    strValores = "CodigoBarra";
                    break;
                case ("facturado"):
                    strValores = "Facturado";
                    break;
                // Codigo_Factura normalises to codigofactura, which is distinct from the plain
                // codigo case above.
                case ("codigofactura"):
                    strValores = "CodigoFactura";
                    break;
                case ("descripcionfactura"):
                    strValores = "DescripcionFactura";
                    break;
                // Returns the name of a double property. The stored number keeps whatever
                // precision the caller assigns.
                case ("preciounitariofactura"):
                    strValores = "PrecioUnitarioFactura";
                    break;
                case ("observaciontecnico"):
                    strValores = "ObservacionTecnico";
                    break;
                // A column named Tiempo_Seg is trimmed, loses its underscore and is lower-cased to
                // tiemposeg, so it lands here.
                case ("tiemposeg"):
                    strValores = "TiempoSeg";
                    break;

                // Unlisted names leave strValores as the empty string set at the start.
                default:
                    break;
            }
            return strValores;

        }

        /// <summary>
        /// Gives a readable label for a property name. The match is exact and case-sensitive after
        /// trimming. The keys mix camel case ("fechaPrevista") with all lower case
        /// ("codigofactura"), so callers must pass the exact spelling shown here.
        /// </summary>
        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            var retNombre = strPropiedad;
            // Only the switch key is trimmed. Any unmatched name, including one with surrounding
            // spaces, is returned exactly as it was passed in.
            switch (strPropiedad.Trim())
            {
                // Matching uses the trimmed text, so " fechaPrevista " still returns "Fecha
                // Prevista", even though an unmatched padded name keeps its spaces.
                case ("fechaPrevista"):
                    retNombre = "Fecha Prevista";
                    break;
                case ("observacion"):
                    retNombre = "Observación";
                    break;
                case ("codigo"):
                    retNombre = "Código";
                    break;
                // Camel-case key. FechaRevision with a capital F gets no label and comes back
                // unchanged.
                case ("fechaRevision"):
                    retNombre = "Fecha de Revisión";
                    break;
                case ("codigoBarra"):
                    retNombre = "Código de Barra";
                    break;
                // All lower case, so codigoFactura in camel case falls to the default.
                case ("codigofactura"):
                    retNombre = "Código de Factura";
                    break;
                case ("descripcionfactura"):
                    retNombre = "Descripción de la Factura";
                    break;
                // Camel case here, unlike codigofactura and descripcionfactura above, so the
                // casing rule differs between neighbouring invoice keys.
                case ("precioUnitarioFactura"):
                    retNombre = "Precio Unitario Factura";
                    break;
                // Lower-case key, so ObservacionTecnico and observacionTecnico are returned
                // unchanged.
                case ("observaciontecnico"):
                    retNombre = "Observación Técnico";
                    break;
                // Reassigns the value retNombre already holds, so an unmatched name is returned
                // untouched.
                default:
                    retNombre = strPropiedad;
                    break;

            }
            return retNombre;

        }

        /// <summary>
        /// Sets only the fields passed in. IdObjTecnico, PreCerrado, the fechas reales,
        /// CantEquipos, Firma and the object references are left at 0 or null.
        /// </summary>
        public Revision(int IdObjProgRevisionEq, int IdObjTipoRevision, int IdObjGrupoTecnico,
                        string FechaPrevista, string Codigo, string Observacion, string FechaRevision, Byte Cerrado,
                        string CodigoBarra, Byte Facturado, int TiempoSeg,
                        string CodigoFactura, string DescripcionFactura, float PrecioUnitarioFactura, string ObservacionTecnico, int IdObjeto)
        {
            // Each parameter has the same name as a property. Assigning to the backing fields
            // keeps the parameter from referring to itself.
            _idObjProgRevisionEq = IdObjProgRevisionEq;
            _idObjTipoRevision = IdObjTipoRevision;
            _idObjGrupoTecnico = IdObjGrupoTecnico;
            _fechaPrevista = FechaPrevista;
            _codigo = Codigo;
            _observacion = Observacion;
            _fechaRevision = FechaRevision;
            _cerrado = Cerrado;
            _codigoBarra = CodigoBarra;
            _facturado = Facturado;
            _codigofactura = CodigoFactura;
            _descripcionfactura = DescripcionFactura;
            // The float argument is widened to double here. The stored value keeps float
            // precision, so 12.1f is stored as roughly 12.100000381.
            _precioUnitarioFactura = PrecioUnitarioFactura;
            _observaciontecnico = ObservacionTecnico;
            // IdObjeto arrives as the last argument. Passing 0 leaves the record keyed as 0, which
            // GetDescripcionAdicionalByIdResultadoRevision would then use as IdObjRevision=0.
            _idObjeto = IdObjeto;
            // TiempoSeg is the eleventh argument but is stored last. The order does not matter,
            // because no assignment here reads another field.
            _tiemposeg = TiempoSeg;
        }
    }

    /// <summary>
    /// Stock movement entity that holds only IdObjeto itself. Its mapper and label method each
    /// recognise the single name descripcion.
    /// </summary>
    public class MovimientosStock : Base<MovimientosStock>, IGetMappedProp, IDisplayName
    {
        private int _idObjeto;

        public MovimientosStock()
        {
        }

        /// <summary>
        /// No mapping case returns IdObjeto here, so an idobjeto column is not mapped by this
        /// class.
        /// </summary>
        public int IdObjeto
        {
            get
            {
                return _idObjeto;
            }
            set
            {
                _idObjeto = value;
            }
        }
        /// <summary>
        /// Unlike Revision, this mapper does not lower-case its input. Only a column whose name
        /// without underscores is exactly "descripcion" maps; "Descripcion" gives an empty string.
        /// </summary>
        string Datos.IGetMappedProp.GetMappedProp(string pFieldName)
        {
            // Default result for any name other than descripcion.
            string strPropiedad = "";
            // Removing underscores before matching means "des_cripcion" would also match.
            switch (pFieldName.Trim().Replace("_", ""))
            {
                case ("descripcion"):
                    strPropiedad = "Descripcion";
                    break;
                default:
                    break;
            }
            return strPropiedad;

        }

        /// <summary>
        /// Adds the accent only for the lower-case key. Descripcion with a capital D is returned
        /// unchanged.
        /// </summary>
        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            var retNombre = strPropiedad;
            switch (strPropiedad.Trim())
            {
                case ("descripcion"):
                    retNombre = "Descripción";
                    break;
                default:
                    retNombre = strPropiedad;
                    break;

            }
            // Returns the label of a trimmed match, or else the original untrimmed input.
            return retNombre;
        }

    }

    /// <summary>
    /// Entity whose mapper knows only codigoarticulo. Apart from IdObjeto, it declares no data of
    /// its own.
    /// </summary>
    public class LoteNsDocumentoMaterial : Base<LoteNsDocumentoMaterial>, IGetMappedProp, IDisplayName
    {
        private int _idObjeto;

        public LoteNsDocumentoMaterial()
        {
        }

        /// <summary>
        /// Unmapped here, because only codigoarticulo has a case in GetMappedProp.
        /// </summary>
        public int IdObjeto
        {
            get
            {
                return _idObjeto;
            }
            set
            {
                _idObjeto = value;
            }
        }
        /// <summary>
        /// Matches case-sensitively after trimming and removing underscores. Only "codigoarticulo"
        /// or "codigo_articulo" map, to "CodigoArticulo".
        /// </summary>
        string Datos.IGetMappedProp.GetMappedProp(string pFieldName)
        {
            // An empty string signals an unmapped column.
            string strPropiedad = "";
            switch (pFieldName.Trim().Replace("_", ""))
            {
                case ("codigoarticulo"):
                    strPropiedad = "CodigoArticulo";
                    break;
                default:
                    break;
            }
            return strPropiedad;

        }

        /// <summary>
        /// The label for codigoarticulo is CodigoArticulo, capitalised but with no space or accent,
        /// unlike the labels in the other classes.
        /// </summary>
        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            var retNombre = strPropiedad;
            switch (strPropiedad.Trim())
            {
                case ("codigoarticulo"):
                    retNombre = "CodigoArticulo";
                    break;
                default:
                    retNombre = strPropiedad;
                    break;

            }
            // Every other name comes back unchanged, spaces included.
            return retNombre;
        }

        public LoteNsDocumentoMaterial(string nombre,
                       string descripcion)

        {

        }
    }


    /// <summary>
    /// Same shape as StockMovil and StockMovilLotes: IdObjeto plus a mapper and a label method that
    /// handle only descripcion.
    /// </summary>
    public class StockMovilAsignado : Base<StockMovilAsignado>, IGetMappedProp, IDisplayName
    {

        private int _idObjeto;

        public StockMovilAsignado()
        {
        }

        /// <summary>
        /// No case in GetMappedProp returns IdObjeto, so it is set only by assignment.
        /// </summary>
        public int IdObjeto
        {
            get
            {
                return _idObjeto;
            }
            set
            {
                _idObjeto = value;
            }
        }
        /// <summary>
        /// Case-sensitive matching: the column name must already be lower case to map.
        /// </summary>
        string Datos.IGetMappedProp.GetMappedProp(string pFieldName)
        {
            // Stays empty unless the normalised name is exactly descripcion.
            string strPropiedad = "";
            switch (pFieldName.Trim().Replace("_", ""))
            {
                case ("descripcion"):
                    strPropiedad = "Descripcion";
                    break;
                default:
                    break;
            }
            return strPropiedad;

        }

        /// <summary>
        /// Gives Descripción for the trimmed key descripcion and the raw input otherwise.
        /// </summary>
        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            var retNombre = strPropiedad;
            switch (strPropiedad.Trim())
            {
                case ("descripcion"):
                    retNombre = "Descripción";
                    break;
                default:
                    retNombre = strPropiedad;
                    break;

            }

            return retNombre;
        }

        public StockMovilAsignado(string nombre,
                       string descripcion)

        {

        }
    }

    /// <summary>
    /// Lot-level stock entity. Besides IdObjeto, it holds a float quantity that the mapper does not
    /// list.
    /// </summary>
    public class StockMovilLotes : Base<StockMovilLotes>, IGetMappedProp, IDisplayName
    {

        private int _idObjeto;

        public StockMovilLotes()
        {
        }

        public int IdObjeto
        {
            get
            {
                return _idObjeto;
            }
            set
            {
                _idObjeto = value;
            }
        }

        /// <summary>
        /// As a float, whole quantities are exact only up to 16,777,216. Beyond that, for example,
        /// 16,777,217 rounds to a neighbouring value, and fractions such as 0.1 are approximate.
        /// </summary>
        private float _cantidadStockLote;

        /// <summary>The lot's quantity in stock (its Cantidad column).</summary>
        public float CantidadStockLote
        {
            get
            {
                return _cantidadStockLote;
            }
            set
            {
                _cantidadStockLote = value;
            }
        }
        /// <summary>
        /// Case-sensitive matching: the column name must already be lower case to map.
        /// </summary>
        string Datos.IGetMappedProp.GetMappedProp(string pFieldName)
        {
            // Stays empty unless the column is exactly descripcion after trimming and removing
            // underscores. No other name maps, including any name for CantidadStockLote.
            string strPropiedad = "";
            switch (pFieldName.Trim().Replace("_", ""))
            {
                case ("descripcion"):
                    strPropiedad = "Descripcion";
                    break;
                default:
                    break;
            }
            return strPropiedad;

        }

        /// <summary>
        /// Labels only descripcion. CantidadStockLote has no label case and is returned as passed.
        /// </summary>
        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            var retNombre = strPropiedad;
            switch (strPropiedad.Trim())
            {
                case ("descripcion"):
                    retNombre = "Descripción";
                    break;
                default:
                    retNombre = strPropiedad;
                    break;

            }
            return retNombre;
        }

        public StockMovilLotes(string nombre,
                       string descripcion)

        {

        }
    }

    /// <summary>
    /// Entity holding only IdObjeto. Its mapping and label rules are the same as those of
    /// StockMovilAsignado.
    /// </summary>
    public class StockMovil : Base<StockMovil>, IGetMappedProp, IDisplayName
    {

        private int _idObjeto;

        public StockMovil()
        {
        }

        /// <summary>
        /// Not reached by GetMappedProp, which only returns Descripcion.
        /// </summary>
        public int IdObjeto
        {
            get
            {
                return _idObjeto;
            }
            set
            {
                _idObjeto = value;
            }
        }
        /// <summary>
        /// Case-sensitive matching: the column name must already be lower case to map.
        /// </summary>
        string Datos.IGetMappedProp.GetMappedProp(string pFieldName)
        {
            // Returned as is for every name except descripcion.
            string strPropiedad = "";
            switch (pFieldName.Trim().Replace("_", ""))
            {
                case ("descripcion"):
                    strPropiedad = "Descripcion";
                    break;
                default:
                    break;
            }
            return strPropiedad;

        }

        /// <summary>
        /// Same labels as the other stock classes: only descripcion is rewritten.
        /// </summary>
        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            var retNombre = strPropiedad;
            switch (strPropiedad.Trim())
            {
                case ("descripcion"):
                    retNombre = "Descripción";
                    break;
                default:
                    retNombre = strPropiedad;
                    break;

            }

            return retNombre;
        }

        public StockMovil(string nombre,
                       string descripcion)

        {

        }
    }

    /// <summary>
    /// Expense type. General and RequierePedidoCompras are byte flags read from the database
    /// columns listed in GetMappedProp.
    /// </summary>
    public class TipoGastoActividad : Base<TipoGastoActividad>, IGetMappedProp, IDisplayName
    {
        private int _idObjeto;
        private string _codigo;
        private string _descripcion;
        /// <summary>
        /// Byte flags, 0 by default. Values other than 0 and 1 are stored as given.
        /// </summary>
        private Byte _general;
        private Byte _requiere_pedido_compras;

        /// <summary>
        /// Leaves all fields at their defaults: 0 for the id and both flags, and null for both
        /// strings.
        /// </summary>
        public TipoGastoActividad()
        {
        }

        public int IdObjeto
        {
            get
            {
                return _idObjeto;
            }
            set
            {
                _idObjeto = value;
            }
        }
        public string Codigo
        {
            get
            {
                return _codigo;
            }
            set
            {
                _codigo = value;
            }
        }
        public string Descripcion
        {
            get
            {
                return _descripcion;
            }
            set
            {
                _descripcion = value;
            }
        }

        /// <summary>
        /// Filled from a column named general. Because matching is case-sensitive, General with a
        /// capital G is not mapped.
        /// </summary>
        public Byte General
        {
            get
            {
                return _general;
            }
            set
            {
                _general = value;
            }
        }

        public Byte RequierePedidoCompras
        {
            get
            {
                return _requiere_pedido_compras;
            }
            set
            {
                _requiere_pedido_compras = value;
            }
        }

        /// <summary>
        /// No lower-casing is done, so "requiere_pedido_compras" maps but "Requiere_Pedido_Compras"
        /// gives an empty string.
        /// </summary>
        string Datos.IGetMappedProp.GetMappedProp(string pFieldName)
        {
            // Default result when no case matches.
            string strPropiedad = "";
            switch (pFieldName.Trim().Replace("_", ""))
            {
                // Only the lower-case forms id_objeto or idobjeto reach this case.
                case ("idobjeto"):
                    strPropiedad = "IdObjeto";
                    break;
                case ("codigo"):
                    strPropiedad = "Codigo";
                    break;
                case ("descripcion"):
                    strPropiedad = "Descripcion";
                    break;
                // Exact match, so longer names that begin with general do not reach it.
                case ("general"):
                    strPropiedad = "General";
                    break;
                case ("requierepedidocompras"):
                    strPropiedad = "RequierePedidoCompras";
                    break;
                default:
                    break;
            }
            return strPropiedad;

        }

        /// <summary>
        /// Only descripcion has a label. codigo, general and requierepedidocompras come back
        /// unchanged.
        /// </summary>
        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            var retNombre = strPropiedad;
            switch (strPropiedad.Trim())
            {
                case ("descripcion"):
                    retNombre = "Descripción";
                    break;
                default:
                    retNombre = strPropiedad;
                    break;

            }

            return retNombre;
        }

        /// <summary>
        /// Only codigo and descripcion are set. IdObjeto stays 0 and both flags stay 0 until they
        /// are assigned.
        /// </summary>
        public TipoGastoActividad(string codigo,
                       string descripcion)

        {
            _codigo = codigo;
            _descripcion = descripcion;
        }
    }

    /// <summary>
    /// Equipment type. Types can form a hierarchy through IdObjTipoEquipamiento_Padre, with the
    /// parent object held separately in TipoEquipamiento_Padre.
    /// </summary>
    public class TipoEquipamiento : Base<TipoEquipamiento>, IGetMappedProp, IDisplayName
    {
        private int _idObjeto;
        private string _nombre;
        private string _descripcion;
        /// <summary>
        /// CamposNoRevisionPagina and CamposRevisionPagina are plain ints, 0 until set, with no
        /// range check.
        /// </summary>
        private int _camposNoRevisionPagina;
        private int _camposRevisionPagina;
        private int _IdObjTipoEquipamiento_Padre;
        /// <summary>
        /// Holds the parent object. It is filled only by assignment, because no mapping case
        /// returns TipoEquipamiento_Padre.
        /// </summary>
        private TipoEquipamiento _TipoEquipamiento_Padre;
        /// <summary>
        /// Sistema and SistemaHeredable are byte flags that default to 0.
        /// </summary>
        private byte _sistemaheredable;
        private byte _sistema;
        /// <summary>
        /// The property hands out and stores this array by reference.
        /// </summary>
        private Byte[] _imagen;
        /// <summary>
        /// Plain int with no range check, so two types may share the same value.
        /// </summary>
        private int _orden;
        /// <summary>
        /// Byte flag, 0 unless it is set or mapped from esgeneral.
        /// </summary>
        private byte _esGeneral;
        /// <summary>
        /// Starts at 1 rather than 0, so a type built in code and never loaded allows mass review
        /// unless this is set explicitly.
        /// </summary>
        private byte _permiterevisarmasivo = 1;
        /// <summary>
        /// Starts at 1, so a new type is visible in the Android app unless this is set to 0.
        /// </summary>
        private byte _esVisibleAppAndroid = 1;
        /// <summary>
        /// Keeps the two initial flag values of 1, while every other field stays 0 or null.
        /// </summary>
        public TipoEquipamiento()
        {
        }

        public int IdObjeto
        {
            get
            {
                return _idObjeto;
            }
            set
            {
                _idObjeto = value;
            }
        }
        /// <summary>
        /// Mapped from nombre in any case. DisplayName has no label for it.
        /// </summary>
        public string Nombre
        {
            get
            {
                return _nombre;
            }
            set
            {
                _nombre = value;
            }
        }
        public string Descripcion
        {
            get
            {
                return _descripcion;
            }
            set
            {
                _descripcion = value;
            }
        }

        public int CamposNoRevisionPagina
        {
            get
            {
                return _camposNoRevisionPagina;
            }
            set
            {
                _camposNoRevisionPagina = value;
            }
        }
        public int CamposRevisionPagina
        {
            get
            {
                return _camposRevisionPagina;
            }
            set
            {
                _camposRevisionPagina = value;
            }
        }

        /// <summary>
        /// 0 by default. No code here compares it with IdObjeto or keeps it equal to the parent
        /// object's IdObjeto.
        /// </summary>
        public int IdObjTipoEquipamiento_Padre
        {
            get
            {
                return _IdObjTipoEquipamiento_Padre;
            }
            set
            {
                _IdObjTipoEquipamiento_Padre = value;
            }

        }
        public TipoEquipamiento TipoEquipamiento_Padre
        {
            get
            {
                return _TipoEquipamiento_Padre;
            }
            set
            {
                _TipoEquipamiento_Padre = value;
            }
        }
        public Byte SistemaHeredable
        {
            get
            {
                return _sistemaheredable;
            }
            set
            {
                _sistemaheredable = value;
            }
        }

        public Byte Sistema
        {
            get
            {
                return _sistema;
            }
            set
            {
                _sistema = value;
            }
        }

        public Byte[] Imagen
        {
            get
            {
                return _imagen;
            }
            set
            {
                _imagen = value;
            }
        }

        public int Orden
        {
            get
            {
                return _orden;
            }
            set
            {
                _orden = value;
            }
        }

        /// <summary>
        /// A value mapped from permiterevisarmasivo replaces the initial 1, so a stored 0 turns
        /// mass review off for that type.
        /// </summary>
        public Byte PermiteRevisarMasivo
        {
            get
            {
                return _permiterevisarmasivo;
            }
            set
            {
                _permiterevisarmasivo = value;
            }
        }

        public Byte EsGeneral
        {
            get
            {
                return _esGeneral;
            }
            set
            {
                _esGeneral = value;
            }

        }

        /// <summary>
        /// Likewise, a 0 loaded from esvisibleappandroid overrides the initial 1.
        /// </summary>
        public Byte EsVisibleAppAndroid
        {
            get
            {
                return _esVisibleAppAndroid;
            }
            set
            {
                _esVisibleAppAndroid = value;
            }
        }
        string Datos.IGetMappedProp.GetMappedProp(string pFieldName)
        {
            // A null name throws at Trim. An empty name falls to the default and yields this empty
            // string.
            string strValores = "";
            // Lower-cases after removing underscores. Both "IdObjTipoEquipamiento_Padre" and
            // "idobjtipoequipamientopadre" resolve to the property with the underscore in its
            // name.
            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                // Keys are in normalised lower-case form, so ID_OBJETO and IdObjeto both land
                // here.
                case ("idobjeto"):
                    strValores = "IdObjeto";
                    break;
                case ("nombre"):
                    strValores = "Nombre";
                    break;
                case ("descripcion"):
                    strValores = "Descripcion";
                    break;
                // The property name keeps its underscore even though the key has none, because the
                // key is compared after underscores are stripped.
                case ("idobjtipoequipamientopadre"):
                    strValores = "IdObjTipoEquipamiento_Padre";
                    break;
                case ("camposrevisionpagina"):
                    strValores = "CamposRevisionPagina";
                    break;
                // camposnorevisionpagina and camposrevisionpagina differ only by the inner "no".
                // Each is matched whole, so they cannot be confused.
                case ("camposnorevisionpagina"):
                    strValores = "CamposNoRevisionPagina";
                    break;
                // Names the byte-array property; the mapper returns only the name.
                case ("imagen"):
                    strValores = "Imagen";
                    break;
                case ("sistemaheredable"):
                    strValores = "SistemaHeredable";
                    break;
                // "sistema" and "sistemaheredable" are separate exact matches, so neither can
                // capture the other.
                case ("sistema"):
                    strValores = "Sistema";
                    break;
                // Mapped case-insensitively here, for example from ORDEN or Orden.
                case ("orden"):
                    strValores = "Orden";
                    break;
                case ("permiterevisarmasivo"):
                    strValores = "PermiteRevisarMasivo";
                    break;
                case ("esgeneral"):
                    strValores = "EsGeneral";
                    break;
                // Es_Visible_App_Android normalises to this key.
                case ("esvisibleappandroid"):
                    strValores = "EsVisibleAppAndroid";
                    break;
                // Unlisted columns return the empty string, including one named
                // TipoEquipamiento_Padre, which normalises to tipoequipamientopadre.
                default:
                    break;
            }
            return strValores;

        }

        /// <summary>
        /// The "rutaImagen" label has no matching property in this class. It is only used if a
        /// caller passes that exact name.
        /// </summary>
        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            // Starts as the input, so unmatched names are returned unchanged.
            var retNombre = strPropiedad;
            switch (strPropiedad.Trim())
            {
                // Only the lower-case key gets the accented label. Nombre and the other properties
                // are returned as passed.
                case ("descripcion"):
                    retNombre = "Descripción";
                    break;
                case ("rutaImagen"):
                    retNombre = "Ruta de Imagen";
                    break;
                default:
                    retNombre = strPropiedad;
                    break;

            }

            return retNombre;
        }

        /// <summary>
        /// The flags and counters are not set here. PermiteRevisarMasivo and EsVisibleAppAndroid
        /// keep their initial value of 1, and everything else stays 0 or null.
        /// </summary>
        public TipoEquipamiento(string nombre, string descripcion, int IdObjTipoEquipamiento_Padre, int IdObjeto)
        {
            // Stores the four given values. The parent object reference stays null even when a
            // parent id is passed.
            _nombre = nombre;
            _descripcion = descripcion;
            _IdObjTipoEquipamiento_Padre = IdObjTipoEquipamiento_Padre;
            // IdObjeto is taken as given, including 0.
            _idObjeto = IdObjeto;
        }
    }

    /// <summary>
    /// Expense entity holding only IdObjeto. Its mapper recognises only idobjeto.
    /// </summary>
    public class GastoActividad : Base<GastoActividad>, IGetMappedProp, IDisplayName
    {
        private int _idObjeto;

        public GastoActividad()
        {
        }

        public int IdObjeto
        {
            get
            {
                return _idObjeto;
            }
            set
            {
                _idObjeto = value;
            }
        }
        /// <summary>
        /// Case-sensitive. Only a column whose name without underscores is exactly "idobjeto" maps.
        /// </summary>
        string Datos.IGetMappedProp.GetMappedProp(string pFieldName)
        {
            // Stays empty unless the normalised name is exactly idobjeto.
            string strPropiedad = "";
            switch (pFieldName.Trim().Replace("_", ""))
            {
                // IdObjeto and ID_OBJETO do not reach this case, because the name keeps its case.
                case ("idobjeto"):
                    strPropiedad = "IdObjeto";
                    break;
                default:
                    break;
            }
            return strPropiedad;

        }

        /// <summary>
        /// Matches "Descripcion" with a capital D, unlike the lower-case keys in the sibling
        /// classes. The label returned is the same text.
        /// </summary>
        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            var retNombre = strPropiedad;
            switch (strPropiedad.Trim())
            {
                case ("Descripcion"):
                    retNombre = "Descripcion";
                    break;
                default:
                    retNombre = strPropiedad;
                    break;

            }
            // A padded " Descripcion " comes back trimmed, because the matched case returns its
            // own literal rather than the input.
            return retNombre;
        }

    }
    /// <summary>
    /// Entity with an id, a code and a description. The three mapped columns are the lower-case
    /// idobjeto, codigo and descripcion.
    /// </summary>
    public class TipoBloqueo : Base<TipoBloqueo>, IGetMappedProp, IDisplayName
    {
        private int _idObjeto;
        /// <summary>
        /// Codigo starts null, unlike Descripcion, which starts as an empty string.
        /// </summary>
        private string _codigo;
        /// <summary>
        /// Starts as an empty string, not null, so callers can use Descripcion without a null check
        /// until something assigns null.
        /// </summary>
        private string _descripcion = "";

        /// <summary>
        /// Leaves IdObjeto at 0, Codigo null and Descripcion empty.
        /// </summary>
        public TipoBloqueo()
        {
        }

        public int IdObjeto
        {
            get
            {
                return _idObjeto;
            }
            set
            {
                _idObjeto = value;
            }
        }
        public string Codigo
        {
            get
            {
                return _codigo;
            }
            set
            {
                _codigo = value;
            }
        }
        public string Descripcion
        {
            get
            {
                return _descripcion;
            }
            set
            {
                _descripcion = value;
            }
        }
        string Datos.IGetMappedProp.GetMappedProp(string pFieldName)
        {
            string strPropiedad = "";
            // No lower-casing: "IdObjeto" in this form gives an empty string, while "id_objeto"
            // maps.
            switch (pFieldName.Trim().Replace("_", ""))
            {
                case ("idobjeto"):
                    strPropiedad = "IdObjeto";
                    break;
                // A column named Codigo keeps its capital C and is not matched.
                case ("codigo"):
                    strPropiedad = "Codigo";
                    break;
                case ("descripcion"):
                    strPropiedad = "Descripcion";
                    break;
                default:
                    break;
            }
            // Unmatched names return the empty string.
            return strPropiedad;
        }
        /// <summary>
        /// Matches "Descripcion" with a capital D and returns the same text, so the result is
        /// always equal to the input.
        /// </summary>
        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            var retNombre = strPropiedad;
            switch (strPropiedad.Trim())
            {
                case ("Descripcion"):
                    retNombre = "Descripcion";
                    break;
                default:
                    retNombre = strPropiedad;
                    break;
            }
            return retNombre;
        }
    }
    /// <summary>
    /// Predefined answer for an inspection attribute. Defecto and Conforme are byte flags held
    /// alongside the answer value.
    /// </summary>
    public class ValorPredefinidoAtrib : Base<ValorPredefinidoAtrib>, IGetMappedProp, IDisplayName
    {
        private int _idObjeto;
        private int _IdObjAtributoRevision;
        /// <summary>
        /// Object reference beside the IdObjAtributoRevision key, and no code here keeps the two in
        /// step.
        /// </summary>
        private AtributoRevision _AtributoRevision;
        private string _valor;
        /// <summary>
        /// Defecto and Conforme are independent, and nothing here stops both being 1 or both being
        /// 0.
        /// </summary>
        private byte _defecto;
        private byte _conforme;

        /// <summary>
        /// All fields keep their defaults: ids and flags are 0, and Valor and AtributoRevision are
        /// null.
        /// </summary>
        public ValorPredefinidoAtrib()
        {
        }

        public int IdObjeto
        {
            get
            {
                return _idObjeto;
            }
            set
            {
                _idObjeto = value;
            }

        }
        /// <summary>
        /// Set by the four-argument constructor. The explicit string conversion leaves it at 0.
        /// </summary>
        public int IdObjAtributoRevision
        {
            get
            {
                return _IdObjAtributoRevision;
            }
            set
            {
                _IdObjAtributoRevision = value;
            }

        }
        public AtributoRevision AtributoRevision
        {
            get
            {
                return _AtributoRevision;
            }
            set
            {
                _AtributoRevision = value;
            }

        }
        /// <summary>A value typed by hand, as a predefined value that carries that text.</summary>
        public static explicit operator ValorPredefinidoAtrib(string pValor)
        {
            // Builds a new object on each call with only Valor set, so ids and flags are 0 and
            // AtributoRevision is null. Because the conversion is explicit, callers must write a
            // cast. A null string yields an object whose Valor is null.
            return new ValorPredefinidoAtrib { Valor = pValor };
        }

        /// <summary>
        /// May be null when the object comes from the parameterless constructor or from a cast of a
        /// null string.
        /// </summary>
        public string Valor
        {
            get
            {
                return _valor;
            }
            set
            {
                _valor = value;
            }

        }
        public Byte Defecto
        {
            get
            {
                return _defecto;
            }
            set
            {
                _defecto = value;
            }

        }
        public Byte Conforme
        {
            get
            {
                return _conforme;
            }
            set
            {
                _conforme = value;
            }

        }
        string Datos.IGetMappedProp.GetMappedProp(string pFieldName)
        {
            // An empty result signals a column with no case.
            string strValores = "";
            // Lower-cases after removing underscores, so matching ignores both case and
            // underscores.
            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                case ("idobjeto"):
                    strValores = "IdObjeto";
                    break;
                // Id_Obj_Atributo_Revision normalises to this key. There is no case for the
                // AtributoRevision object.
                case ("idobjatributorevision"):
                    strValores = "IdObjAtributoRevision";
                    break;
                case ("valor"):
                    strValores = "Valor";
                    break;
                case ("defecto"):
                    strValores = "Defecto";
                    break;
                case ("conforme"):
                    strValores = "Conforme";
                    break;
                default:
                    break;
            }
            return strValores;

        }

        /// <summary>
        /// Has no named cases: every input is returned unchanged, with the original spacing.
        /// </summary>
        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            var retNombre = strPropiedad;
            switch (strPropiedad.Trim())
            {
                default:
                    retNombre = strPropiedad;
                    break;

            }
            return retNombre;

        }

        /// <summary>
        /// IdObjeto is not set and stays 0. The AtributoRevision reference stays null even though
        /// its id is given.
        /// </summary>
        public ValorPredefinidoAtrib(int IdObjAtributoRevision, string valor, byte defecto, byte conforme)
        {
            _IdObjAtributoRevision = IdObjAtributoRevision;
            _valor = valor;
            _defecto = defecto;
            _conforme = conforme;
        }
    }

    /// <summary>
    /// Entity with an id and two lower-case text properties, nombre and descripcion.
    /// </summary>
    public class TipoDato : Base<TipoDato>, IGetMappedProp, IDisplayName
    {
        private int _idObjeto;
        private string _nombre;
        private string _descripcion;

        /// <summary>
        /// Leaves IdObjeto at 0 and both strings null.
        /// </summary>
        public TipoDato()
        {
        }

        /// <summary>
        /// No mapping case returns IdObjeto for this class.
        /// </summary>
        public int IdObjeto
        {
            get
            {
                return _idObjeto;
            }
            set
            {
                _idObjeto = value;
            }
        }
        /// <summary>
        /// Property names here are lower case, but the mapper returns "Nombre" and "Descripcion".
        /// Any code resolving properties by the mapped name must match that case difference.
        /// </summary>
        public string nombre
        {
            get
            {
                return _nombre;
            }
            set
            {
                _nombre = value;
            }
        }
        public string descripcion
        {
            get
            {
                return _descripcion;
            }
            set
            {
                _descripcion = value;
            }
        }
        string Datos.IGetMappedProp.GetMappedProp(string pFieldName)
        {
            // Stays empty when the name is not exactly nombre or descripcion after normalising.
            string strPropiedad = "";
            // Case-sensitive after removing underscores: only lower-case "nombre" and
            // "descripcion" map.
            switch (pFieldName.Trim().Replace("_", ""))
            {
                case ("nombre"):
                    strPropiedad = "Nombre";
                    break;
                case ("descripcion"):
                    strPropiedad = "Descripcion";
                    break;
                default:
                    break;
            }
            return strPropiedad;

        }

        /// <summary>
        /// Only descripcion gets an accented label. nombre is returned as passed.
        /// </summary>
        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            var retNombre = strPropiedad;
            switch (strPropiedad.Trim())
            {
                case ("descripcion"):
                    retNombre = "Descripción";
                    break;
                default:
                    retNombre = strPropiedad;
                    break;

            }
            return retNombre;
        }

        /// <summary>
        /// The parameters share the lower-case property names. Assigning to the underscore fields
        /// keeps the parameters from referring to themselves.
        /// </summary>
        public TipoDato(string nombre, string descripcion)
        {
            _nombre = nombre;
            _descripcion = descripcion;

        }
    }

    public class Normativa : Base<Periodicidad>, IGetMappedProp, IDisplayName
    {
        /// <summary>
        /// Spelled with a capital I, unlike the _idObjeto fields elsewhere, though the property is
        /// still IdObjeto.
        /// </summary>
        private int _IdObjeto;
        private string _descripcion;
        private string _observacion;
        private string _codigo;

        /// <summary>
        /// Leaves IdObjeto at 0 and all three strings null.
        /// </summary>
        public Normativa()
        {
        }
        public int IdObjeto
        {
            get
            {
                return _IdObjeto;
            }
            set
            {
                _IdObjeto = value;
            }
        }

        public string Descripcion
        {
            get { return _descripcion; }
            set { _descripcion = value; }
        }

        public string Observacion
        {
            get { return _observacion; }
            set { _observacion = value; }
        }
        /// <summary>
        /// Lower-cases after removing underscores. The mapped name "Codigo" differs in case from
        /// the property codigo declared below.
        /// </summary>
        string Datos.IGetMappedProp.GetMappedProp(string pFieldName)
        {
            // An empty result means no case matched.
            string strValores = "";
            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                // IdObjeto, ID_OBJETO and id_objeto all reach this case, because the name is
                // lower-cased.
                case ("idobjeto"):
                    strValores = "IdObjeto";
                    break;
                case ("descripcion"):
                    strValores = "Descripcion";
                    break;
                case ("observacion"):
                    strValores = "Observacion";
                    break;
                // Codigo, CODIGO and codigo all reach this case.
                case ("codigo"):
                    strValores = "Codigo";
                    break;
                default:
                    break;
            }
            return strValores;

        }

        /// <summary>
        /// Exact, case-sensitive labels for the lower-case names only; anything else is returned
        /// unchanged.
        /// </summary>
        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            // A padded name such as " codigo " still matches, because the switch key is trimmed.
            var retNombre = strPropiedad;
            switch (strPropiedad.Trim())
            {
                case ("descripcion"):
                    retNombre = "Descripción";
                    break;
                case ("observacion"):
                    retNombre = "Observación";
                    break;
                // Lower-case key, matching the spelling of the codigo property.
                case ("codigo"):
                    retNombre = "Código";
                    break;
                default:
                    retNombre = strPropiedad;
                    break;

            }
            return retNombre;

        }

        /// <summary>
        /// Declared after the interface methods with a lower-case name, unlike Descripcion and
        /// Observacion.
        /// </summary>
        public string codigo
        {
            get { return _codigo; }
            set { _codigo = value; }
        }

        /// <summary>
        /// Stores all four values, with IdObjeto passed last.
        /// </summary>
        public Normativa(string descripcion, string observacion, string codigo, int IdObjeto)
        {
            _descripcion = descripcion;
            _observacion = observacion;
            _codigo = codigo;
            _IdObjeto = IdObjeto;   }
    }

    /// <summary>
    /// Technician record holding contact details and byte permission flags. Only the columns listed
    /// in GetMappedProp map from the database. idtrab, dlg, email, telefono, ob, contraseña and
    /// asignarevisiones have no mapping case there.
    /// </summary>
    public class Tecnico : Base<Tecnico>, IGetMappedProp, IDisplayName
    {
        private int _IdObjeto;
        /// <summary>
        /// idtrab, dlg, email, telefono, ob and contraseña start null. Only the seven-argument
        /// constructor or direct assignment sets them.
        /// </summary>
        private string _idtrab;
        private string _dlg;
        private Byte _puedecerrar;
        /// <summary>
        /// Starts as an empty string, so NombreApellido is not null before it is loaded.
        /// </summary>
        private string _nombreapellido ="";
        private string _email;
        private string _telefono;
        private string _ob;
        private string _contraseña;
        /// <summary>
        /// Byte value, 0 unless the seven-argument constructor or an assignment sets it.
        /// </summary>
        private Byte _asignarevisiones;
        /// <summary>
        /// Starts at 1, so a technician built in code counts as active until this is set to 0.
        /// </summary>
        private Byte _activo =1;
        /// <summary>
        /// Starts at 1, so a technician built in code may modify equipment unless this is cleared.
        /// </summary>
        private Byte _puedemodificarequipamiento = 1;
        /// <summary>
        /// EsComercial, PuedeRePlanificar, PuedeCrearTrabajo and PermitirModificarFechaNotificacion
        /// start at 0, so a technician built in code lacks these flags until they are set.
        /// </summary>
        private Byte _escomercial;
        private Byte _puedereplanificar;
        private Byte _puedecreartrabajo;
        private Byte _permitirmodificarfechanotificacion;
        /// <summary>
        /// Both privoLor fields start as empty strings rather than null.
        /// </summary>
        private string _aliasusuarioprivolor = "";
        private string _passwordusuarioprivolor = "";

        /// <summary>
        /// Keeps the initial values: NombreApellido and both privoLor strings are empty, Activo and
        /// PuedeModificarEquipamiento are 1, the other flags are 0 and the other strings are null.
        /// </summary>
        public Tecnico()
        {
        }

        public int IdObjeto
        {
            get
            {
                return _IdObjeto;
            }
            set
            {
                _IdObjeto = value;
            }
        }

        /// <summary>
        /// Also exposed read-only through Codigo.
        /// </summary>
        public string idtrab
        {
            get
            {
                return _idtrab;
            }
            set
            {
                _idtrab = value;
            }
        }

        public string dlg
        {
            get
            {
                return _dlg;
            }
            set
            {
                _dlg = value;
            }
        }
        public Byte PuedeCerrar
        {
            get
            {
                return _puedecerrar;
            }
            set
            {
                _puedecerrar = value;
            }
        }

        /// <summary>
        /// Also exposed read-only through Nombre.
        /// </summary>
        public string NombreApellido
        {
            get
            {
                return _nombreapellido;
            }
            set
            {
                _nombreapellido = value;
            }
        }
        public string email
        {
            get
            {
                return _email;
            }
            set
            {
                _email = value;
            }
        }

        /// <summary>The technician's code (idtrab) and name (NombreApellido), as the corrective
        /// form reads them; Alta ("S") and FDateBaja say whether and until when the technician is active.</summary>
        public string Codigo
        {
            // Read-only view of idtrab. It is null until idtrab is set, because _idtrab has no
            // initial value.
            get { return idtrab; }
        }

        public string Nombre
        {
            // Read-only view of NombreApellido, so it gives an empty string rather than null
            // before a name is set.
            get { return NombreApellido; }
        }
        /// <summary>
        /// Auto-property with no mapping case, null until assigned.
        /// </summary>
        public string Alta { get; set; }
        /// <summary>
        /// DateTime is a struct, so an unset value is DateTime.MinValue rather than null.
        /// </summary>
        public DateTime FDateBaja { get; set; }

        public string telefono
        {
            get
            {
                return _telefono;
            }
            set
            {
                _telefono = value;
            }
        }

        public string ob
        {
            get
            {
                return _ob;
            }
            set
            {
                _ob = value;
            }
        }

        public string contraseña
        {
            get
            {
                return _contraseña;
            }
            set
            {
                _contraseña = value;
            }
        }

        public Byte asignarevisiones
        {
            get
            {
                return _asignarevisiones;
            }
            set
            {
                _asignarevisiones = value;
            }
        }

        /// <summary>
        /// A value mapped from the activo column replaces the initial 1.
        /// </summary>
        public Byte Activo
        {
            get
            {
                return _activo;
            }
            set
            {
                _activo = value;
            }
        }
        /// <summary>
        /// Likewise replaced by a mapped puedemodificarequipamiento value.
        /// </summary>
        public Byte PuedeModificarEquipamiento
        {
            get
            {
                return _puedemodificarequipamiento;
            }
            set
            {
                _puedemodificarequipamiento = value;
            }
        }

        public Byte EsComercial
        {
            get
            {
                return _escomercial;
            }
            set
            {
                _escomercial = value;
            }
        }

        /// <summary>
        /// Mapped case-insensitively from aliasusuarioprivolor. It starts as an empty string but
        /// can still be set to null by assignment.
        /// </summary>
        public string AliasUsuarioprivoLor
        {
            get
            {
                return _aliasusuarioprivolor;
            }
            set
            {
                _aliasusuarioprivolor = value;
            }
        }

        public string PasswordUsuarioprivoLor
        {
            get
            {
                return _passwordusuarioprivolor;
            }
            set
            {
                _passwordusuarioprivolor = value;
            }
        }


        public Byte PuedeRePlanificar
        {
            get
            {
                return _puedereplanificar;
            }
            set
            {
                _puedereplanificar = value;
            }

        }
        public Byte PuedeCrearTrabajo
        {
            get
            {
                return _puedecreartrabajo;
            }
            set
            {
                _puedecreartrabajo = value;
            }
        }

        public Byte PermitirModificarFechaNotificacion
        {
            get
            {
                return _permitirmodificarfechanotificacion;
            }
            set
            {
                _permitirmodificarfechanotificacion = value;
            }
        }

        string Datos.IGetMappedProp.GetMappedProp(string pFieldName)
        {
            // A null name throws at Trim, and unknown names return this empty string.
            string strValores = "";
            // Lower-cases after removing underscores, so "Nombre_Apellido" and "nombreapellido"
            // both map to NombreApellido.
            switch (pFieldName.Trim().Replace("_", "").ToLower())
            {
                // ID_OBJETO, IdObjeto and idobjeto all reach this case.
                case ("idobjeto"):
                    strValores = "IdObjeto";
                    break;
                case ("nombreapellido"):
                    strValores = "NombreApellido";
                    break;
                case ("puedecerrar"):
                    strValores = "PuedeCerrar";
                    break;
                // Whole-name match; puedecerrar above is a separate key.
                case ("puedemodificarequipamiento"):
                    strValores = "PuedeModificarEquipamiento";
                    break;
                case ("activo"):
                    strValores = "Activo";
                    break;
                case ("escomercial"):
                    strValores = "EsComercial";
                    break;
                // The property keeps the lower-case "i" in "privoLor". The key is compared fully
                // lower-cased.
                case ("aliasusuarioprivolor"):
                    strValores = "AliasUsuarioprivoLor";
                    break;
                case ("passwordusuarioprivolor"):
                    strValores = "PasswordUsuarioprivoLor";
                    break;
                case ("puedereplanificar"):
                    strValores = "PuedeRePlanificar";
                    break;
                case ("puedecreartrabajo"):
                    strValores = "PuedeCrearTrabajo";
                    break;
                case ("permitirmodificarfechanotificacion"):
                    strValores = "PermitirModificarFechaNotificacion";
                    break;

                default:
                    break;
            }
            return strValores;
        }

        /// <summary>
        /// Exact and case-sensitive: only lower-case "nombreapellido" gets a label, so the property
        /// name "NombreApellido" is returned unchanged.
        /// </summary>
        string Datos.IDisplayName.DisplayName(string strPropiedad)
        {
            // Starts as the raw input, which is returned unchanged when no case matches.
            var retNombre = strPropiedad;
            switch (strPropiedad.Trim())
            {
                case ("nombreapellido"):
                    retNombre = "Nombre y Apellido";
                    break;
                default:
                    retNombre = strPropiedad;
                    break;
            }
            return retNombre;
        }

        /// <summary>
        /// IdObjeto, NombreApellido and the permission flags are not set here. They keep their
        /// initial values: 0, empty string, Activo = 1 and PuedeModificarEquipamiento = 1.
        /// </summary>
        public Tecnico(string idtrab, string dlg, string email, string telefono, string ob, string contraseña, Byte asignarevisiones)
        {
            // Parameter names equal the lower-case property names, so the values go straight to
            // the backing fields.
            _idtrab = idtrab;
            _dlg = dlg;
            _email = email;
            _telefono = telefono;
            _ob = ob;
            _contraseña = contraseña;
            // asignarevisiones is the only flag this constructor sets.
            _asignarevisiones = asignarevisiones;
        }
    }
