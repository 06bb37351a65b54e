namespace aaaaaaaaaaaaaa
{
    public partial class GrupoEquipo
    {
        /// <summary>The group's id (ID), as the detail rows name it.</summary>
        public int IdObjeto
        {
            get { return ID; }
        }
    }
}
