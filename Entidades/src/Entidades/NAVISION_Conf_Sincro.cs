using System.Collections.Generic;

namespace Entidades
{
    /// <summary>Sync settings among the app's system variables: the kinds of action the last sync's errors call for.</summary>
    public class NAVISION_Conf_Sincro
    {
        public List<string> lst_tipos_acciones_error { get; set; } = new List<string>();
    }
}
