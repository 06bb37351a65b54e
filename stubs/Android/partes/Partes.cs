// Stands in for the platform members the attendance-report, work-time and intervention screens
// call that the rest of the stand-in lacks: a view's hover events (a pointer resting over it; the
// device has no pointer, so none is raised) and an activity's Parent (the activity it is embedded
// in; the device embeds none).
using System;

namespace Android.Views
{
    public partial class View
    {
        public event EventHandler<HoverEventArgs> Hover;

        public partial class HoverEventArgs : EventArgs
        {
            public bool Handled { get; set; }
        }
    }
}

namespace Android.App
{
    public partial class Activity
    {
        public Activity Parent => null;
    }
}
