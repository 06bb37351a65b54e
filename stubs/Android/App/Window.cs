// Stands in for Android.Views.Window's view lookup and window manager (the app's job list reads
// the views of an open dialog through its Window): the views are those of the dialog or activity
// on the phone that owns this window.
using System.Linq;
using Android.StandIn;

namespace Android.Views
{
    public partial class Window
    {
        public IWindowManager WindowManager => new WindowManager();

        public T FindViewById<T>(int id) where T : View
        {
            var dialogo = Phone.Dialogos.FirstOrDefault(d => d.Window == this);
            if (dialogo != null) return dialogo.FindViewById<T>(id);
            return Phone.Pila.FirstOrDefault(a => a.Window == this)?.FindViewById<T>(id);
        }
    }
}
