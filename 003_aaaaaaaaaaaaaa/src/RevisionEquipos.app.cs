namespace aaaaaaaaaaaaaa
{
    public partial class RevisionEquipos
    {
        /// <summary>Lets the revision's equipment be edited or not, in the screen and in its list
        /// (NotificationHandler, when the job is reassigned; as DetalleRevision.HacerEditable).</summary>
        public void HacerEditable(bool pEditable)
        {
            bEditable = pEditable;
            if (oAdapter != null)
            {
                oAdapter.Editable = pEditable;
                oAdapter.NotifyDataSetChanged();
            }
        }
    }
}
