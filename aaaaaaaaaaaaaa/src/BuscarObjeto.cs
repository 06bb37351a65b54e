namespace aaaaaaaaaaaaaa
{
    /// <summary>An item chosen in a search: its id and the text shown for it.</summary>
    public class BuscarObjeto
    {
        public string Id { get; set; }
        public string Descripcion { get; set; }
    }
}
