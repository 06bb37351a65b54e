namespace Negocio
{
    /// <summary>The attributes of the equipment types (ConfTipoEq), as the equipment screens name them.</summary>
    public class AtributoEquipamientoNE : ConfTipoEqNE
    {
    }
}
