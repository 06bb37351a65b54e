/*
 * Activity that reuses the generic listing screen, bound to the Recogida entity type.
 */
using Android.App;

using Entidades;



namespace aaaaaaaaaaaaaa
{
    [Activity]
    class ListadoRecogidas : ListadoRecogidaEntrega<Recogida>
    {

    }

}
