/*
 * Declares Android activities, each an empty class that closes a generic listing, multi-selection
 * or add-equipment screen over one entity or configuration type, so every behaviour comes from its
 * base class. The one addition is the pair of nested enums in ListadoMaterialesGeneral, whose
 * values come from TipoListado members.
 */
using Android.Widget;
using Android.App;
using FlatUI;
using Datos;
using Entidades;
using Android.Content;
using Android.OS;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The Activity attribute registers each class as an Android activity, which lets an Intent
    /// start it by type.
    /// </summary>
    [Android.App.Activity]
    internal class ListadoObservacionesTecnico : ListadoGeneral<ObservacionRevisionTecnico>
    {
    }
    [Activity]
    internal class ListadoObservacionesCliente2 : ListadoGeneral<ObservacionRevisionCliente>
    {
    }

    [Activity]
    internal class AgregarEquipo : AgregarEquipo<ConfTipoEq>
    {
    }

    [Activity]
    internal class AgregarEquipoInstalacion : AgregarEquipoInstalacion<ConfTipoEq>
    {
    }


    [Activity]
    internal class ListadoEquiposRetirados : ListadoGeneral<EquipamientoRetirado>
    {
    }

    [Activity]
    internal class ListadoMateriales : ListadoGeneral<MaterialRevision>
    {
    }
    [Activity]
    internal class ListadoMaterialesGeneral : ListadoGeneral<MaterialRevisionGeneral>
    {
        /// <summary>The kind of listing (IdTipoListado and IdSubTipoListado) the revision's
        /// material forecast opens this list with.</summary>
        public enum Tipo { PrevisionRevisionCabecera = (int)TipoListado.MaterialesPrevisionGeneral }
        /// <summary>
        /// SubTipo's only member has the same name as Tipo's, but its value comes from a different
        /// TipoListado member.
        /// </summary>
        public enum SubTipo { PrevisionRevisionCabecera = (int)TipoListado.MaterialesGeneralesRevision }
    }
    [Activity]
    internal class ListadoResultadoRevisionCorreccion : ListadoGeneral<Entidades.ResultadoRevisionCorreccion>
    {
    }
    [Activity]
    internal class ListadoEquiposSustitucion : ListadoEquiposSeleccionMultiple<EquipamientoGeneral>
    {
        
    }
    [Activity]
    internal class ListadoEquiposRecogidaEntrega : ListadoEquiposSeleccionMultipleRecogidasEntregas<EquipamientoGeneral>
    {
      
    }
    

    [Android.App.ActivityAttribute]
    internal class ListadoSeleccionSistemas : ListadoSistemasSeleccionMultiple
    {

    }
    [Activity]
    internal class ListadoMaterialesGeneralPrevision : ListadoGeneral<MaterialPrevisionEntidadListado>
    {
    }

}
