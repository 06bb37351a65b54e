namespace aaaaaaaaaaaaaa
{
    /// <summary>The server's stock data for the inspection service's question (the job list
    /// creates one and reads nothing of it).</summary>
    public class DatosStockServer
    {
    }
}
