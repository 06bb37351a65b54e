using System;

namespace Entidades
{
    /// <summary>The app's system variables, kept as JSON in ConfigApp.JsonVariables: the signing message, the sync settings
    /// and when they were last changed.</summary>
    public class VarConfSis
    {
        public string mensajeFirmaApp { get; set; } = "";
        public NAVISION_Conf_Sincro NAVISION_Conf_Sincro { get; set; } = new NAVISION_Conf_Sincro();
        public DateTime LastModified { get; set; }
    }
}
