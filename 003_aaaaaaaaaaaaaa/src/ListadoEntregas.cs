using Android.App;

using Entidades;

using ALLALIO.Data;


namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// Delivery list screen; all of its behaviour comes from the generic base.
    /// </summary>
    [Activity]
    class ListadoEntregas : ListadoRecogidaEntrega<Entrega>
    {
        


    }
}
