using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Entidades;
using Negocio;
using Sincronizacion;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The launcher: the technician's user and password and an enter button. Online the login is
    /// checked by the first sync with the server; offline against the local data. On success the
    /// login is saved, the technician's data loaded and Trabajos (Dashboard when the configuration's
    /// UsarDashBoard is set) opened as the first access.
    /// </summary>
    [Activity(Label = "@string/app_name", MainLauncher = true)]
    public class Login : Activity
    {
        const string USUARIO_INCORRECTO = "El nombre de usuario o contraseña es incorrecta";
        EditText txtUsuario, txtPassword;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.Login);
            InicioALLALIO.bAplicacionEjecutandose = true;
            Consola.SetContext(this);
            txtUsuario = FindViewById<EditText>(Resource.Id.txtUsuario);
            txtPassword = FindViewById<EditText>(Resource.Id.txtPassword);
            FindViewById<Button>(Resource.Id.btnEntrar).Click += btnEntrar_Click;
        }

        async void btnEntrar_Click(object sender, EventArgs e)
        {
            string usuario = txtUsuario.Text.Trim(), pass = txtPassword.Text;
            if (usuario == "" || pass == "")
            {
                Consola.MostrarMensaje(USUARIO_INCORRECTO);
                return;
            }
            ProgressDialog progreso = ProgressDialog.Show(this, GetString(Resource.String.app_name), GetString(Resource.String.mensaje_cargando_datos));
            string mensaje;
            try
            {
                mensaje = await Task.Run(() => Entrar(usuario, pass));
            }
            catch (Exception ex)
            {
                mensaje = ex.Message;
            }
            progreso.Dismiss();
            if (mensaje != "OK" && mensaje != "OK2")
            {
                Consola.MostrarMensaje(mensaje);
                return;
            }
            Global.Login = usuario;
            Global.Password = pass;
            Global.Usuario = usuario;
            App.Current.Properties["Name"] = DataProvider.NombreTecnico;
            // The technician's configuration chooses the start screen: Dashboard when UsarDashBoard is set.
            ConfigApp oConfig = new ConfigNE().Get();
            Intent intent = new Intent(this, oConfig != null && oConfig.UsarDashBoard == 1 ? typeof(Dashboard) : typeof(Trabajos));
            intent.PutExtra("primer_acceso", true);
            StartActivity(intent);
            Finish();
        }

        /// <summary>Checks the login and loads the technician's data: the changes left offline sent,
        /// then a full sync with the server (it checks the user), or, when the server can't be reached
        /// or those changes could not be sent, the local data; "OK"/"OK2" or the message to show.</summary>
        static string Entrar(string usuario, string pass)
        {
            string mensaje = "", mensajeprivoLor = "";
            bool sinEnviar = false;
            DataProvider.ResstablecerConexion(true);
            if (!DataProvider.Desconectado)
            {
                try
                {
                    sinEnviar = !EnviarCambiosPendientes(usuario, pass);
                    if (!sinEnviar)
                    {
                        string token = Guid.NewGuid().ToString();
                        DataProvider.dicTokensLogin[token] = true;
                        DataProvider.Sincronizar(ref mensaje, ref mensajeprivoLor, usuario, pass, true, true, token);
                    }
                }
                catch (Exception) when (DataProvider.Desconectado)
                {
                }
            }
            if (DataProvider.Desconectado || sinEnviar)
            {
                bool sincronizar = false;
                if (GestorArchivos.ArchivoDat.Ds == null && Data.DataService.AbrirModoOffLineGeneral() != 1)
                    return "No se pudo conectar al servidor. Verifique si tiene activada la conexion a internet en este dispositivo. Si el problema persiste verifique el correcto acceso al servidor configurado";
                mensaje = DataProvider.ValidarUsuarioOffline(usuario, pass, ref sincronizar) ? "OK" : USUARIO_INCORRECTO;
            }
            if (mensaje == "OK" || mensaje == "OK2")
            {
                DataProvider.SetLogin(usuario, pass);
                GestorArchivos.GuardarLogin(DataProvider.IdObjTecnico, usuario, pass);
            }
            return mensaje;
        }

        /// <summary>The changes left on the device by work done offline are sent first, as the screens'
        /// syncs do (DataProvider.GuardarGeneral), since the complete sync replaces the local data; false
        /// when they could not all be sent (the login then goes on with the local data).</summary>
        static bool EnviarCambiosPendientes(string usuario, string pass)
        {
            GestorArchivos.IdTecnico = usuario.ToLower();
            if (!GestorArchivos.ExisteArchivoCambios() || Data.DataService.AbrirModoOffLineGeneral() != 1)
                return true;
            DataProvider.SetLogin(usuario, pass);
            double porc = 0;
            string mensaje = "", mensajeprivoLor = "";
            return DataProvider.GuardarGeneral(ref porc, ref mensaje, ref mensajeprivoLor) && porc == 100;
        }
    }
}
