using Android.App;
using Android.Content;

namespace aaaaaaaaaaaaaa
{
    /// <summary>Ends the technician's session from a screen: local changes are saved, the app's
    /// service stops and the app goes back to Login.</summary>
    public class CorountineManager
    {
        readonly Activity _activity;

        public CorountineManager(Activity pActivity)
        {
            _activity = pActivity;
        }

        public void CerrarSesionLogin(string pPantalla)
        {
            Global.GuardarCambiosLocalesGeneralDirecto(false);
            _activity.StopService(Global.GetItentService(_activity));
            Intent intent = new Intent(_activity, typeof(Login));
            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
            _activity.StartActivity(intent);
            _activity.FinishAffinity();
        }
    }
}
