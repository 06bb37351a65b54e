namespace aaaaaaaaaaaaaa
{
    /// <summary>A list adapter whose rows can be dragged.</summary>
    public interface IDraggableListAdapter
    {
    }
}
