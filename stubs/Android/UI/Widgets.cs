// Stands in for Android.Widget's views (text fields, buttons, checks, images, progress bars,
// layouts, the toolbar, radio groups, date and time pickers) and toasts, and Android.Text (input
// types, text-change events, HTML text, input filters and key listeners): each widget keeps its
// state and raises its events when the app changes it or the device delivers input.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.StandIn;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial interface ICheckable
    {
        bool Checked { get; set; }
    }

    public partial class TextView : View
    {
        string texto = "";
        /// <summary>A password field: the device shows dots.</summary>
        internal bool Oculto;

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public virtual string Text
        {
            get => texto;
            set
            {
                string nuevo = value ?? "";
                string viejo = texto;
                texto = nuevo;
                TextChanged?.Invoke(this, new TextChangedEventArgs(nuevo, 0, viejo.Length, nuevo.Length));
            }
        }
        public void SetText(string text, BufferType type) => Text = text;
        public string Hint { get; set; }
        public string Error { get; set; }
        InputTypes tipoEntrada;
        /// <summary>The field's input type: a text password variation hides the text, as the layout's inputType does.</summary>
        public InputTypes InputType
        {
            get => tipoEntrada;
            set { tipoEntrada = value; Oculto = (value & (InputTypes)0xFF0) == InputTypes.TextVariationPassword; }
        }
        public GravityFlags Gravity { get; set; }
        public float TextSize { get; set; } = 14;
        public Android.Text.Method.IKeyListener KeyListener { get; set; }
        public Color CurrentTextColor { get; private set; } = Color.Black;
        public void SetTextColor(Color color) => CurrentTextColor = color;
        /// <summary>
        /// The unit is ignored in this stub, so the size is kept exactly as given, while Android
        /// converts it by the unit, so that a px size and an sp size come out different.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
        public void SetTypeface(Typeface tf, TypefaceStyle style) { }
        public void SetSingleLine(bool singleLine) { }
        public void SetMaxLines(int maxLines) { }
        /// <summary>
        /// Filters are never applied in this stub, so a length filter does not cut the text, unlike
        /// Android, which runs the filters on each change.
        /// </summary>
        public void SetFilters(IInputFilter[] filters) { }
        public void SetTextAppearance(Context context, int resId) { }
        /// <summary>The device presses the keyboard's action key.</summary>
        public bool AccionTeclado(ImeAction accion)
        {
            if (EditorAction == null) return false;
            var e = new EditorActionEventArgs(true, accion, null);
            EditorAction(this, e);
            return e.Handled;
        }

        public enum BufferType { Normal = 0 }

        public partial class EditorActionEventArgs : EventArgs
        {
            /// <summary>
            /// Only Handled is kept here; Xamarin.Android's event args also expose ActionId and
            /// Event, which this stub drops.
            /// </summary>
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public Android.Content.Res.ColorStateList TextColors => Android.Content.Res.ColorStateList.ValueOf(CurrentTextColor);
        public void SetCompoundDrawables(Android.Graphics.Drawables.Drawable left, Android.Graphics.Drawables.Drawable top, Android.Graphics.Drawables.Drawable right, Android.Graphics.Drawables.Drawable bottom) { }
        public bool DispatchKeyEvent(KeyEvent e)
        {
            if (OirTecla(e)) return true;
            if (e.Action == KeyEventActions.Down && e.KeyCode == Keycode.Enter) return AccionTeclado(ImeAction.Done);
            return false;
        }
    }

    [Flags]
    public enum ImeAction { Done = 6 }

    public partial class EditText : TextView
    {
        public EditText(Context context) : base(context) { Focusable = true; }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public IListAdapter Adapter { get; set; }
        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;
        /// <summary>
        /// Parent and view are null in this stub, while Android passes the drop-down list and the
        /// row's view.
        /// </summary>
        internal void ElegirSugerencia(int n) => ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(null, null, n, Adapter?.GetItemId(n) ?? n));
    }

    public partial class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
    }

    public partial class CompoundButton : Button, ICheckable
    {
        bool marcado;
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public virtual bool Checked
        {
            get => marcado;
            set
            {
                if (marcado == value) return;
                marcado = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                (Parent as RadioGroup)?.Marcado(this);
            }
        }
        public virtual void Toggle() => Checked = !Checked;
        public override bool PerformClick() { Toggle(); return base.PerformClick(); }

        public partial class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public partial class CheckBox : CompoundButton
    {
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class RadioButton : CompoundButton
    {
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public override void Toggle() { if (!Checked) Checked = true; }
    }

    public partial class CheckedTextView : TextView, ICheckable
    {
        public CheckedTextView(Context context) : base(context) { }
        public CheckedTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public bool Checked { get; set; }
        public Android.Content.Res.ColorStateList CheckMarkTintList { get; set; }
        public void Toggle() => Checked = !Checked;
        public void SetCheckMarkDrawable(Android.Graphics.Drawables.Drawable d) { }
    }

    public partial class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>The image's resource id or kind, for the device's screen.</summary>
        public string Imagen { get; private set; }
        public Android.Graphics.Drawables.Drawable Drawable { get; private set; }
        public void SetImageResource(int resId) { Imagen = Phone.NombreRecurso("drawable", resId); Drawable = new Android.Graphics.Drawables.Drawable(); }
        /// <summary>
        /// Drawable is left as it was here, whereas Android wraps the bitmap in a drawable that
        /// Drawable then returns.
        /// </summary>
        public void SetImageBitmap(Bitmap bm) { Imagen = bm == null ? null : "bitmap"; }
        public void SetImageDrawable(Android.Graphics.Drawables.Drawable d) { Drawable = d; Imagen = d == null ? null : "drawable"; }
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
        public void SetColorFilter(Android.Graphics.ColorFilter cf) { }
        public void SetAdjustViewBounds(bool adjustViewBounds) { }
        /// <summary>
        /// This sets the whole view's alpha, while Android's ImageView.SetAlpha(int) changes only
        /// the image's alpha, as SetImageAlpha does.
        /// </summary>
        public void SetAlpha(int alpha) => Alpha = alpha / 255f;
    }

    public partial class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Clickable = true; }
    }

    public partial class ProgressBar : View
    {
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int Max { get; set; } = 100;
        /// <summary>
        /// Progress is not clamped in this stub, while Android keeps it between 0 and Max.
        /// </summary>
        public int Progress { get; set; }
    }

    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public partial class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Orientation Orientation { get; set; }

        public new partial class LayoutParams : MarginLayoutParams
        {
            /// <summary>
            /// The weight is dropped in this stub, unlike Android, whose LinearLayout.LayoutParams
            /// keeps it in Weight to share out spare space.
            /// </summary>
            public LayoutParams(int width, int height, float weight) : base(width, height) { }
        }
    }

    public partial class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public partial class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class ScrollView : FrameLayout
    {
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class TableLayout : LinearLayout
    {
        public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public new partial class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int width, int height, float weight) : base(width, height, weight) { }
        }
    }

    public partial class TableRow : LinearLayout
    {
        public TableRow(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class AbsoluteLayout : ViewGroup
    {
        public AbsoluteLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public new partial class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height, int x, int y) : base(width, height) { X = x; Y = y; }
            public int X { get; set; }
            public int Y { get; set; }
        }
    }

    public partial class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        public void SetContentInsetsAbsolute(int contentInsetLeft, int contentInsetRight) { }
    }

    public partial class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        /// <summary>
        /// An id of -1, or an id that is not a RadioButton, does nothing here, while Android treats
        /// Check(-1) as ClearCheck.
        /// </summary>
        public void Check(int id) { RadioButton r = FindViewById(id) as RadioButton; if (r != null) r.Checked = true; }
        /// <summary>
        /// No CheckedChange is raised here, because Marcado returns early for an unchecked button,
        /// unlike Android, which reports the cleared group with id -1.
        /// </summary>
        public void ClearCheck() { foreach (var r in Hijos.OfType<RadioButton>()) r.Checked = false; }

        internal void Marcado(CompoundButton b)
        {
            if (!b.Checked) return;
            foreach (var r in Hijos.OfType<RadioButton>().Where(r => r != b)) r.Checked = false;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(b.Id));
        }

        public partial class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
            public int CheckedId { get; }
        }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public partial class Toast : Java.Lang.Object
    {
        string texto;
        public Toast(Context context) { }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context) { texto = text };
        public static Toast MakeText(Context context, int resId, ToastLength duration) => MakeText(context, Phone.CadenaDe(resId), duration);
        public View View { get; set; }
        public void Show() { string t = texto ?? (View as TextView)?.Text ?? Phone.Textos(View); lock (Phone.Toasts) Phone.Toasts.Add(t); }
    }

    public partial class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context) { }
        public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int Year { get; private set; } = DateTime.Today.Year;
        public int Month { get; private set; } = DateTime.Today.Month - 1;
        public int DayOfMonth { get; private set; } = DateTime.Today.Day;
        public DateTime DateTime { get => new DateTime(Year, Month + 1, DayOfMonth); set { Year = value.Year; Month = value.Month - 1; DayOfMonth = value.Day; } }
        public void UpdateDate(int year, int month, int dayOfMonth) { Year = year; Month = month; DayOfMonth = dayOfMonth; }
    }

    public partial class TimePicker : FrameLayout
    {
        public TimePicker(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Java.Lang.Integer CurrentHour { get; set; } = new Java.Lang.Integer(DateTime.Now.Hour);
        public Java.Lang.Integer CurrentMinute { get; set; } = new Java.Lang.Integer(DateTime.Now.Minute);
        public int Hour { get => CurrentHour.IntValue(); set => CurrentHour = new Java.Lang.Integer(value); }
        public int Minute { get => CurrentMinute.IntValue(); set => CurrentMinute = new Java.Lang.Integer(value); }
        public void SetIs24HourView(Java.Lang.Boolean is24) { }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 1, ClassNumber = 2, NumberFlagSigned = 4096, NumberFlagDecimal = 8192, TextVariationPassword = 128,
    }

    public partial class TextChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The arguments are dropped in this stub, so handlers get no text or counts, unlike
        /// Xamarin.Android, whose event args carry Text, Start, BeforeCount and AfterCount.
        /// </summary>
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount) { }
    }

    public partial interface ISpanned : Java.Lang.ICharSequence { }

    public partial interface IInputFilter { }

    public partial class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max) { }
    }

    partial class Spanned : Java.Lang.Object, ISpanned
    {
        readonly string texto;
        public Spanned(string t) { texto = t ?? ""; }
        public int Length() => texto.Length;
        public char CharAt(int i) => texto[i];
        public override string ToString() => texto;
    }

    public static partial class Html
    {
        /// <summary>The text without its markup (nothing is drawn here).</summary>
        public static ISpanned FromHtml(string source) => new Spanned(System.Text.RegularExpressions.Regex.Replace(
            System.Text.RegularExpressions.Regex.Replace(source ?? "", "<br\\s*/?>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase), "<[^>]+>", "")
            .Replace("&nbsp;", " ").Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">"));
    }

    public static partial class TextUtils
    {
        /// <summary>
        /// WebUtility also turns characters from 160 to 255, such as é, into numeric entities,
        /// which Android's TextUtils.htmlEncode leaves as they are.
        /// </summary>
        public static string HtmlEncode(string s) => System.Net.WebUtility.HtmlEncode(s);
    }
}

namespace Android.Text.Method
{
    public partial interface IKeyListener { }

    public partial class DigitsKeyListener : Java.Lang.Object, IKeyListener
    {
        /// <summary>
        /// The accepted characters are ignored, so this listener restricts nothing, unlike
        /// Android's, which lets only those characters be typed.
        /// </summary>
        public static DigitsKeyListener GetInstance(string accepted) => new DigitsKeyListener();
    }
}

namespace Java.Lang
{
    public partial interface ICharSequence
    {
        int Length();
        char CharAt(int index);
    }
}
