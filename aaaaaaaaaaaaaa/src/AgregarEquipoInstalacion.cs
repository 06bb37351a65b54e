using System;
using System.Data;
using Android.App;
using Datos;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The equipment form of an installation or corrective order (IdObjDocumentoVinculado, of kind
    /// IdObjTipoDocumentoVinculado): with IdEquipo 0 a new equipment of the centre (IdObjCentro),
    /// zone (IdZona) and type (IdObjTipoEquipamientoHijo) in the general equipment, linked to the
    /// order as registered by the technician; else that equipment's values. Returns its id
    /// ("idequipo") to the caller (request 1030).
    /// </summary>
    public class AgregarEquipoInstalacion<T> : AgregarEquipo<T>
    {
        private DataTable dtEquipamientoGeneral
        {
            get { return GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"]; }
        }

        /// <summary>The equipment edited (IdEquipo), else none.</summary>
        protected override DataRow GetEquipoOrigen()
        {
            return IdEquipo != 0 ? dtEquipamientoGeneral.Rows.Find(IdEquipo) : null;
        }

        protected override int Guardar()
        {
            DataRow drEquipo = GetEquipoOrigen();
            // The sync sends a general equipment's change only when its aux says so, in the five
            // parts FichasCorrectivo.EliminarEquipo writes for a removal: order | operation | technician | date | note.
            string strAux = Intent.GetIntExtra("IdObjDocumentoVinculado", 0) + "|sincronizar|" + DataProvider.IdObjTecnico + "|" + DateTime.Now.ToDateTimeString() + "|";
            if (drEquipo != null)
            {
                Global.GenerarIDSincroModificacion(drEquipo);
                EscribirAtributos(drEquipo);
                drEquipo["aux"] = strAux;
            }
            else
            {
                drEquipo = dtEquipamientoGeneral.NewRow();
                int idEquipo = dtEquipamientoGeneral.NewId();
                drEquipo["IdObjeto"] = idEquipo;
                drEquipo["IdCliente"] = idEquipo;
                drEquipo["IdServer"] = idEquipo;
                CopiarEquipo(null, drEquipo);
                drEquipo["IdObjCentro"] = Intent.GetIntExtra("IdObjCentro", 0);
                drEquipo["IdObjZona_Centro"] = Intent.GetIntExtra("IdZona", 0);
                drEquipo["IdObjTipoEquipamiento"] = Intent.GetIntExtra("IdObjTipoEquipamientoHijo", Intent.GetIntExtra("IdTipoEquipo", 0));
                EscribirAtributos(drEquipo);
                drEquipo["aux"] = strAux;
                Global.GenerarIDSincroAlta(drEquipo);
                dtEquipamientoGeneral.Rows.Add(drEquipo);
                new AccionCorrectivaNE().AgregarEquipo(Intent.GetIntExtra("IdObjDocumentoVinculado", 0), idEquipo, 0, DataProvider.IdObjTecnico);
            }
            Global.GuardarCambiosLocalesGeneralDirecto(false);
            return drEquipo.Field<int>("IdObjeto");
        }
    }
}
