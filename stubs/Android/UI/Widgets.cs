// Stands in for Android.Widget (text fields, buttons, checks, layouts, lists, spinners, grids,
// toasts) and Android.Text's text-change events: each widget keeps its state and raises its
// events when the app changes it or the device delivers input; lists and spinners get their
// rows from the adapter (Adapters.cs).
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
        void Toggle();
    }

    public partial class TextView : View
    {
        string texto = "";
        /// <summary>A password field: the device shows dots.</summary>
        internal bool Oculto;

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public virtual string Text
        {
            get => texto;
            set
            {
                string nuevo = value ?? "";
                string viejo = texto;
                BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(viejo, 0, viejo.Length, nuevo.Length));
                texto = nuevo;
                TextChanged?.Invoke(this, new TextChangedEventArgs(nuevo, 0, viejo.Length, nuevo.Length));
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new Editable(this)));
            }
        }
        public ISpanned TextFormatted { get => new Spanned(Text); set => Text = value?.ToString(); }
        public void SetText(string text, BufferType type) => Text = text;
        public void SetText(int resId) => Text = Context.GetString(resId);
        public void SetText(ISpanned text, BufferType type) => Text = text?.ToString();
        public void Append(string text) => Text = Text + text;
        public string Hint { get; set; }
        public string Error { get; set; }
        public void SetError(string error, Android.Graphics.Drawables.Drawable icon) => Error = error;
        InputTypes tipoEntrada;
        /// <summary>The field's input type: a text password variation hides the text, as the layout's inputType does.</summary>
        public InputTypes InputType
        {
            get => tipoEntrada;
            set { tipoEntrada = value; Oculto = (value & (InputTypes)0xFF0) == InputTypes.TextVariationPassword; }
        }
        public ImeAction ImeOptions { get; set; }
        public GravityFlags Gravity { get; set; }
        public float TextSize { get; set; } = 14;
        public Typeface Typeface { get; set; }
        public PaintFlags PaintFlags { get; set; }
        public int LineCount => Text.Split('\n').Length;
        public Android.Text.Method.IKeyListener KeyListener { get; set; }
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
        public Android.Text.Method.ITransformationMethod TransformationMethod { get; set; }
        public Android.Text.TextUtils.TruncateAt Ellipsize { get; set; }
        public IEditable EditableText => new Editable(this);
        public Color CurrentTextColor { get; private set; } = Color.Black;
        public void SetTextColor(Color color) => CurrentTextColor = color;
        public void SetTextColor(Android.Content.Res.ColorStateList colors) { }
        public void SetHintTextColor(Color color) { }
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;
        public void SetTypeface(Typeface tf) => Typeface = tf;
        public void SetSingleLine(bool singleLine) { }
        public void SetSingleLine() { }
        public void SetLines(int lines) { }
        public void SetMaxLines(int maxLines) { }
        public void SetMinLines(int minLines) { }
        public void SetEms(int ems) { }
        public void SetFilters(IInputFilter[] filters) { }
        public void SetRawInputType(InputTypes type) => InputType = type;
        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) { }
        public void SetCompoundDrawablesWithIntrinsicBounds(Android.Graphics.Drawables.Drawable left, Android.Graphics.Drawables.Drawable top, Android.Graphics.Drawables.Drawable right, Android.Graphics.Drawables.Drawable bottom) { }
        public void SetTextAppearance(Context context, int resId) { }
        public void SetTextAppearance(int resId) { }
        public void AddTextChangedListener(ITextWatcher watcher)
        {
            TextChanged += (s, e) => watcher.OnTextChanged(new Spanned(e.Text.ToString()), e.Start, e.BeforeCount, e.AfterCount);
            AfterTextChanged += (s, e) => watcher.AfterTextChanged(e.Editable);
        }
        /// <summary>The device presses the keyboard's action key.</summary>
        public bool AccionTeclado(ImeAction accion)
        {
            if (EditorAction == null) return false;
            var e = new EditorActionEventArgs(true, accion, null);
            EditorAction(this, e);
            return e.Handled;
        }

        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }

        public partial class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    [Flags]
    public enum ImeAction { ImeNull = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }

    public partial class EditText : TextView
    {
        public EditText(Context context) : base(context) { Focusable = true; }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
        public void SetSelection(int index) { }
        public void SelectAll() { }
    }

    public partial class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context) { }
        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public IListAdapter Adapter { get; set; }
        public int Threshold { get; set; }
        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;
        internal void ElegirSugerencia(int n) => ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(null, null, n, Adapter?.GetItemId(n) ?? n));
    }

    public partial class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { Clickable = true; }
    }

    public partial class CompoundButton : Button, ICheckable
    {
        bool marcado;
        public CompoundButton(Context context) : base(context) { }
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
        public void SetOnCheckedChangeListener(IOnCheckedChangeListener l) => CheckedChange += (s, e) => l.OnCheckedChanged(this, e.IsChecked);

        public partial class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
        public partial interface IOnCheckedChangeListener { void OnCheckedChanged(CompoundButton buttonView, bool isChecked); }
    }

    public partial class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public override void Toggle() { if (!Checked) Checked = true; }
    }

    public partial class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public string TextOn { get; set; }
        public string TextOff { get; set; }
    }

    public partial class ToggleButton : CompoundButton
    {
        public ToggleButton(Context context) : base(context) { }
        public ToggleButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public string TextOn { get; set; }
        public string TextOff { get; set; }
    }

    public partial class CheckedTextView : TextView, ICheckable
    {
        public CheckedTextView(Context context) : base(context) { }
        public CheckedTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public bool Checked { get; set; }
        public void Toggle() => Checked = !Checked;
        public void SetCheckMarkDrawable(int resId) { }
    }

    public partial class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
        /// <summary>The image's resource id or kind, for the device's screen.</summary>
        public string Imagen { get; private set; }
        public Android.Graphics.Drawables.Drawable Drawable { get; private set; }
        public ScaleType ScaleType { get; set; }
        public void SetImageResource(int resId) { Imagen = Phone.NombreRecurso("drawable", resId); Drawable = new Android.Graphics.Drawables.Drawable(resId); }
        public void SetImageBitmap(Bitmap bm) { Imagen = bm == null ? null : "bitmap"; }
        public void SetImageDrawable(Android.Graphics.Drawables.Drawable d) { Drawable = d; Imagen = d == null ? null : "drawable"; }
        public void SetImageURI(Android.Net.Uri uri) { Imagen = uri?.ToString(); }
        public void SetColorFilter(Color color) { }
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
        public void ClearColorFilter() { }
        public void SetScaleType(ScaleType type) => ScaleType = type;
    }

    public enum ScaleType { Matrix = 0, FitXy = 1, FitStart = 2, FitCenter = 3, FitEnd = 4, Center = 5, CenterCrop = 6, CenterInside = 7 }

    public partial class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Clickable = true; }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
    }

    public partial class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
        public int Max { get; set; } = 100;
        public int Progress { get; set; }
        public bool Indeterminate { get; set; }
    }

    public partial class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context) { }
        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public partial class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
        public Orientation Orientation { get; set; }
        public void SetGravity(GravityFlags gravity) { }
        public float WeightSum { get; set; }

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public partial class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
        public void SetGravity(GravityFlags gravity) { }

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public void AddRule(LayoutRules verb) { }
            public void AddRule(LayoutRules verb, int anchor) { }
        }
    }

    public enum LayoutRules { LeftOf = 0, RightOf = 1, Above = 2, Below = 3, AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12, CenterInParent = 13, CenterHorizontal = 14, CenterVertical = 15 }

    public partial class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public partial class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public void ScrollTo(int x, int y) { }
        public void FullScroll(FocusSearchDirection direction) { }
        public void SmoothScrollTo(int x, int y) { }
    }

    public enum FocusSearchDirection { Backward = 1, Forward = 2, Left = 17, Up = 33, Right = 66, Down = 130 }

    public partial class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public void ScrollTo(int x, int y) { }
    }

    public partial class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context) { }
        public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public void SetColumnStretchable(int columnIndex, bool isStretchable) { }
        public void SetColumnShrinkable(int columnIndex, bool isShrinkable) { }

        public new partial class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public partial class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context) { }
        public TableRow(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public new partial class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height, weight) { }
            public LayoutParams() : base(-1, -2) { }
            public int Span { get; set; }
            public int Column { get; set; }
        }
    }

    public partial class AbsoluteLayout : ViewGroup
    {
        public AbsoluteLayout(Context context) : base(context) { }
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
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public void SetContentInsetsAbsolute(int contentInsetLeft, int contentInsetRight) { }
    }

    public partial class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { }
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public int CheckedRadioButtonId { get; private set; } = -1;
        public void Check(int id) { if (FindViewById(id) is RadioButton r) r.Checked = true; }
        public void ClearCheck() { foreach (var r in Hijos.OfType<RadioButton>()) r.Checked = false; CheckedRadioButtonId = -1; }

        internal void Marcado(CompoundButton b)
        {
            if (!b.Checked) return;
            foreach (var r in Hijos.OfType<RadioButton>().Where(r => r != b)) r.Checked = false;
            CheckedRadioButtonId = b.Id;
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
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context) { texto = text, Duration = duration };
        public static Toast MakeText(Context context, int resId, ToastLength duration) => MakeText(context, Phone.CadenaDe(resId), duration);
        public static Toast MakeText(Context context, Java.Lang.ICharSequence text, ToastLength duration) => MakeText(context, text?.ToString(), duration);
        public ToastLength Duration { get; set; }
        public View View { get; set; }
        public void SetText(string text) => texto = text;
        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) { }
        public void Show() { string t = texto ?? (View as TextView)?.Text ?? Phone.Textos(View); lock (Phone.Toasts) Phone.Toasts.Add(t); }
        public void Cancel() { }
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
        public TimePicker(Context context) : base(context) { }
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
        Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4,
        NumberFlagSigned = 4096, NumberFlagDecimal = 8192, TextFlagMultiLine = 131072,
        TextFlagCapSentences = 16384, TextFlagNoSuggestions = 524288, TextVariationPassword = 128,
        NumberVariationPassword = 16, TextVariationVisiblePassword = 144, TextVariationEmailAddress = 32,
        DatetimeVariationDate = 16, DatetimeVariationTime = 32,
    }

    public partial class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount) { Text = text; Start = start; BeforeCount = beforeCount; AfterCount = afterCount; }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public partial class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
        public IEditable Editable { get; }
    }

    public partial interface ISpanned : Java.Lang.ICharSequence { }
    public partial interface IEditable : ISpanned
    {
        void Clear();
        IEditable Append(string text);
    }

    public partial interface ITextWatcher
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
    }

    public partial interface IInputFilter { }

    partial class Spanned : Java.Lang.Object, ISpanned
    {
        readonly string texto;
        public Spanned(string t) { texto = t ?? ""; }
        public int Length() => texto.Length;
        public char CharAt(int i) => texto[i];
        public override string ToString() => texto;
    }

    partial class Editable : Java.Lang.Object, IEditable
    {
        readonly Android.Widget.TextView vista;
        public Editable(Android.Widget.TextView v) { vista = v; }
        public int Length() => vista.Text.Length;
        public char CharAt(int i) => vista.Text[i];
        public void Clear() => vista.Text = "";
        public IEditable Append(string text) { vista.Text += text; return this; }
        public override string ToString() => vista.Text;
    }

    public static partial class Html
    {
        /// <summary>The text without its markup (nothing is drawn here).</summary>
        public static ISpanned FromHtml(string source) => new Spanned(System.Text.RegularExpressions.Regex.Replace(
            System.Text.RegularExpressions.Regex.Replace(source ?? "", "<br\\s*/?>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase), "<[^>]+>", "")
            .Replace("&nbsp;", " ").Replace("&amp;", "&").Replace("&lt;", "<").Replace("&gt;", ">"));
        public static ISpanned FromHtml(string source, FromHtmlOptions flags) => FromHtml(source);
    }

    public enum FromHtmlOptions { ModeLegacy = 0, ModeCompact = 63 }

    public static partial class TextUtils
    {
        public static bool IsEmpty(string str) => string.IsNullOrEmpty(str);
        public static string HtmlEncode(string s) => System.Net.WebUtility.HtmlEncode(s);
        public enum TruncateAt { Start = 0, Middle = 1, End = 2, Marquee = 3 }
    }
}

namespace Android.Text.Method
{
    public partial interface IKeyListener { }
    public partial interface IMovementMethod { }
    public partial interface ITransformationMethod { }
}

namespace Java.Lang
{
    public partial interface ICharSequence
    {
        int Length();
        char CharAt(int index);
    }
}

namespace Android.StandIn
{
    public static partial class Phone
    {
        /// <summary>The visible texts of a view and its children, joined.</summary>
        public static string Textos(View v)
        {
            var l = new List<string>();
            void Juntar(View x)
            {
                if (x == null || x.Visibility != ViewStates.Visible) return;
                if (x is Android.Widget.TextView t && t.Text.Trim().Length > 0) l.Add(System.Text.RegularExpressions.Regex.Replace(t.Text.Trim(), "\\s*\\n\\s*", " "));
                if (x is ViewGroup g) foreach (var h in g.Hijos) Juntar(h);
            }
            Juntar(v);
            return string.Join(" | ", l);
        }
    }
}
