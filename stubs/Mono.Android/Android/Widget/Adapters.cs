// Stand-in for the Android.Widget adapter views and adapters (Mono.Android): an adapter view asks its adapter
// for Count and GetView so that every item exists as a child view; item clicks raise ItemClick.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public interface IAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
    }

    public interface IExpandableListAdapter
    {
        int GroupCount { get; }
        int GetChildrenCount(int groupPosition);
        View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
    }

    public interface IHeterogeneousExpandableList
    {
    }

    /// <summary>Adapters tell the views showing them when their data changed.</summary>
    public abstract class ObservableAdapter : Java.Lang.Object
    {
        internal readonly List<WeakReference<AdapterView>> Observers = new List<WeakReference<AdapterView>>();

        public virtual void NotifyDataSetChanged()
        {
            foreach (var o in Observers.ToArray())
                if (o.TryGetTarget(out var view))
                    view.Populate();
        }
    }

    public abstract class BaseAdapter : ObservableAdapter, IListAdapter, ISpinnerAdapter
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual int GetItemViewType(int position) => 0;
        public virtual bool HasStableIds => false;
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        // items that are no Java objects come wrapped, as Xamarin's JavaConvert does (a string as java.lang.String)
        public override Java.Lang.Object GetItem(int position) => this[position] is string text ? new Java.Lang.String(text) : this[position] as Java.Lang.Object;
    }

    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        readonly Context _context;
        readonly IList<T> _objects;

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            _context = context;
            _objects = objects;
        }

        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : this(context, textViewResourceId, (IList<T>)objects)
        {
        }

        public override T this[int position] => _objects[position];
        public override int Count => _objects.Count;
        public override long GetItemId(int position) => position;


        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // The layout resource id given to the constructor is ignored and a plain TextView is
            // built, whereas Android's ArrayAdapter inflates that layout.
            return new TextView(_context) { Id = Android.Resource.Id.Text1, Text = _objects[position]?.ToString() };
        }
    }

    public abstract class BaseExpandableListAdapter : ObservableAdapter, IExpandableListAdapter, IHeterogeneousExpandableList
    {
        public abstract int GroupCount { get; }
        public abstract bool HasStableIds { get; }
        public abstract int GetChildrenCount(int groupPosition);
        public abstract Java.Lang.Object GetGroup(int groupPosition);
        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);
        public abstract long GetGroupId(int groupPosition);
        public abstract long GetChildId(int groupPosition, int childPosition);
        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        public abstract bool IsChildSelectable(int groupPosition, int childPosition);
    }

    public abstract class AdapterView : ViewGroup
    {
        const int MaxItems = 500;
        internal object RawAdapter;

        protected AdapterView(Context context) : base(context)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public virtual int Count => (RawAdapter as IAdapter)?.Count ?? 0;
        public virtual int SelectedItemPosition { get; internal set; } = -1;
        public virtual Java.Lang.Object GetItemAtPosition(int position) => (RawAdapter as IAdapter)?.GetItem(position);

        internal void SetRawAdapter(object adapter)
        {
            if (RawAdapter is ObservableAdapter old)
                old.Observers.RemoveAll(o => !o.TryGetTarget(out var v) || v == this);
            RawAdapter = adapter;
            if (adapter is ObservableAdapter obs)
                obs.Observers.Add(new WeakReference<AdapterView>(this));
            Populate();
        }

        /// <summary>Builds one child view per adapter item.</summary>
        internal virtual void Populate()
        {
            RemoveAllViews();
            if (RawAdapter is IAdapter adapter)
                for (int i = 0; i < Math.Min(adapter.Count, MaxItems); i++)
                    AddView(adapter.GetView(i, null, this) ?? new View(Context));
        }

        public virtual bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null)
                return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        internal bool PerformItemLongClick(View view, int position, long id)
        {
            if (ItemLongClick == null)
                return false;
            ItemLongClick(this, new ItemLongClickEventArgs(true, this, view, position, id));
            return true;
        }

        int _selectionTold = -1;

        /// <summary>As on a phone, the selection is told at the next layout: once, for the item then selected.</summary>
        internal void SelectItem(int position)
        {
            SelectedItemPosition = position;
            Post(() =>
            {
                if (SelectedItemPosition == _selectionTold)
                    return;
                _selectionTold = SelectedItemPosition;
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(_selectionTold), _selectionTold, _selectionTold));
            });
        }

        /// <summary>The host's "item" command: a click on the item at this position.</summary>
        internal virtual bool TapItem(int position)
        {
            var adapter = RawAdapter as IAdapter;
            return PerformItemClick(GetChildAt(position), position, adapter?.GetItemId(position) ?? position);
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : ItemClickEventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
            {
            }
        }
    }

    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2
    }

    public abstract class AbsListView : AdapterView
    {
        readonly HashSet<int> _checked = new HashSet<int>();

        protected AbsListView(Context context) : base(context)
        {
        }

        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public virtual ChoiceMode ChoiceMode { get; set; }

        /// <summary>
        /// The list is repopulated at once, whereas Android defers the refresh until the list next
        /// lays out.
        /// </summary>
        public virtual void DeferNotifyDataSetChanged() => Populate();

        public virtual void SetItemChecked(int position, bool value)
        {
            // Positions are recorded even when ChoiceMode is None, whereas Android's
            // SetItemChecked does nothing in that mode.
            if (ChoiceMode == ChoiceMode.Single)
                _checked.Clear();
            if (value)
                _checked.Add(position);
            else
                _checked.Remove(position);
            for (int i = 0; i < ChildCount; i++) // checkable rows show their list's choice
                if (GetChildAt(i) is CompoundButton row)
                    row.Checked = _checked.Contains(i);
        }

        public bool IsItemChecked(int position) => _checked.Contains(position);

        public virtual long[] GetCheckItemIds()
        {
            var ids = new List<long>();
            // Ids are returned for any adapter, and positions are used when there is no adapter,
            // in set order; Android returns an empty array unless the adapter has stable ids.
            foreach (var p in _checked)
                ids.Add((RawAdapter as IAdapter)?.GetItemId(p) ?? p);
            return ids.ToArray();
        }

        public long[] CheckedItemIds => GetCheckItemIds();
        public int CheckedItemCount => _checked.Count;

        internal override bool TapItem(int position)
        {
            if (ChoiceMode != ChoiceMode.None)
                SetItemChecked(position, ChoiceMode == ChoiceMode.Single || !IsItemChecked(position));
            return base.TapItem(position);
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int w, int h) : base(w, h)
            {
            }
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context)
        {
        }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public virtual IListAdapter Adapter
        {
            get => RawAdapter as IListAdapter;
            set => SetRawAdapter(value);
        }

        public virtual int DividerHeight { get; set; }
        public virtual void SetSelectionAfterHeaderView() { }
        /// <summary>
        /// Nothing is selected or scrolled, whereas Android moves the selection to that position.
        /// </summary>
        public virtual void SetSelection(int position) { }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context)
        {
        }

        public GridView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public virtual IListAdapter Adapter
        {
            get => RawAdapter as IListAdapter;
            set => SetRawAdapter(value);
        }

        /// <summary>
        /// The column count is ignored, whereas Android lays the grid out in that many columns.
        /// </summary>
        public virtual void SetNumColumns(int numColumns) { }
    }

    public class ExpandableListView : ListView
    {
        readonly HashSet<int> _expanded = new HashSet<int>();
        readonly List<(int Group, int Child)> _positions = new List<(int, int)>();

        public ExpandableListView(Context context) : base(context)
        {
        }

        public ExpandableListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public virtual void SetAdapter(IExpandableListAdapter adapter) => SetRawAdapter(adapter);

        public bool ExpandGroup(int groupPos) { bool r = _expanded.Add(groupPos); Populate(); return r; }
        public bool CollapseGroup(int groupPos) { bool r = _expanded.Remove(groupPos); Populate(); return r; }

        /// <summary>Groups, then the children of the expanded groups, as child views in list order.</summary>
        internal override void Populate()
        {
            RemoveAllViews();
            _positions.Clear();
            if (!(RawAdapter is IExpandableListAdapter adapter))
                return;
            for (int g = 0; g < adapter.GroupCount; g++)
            {
                bool expanded = _expanded.Contains(g);
                AddView(adapter.GetGroupView(g, expanded, null, this) ?? new View(Context));
                _positions.Add((g, -1));
                if (!expanded)
                    continue;
                int n = adapter.GetChildrenCount(g);
                for (int c = 0; c < n; c++)
                {
                    AddView(adapter.GetChildView(g, c, c == n - 1, null, this) ?? new View(Context));
                    _positions.Add((g, c));
                }
            }
        }

        internal override bool TapItem(int position)
        {
            if (position < 0 || position >= _positions.Count)
                return false;
            var (g, c) = _positions[position];
            if (c >= 0)
                return base.TapItem(position);
            if (_expanded.Contains(g))
                CollapseGroup(g);
            else
                ExpandGroup(g);
            return true;
        }
    }

    public abstract class AbsSpinner : AdapterView
    {
        protected AbsSpinner(Context context) : base(context)
        {
        }

        protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public virtual ISpinnerAdapter Adapter
        {
            get => RawAdapter as ISpinnerAdapter;
            set
            {
                SetRawAdapter(value);
                if (Count > 0)
                    SelectItem(0);
            }
        }

        public virtual void SetSelection(int position) => SelectItem(position);


        internal override bool TapItem(int position)
        {
            SelectItem(position);
            return true;
        }
    }

    public class Spinner : AbsSpinner
    {
        public Spinner(Context context) : base(context)
        {
        }

        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public string Prompt { get; set; }
    }
}

namespace Android
{
    /// <summary>The framework's own resources (android.R) the app names.</summary>
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Custom = 16908331;
            public const int Text1 = 16908308;
        }

        public sealed class Layout
        {
            public const int SimpleSpinnerDropDownItem = 17367049;
            public const int SimpleListItemSingleChoice = 17367055;
            public const int SimpleListItemMultipleChoice = 17367056;
        }
    }
}
