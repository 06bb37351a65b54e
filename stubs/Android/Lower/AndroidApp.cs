// Stands in for Android.App.Application.Context and Android.Content.Context: the running app's
// context, which names its package. The device stand-in sets the package name from the app's
// manifest when it starts the app.
namespace Android.Content
{
    public partial class Context : Java.Lang.Object
    {
        public Context ApplicationContext
        {
            get { return Android.App.Application.Context; }
        }

        public string PackageName { get; set; }
    }
}

namespace Android.App
{
    public partial class Application
    {
        public static Android.Content.Context Context { get; set; } = new Android.Content.Context();
    }
}
