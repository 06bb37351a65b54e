/*
 * Presents different kinds of work item to a planner through one set of properties. The wrapped
 * Item is either a RevisionPlanificadaTecnico object or a DataRow from the AccionCorrectiva,
 * Recogida, Entrega or Aviso table; IdTipoEntidad also recognises Taller. Each getter dispatches
 * on the runtime type name of Item and, for rows, on the table name. It reads the matching member
 * or column and caches the result in a private backing field before returning it. The Fecha and
 * FechaFin setters write back into the wrapped object, and for revisions also into the matching
 * RevisionesPlanificadasTecnico row of ArchivoDat.Ds when that DataSet exists. Most properties
 * call GetType on Item, so Item must be assigned first; only Tipo checks it for null.
 */
using System;
using System.Linq;
using System.Data;
using static GestorArchivos;


using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Entidades
{
    public class Trabajo
    {
        private Object _item;
        /// <summary>
        /// Fecha and FechaRealInicio both use this field as scratch. Each getter resets it to
        /// MinValue first, so neither sees the other's last result.
        /// </summary>
        private DateTime _fecha;
        private DateTime _fechaRealInicio;
        private DateTime _fecha_Fin;
        /// <summary>
        /// These fields also receive setter values, but the getters overwrite them for every item
        /// kind and table they recognise. A set value is only returned where the getter's switch
        /// matches no case.
        /// </summary>
        private int _IdObjCentro;
        private string _codigo;
        private int _IdObjPeriodicidad;
        private byte _Cerrado;
        private byte _PreCerrado;
        private int _Estado;
        private int _EstadoAvance;
        /// <summary>
        /// MinValue means no planner override; FechaPlanificador then falls back to Fecha.
        /// </summary>
        private DateTime _fechaplanificador = DateTime.MinValue;

        public Trabajo() { }

        /// <summary>
        /// Assigning a new Item changes what every dispatching getter returns from the next read
        /// on, because the cached fields are refreshed only when read.
        /// </summary>
        public object Item
        {
            get { return _item; }
            set { _item = value; }
        }

        /// <summary>
        /// This is the only property that tolerates a null Item, returning an empty string. For a
        /// row it reports the table name, so a Recogida row gives "Recogida"; for anything else it
        /// gives the type name, such as RevisionPlanificadaTecnico.
        /// </summary>
        public string Tipo
        {
            get
            {
                string sTipo = "";
                if (_item != null)
                {
                    sTipo = _item.GetType().Name;
                    // This compares the exact type name rather than testing the type, so a
                    // subclass of DataRow would not match and its own name would be returned.
                    if (sTipo == "DataRow")
                    {
                        DataRow item = null;
                        _item.TryCast<DataRow>(out item);
                        return item.Table.TableName;
                    }
                    else
                        return sTipo;
                }
                else
                    return sTipo;
            }
        }

        /// <summary>
        /// This is the planned start date. DateTime.MinValue means no date: either the column is
        /// DBNull, or the item kind or table is not handled.
        /// </summary>
        public DateTime Fecha
        {
            get
            {
                // The reset on each read keeps a value from an earlier read, or from an earlier
                // item, from leaking into this one.
                _fecha = DateTime.MinValue;
                // Any type other than the two named cases leaves the MinValue reset in place.
                switch (_item.GetType().Name)
                {
                    case "RevisionPlanificadaTecnico":
                        RevisionPlanificadaTecnico oRevision = null;
                        _item.TryCast<RevisionPlanificadaTecnico>(out oRevision);
                        _fecha = oRevision.FechaPlanificada;
                        break;
                    case "DataRow":
                        DataRow dRow = null;
                        _item.TryCast<DataRow>(out dRow);
                        switch (dRow.Table.TableName)
                        {
                            case "AccionCorrectiva":
                                if (dRow["FechaPrevista"] != DBNull.Value)
                                    _fecha = (DateTime)dRow["FechaPrevista"];
                                break;
                            case "Recogida":
                                if (dRow["FechaPrevista"] != DBNull.Value)
                                    _fecha = (DateTime)dRow["FechaPrevista"];
                                break;
                            case "Entrega":
                                if (dRow["FechaPrevista"] != DBNull.Value)
                                    _fecha = (DateTime)dRow["FechaPrevista"];
                                break;
                            // Aviso rows have no FechaPrevista, so the last-modification date wins
                            // and FechaRegistro is the fallback. Example: fechaUltimaModificacion
                            // DBNull with FechaRegistro set gives FechaRegistro; both DBNull gives
                            // MinValue.
                            case "Aviso":
                                if (dRow["fechaUltimaModificacion"] != DBNull.Value)
                                    _fecha = (DateTime)dRow["fechaUltimaModificacion"];
                                else
                                    if (dRow["FechaRegistro"] != DBNull.Value)
                                        _fecha = (DateTime)dRow["FechaRegistro"];
                                break;
                        }
                        break;
                }
                return _fecha;
            }
            // This writes through to the wrapped item. _fecha only records the value, because the
            // getter recomputes it from the item on the next read.
            set
            {
                _fecha = value;
                switch (_item.GetType().Name)
                {
                    case "RevisionPlanificadaTecnico":
                        RevisionPlanificadaTecnico oRevision = null;
                        _item.TryCast<RevisionPlanificadaTecnico>(out oRevision);
                        oRevision.FechaPlanificada = _fecha;
                        // The DataSet copy is kept in step with the revision object: the row whose
                        // codigo equals the revision's Codigo gets the same date. When
                        // ArchivoDat.Ds is null, only the object changes.
                        if (ArchivoDat.Ds != null)
                        {
                            DataTable dt = ArchivoDat.Ds.Tables["RevisionesPlanificadasTecnico"];
                            // Equals is called on each row's codigo, so every row in this table
                            // needs a non-null codigo. FirstOrDefault updates only the first
                            // match; when nothing matches, the DataSet is left as it was.
                            DataRow rows = (from r in dt.AsEnumerable()
                                            where r.Field<string>("codigo").Equals(oRevision.Codigo)
                                            select r).FirstOrDefault();
                            if (rows != null)
                                rows.SetField("FechaPlanificada", _fecha);
                        }
                        break;
                    case "DataRow":
                        DataRow dRow = null;
                        _item.TryCast<DataRow>(out dRow);
                        switch (dRow.Table.TableName)
                        {
                            case "AccionCorrectiva":
                                dRow["FechaPrevista"] = _fecha;
                                break;
                            case "Recogida":
                                dRow["FechaPrevista"] = _fecha;
                                break;
                            case "Entrega":
                                dRow["FechaPrevista"] = _fecha;
                                break;
                            // This writes fechaUltimaModificacion, the column the getter prefers,
                            // so a read after the write returns the new date even when
                            // FechaRegistro is set.
                            case "Aviso":
                                dRow["fechaUltimaModificacion"] = _fecha;
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Only revisions carry an actual start date; rows of every table yield MinValue. There is
        /// no setter, so this is read-only.
        /// </summary>
        public DateTime FechaRealInicio
        {
            get
            {
                _fecha = DateTime.MinValue;
                switch (_item.GetType().Name)
                {
                    case "RevisionPlanificadaTecnico":
                        RevisionPlanificadaTecnico oRevision = null;
                        _item.TryCast<RevisionPlanificadaTecnico>(out oRevision);
                        _fecha = oRevision.FechaRealInicio;
                        break;
                }
                return _fecha;
            }
        }

        /// <summary>
        /// This is the planned end date. Aviso rows are not handled and give MinValue, as does a
        /// DBNull FechaPrevistaFin.
        /// </summary>
        public DateTime FechaFin
        {
            get
            {
                _fecha_Fin = DateTime.MinValue;
                switch (_item.GetType().Name)
                {
                    case "RevisionPlanificadaTecnico":
                        RevisionPlanificadaTecnico oRevision = null;
                        _item.TryCast<RevisionPlanificadaTecnico>(out oRevision);
                        _fecha_Fin = oRevision.FechaPlanificadaFin;
                        break;
                    case "DataRow":
                        DataRow dRow = null;
                        _item.TryCast<DataRow>(out dRow);
                        switch (dRow.Table.TableName)
                        {
                            case "AccionCorrectiva":
                                if (dRow["FechaPrevistaFin"] != DBNull.Value)
                                    _fecha_Fin = (DateTime)dRow["FechaPrevistaFin"];
                                break;
                            case "Recogida":
                                if (dRow["FechaPrevistaFin"] != DBNull.Value)
                                    _fecha_Fin = (DateTime)dRow["FechaPrevistaFin"];
                                break;
                            case "Entrega":
                                if (dRow["FechaPrevistaFin"] != DBNull.Value)
                                    _fecha_Fin = (DateTime)dRow["FechaPrevistaFin"];
                                break;                             
                        }
                        break;
                }
                return _fecha_Fin;
            }
            // This mirrors the Fecha setter for the end date. For an Aviso row, or a table not
            // listed, nothing is written to the row.
            set
            {
                _fecha_Fin = value;
                switch (_item.GetType().Name)
                {
                    case "RevisionPlanificadaTecnico":
                        RevisionPlanificadaTecnico oRevision = null;
                        _item.TryCast<RevisionPlanificadaTecnico>(out oRevision);
                        oRevision.FechaPlanificadaFin = _fecha_Fin;
                        // This is the same DataSet sync as in Fecha, applied to the
                        // FechaPlanificadaFin column.
                        if (ArchivoDat.Ds != null)
                        {
                            DataTable dt = ArchivoDat.Ds.Tables["RevisionesPlanificadasTecnico"];
                            DataRow rows = (from r in dt.AsEnumerable()
                                            where r.Field<string>("codigo").Equals(oRevision.Codigo)
                                            select r).FirstOrDefault();
                            if (rows != null)
                                rows.SetField("FechaPlanificadaFin", _fecha_Fin);
                        }
                        break;
                    case "DataRow":
                        DataRow dRow = null;
                        _item.TryCast<DataRow>(out dRow);
                        switch (dRow.Table.TableName)
                        {
                            case "AccionCorrectiva":
                                dRow["FechaPrevistaFin"] = _fecha_Fin;
                                break;
                            case "Recogida":
                                dRow["FechaPrevistaFin"] = _fecha_Fin;
                                break;
                            case "Entrega":
                                dRow["FechaPrevistaFin"] = _fecha_Fin;
                                break;                            
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The row columns are unboxed with an int cast, so IdObjCentro must hold an int. A DBNull
        /// value throws InvalidCastException.
        /// </summary>
        public int IdObjCentro
        {
            get
            {
                switch (_item.GetType().Name)
                {
                    case "RevisionPlanificadaTecnico":
                        RevisionPlanificadaTecnico oRevision = null;
                        _item.TryCast<RevisionPlanificadaTecnico>(out oRevision);
                        _IdObjCentro = oRevision.IdObjCentro;
                        break;
                    case "DataRow":
                        DataRow dRow = null;
                        _item.TryCast<DataRow>(out dRow);
                        switch (dRow.Table.TableName)
                        {
                            case "AccionCorrectiva":
                                _IdObjCentro = (int)dRow["IdObjCentro"];
                                break;
                            case "Recogida":
                                _IdObjCentro = (int)dRow["IdObjCentro"];
                                break;
                            case "Entrega":
                                _IdObjCentro = (int)dRow["IdObjCentro"];
                                break;                           
                            case "Aviso":
                                _IdObjCentro = (int)dRow["IdObjCentro"];
                                break;
                        }
                        break;
                }
                return _IdObjCentro;
            }
            // A value set here is returned only while Item is of a type or table that the getter
            // does not recognise.
            set { _IdObjCentro = value; }
        }

        /// <summary>
        /// The string cast on the Codigo column throws InvalidCastException when the value is
        /// DBNull, so rows of the listed tables must carry a code.
        /// </summary>
        public String Codigo
        {
            get
            {
                switch (_item.GetType().Name)
                {
                    case "RevisionPlanificadaTecnico":
                        RevisionPlanificadaTecnico oRevision = null;
                        _item.TryCast<RevisionPlanificadaTecnico>(out oRevision);
                        _codigo = oRevision.Codigo;
                        break;
                    case "DataRow":
                        DataRow dRow = null;
                        _item.TryCast<DataRow>(out dRow);
                        switch (dRow.Table.TableName)
                        {
                            case "AccionCorrectiva":
                                _codigo = (string)dRow["Codigo"];
                                break;
                            case "Recogida":
                                _codigo = (string)dRow["Codigo"];
                                break;
                            case "Entrega":
                                _codigo = (string)dRow["Codigo"];
                                break;
                            case "Aviso":
                                _codigo = (string)dRow["Codigo"];
                                break;
                        }
                        break;
                }
                return _codigo;
            }
            set { _codigo = value; }
        }

        /// <summary>
        /// No table supplies a periodicity for rows, so rows get the backing field: 0 by default,
        /// or whatever was last assigned.
        /// </summary>
        public int IdObjPeriodicidad
        {
            get
            {
                switch (_item.GetType().Name)
                {
                    case "RevisionPlanificadaTecnico":
                        RevisionPlanificadaTecnico oRevision = null;
                        _item.TryCast<RevisionPlanificadaTecnico>(out oRevision);
                        _IdObjPeriodicidad = oRevision.IdObjPeriodicidad;
                        break;
                    case "DataRow":
                        DataRow dRow = null;
                        _item.TryCast<DataRow>(out dRow);
                        switch (dRow.Table.TableName)
                        {
                            case "AccionCorrectiva":
                                break;
                            case "Recogida":
                                break;
                            case "Entrega":
                                break;
                            case "Aviso":                                
                                break;
                        }
                        break;
                }
                return _IdObjPeriodicidad;
            }
            set { _IdObjPeriodicidad = value; }
        }

        /// <summary>
        /// Revisions report their own Cerrado. Rows derive the flag from their table's state id
        /// column, giving 1 only when the state equals 4. Example: IdObjEstadoRecogida 4 gives 1,
        /// and 3 gives 0.
        /// </summary>
        public byte Cerrado
        {
            get
            {
                // This starts at 0, so a row from an unlisted table yields 0 for the flag.
                int estado = 0;
                switch (_item.GetType().Name)
                {
                    case "RevisionPlanificadaTecnico":
                        RevisionPlanificadaTecnico oRevision = null;
                        _item.TryCast<RevisionPlanificadaTecnico>(out oRevision);
                        _Cerrado = oRevision.Cerrado;                        
                        break;
                    case "DataRow":
                        DataRow dRow = null;
                        _item.TryCast<DataRow>(out dRow);
                        switch (dRow.Table.TableName)
                        {
                            case "AccionCorrectiva":
                                estado = (int)dRow["IdObjEstadoCorrectivo"];
                                break;
                            case "Recogida":
                                estado = (int)dRow["IdObjEstadoRecogida"];
                                break;
                            case "Entrega":
                                estado = (int)dRow["IdObjEstadoEntrega"];
                                break;
                            case "Aviso":
                                estado = (int)dRow["IdObjEstadoAviso"];
                                break;
                        }
                        // Recomputed on every read, so the flag follows the row's current state.
                        _Cerrado = (byte)(estado == 4 ? 1 : 0);
                        break;
                }
                return _Cerrado;
            }
            set { _Cerrado = value; }
        }

        /// <summary>
        /// This follows the same pattern as Cerrado but matches state 3. A row therefore never
        /// reports both Cerrado and PreCerrado as 1.
        /// </summary>
        public byte PreCerrado
        {
            get
            {
                int estado = 0;
                switch (_item.GetType().Name)
                {
                    case "RevisionPlanificadaTecnico":
                        RevisionPlanificadaTecnico oRevision = null;
                        _item.TryCast<RevisionPlanificadaTecnico>(out oRevision);
                        _PreCerrado = oRevision.PreCerrado;                        
                        break;
                    case "DataRow":
                        DataRow dRow = null;
                        _item.TryCast<DataRow>(out dRow);
                        switch (dRow.Table.TableName)
                        {
                            case "AccionCorrectiva":
                                estado = (int)dRow["IdObjEstadoCorrectivo"];
                                break;
                            case "Recogida":
                                estado = (int)dRow["IdObjEstadoRecogida"];
                                break;
                            case "Entrega":
                                estado = (int)dRow["IdObjEstadoEntrega"];
                                break;
                            case "Aviso":
                                estado = (int)dRow["IdObjEstadoAviso"];
                                break;
                        }
                        // Recomputed on every read, so the flag follows the row's current state.
                        _PreCerrado = (byte)(estado == 3 ? 1 : 0);
                        break;
                }
                return _PreCerrado;
            }
            set { _PreCerrado = value; }
        }

        /// <summary>
        /// For DataRow items this returns the state id column of the row's table.
        /// </summary>
        public int Estado
        {
            // Revisions return their own Estado, and rows return the raw state id. An unlisted
            // table, or a null result from TryCast, returns the previous _Estado unchanged.
            get
            {
                switch (_item.GetType().Name)
                {
                    case "RevisionPlanificadaTecnico":
                        RevisionPlanificadaTecnico oRevision = null;
                        _item.TryCast<RevisionPlanificadaTecnico>(out oRevision);
                        _Estado = oRevision.Estado;
                        break;
                    case "DataRow":
                        DataRow dRow = null;
                        _item.TryCast<DataRow>(out dRow);
                        if (dRow != null)
                        {
                            switch (dRow.Table.TableName)
                            {
                                case "AccionCorrectiva":
                                    _Estado = (int)dRow["IdObjEstadoCorrectivo"];
                                    break;
                                case "Recogida":
                                    _Estado = (int)dRow["IdObjEstadoRecogida"];
                                    break;
                                case "Entrega":
                                    _Estado = (int)dRow["IdObjEstadoEntrega"];
                                    break;
                                case "Aviso":
                                    _Estado = (int)dRow["IdObjEstadoAviso"];
                                    break;
                            }
                        }
                       
                        break;
                }
                return _Estado;
            }
            set { _Estado = value; }
        }
        /// <summary>
        /// Revisions supply their own value. A row sets the flag to 1 when its state is 2, 3 or 4.
        /// Other states do not reset it, so the backing field keeps its earlier value: 0 unless it
        /// was assigned or computed as 1 before.
        /// </summary>
        public int EstadoAvance
        {
            get
            {
                int estado = 0;
                switch (_item.GetType().Name)
                {
                    case "RevisionPlanificadaTecnico":
                        RevisionPlanificadaTecnico oRevision = null;
                        _item.TryCast<RevisionPlanificadaTecnico>(out oRevision);
                        _EstadoAvance = oRevision.EstadoAvance;
                        break;
                    case "DataRow":
                        DataRow dRow = null;
                        _item.TryCast<DataRow>(out dRow);
                        switch (dRow.Table.TableName)
                        {
                            case "AccionCorrectiva":
                                estado = (int)dRow["IdObjEstadoCorrectivo"];
                                break;
                            case "Recogida":
                                estado = (int)dRow["IdObjEstadoRecogida"];
                                break;
                            case "Entrega":
                                estado = (int)dRow["IdObjEstadoEntrega"];
                                break;
                            case "Aviso":
                                estado = (int)dRow["IdObjEstadoAviso"];
                                break;
                        }
                        // Example: state 3 gives 1, while state 1 leaves _EstadoAvance as it was.
                        if (estado == 2 || estado == 3 || estado == 4) _EstadoAvance = 1;
                        break;
                }
                return _EstadoAvance;
            }
            set { _EstadoAvance = value; }
        }

        /// <summary>
        /// This gives RevisionPlanificadaTecnico or the row's table name, and an empty string for
        /// any other type or a null cast result. Unlike Tipo, it calls GetType without checking
        /// Item for null.
        /// </summary>
        public string TipoEntidad
        {
            get
            {
                string Tipo = "";
                switch (_item.GetType().Name)
                {
                    case "RevisionPlanificadaTecnico":
                        Tipo = "RevisionPlanificadaTecnico";                        
                        break;
                    case "DataRow":
                        DataRow dRow = null;
                        _item.TryCast<DataRow>(out dRow);
                        if (dRow != null)
                            Tipo = dRow.Table.TableName;                        
                        else
                            return "";
                        break;
                }
                return Tipo;
            }
        }

        /// <summary>
        /// This is the date used to place the item in the planner. Example: with nothing assigned,
        /// it tracks Fecha; after a date is assigned, later changes to Fecha no longer affect it.
        /// Assigning DateTime.MinValue clears the override.
        /// </summary>
        public DateTime FechaPlanificador
        {
            get
            {
                if (_fechaplanificador == DateTime.MinValue)
                    return Fecha;
                else
                    return _fechaplanificador;
            }
            set { _fechaplanificador = value; }
        }

        /// <summary>
        /// This maps the item to a TipoItemPlanificador value cast to int. It returns 0 for an
        /// unrecognised type or table, or for a null cast result.
        /// </summary>
        public int IdTipoEntidad
        {
            get
            {
                int tipo = 0;
                switch (_item.GetType().Name)
                {
                    case "RevisionPlanificadaTecnico":
                        tipo = (int)TipoItemPlanificador.RevisionPlanificadaTecnico;
                        break;
                    case "DataRow":
                        DataRow dRow = null;
                        _item.TryCast<DataRow>(out dRow);
                        if (dRow != null)
                        {
                            switch (dRow.Table.TableName)
                            {
                                case "AccionCorrectiva":                                    
                                    // Field<int> requires an int in tipoOrdenTrabajo. Value 1 maps
                                    // to AccionCorrectivaTecnico (101) and any other value to
                                    // AccionCorrectivaLab (102); for example, 2 gives 102.
                                    int tipoOrdenTrabajo = dRow.Field<int>("tipoOrdenTrabajo");
                                    if(tipoOrdenTrabajo == 1)
                                        tipo = (int)TipoItemPlanificador.AccionCorrectivaTecnico;
                                    else
                                        tipo = (int)TipoItemPlanificador.AccionCorrectivaLab;
                                    break;
                                case "Aviso":
                                    tipo = (int)TipoItemPlanificador.AvisoCabecera;
                                    break;
                                case "Recogida":
                                    tipo = (int)TipoItemPlanificador.Recogida;                                    
                                    break;
                                case "Entrega":
                                    tipo = (int)TipoItemPlanificador.Entrega;
                                    break;
                                // Only this property recognises Taller; the date, state and code
                                // getters leave Taller rows at their defaults or backing values.
                                case "Taller":
                                    tipo = (int)TipoItemPlanificador.Taller;
                                    break;
                            }                            
                        }
                        else
                            return 0;
                        break;

                }
                return tipo;
            }
        }
    }

    /// <summary>
    /// Kind of a planner item; the value is the linked-document type id (IdTipoEntidad) that
    /// planning rows carry in IdObjTipoDocumentoVinculado.
    /// </summary>
    public enum TipoItemPlanificador
    {
        /// <summary>
        /// IdTipoEntidad casts these members to int, so callers compare the numbers, not the names.
        /// Changing a value changes every id that IdTipoEntidad produces for that kind.
        /// </summary>
        RevisionPlanificadaTecnico = 100,
        AccionCorrectivaTecnico = 101,
        AccionCorrectivaLab = 102,
        Recogida = 105,
        Taller = 106,
        Entrega = 107,
        AvisoCabecera = 108
    }
}
