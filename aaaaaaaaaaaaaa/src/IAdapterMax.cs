namespace aaaaaaaaaaaaaa
{
    /// <summary>A grid adapter that hands out the views of a row (Comun paints the selected one).</summary>
    public interface IAdapterMax
    {
        ItemGrd GetItemGrd(int position);
    }
}
