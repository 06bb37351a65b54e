namespace aaaaaaaaaaaaaa
{
    /// <summary>A list adapter whose rows can be dragged: the row being moved and the swap.</summary>
    public interface IDraggableListAdapter
    {
        int mMobileCellPosition { get; set; }
        void SwapItems(int indexOne, int indexTwo);
    }
}
