namespace Entidades
{
    /// <summary>A message the business layer gives the screens.</summary>
    public class Mensaje
    {
        public string Texto { get; set; } = "";
    }
}
