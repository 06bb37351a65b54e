/*
 * An internal class (no access modifier) holding only an empty constructor.
 */
namespace Entidades
{
    class Incidencia
    {
        public Incidencia()
        { }
    }
}
