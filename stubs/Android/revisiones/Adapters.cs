// Stands in for Android.Widget.BaseExpandableListAdapter: the member the revision screens call that the UI part lacks.
namespace Android.Widget
{
    public abstract partial class BaseExpandableListAdapter
    {
        /// <summary>Every row of an expandable list can be selected.</summary>
        public virtual bool AreAllItemsEnabled() => true;
    }
}
