// Stands in for Android.Widget's adapter views and adapters: ListView, GridView, Spinner,
// ExpandableListView (rows come from the adapter's GetView; the device taps and picks them),
// BaseAdapter, ArrayAdapter, BaseExpandableListAdapter. A spinner reports its selection after
// the current UI message, as the platform does after layout.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial interface IAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }
    public partial interface IListAdapter : IAdapter { }
    public partial interface ISpinnerAdapter : IAdapter { }

    public abstract partial class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        internal event Action Cambio;
        public BaseAdapter() { }
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
        public virtual bool AreAllItemsEnabled() => true;
        public virtual void NotifyDataSetChanged() => Cambio?.Invoke();
    }

    public abstract partial class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.Envolver(this[position]);
    }

    public partial class ArrayAdapter : BaseAdapter
    {
        protected readonly Context contexto;
        readonly int recurso, campo;
        int recursoDesplegable;
        internal readonly List<object> Elementos;

        public ArrayAdapter(Context context, int resource) : this(context, resource, 0, new List<object>()) { }
        public ArrayAdapter(Context context, int resource, int textViewResourceId, System.Collections.IList objects)
        {
            contexto = context; recurso = resource; recursoDesplegable = resource; campo = textViewResourceId;
            Elementos = objects == null ? new List<object>() : objects.Cast<object>().ToList();
        }

        public override int Count => Elementos.Count;
        public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.Envolver(Elementos[position]);
        public override long GetItemId(int position) => position;
        public void SetDropDownViewResource(int resource) => recursoDesplegable = resource;
        public void Add(Java.Lang.Object item) { Elementos.Add(Java.Lang.Object.Desenvolver(item)); NotifyDataSetChanged(); }
        public void Insert(Java.Lang.Object item, int index) { Elementos.Insert(index, Java.Lang.Object.Desenvolver(item)); NotifyDataSetChanged(); }
        public void Clear() { Elementos.Clear(); NotifyDataSetChanged(); }

        public override View GetView(int position, View convertView, ViewGroup parent) => Vista(position, convertView, parent, recurso);
        public override View GetDropDownView(int position, View convertView, ViewGroup parent) => Vista(position, convertView, parent, recursoDesplegable);

        View Vista(int position, View convertView, ViewGroup parent, int res)
        {
            View v = convertView ?? LayoutInflater.From(contexto).Inflate(res, parent, false);
            TextView t = campo != 0 ? v.FindViewById<TextView>(campo) : v as TextView;
            if (t == null) throw new InvalidOperationException("ArrayAdapter requires the resource ID to be a TextView");
            t.Text = Elementos[position]?.ToString();
            return v;
        }
    }

    public partial class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int resource) : base(context, resource) { }
        public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource, 0, objects?.ToList()) { }

        public void Add(T item) { Elementos.Add(item); NotifyDataSetChanged(); }
        public void Insert(T item, int index) { Elementos.Insert(index, item); NotifyDataSetChanged(); }
    }

    /// <summary>The non-generic base the event args hang from (AdapterView.ItemClickEventArgs...).</summary>
    public abstract partial class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;
        public AdapterView(Context context) : base(context) { }
        public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        internal abstract IAdapter AdapterBase { get; }
        public int Count => AdapterBase?.Count ?? 0;
        public View EmptyView { get; set; }
        /// <summary>
        /// Always 0 in this stub, whereas Android gives the position of the first row on screen,
        /// which changes as the list scrolls.
        /// </summary>
        public int FirstVisiblePosition => 0;
        public virtual int SelectedItemPosition { get; protected set; } = InvalidPosition;
        public long SelectedItemId => SelectedItemPosition >= 0 && SelectedItemPosition < Count ? AdapterBase.GetItemId(SelectedItemPosition) : long.MinValue;
        public Java.Lang.Object SelectedItem => SelectedItemPosition >= 0 && SelectedItemPosition < Count ? AdapterBase.GetItem(SelectedItemPosition) : null;
        public Java.Lang.Object GetItemAtPosition(int position) => AdapterBase?.GetItem(position);
        public long GetItemIdAtPosition(int position) => AdapterBase?.GetItemId(position) ?? long.MinValue;
        public virtual void SetSelection(int position) { SelectedItemPosition = position; }

        /// <summary>The row view of a position, as the adapter draws it.</summary>
        public View Fila(int position) => AdapterBase.GetView(position, null, this);

        /// <summary>The device taps row n.</summary>
        public bool PerformItemClick(View view, int position, long id)
        {
            bool hecho = false;
            if (ItemClick != null) { ItemClick(this, new ItemClickEventArgs(this, view, position, id)); hecho = true; }
            return hecho;
        }

        public bool PerformItemLongClick(int position)
        {
            var v = Fila(position);
            var e = new ItemLongClickEventArgs(true, this, v, position, AdapterBase.GetItemId(position));
            if (ItemLongClick != null) { ItemLongClick(this, e); return e.Handled; }
            if (MenuContextual != null) { Phone.AbrirMenuContextual(MenuContextual, this); return true; }
            return false;
        }

        protected void AvisarSeleccion(int position)
        {
            if (position < 0 || position >= Count) return;
            long id = AdapterBase.GetItemId(position);
            View v = Fila(position);
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, v, position, id));
        }

        public partial class ItemClickEventArgs : EventArgs
        {
            /// <summary>
            /// The parent argument is dropped and no Parent property exists, though Android's item
            /// click args carry the parent.
            /// </summary>
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { View = view; Position = position; Id = id; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
        public partial class ItemLongClickEventArgs : EventArgs
        {
            /// <summary>
            /// The parent and id are dropped here, while Android's long-click args also expose
            /// Parent and Id.
            /// </summary>
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) { Handled = handled; View = view; Position = position; }
            public bool Handled { get; set; }
            public View View { get; }
            public int Position { get; }
        }
        public partial class ItemSelectedEventArgs : EventArgs
        {
            /// <summary>
            /// The view argument is dropped, so there is no View property, unlike Android's
            /// selection args.
            /// </summary>
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    public abstract partial class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        T adaptador;
        public AdapterView(Context context) : base(context) { }
        public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public virtual T Adapter
        {
            get => adaptador;
            set { adaptador = value; AdaptadorCambiado(); BaseAdapter b = value as BaseAdapter; if (b != null) b.Cambio += AdaptadorCambiado; }
        }
        internal override IAdapter AdapterBase => adaptador;
        protected virtual void AdaptadorCambiado() { }
    }

    public enum ChoiceMode { None = 0, Single = 1, Multiple = 2 }

    public abstract partial class AbsListView : AdapterView<IListAdapter>
    {
        readonly HashSet<int> marcadas = new HashSet<int>();
        public AbsListView(Context context) : base(context) { }
        public AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ChoiceMode ChoiceMode { get; set; }
        public bool IsItemChecked(int position) => marcadas.Contains(position);
        public void SetItemChecked(int position, bool value)
        {
            // In ChoiceMode.None a position is still recorded here, while Android's SetItemChecked
            // returns without change in that mode.
            if (value && ChoiceMode == ChoiceMode.Single) marcadas.Clear();
            if (value) marcadas.Add(position); else marcadas.Remove(position);
        }
        /// <summary>
        /// Does nothing in this stub; Android scrolls the list until the position is in view.
        /// </summary>
        public void SmoothScrollToPosition(int position) { }
        /// <summary>
        /// Ignored for lists and grids in this stub, so SelectedItemPosition keeps its value;
        /// Android selects the position and scrolls it into view.
        /// </summary>
        public override void SetSelection(int position) { }
    }

    public partial class ListView : AbsListView
    {
        readonly List<View> cabeceras = new List<View>();
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public IReadOnlyList<View> Cabeceras => cabeceras;
    }

    public partial class GridView : AbsListView
    {
        public GridView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// The count is ignored here; Android lays the grid out in that many columns.
        /// </summary>
        public void SetNumColumns(int numColumns) { }
    }

    public abstract partial class AbsSpinner : AdapterView<ISpinnerAdapter>
    {
        int avisada = InvalidPosition;
        public AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected override void AdaptadorCambiado()
        {
            int n = Count;
            if (n == 0) { SelectedItemPosition = InvalidPosition; }
            else if (SelectedItemPosition < 0 || SelectedItemPosition >= n) SelectedItemPosition = 0;
            avisada = InvalidPosition;
            Revisar();
        }

        public override void SetSelection(int position)
        {
            if (position < 0 || position >= Count) return;
            SelectedItemPosition = position;
            Revisar();
        }

        /// <summary>After layout (the next UI message) the listener hears of a changed selection.</summary>
        void Revisar() => Phone.Post(() =>
        {
            if (SelectedItemPosition == avisada) return;
            avisada = SelectedItemPosition;
            AvisarSeleccion(SelectedItemPosition);
        });
    }

    public partial class Spinner : AbsSpinner
    {
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public string Prompt { get; set; }
    }

    public partial interface IExpandableListAdapter
    {
        int GroupCount { get; }
        int GetChildrenCount(int groupPosition);
        View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
    }

    public abstract partial class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
    {
        public abstract int GroupCount { get; }
        public abstract int GetChildrenCount(int groupPosition);
        public abstract Java.Lang.Object GetGroup(int groupPosition);
        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);
        public abstract long GetGroupId(int groupPosition);
        public abstract long GetChildId(int groupPosition, int childPosition);
        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        public abstract bool HasStableIds { get; }
        public abstract bool IsChildSelectable(int groupPosition, int childPosition);
        /// <summary>
        /// Empty in this stub, so no view hears of the change, while Android tells every registered
        /// data set observer.
        /// </summary>
        public virtual void NotifyDataSetChanged() { }
        /// <summary>Every row of an expandable list can be selected.</summary>
        public virtual bool AreAllItemsEnabled() => true;
    }

    public partial class ExpandableListView : ListView
    {
        IExpandableListAdapter adaptador;
        readonly HashSet<int> abiertos = new HashSet<int>();
        public ExpandableListView(Context context) : base(context) { }
        public ExpandableListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public event EventHandler<GroupExpandEventArgs> GroupExpand;
        public void SetAdapter(IExpandableListAdapter a) { adaptador = a; abiertos.Clear(); }
        public IExpandableListAdapter ExpandableListAdapter => adaptador;
        public bool ExpandGroup(int g) { bool n = abiertos.Add(g); if (n) GroupExpand?.Invoke(this, new GroupExpandEventArgs(g)); return n; }
        public bool CollapseGroup(int g) { bool n = abiertos.Remove(g); return n; }
        public bool IsGroupExpanded(int g) => abiertos.Contains(g);

        /// <summary>The device taps group g (child -1) or child c of group g.</summary>
        public void Tocar(int g, int c)
        {
            if (c < 0)
            {
                if (IsGroupExpanded(g)) CollapseGroup(g); else ExpandGroup(g);
            }
            else
            {
                // A child row that takes its own taps gets them, as on the phone.
                View fila = adaptador.GetChildView(g, c, c == adaptador.GetChildrenCount(g) - 1, null, this);
                if (fila != null && fila.HasOnClickListeners) fila.Tocar();
            }
        }

        public partial class ChildClickEventArgs : EventArgs
        {
            /// <summary>
            /// Every argument is ignored and nothing is exposed, while Android's child click args
            /// give parent, view, group, child, id and Handled.
            /// </summary>
            public ChildClickEventArgs(ExpandableListView parent, View clickedView, int groupPosition, int childPosition, long id) { }
        }
        public partial class GroupExpandEventArgs : EventArgs { public GroupExpandEventArgs(int g) { GroupPosition = g; } public int GroupPosition { get; } }

        /// <summary>
        /// Does nothing here; Android selects the group and moves it into view.
        /// </summary>
        public void SetSelectedGroup(int groupPosition) { }
        public bool SetSelectedChild(int groupPosition, int childPosition, bool shouldExpandGroup)
        {
            if (shouldExpandGroup) ExpandGroup(groupPosition);
            return true;
        }

        /// <summary>The row of a packed position among the visible rows (groups and their open children).</summary>
        public int GetFlatListPosition(long packedPosition)
        {
            // The group is read from the high 32 bits and the child from the low 32 bits, and only
            // a child of -1 counts as the group row; Android's packing instead marks a child with
            // the top bit and leaves the child bits of a group at zero.
            int g = (int)(packedPosition >> 32), c = (int)(packedPosition & 0xFFFFFFFF);
            var a = ExpandableListAdapter;
            if (a == null) return -1;
            int fila = 0;
            for (int i = 0; i < g && i < a.GroupCount; i++) fila += 1 + (IsGroupExpanded(i) ? a.GetChildrenCount(i) : 0);
            return c == -1 ? fila : fila + 1 + c;
        }
    }
}
