// Stands in for Android.Views: View (state and events), ViewGroup, LayoutInflater
// (builds views from the app's layout XML, ids through the app's Resource class), the options
// and context menus with MenuInflater (from the app's menu XML), Window (its views are those of
// the dialog or activity on the phone that owns it), key and motion events, the view tree's
// observer, and the enums the screens pass. Nothing is drawn or laid out: a view keeps its state
// and raises its events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.StandIn;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum SoftInput { StateHidden = 2, AdjustPan = 32 }

    public enum WindowFeatures { NoTitle = 1, LeftIcon = 3 }

    public partial class View : Java.Lang.Object
    {
        /// <summary>The id's name in the app's layout XML, for the device's screen.</summary>
        public string IdNombre => Id == 0 ? null : Phone.NombreId(Id) ?? Id.ToString();
        internal string AlPulsarMetodo;
        internal Android.App.Activity MenuContextual;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }

        public Context Context { get; }
        public virtual int Id { get; set; }
        public virtual ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public Java.Lang.Object Tag { get; set; }
        public IViewParent Parent { get; internal set; }
        public bool Focusable { get; set; } = true;
        public bool FocusableInTouchMode { get; set; }
        public bool Clickable { get; set; }
        public bool LongClickable { get; set; }
        public virtual bool Selected { get; set; }
        public bool Activated { get; set; }
        public bool HasFocus { get; private set; }
        public float Alpha { get; set; } = 1;
        public float TranslationY { get; set; }
        /// <summary>
        /// Always 0 here, since nothing is laid out, unlike Android, where it is the view's
        /// laid-out height.
        /// </summary>
        public int Height => 0;
        public Android.Graphics.Drawables.Drawable Background { get; set; }
        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Android.Content.Res.Resources Resources => Context?.Resources ?? Android.Content.Res.Resources.System;
        public Android.OS.IBinder WindowToken => null;
        public TextAlignment TextAlignment { get; set; }
        public View RootView => (Parent as View)?.RootView ?? this;
        /// <summary>The text that describes the view (an icon's badge count, for instance).</summary>
        public string ContentDescription { get; set; }
        public bool HasOnClickListeners => AlPulsarMetodo != null || Click != null;
        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<KeyEventArgs> KeyPress;
        /// <summary>A pointer resting over the view: the device has no pointer, so none is raised.</summary>
        public event EventHandler<HoverEventArgs> Hover;

        /// <summary>A key event reaches the view's key listeners first, as on a phone; returns whether they took it.</summary>
        protected bool OirTecla(KeyEvent e)
        {
            if (KeyPress == null) return false;
            var a = new KeyEventArgs(true, e.KeyCode, e);
            KeyPress(this, a);
            return a.Handled;
        }

        /// <summary>A tap: the click listeners run; the click handler the layout names
        /// (android:onClick) is looked up on the context as the platform does.</summary>
        public virtual bool PerformClick()
        {
            bool atendido = false;
            if (AlPulsarMetodo != null)
            {
                MethodInfo m = Context.GetType().GetMethod(AlPulsarMetodo, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(View) }, null);
                if (m == null) throw new InvalidOperationException("Could not find method " + AlPulsarMetodo + "(View) in " + Context.GetType().Name + " for android:onClick");
                m.Invoke(Context, new object[] { this });
                atendido = true;
            }
            if (Click != null) { Click(this, EventArgs.Empty); atendido = true; }
            return atendido;
        }

        /// <summary>The device's finger: touch down and up, then the click unless a touch
        /// handler consumed them (a Touch handler consumes unless it sets Handled = false).</summary>
        public bool Tocar()
        {
            if (!Enabled) return false;
            return Toque() || PerformClick();
        }

        /// <summary>The device's finger touches down and up on the view's Touch handlers; true when
        /// they consumed either (a Touch handler consumes unless it sets Handled = false).</summary>
        internal bool Toque()
        {
            if (Touch == null) return false;
            var abajo = new TouchEventArgs(true, new MotionEvent(MotionEventActions.Down));
            Touch(this, abajo);
            var arriba = new TouchEventArgs(true, new MotionEvent(MotionEventActions.Up));
            Touch(this, arriba);
            return abajo.Handled || arriba.Handled;
        }

        public bool PerformLongClick()
        {
            var e = new LongClickEventArgs(true);
            if (LongClick != null) { LongClick(this, e); return e.Handled; }
            if (MenuContextual != null) { Phone.AbrirMenuContextual(MenuContextual, this); return true; }
            return false;
        }

        public virtual View FindViewById(int id) => id != 0 && Id == id ? this : null;
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        /// <summary>
        /// Always gains focus and returns true, even for a view that is not Focusable, hidden or
        /// disabled, unlike Android, which returns false when the view cannot take focus.
        /// </summary>
        public bool RequestFocus() { HasFocus = true; FocusChange?.Invoke(this, new FocusChangeEventArgs(true)); return true; }
        public void ClearFocus() { if (HasFocus) { HasFocus = false; FocusChange?.Invoke(this, new FocusChangeEventArgs(false)); } }
        /// <summary>
        /// Does nothing, and Background is left as it was, unlike Android, which sets a colour
        /// drawable as the background.
        /// </summary>
        public virtual void SetBackgroundColor(Android.Graphics.Color color) { }
        public virtual void SetBackgroundResource(int resid) { }
        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable d) => Background = d;
        public void SetPadding(int left, int top, int right, int bottom) { }
        public void SetMinimumHeight(int h) { }
        public void Invalidate() { }
        public void RefreshDrawableState() { }
        public bool Post(Action action) { Phone.Post(action); return true; }

        public partial class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }
        public partial class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
        public partial class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }
        public partial class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; }
            public bool Handled { get; set; }
            public Keycode KeyCode { get; }
            public KeyEvent Event { get; }
        }
        public partial class HoverEventArgs : EventArgs
        {
            public bool Handled { get; set; }
        }
    }

    /// <summary>Layout passes: the device has none to report (nothing is laid out).</summary>
    public partial class ViewTreeObserver : Java.Lang.Object
    {
        public event EventHandler GlobalLayout;
    }

    public enum TextAlignment { Center = 4 }

    public enum LayerType { Software = 1, Hardware = 2 }

    public enum ScrollbarStyles { OutsideOverlay = 33554432 }

    public partial interface IViewParent { IViewParent Parent { get; } }

    public partial class ViewGroup : View, IViewParent
    {
        readonly List<View> hijos = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context) { }

        public int ChildCount => hijos.Count;
        public View GetChildAt(int index) => index >= 0 && index < hijos.Count ? hijos[index] : null;
        public int IndexOfChild(View child) => hijos.IndexOf(child);
        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, int index)
        {
            ViewGroup p = child.Parent as ViewGroup;
            // A child that already has a parent is moved from it here, unlike Android, which
            // throws IllegalStateException when the child already has a parent.
            if (p != null) p.hijos.Remove(child);
            if (index < 0 || index > hijos.Count) hijos.Add(child); else hijos.Insert(index, child);
            child.Parent = this;
        }
        public virtual void RemoveView(View view) { if (hijos.Remove(view)) view.Parent = null; }
        public virtual void RemoveAllViews() { foreach (var h in hijos) h.Parent = null; hijos.Clear(); }
        public bool RecomputeViewAttributes(View child) => true;

        public override View FindViewById(int id)
        {
            if (id != 0 && Id == id) return this;
            foreach (var h in hijos) { var v = h.FindViewById(id); if (v != null) return v; }
            return null;
        }

        /// <summary>The children the device shows (not the rows an adapter draws).</summary>
        public IReadOnlyList<View> Hijos => hijos;

        public partial class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public partial class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
        }

        public void RemoveViews(int start, int count) { foreach (var v in Hijos.Skip(start).Take(count).ToList()) RemoveView(v); }
    }

    public partial class InflateException : Exception
    {
        public InflateException(string message) : base(message) { }
    }

    /// <summary>Builds views from the app's layout XML (Resources/layout/*.xml).</summary>
    public partial class LayoutInflater : Java.Lang.Object
    {
        readonly Context contexto;
        public LayoutInflater(Context context) { contexto = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            View v = Construir(resource, root);
            if (root != null && attachToRoot) { root.AddView(v); return root; }
            return v;
        }

        View Construir(int resource, ViewGroup root)
        {
            View propia = global::Android.Resource.Layout.Construir(resource, contexto);
            if (propia != null) return propia;
            string nombre = Phone.NombreLayout(resource);
            XDocument doc = Phone.Xml("layout", nombre);
            if (doc == null) throw new InflateException("Binary XML file: layout resource " + (nombre ?? "#" + resource) + " not found");
            XElement raiz = doc.Root;
            if (raiz.Name.LocalName == "merge")
            {
                if (root == null) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                foreach (var h in raiz.Elements()) Agregar(root, h);
                return root;
            }
            return Elemento(raiz);
        }

        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        void Agregar(ViewGroup padre, XElement e)
        {
            string n = e.Name.LocalName;
            // These elements are skipped, unlike Android, where requestFocus gives the parent
            // focus and tag sets a keyed tag on it.
            if (n == "requestFocus" || n == "tag") return;
            if (n == "include")
            {
                string l = (string)e.Attribute("layout");
                View inc = Construir(Phone.IdDe(l), padre);
                if (inc == padre) return;
                int id = Phone.IdDe((string)e.Attribute(android + "id"));
                if (id != 0) inc.Id = id;
                string vis = (string)e.Attribute(android + "visibility");
                if (vis != null) inc.Visibility = Visibilidad(vis);
                padre.AddView(inc);
                return;
            }
            padre.AddView(Elemento(e));
        }

        View Elemento(XElement e)
        {
            // The set passed to custom view constructors is empty, and only id, onClick,
            // visibility, enabled, text, hint, password, inputType and checked are read below;
            // sizes, colours, styles and other attributes are ignored, unlike Android.
            var attrs = new AttributeSet();
            Type t = TipoDeVista(e.Name.LocalName == "view" ? (string)e.Attribute("class") : e.Name.LocalName);
            View v = Crear(t, attrs);
            v.Id = Phone.IdDe((string)e.Attribute(android + "id"));
            v.AlPulsarMetodo = (string)e.Attribute(android + "onClick");
            if (v.AlPulsarMetodo != null) v.Clickable = true;
            string vis = (string)e.Attribute(android + "visibility");
            if (vis != null) v.Visibility = Visibilidad(vis);
            if ((string)e.Attribute(android + "enabled") == "false") v.Enabled = false;
            TextView tv = v as TextView;
            ICheckable c = v as ICheckable;
            ViewGroup g = v as ViewGroup;
            if (tv != null)
            {
                string txt = Phone.Texto((string)e.Attribute(android + "text"));
                if (txt != null) tv.Text = txt;
                string hint = Phone.Texto((string)e.Attribute(android + "hint"));
                if (hint != null) tv.Hint = hint;
                string tipo = (string)e.Attribute(android + "inputType");
                if (tipo != null && tipo.Contains("Password", StringComparison.OrdinalIgnoreCase)) tv.Oculto = true;
                if ((string)e.Attribute(android + "password") == "true") tv.Oculto = true;
            }
            if (c != null && (string)e.Attribute(android + "checked") == "true") c.Checked = true;
            // The children of an AdapterView element are skipped here, unlike Android, where
            // adding child views to an AdapterView throws.
            if (g != null && !(v is AdapterView))
                foreach (var h in e.Elements()) Agregar(g, h);
            return v;
        }

        static ViewStates Visibilidad(string s) => s == "gone" ? ViewStates.Gone : s == "invisible" ? ViewStates.Invisible : ViewStates.Visible;

        View Crear(Type t, IAttributeSet attrs)
        {
            ConstructorInfo c = t.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            if (c != null) return (View)c.Invoke(new object[] { contexto, attrs });
            return (View)Activator.CreateInstance(t, contexto);
        }

        static readonly Dictionary<string, Type> tipos = new Dictionary<string, Type>();

        /// <summary>The class of a layout element: a widget by its name, or a full class name
        /// (custom views of the app or of a library), found by its last part.</summary>
        static Type TipoDeVista(string nombre)
        {
            lock (tipos)
            {
                if (tipos.TryGetValue(nombre, out Type t)) return t;
                string corto = nombre.Substring(nombre.LastIndexOf('.') + 1);
                var candidatos = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException ex) { return ex.Types.Where(x => x != null).ToArray(); } })
                    .Where(x => typeof(View).IsAssignableFrom(x) && !x.IsAbstract && !x.IsGenericTypeDefinition && x.Name == corto).ToList();
                // A full name with no exact match still resolves to any View subclass with the
                // same last part, first one in Android.Widget, Android.Views or Android.Webkit,
                // unlike Android, which fails to inflate a class name it cannot load.
                t = candidatos.FirstOrDefault(x => string.Equals(x.FullName, nombre, StringComparison.OrdinalIgnoreCase))
                    ?? candidatos.FirstOrDefault(x => x.Namespace == "Android.Widget" || x.Namespace == "Android.Views" || x.Namespace == "Android.Webkit")
                    ?? candidatos.FirstOrDefault();
                if (t == null) throw new InflateException("Error inflating class " + nombre);
                return tipos[nombre] = t;
            }
        }
    }

    /// <summary>What a custom view's (Context, IAttributeSet) constructor receives for its layout element.</summary>
    partial class AttributeSet : Java.Lang.Object, IAttributeSet
    {
    }

    public partial interface IMenu
    {
        IMenuItem Add(string title);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        ISubMenu AddSubMenu(int groupId, int itemId, int order, string title);
        IMenuItem GetItem(int index);
    }

    public partial interface ISubMenu : IMenu
    {
        IMenuItem Item { get; }
    }

    public partial interface IContextMenu : IMenu
    {
        IContextMenu SetHeaderTitle(string title);
        IContextMenu SetHeaderIcon(int iconRes);
    }

    public partial interface IContextMenuContextMenuInfo { }

    public partial interface IMenuItem
    {
        int ItemId { get; }
        string TitleFormatted { get; }
        bool HasSubMenu { get; }
        ISubMenu SubMenu { get; }
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetIcon(Android.Graphics.Drawables.Drawable icon);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
    }

    /// <summary>An options, context or sub menu on the device.</summary>
    public partial class Menu : Java.Lang.Object, IContextMenu, ISubMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();
        internal bool Contextual;
        internal string Cabecera;
        readonly Context contexto;
        public Menu(Context context) { contexto = context; }

        public IMenuItem Item { get; internal set; }
        public IMenuItem Add(string title) => Add(0, 0, 0, title);
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            // The group id and order are dropped, and items keep the order they were added in,
            // unlike Android, which sorts them by order and keeps their group.
            var i = new MenuItem { ItemId = itemId, TitleFormatted = title, Contextual = Contextual };
            Items.Add(i);
            return i;
        }
        public ISubMenu AddSubMenu(int groupId, int itemId, int order, string title)
        {
            var i = (MenuItem)Add(groupId, itemId, order, title);
            var s = new Menu(contexto) { Contextual = Contextual, Item = i };
            i.SubMenu = s;
            return s;
        }
        public IMenuItem GetItem(int index) => Items[index];
        public int Size() => Items.Count;
        public bool HasVisibleItems => Items.Any(i => i.IsVisible);
        public IContextMenu SetHeaderTitle(string title) { Cabecera = title; return this; }

        /// <summary>The visible items (with their submenus' items), for the device.</summary>
        public IEnumerable<MenuItem> Visibles => Items.Where(i => i.IsVisible);

        public IContextMenu SetHeaderIcon(int iconRes) => this;
    }

    public partial class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal bool Contextual;
        public int ItemId { get; internal set; }
        public string TitleFormatted { get; internal set; }
        public bool IsVisible { get; internal set; } = true;
        public bool IsEnabled { get; internal set; } = true;
        public bool HasSubMenu => SubMenu != null;
        public ISubMenu SubMenu { get; internal set; }
        public string IdNombre => ItemId == 0 ? null : Phone.NombreId(ItemId);
        public IMenuItem SetIcon(int iconRes) => this;
        public IMenuItem SetIcon(Android.Graphics.Drawables.Drawable icon) => this;
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public override string ToString() => TitleFormatted;
    }

    /// <summary>Fills a menu from the app's menu XML (Resources/menu/*.xml).</summary>
    public partial class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context) { }
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        public void Inflate(int menuRes, IMenu menu)
        {
            string nombre = Phone.NombreMenu(menuRes);
            XDocument doc = Phone.Xml("menu", nombre);
            if (doc == null) throw new InflateException("menu resource " + (nombre ?? "#" + menuRes) + " not found");
            Llenar(doc.Root, menu, 0);
        }

        void Llenar(XElement padre, IMenu menu, int grupo)
        {
            foreach (XElement e in padre.Elements())
            {
                if (e.Name.LocalName == "group") { Llenar(e, menu, Phone.IdDe((string)e.Attribute(android + "id"))); continue; }
                if (e.Name.LocalName != "item") continue;
                int id = Phone.IdDe((string)e.Attribute(android + "id"));
                string titulo = Phone.Texto((string)e.Attribute(android + "title"));
                XElement sub = e.Element("menu");
                IMenuItem item;
                if (sub != null) { ISubMenu s = menu.AddSubMenu(grupo, id, 0, titulo); Llenar(sub, s, 0); item = s.Item; }
                else item = menu.Add(grupo, id, 0, titulo);
                if ((string)e.Attribute(android + "visible") == "false") item.SetVisible(false);
                if ((string)e.Attribute(android + "enabled") == "false") item.SetEnabled(false);
            }
        }
    }

    public partial class Window : Java.Lang.Object
    {
        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
        public View DecorView => Phone.Dialogos.FirstOrDefault(d => d.Window == this)?.Contenido ?? Phone.Pila.FirstOrDefault(a => a.Window == this)?.Contenido;
        /// <summary>
        /// Does nothing, so Attributes.Flags is unchanged, unlike Android, which updates the
        /// window's flags under the mask.
        /// </summary>
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) { }
        public void SetLayout(int width, int height) { }

        public IWindowManager WindowManager => new WindowManager();

        public T FindViewById<T>(int id) where T : View
        {
            var dialogo = Phone.Dialogos.FirstOrDefault(d => d.Window == this);
            if (dialogo != null) return dialogo.FindViewById<T>(id);
            return Phone.Pila.FirstOrDefault(a => a.Window == this)?.FindViewById<T>(id);
        }
    }

    public partial class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(-1, -1) { }
        public GravityFlags Gravity { get; set; }
        /// <summary>
        /// Copies only size, gravity, dim amount and position (Flags is not copied) and always
        /// returns 1, unlike Android, which copies every field and returns a mask of what changed.
        /// </summary>
        public int CopyFrom(WindowManagerLayoutParams o) { Width = o.Width; Height = o.Height; Gravity = o.Gravity; DimAmount = o.DimAmount; X = o.X; Y = o.Y; return 1; }
        public float DimAmount { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public WindowManagerFlags Flags { get; set; }
    }

    [Flags]
    public enum WindowManagerFlags { Fullscreen = 1024, DimBehind = 2 }

    [Flags]
    public enum GravityFlags { Top = 48, Left = 3, CenterVertical = 16, Center = 17 }

    public enum Keycode { Enter = 66 }

    public enum KeyEventActions { Down = 0, Up = 1 }

    [Flags]
    public enum KeyEventFlags { SoftKeyboard = 2, KeepTouchMode = 4 }
    [Flags]
    public enum MetaKeyStates { }

    public partial class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEvent(long downTime, long eventTime, KeyEventActions action, Keycode code, int repeat, MetaKeyStates metaState, int deviceId, int scancode, KeyEventFlags flags)
            : this(action, code) { }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public enum MotionEventActions { Down = 0, Up = 1 }

    public partial class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action) { Action = action; }
        public MotionEventActions Action { get; }
    }
}

namespace Android.Util
{
    public partial interface IAttributeSet
    {
    }
}
