using Entidades;

namespace aaaaaaaaaaaaaa
{
    /// <summary>Holds the settings the app's communications with the server go by.</summary>
    public class GestorComunicaciones
    {
        public ConfigApp ConfigApp { get; set; }
    }
}
