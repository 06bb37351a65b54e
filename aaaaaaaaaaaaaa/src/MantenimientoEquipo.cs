using System.Data;
using Android.App;
using Android.OS;
using Datos;
using Entidades;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The edit form of an equipment of the revision (IdEquipo; EsNuevo false): the data
    /// attributes of its type with its values, and its generated numbers (Autonumerico,
    /// NumeroGenerado) and preventive (IDPreventivoEquipamiento) in the title. Saving writes them
    /// to the equipment (and to its general copy) and returns its id ("idequipo") to the list
    /// (request EditAgregarEquipo).
    /// </summary>
    [Activity(Label = "Telrator")]
    public class MantenimientoEquipo : AgregarEquipo<ConfTipoEq>
    {
        private Equipamiento oEquipo;

        protected override void OnCreate(Bundle bundle)
        {
            oEquipo = oEquipamientoNE.GetByID(Intent.GetIntExtra("IdEquipo", 0).ToString(), true);
            base.OnCreate(bundle);
            Title = "Editar Equipo - " + oEquipo.TipoEquipamiento.Descripcion + " " + (Intent.GetStringExtra("NumeroGenerado") ?? Intent.GetStringExtra("Autonumerico") ?? "")
                + (Intent.GetIntExtra("IDPreventivoEquipamiento", 0) != 0 ? " (" + Intent.GetIntExtra("IDPreventivoEquipamiento", 0) + ")" : "");
        }

        /// <summary>The data attributes of its type (those of the parent when it is a heritable system).</summary>
        protected override string GetFiltro()
        {
            TipoEquipamiento oPadre = oEquipo.TipoEquipamiento.IdObjTipoEquipamiento_Padre != 0 ? new TipoEquipamientoNE().GetByID(oEquipo.TipoEquipamiento.IdObjTipoEquipamiento_Padre.ToString(), true) : null;
            return "IdObjTipoEquipamiento=" + (oPadre != null && oPadre.SistemaHeredable == 1 ? oPadre.IdObjeto : oEquipo.TipoEquipamiento.IdObjeto);
        }

        protected override DataRow GetEquipoOrigen()
        {
            return oEquipo.GetDataRow();
        }

        protected override int Guardar()
        {
            DataRow drEquipo = oEquipo.GetDataRow();
            Global.GenerarIDSincroModificacion(drEquipo);
            EscribirAtributos(drEquipo);
            DataRow drEquipoGeneral = GestorArchivos.ArchivoDat.Ds.Tables["EquipamientoGeneral"].Rows.Find(oEquipo.IdObjeto);
            if (drEquipoGeneral != null)
            {
                Global.GenerarIDSincroModificacion(drEquipoGeneral);
                EscribirAtributos(drEquipoGeneral);
            }
            Global.GuardarCambiosLocales();
            Global.GuardarCambiosLocalesGeneralDirecto(false);
            return oEquipo.IdObjeto;
        }
    }
}
