namespace aaaaaaaaaaaaaa
{
    /// <summary>The company's settings the job filter reads: whether jobs are ordered by their
    /// priority and urgency.</summary>
    public class DatosEmpresa
    {
        public bool UsarPrioridadesUrgencias { get; set; }
    }
}
