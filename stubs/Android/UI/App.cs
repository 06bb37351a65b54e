// Stands in for Android.App: the activity with its lifecycle, results and options menu (the
// phone, Android.StandIn.Phone, starts and finishes it on its back stack), the action bar, the
// application, the manifest attributes, and dialogs (Dialog, AlertDialog and its Builder,
// ProgressDialog).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
        public bool ClearTaskOnLaunch { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public partial class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        /// <summary>The actions the component answers (the manifest's intent filter).</summary>
        public string[] Actions { get; }
    }

    public partial class Application : ContextWrapper
    {
        public Application() { }
        public Application(IntPtr javaReference, JniHandleOwnership transfer) { }
        public virtual void OnCreate() { }

        public static Android.Content.Context Context { get; set; } = new Android.Content.Context();
    }

    public partial class Activity : ContextThemeWrapper
    {
        internal Activity Llamante;
        internal int CodigoPeticion = -1;
        internal Result Resultado = Result.Canceled;
        internal Intent DatosResultado;
        internal View Contenido;
        internal Menu MenuOpciones;

        public Activity() { }

        public virtual Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        /// <summary>
        /// A plain property in this stub: setting it changes neither ActionBar.Title nor any
        /// window, whereas Android's Activity title setter also updates the window and action bar
        /// title.
        /// </summary>
        public virtual string Title { get; set; }
        public Java.Lang.Class Class => new Java.Lang.Class(GetType());
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public MenuInflater MenuInflater => new MenuInflater(this);
        public Window Window { get; } = new Window();
        public ActionBar ActionBar { get; } = new ActionBar();
        public Android.Views.IWindowManager WindowManager { get; } = new Android.Views.WindowManager();
        public Android.Content.Res.Resources.Theme Theme { get; } = new Android.Content.Res.Resources.Theme();
        /// <summary>The activity this one is embedded in: the device embeds none.</summary>
        public Activity Parent => null;
        public Android.Content.PM.ScreenOrientation RequestedOrientation { get; set; }
        public override Context BaseContext => this;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState) => OnCreate(savedInstanceState);
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
        public virtual void OnLowMemory() { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual bool OnMenuItemSelected(int featureId, IMenuItem item) => OnOptionsItemSelected(item);
        public virtual void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) { }
        public virtual bool OnContextItemSelected(IMenuItem item) => false;
        protected virtual Dialog OnCreateDialog(int id) => null;

        public void RegisterForContextMenu(View view) { view.MenuContextual = this; }
        public void OpenContextMenu(View view) => Phone.AbrirMenuContextual(this, view);
        public void ShowDialog(int id) => OnCreateDialog(id)?.Show();
        internal void CrearMenu()
        {
            var m = new Menu(this);
            if (OnCreateOptionsMenu(m) && OnPrepareOptionsMenu(m)) MenuOpciones = m; else MenuOpciones = null;
        }

        public virtual void SetContentView(int layoutResID) => Contenido = LayoutInflater.Inflate(layoutResID, null);
        public virtual void SetContentView(View view) => Contenido = view;
        public View FindViewById(int id) => Contenido?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
        /// <summary>
        /// Always null in this stub, unlike Android, which returns the view that holds focus in the
        /// window.
        /// </summary>
        public View CurrentFocus => null;

        public void SetResult([GeneratedEnum] Result resultCode) { Resultado = resultCode; DatosResultado = null; }
        public void SetResult([GeneratedEnum] Result resultCode, Intent data) { Resultado = resultCode; DatosResultado = data; }
        public override void StartActivity(Intent intent) => Phone.Iniciar(intent, -1, this);
        public virtual void StartActivityForResult(Intent intent, int requestCode) => Phone.Iniciar(intent, requestCode, this);
        public virtual void Finish() { IsFinishing = true; Phone.Terminar(this); }
        /// <summary>
        /// Finishes every activity on the phone's stack, whereas Android finishes only this one and
        /// those below it in the task with the same affinity.
        /// </summary>
        public void FinishAffinity() { foreach (var a in Phone.Pila.ToList()) a.Finish(); }
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }
        public string LocalClassName => GetType().Name;
        /// <summary>Destroys and creates this activity again with the same intent, in place.</summary>
        public virtual void Recreate() => Phone.Recrear(this);
        public void RunOnUiThread(Action action) { if (Phone.EnHiloUI) action(); else Phone.Post(action); }
        /// <summary>
        /// The request is dropped and OnRequestPermissionsResult is never called in this stub,
        /// whereas Android shows the prompt and then reports through that callback.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) { }
        /// <summary>The screen asks for the key events (a barcode reader types like a keyboard); the
        /// device's keys reach its fields either way.</summary>
        public void TakeKeyEvents(bool get) { }

        internal void Crear(Bundle b) { OnCreate(b); }
        internal void Iniciar() { OnStart(); }
        /// <summary>
        /// Builds the options menu again on every resume, unlike Android, which calls
        /// OnCreateOptionsMenu once and then only after the menu is invalidated.
        /// </summary>
        internal void Reanudar() { OnResume(); CrearMenu(); }
        internal void Pausar() { OnPause(); }
        internal void Detener() { OnStop(); }
        internal void Reiniciar() { OnRestart(); }
        internal void Destruir() { OnDestroy(); }
        internal void Resultado_(int req, Result r, Intent d) { OnActivityResult(req, r, d); }
        internal void NuevoIntent(Intent i) { Intent = i; OnNewIntent(i); }
        internal bool OpcionMenu(IMenuItem item) => OnMenuItemSelected(0, item);
        internal bool OpcionContextual(IMenuItem item) => OnContextItemSelected(item);
        internal void MenuContextual_(IContextMenu m, View v) => OnCreateContextMenu(m, v, null);
        internal void Atras() => OnBackPressed();
    }

    [Flags]
    public enum ActionBarDisplayOptions { ShowCustom = 16 }

    public partial class ActionBar : Java.Lang.Object
    {
        public string Title { get; set; }
        public void SetDisplayHomeAsUpEnabled(bool v) { }
        public void SetDisplayShowHomeEnabled(bool v) { }
        public void SetDisplayShowTitleEnabled(bool v) { }
        public void SetHomeButtonEnabled(bool v) { }
        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable d) { }
        public void SetDisplayShowCustomEnabled(bool v) { }
        public bool IsShowing { get; private set; } = true;
        public void Show() => IsShowing = true;

        /// <summary>The bar's own view (a toolbar) with the app's custom view in it.</summary>
        internal Android.Widget.Toolbar Barra;
        /// <summary>
        /// The layout parameters are ignored in this stub, whereas Android applies them to the
        /// custom view.
        /// </summary>
        public void SetCustomView(View view, LayoutParams layoutParams)
        {
            Barra ??= new Android.Widget.Toolbar(view.Context);
            Barra.RemoveAllViews();
            Barra.AddView(view);
        }

        public new partial class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }

        public void SetDisplayUseLogoEnabled(bool v) { }
        public void SetDisplayOptions(ActionBarDisplayOptions options, ActionBarDisplayOptions mask) { }
    }

    public partial class Dialog : Java.Lang.Object, IDialogInterface
    {
        /// <summary>The dialog kind the material form opens its dialog with (the plain kind).</summary>
        public const int Alert = 1;
        internal View Contenido;
        internal string Titulo;
        internal bool Cancelable = true;
        IDialogInterfaceOnDismissListener oyenteCierre;
        IDialogInterfaceOnCancelListener oyenteCancelar;

        public Dialog(Context context) { Context = context; }
        /// <summary>
        /// The theme resource id is ignored in this stub.
        /// </summary>
        public Dialog(Context context, int themeResId) { Context = context; }

        public Context Context { get; }
        public Window Window { get; } = new Window();
        public bool IsShowing => Phone.Dialogos.Contains(this);
        public LayoutInflater LayoutInflater => new LayoutInflater(Context);
        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnStop() { }
        public virtual void OnBackPressed() { if (Cancelable) Cancel(); }

        public virtual void SetContentView(int layoutResID) => Contenido = LayoutInflater.Inflate(layoutResID, null);
        public virtual void SetContentView(View view) => Contenido = view;
        public View FindViewById(int id) => Contenido?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
        public virtual void SetTitle(string title) => Titulo = title;
        public virtual void SetTitle(int resId) => Titulo = Context.GetString(resId);
        public void SetCancelable(bool flag) => Cancelable = flag;
        public void SetCanceledOnTouchOutside(bool cancel) { }
        public bool RequestWindowFeature(int featureId) => true;
        public void SetFeatureDrawable(int featureId, Android.Graphics.Drawables.Drawable d) { }

        bool creado;
        public virtual void Show()
        {
            if (!creado) { creado = true; OnCreate(null); }
            if (IsShowing) return;
            OnStart();
            lock (Phone.Dialogos) Phone.Dialogos.Add(this);
        }
        public virtual void Dismiss()
        {
            lock (Phone.Dialogos) if (!Phone.Dialogos.Remove(this)) return;
            OnStop();
            DismissEvent?.Invoke(this, EventArgs.Empty);
            oyenteCierre?.OnDismiss(this);
        }
        public virtual void Cancel()
        {
            // Cancel listeners run on every call here, even if the dialog was already cancelled;
            // Android sends the cancel notice only the first time.
            CancelEvent?.Invoke(this, EventArgs.Empty);
            oyenteCancelar?.OnCancel(this);
            Dismiss();
        }
        public virtual void Hide() { lock (Phone.Dialogos) Phone.Dialogos.Remove(this); }
        public virtual void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => oyenteCierre = listener;
        public virtual void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => oyenteCancelar = listener;
    }

    public enum DialogButtonType { Positive = -1, Negative = -2 }

    public partial class AlertDialog : Dialog
    {
        internal string Mensaje;
        internal string[] Items;
        internal bool[] Marcados;
        internal int Elegido = -1;
        internal EventHandler<DialogClickEventArgs> AlElegir;
        internal EventHandler<DialogMultiChoiceClickEventArgs> AlMarcar;
        internal readonly SortedDictionary<int, Button> Botones = new SortedDictionary<int, Button>();

        protected AlertDialog(Context context) : base(context) { }

        public void SetMessage(string message) => Mensaje = message;
        public void SetView(View view) => Contenido = view;
        /// <summary>
        /// The icon is ignored, here and in the builder.
        /// </summary>
        public void SetIcon(int resId) { }

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            var b = new Button(Context) { Text = text };
            b.Click += (s, e) => { handler?.Invoke(this, new DialogClickEventArgs(whichButton)); Dismiss(); };
            Botones[whichButton] = b;
        }
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton((int)DialogButtonType.Positive, text, handler);
        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => SetButton((int)DialogButtonType.Negative, text, handler);

        /// <summary>The device taps list item n of the dialog.</summary>
        internal void ElegirItem(int n)
        {
            if (Marcados != null)
            {
                Marcados[n] = !Marcados[n];
                AlMarcar?.Invoke(this, new DialogMultiChoiceClickEventArgs(n, Marcados[n]));
                return;
            }
            Elegido = n;
            AlElegir?.Invoke(this, new DialogClickEventArgs(n));
            if (Botones.Count == 0 || AlElegir == null) Dismiss();
        }

        public partial class Builder : Java.Lang.Object
        {
            readonly Context contexto;
            readonly List<Action<AlertDialog>> pasos = new List<Action<AlertDialog>>();
            public Builder(Context context) { contexto = context; }

            Builder Paso(Action<AlertDialog> a) { pasos.Add(a); return this; }
            public Builder SetTitle(string title) => Paso(d => d.Titulo = title);
            public Builder SetMessage(string message) => Paso(d => d.Mensaje = message);
            public Builder SetMessage(Java.Lang.ICharSequence message) => Paso(d => d.Mensaje = message?.ToString());
            public Builder SetIcon(int resId) => this;
            public Builder SetCancelable(bool c) => Paso(d => d.Cancelable = c);
            public Builder SetView(View view) => Paso(d => d.Contenido = view);
            public Builder SetView(int layoutResId) => Paso(d => d.SetContentView(layoutResId));
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> h) => Paso(d => d.SetButton(-1, text, h));
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> h) => Paso(d => d.SetButton(-2, text, h));

            public AlertDialog Create()
            {
                var d = new AlertDialog(contexto);
                foreach (var p in pasos) p(d);
                return d;
            }
            public AlertDialog Show() { var d = Create(); d.Show(); return d; }
        }

        public void SetButton(string text, IDialogInterfaceOnClickListener listener) => SetButton((int)DialogButtonType.Positive, text, (s, e) => listener?.OnClick(this, e.Which));
        public void SetButton2(string text, IDialogInterfaceOnClickListener listener) => SetButton((int)DialogButtonType.Negative, text, (s, e) => listener?.OnClick(this, e.Which));
    }

    public partial class DialogMultiChoiceClickEventArgs : EventArgs
    {
        /// <summary>
        /// Both arguments are dropped, so these args carry neither the item index nor its checked
        /// state, unlike Android's, which expose Which and IsChecked.
        /// </summary>
        public DialogMultiChoiceClickEventArgs(int which, bool isChecked) { }
    }

    public enum ProgressDialogStyle { Horizontal = 1 }

    public partial class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
        public int Max { get; set; } = 100;
        public int Progress { get; set; }
        public bool Indeterminate { get; set; }
        /// <summary>
        /// The style is ignored in this stub.
        /// </summary>
        public void SetProgressStyle(ProgressDialogStyle style) { }
        public static ProgressDialog Show(Context context, string title, string message) => Show(context, title, message, false, false);
        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate) => Show(context, title, message, indeterminate, false);
        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate, bool cancelable)
        {
            var d = new ProgressDialog(context) { Indeterminate = indeterminate };
            d.SetTitle(title);
            d.SetMessage(message);
            d.SetCancelable(cancelable);
            d.Show();
            return d;
        }
    }
}

namespace Android.Views
{
    public partial class ContextThemeWrapper : ContextWrapper
    {
    }
}
