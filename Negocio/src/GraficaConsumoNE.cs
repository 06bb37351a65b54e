namespace Negocio
{
    /// <summary>The stock traceability kinds (StockMovil's "trazabilidad": 1 by lot, 2 by serial number).</summary>
    public class GraficaConsumoNE
    {
        public enum Trazabilidad { Matricial = 1, NumeroSerie = 2 }
    }
}
