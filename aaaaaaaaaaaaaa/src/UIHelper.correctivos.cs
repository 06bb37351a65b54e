namespace aaaaaaaaaaaaaa
{
    /// <summary>The UI helpers the corrective-action screens call.</summary>
    public static partial class UIHelper
    {
        /// <summary>A message box with its title.</summary>
        public static void MostrarMensaje(string pTitulo, string pMensaje)
        {
            Consola.MostrarMensaje(pMensaje, pTitulo);
        }
    }
}
