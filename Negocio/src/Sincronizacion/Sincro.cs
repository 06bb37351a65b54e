namespace Sincronizacion.Model
{
    /// <summary>What a sync reports.</summary>
    public class Sincro
    {
        /// <summary>A sync error: its result code, message number and detail.</summary>
        public class CErr
        {
            public int Resultado { get; set; }
            public int Mno { get; set; }
            public string StackTrace { get; set; }
        }
    }
}
