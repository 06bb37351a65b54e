// Stands in for what the corrective-action screens call beyond the UI stand-in: Resources' name of an
// id and the plain dialog kind (SignaturePad's pad, with its image, is in UI/SignaturePad.cs).
// Stands in for Resources' lookup of an id's name (the name the app's layout XML gives it).
namespace Android.Content.Res
{
    public partial class Resources
    {
        public string GetResourceEntryName(int resid) => Android.StandIn.Phone.NombreId(resid);
    }
}

// Stands in for the dialog kind the material form opens its dialog with (the plain kind, 1).
namespace Android.App
{
    public partial class Dialog
    {
        public const int Alert = 1;
    }
}
