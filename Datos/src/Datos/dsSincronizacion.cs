namespace Datos
{
    /// <summary>A revision's data as it is kept or sent at the end of a sync.</summary>
    public class dsSincronizacion : System.Data.DataSet
    {
    }
}
