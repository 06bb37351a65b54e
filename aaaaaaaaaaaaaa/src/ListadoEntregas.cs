/*
 * Activity that reuses the generic listing screen, bound to the Entrega entity type.
 */
using Android.App;

using Entidades;



namespace aaaaaaaaaaaaaa
{
    [Activity]
    class ListadoEntregas : ListadoRecogidaEntrega<Entrega>
    {
        


    }
}
