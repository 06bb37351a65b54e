namespace NAVISION
{
    /// <summary>A step of a progress bar: the step count, whether it failed, its message and whether it is the last.</summary>
    public class StepProgressloseEventArgs : System.EventArgs
    {
        public StepProgressloseEventArgs(int pPasos, bool pError, string pMensaje = "", bool pUltimo = false)
        {
            Pasos = pPasos; Error = pError; Mensaje = pMensaje; Ultimo = pUltimo;
        }
        public int Pasos { get; }
        public bool Error { get; }
        public string Mensaje { get; }
        public bool Ultimo { get; }
    }
}
