// Stands in for Mono.Android's Android.Widget (text fields, buttons, images, layouts, lists and
// grids driven by their adapters, toasts), Android.Text (spans kept, ImageSpan) and
// Android.Views.InputMethods.ImeAction.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Java.Lang;

namespace Android.Views.InputMethods
{
	public enum ImeAction
	{
		ImeNull = 0,
		Unspecified = 0,
		None = 1,
		Go = 2,
		Search = 3,
		Send = 4,
		Next = 5,
		Done = 6
	}
}

namespace Android.Text
{
	public enum SpanTypes
	{
		ExclusiveExclusive = 33
	}

	public interface ISpanned : ICharSequence
	{
		Java.Lang.Object[] GetSpans(int start, int end, Class type);
	}

	public interface ISpannable : ISpanned
	{
		void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);
		void RemoveSpan(Java.Lang.Object what);
	}

	public interface IEditable : ISpannable
	{
	}

	public interface ITextWatcher
	{
		void AfterTextChanged(IEditable s);
		void BeforeTextChanged(ICharSequence s, int start, int count, int after);
		void OnTextChanged(ICharSequence s, int start, int before, int count);
	}

	// Keeps the spans set on it (a copy keeps the source's spans).
	public partial class SpannableString : Java.Lang.Object, ISpannable
	{
		internal readonly List<(Java.Lang.Object What, int Start, int End)> Spans = new List<(Java.Lang.Object, int, int)>();

		public SpannableString(ICharSequence source) : base(source?.ToString() ?? "")
		{
			if (source is SpannableString spanned)
				Spans.AddRange(spanned.Spans);
		}

		public SpannableString(string source) : base(source ?? "")
		{
		}

		public int Length() => ToString().Length;
		public char CharAt(int index) => ToString()[index];
		/// <summary>
		/// Unlike Android, this stub ignores the flags, does not check that start and end lie
		/// within the text, and adds a second entry when the same object is set again; Android
		/// moves that span's existing entry to the new range instead.
		/// </summary>
		public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => Spans.Add((what, start, end));
		public void RemoveSpan(Java.Lang.Object what) => Spans.RemoveAll(s => s.What == what);

		public Java.Lang.Object[] GetSpans(int start, int end, Class type)
		{
			return Spans.Where(s => s.Start <= end && s.End >= start && type.Type.IsInstanceOfType(s.What)).Select(s => s.What).ToArray();
		}
	}

	public partial class SpannableStringBuilder : SpannableString, IEditable
	{
		public SpannableStringBuilder(string text) : base(text)
		{
		}

		public SpannableStringBuilder(ICharSequence text) : base(text)
		{
		}
	}

	public partial class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(ICharSequence text, int start, int before, int after)
		{
			Text = text;
			Start = start;
			BeforeCount = before;
			AfterCount = after;
		}

		public ICharSequence Text { get; }
		public int Start { get; }
		public int BeforeCount { get; }
		public int AfterCount { get; }
	}

	public partial class AfterTextChangedEventArgs : EventArgs
	{
		public AfterTextChangedEventArgs(IEditable editable)
		{
			Editable = editable;
		}

		public IEditable Editable { get; }
	}
}

namespace Android.Text.Style
{
	// A picture drawn over the text it spans.
	public partial class ImageSpan : Java.Lang.Object
	{
		public ImageSpan(Drawable d)
		{
			Drawable = d;
		}

		public Drawable Drawable { get; }
	}
}

namespace Android.Graphics
{
	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldItalic = 3
	}

	public partial class Typeface : Java.Lang.Object
	{
	}

	public partial class Canvas : Java.Lang.Object
	{
	}
}

namespace Android.Widget
{
	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1
	}

	public enum ChoiceMode
	{
		None = 0,
		Single = 1,
		Multiple = 2
	}

	public enum StretchMode
	{
		NoStretch = 0,
		SpacingWidth = 1,
		StretchColumnWidth = 2,
		SpacingWidthUniform = 3
	}

	public enum ScrollState
	{
		Idle = 0,
		TouchScroll = 1,
		Fling = 2
	}

	public partial class TextView : View
	{
		public enum BufferType
		{
			Normal = 0,
			Spannable = 1,
			Editable = 2
		}

		public partial class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
			{
				Handled = handled;
				ActionId = actionId;
				Event = e;
			}

			public bool Handled { get; set; }
			public ImeAction ActionId { get; }
			public KeyEvent Event { get; }
		}

		readonly List<ITextWatcher> watchers = new List<ITextWatcher>();
		readonly Drawable[] compound = new Drawable[4];
		string text = "";
		ICharSequence formatted;

		public TextView(Context context) : base(context)
		{
		}

		public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

		public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
		public event EventHandler<EditorActionEventArgs> EditorAction;

		public string Text
		{
			get { return text; }
			set { SetText(value, null); }
		}

		public ICharSequence TextFormatted
		{
			get { return formatted ?? new SpannableString(text); }
			set { SetText(value?.ToString(), value); }
		}

		public string Hint { get; set; }
		public string Error { get; set; }
		public Typeface Typeface { get; set; }
		public Color CurrentTextColor { get; private set; } = Color.Black;
		public GravityFlags Gravity { get; set; }
		public ImeAction ImeOptions { get; set; }
		public int SelectionStart { get; private set; }
		public int SelectionEnd { get; private set; }

		// Sets the text as the user or the app does: watchers and text events fire (for the whole text, or
		// for the before characters from start that an edit replaced).
		internal void SetText(string value, ICharSequence spanned, int start = 0, int before = -1)
		{
			value = value ?? "";
			string old = text;
			before = before < 0 ? old.Length : before;
			int count = value.Length - old.Length + before;
			foreach (var w in watchers.ToList())
				w.BeforeTextChanged(new SpannableString(old), start, before, count);
			BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(new SpannableString(old), start, before, count));
			var editable = spanned as IEditable ?? (spanned != null ? new SpannableStringBuilder(spanned) : new SpannableStringBuilder(value));
			text = value;
			formatted = editable;
			SelectionStart = SelectionEnd = Math.Min(SelectionStart, value.Length);
			foreach (var w in watchers.ToList())
				w.OnTextChanged(TextFormatted, start, before, count);
			TextChanged?.Invoke(this, new TextChangedEventArgs(TextFormatted, start, before, count));
			foreach (var w in watchers.ToList())
				w.AfterTextChanged(editable);
			AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(editable));
		}

		// Text from a layout file: no events.
		internal void SetTextQuietly(string value)
		{
			text = value ?? "";
		}

		/// <summary>
		/// The buffer type is ignored here, and the text is always stored as an editable copy;
		/// Android uses the type to choose the kind of buffer it keeps.
		/// </summary>
		public void SetText(ICharSequence value, BufferType type) => TextFormatted = value;
		public void SetText(int resid) => Text = Context.GetString(resid);
		public void AddTextChangedListener(ITextWatcher watcher) => watchers.Add(watcher);
		public void RemoveTextChangedListener(ITextWatcher watcher) => watchers.Remove(watcher);
		public void SetTextColor(Color color) => CurrentTextColor = color;
		/// <summary>
		/// The style is dropped in this stub; Android applies it to the typeface, creating bold or
		/// italic where the font lacks that style.
		/// </summary>
		public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;
		/// <summary>
		/// Here the label is discarded and the action id replaces ImeOptions; Android keeps both as
		/// a custom action label and id and leaves ImeOptions unchanged.
		/// </summary>
		public void SetImeActionLabel(string label, ImeAction actionId) => ImeOptions = actionId;

		public void SetSelection(int index) => SetSelection(index, index);

		/// <summary>
		/// In Android this method belongs to EditText, not TextView. Android throws
		/// IndexOutOfBoundsException when either index lies outside 0 to the text length; this stub
		/// checks only a negative start and a stop past the end, and it throws .NET's
		/// IndexOutOfRangeException.
		/// </summary>
		public void SetSelection(int start, int stop)
		{
			if (start < 0 || stop > text.Length)
				throw new IndexOutOfRangeException("setSelection " + start + " out of bounds");
			SelectionStart = start;
			SelectionEnd = stop;
		}

		public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom)
		{
			compound[0] = left;
			compound[1] = top;
			compound[2] = right;
			compound[3] = bottom;
		}

		public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom)
		{
			Func<int, Drawable> d = id => id == 0 ? null : Resources.GetDrawable(id);
			SetCompoundDrawablesWithIntrinsicBounds(d(left), d(top), d(right), d(bottom));
		}

		public Drawable[] GetCompoundDrawables()
		{
			return (Drawable[])compound.Clone();
		}

		// The keyboard's action key (the launcher's "key ID done").
		public void OnEditorAction(ImeAction actionCode)
		{
			EditorAction?.Invoke(this, new EditorActionEventArgs(false, actionCode, null));
		}

		internal override void Describe(List<string> parts)
		{
			parts.Add(Quote(text));
			var images = (formatted as SpannableString)?.Spans.Where(s => s.What is ImageSpan).OrderBy(s => s.Start).ToList();
			if (images?.Count > 0)
				parts.Add("images: " + string.Join(" ", images.Select(s => formatted.ToString().Substring(s.Start, s.End - s.Start) + "=" + ((ImageSpan)s.What).Drawable)));
			if (text.Length == 0 && Hint != null)
				parts.Add("hint=" + Quote(Hint));
			if (Error != null)
				parts.Add("error=" + Quote(Error));
		}

		internal static string Quote(string s)
		{
			return "\"" + s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\"", "\\\"") + "\"";
		}
	}

	public partial class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
		public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		// The Del key removes the character before the cursor.
		public override bool DispatchKeyEvent(KeyEvent e)
		{
			if (e.Action != KeyEventActions.Down || e.KeyCode != Keycode.Del)
				return base.DispatchKeyEvent(e);
			int start = SelectionStart, end = SelectionEnd;
			if (start == end && start == 0)
				return true;
			if (start == end)
				start--;
			SetSelection(start);
			SetText(Text.Remove(start, end - start), null, start, end - start);
			return true;
		}
	}

	public partial class Button : TextView
	{
		public Button(Context context) : base(context) { }
		public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
	}

	public partial class CompoundButton : Button
	{
		public partial class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked)
			{
				IsChecked = isChecked;
			}

			public bool IsChecked { get; }
		}

		bool isChecked;

		public CompoundButton(Context context) : base(context) { }
		public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public bool Checked
		{
			get { return isChecked; }
			set
			{
				if (isChecked == value)
					return;
				isChecked = value;
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
			}
		}

		public void Toggle() => Checked = !Checked;

		/// <summary>
		/// Android returns the result of the base click, which is false when no click listener is
		/// set; this stub always returns true.
		/// </summary>
		public override bool PerformClick()
		{
			Toggle();
			base.PerformClick();
			return true;
		}

		internal override void Describe(List<string> parts)
		{
			base.Describe(parts);
			if (isChecked)
				parts.Add("checked");
		}
	}

	public partial class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context) { }
		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
	}

	public partial class ImageView : View
	{
		public enum ScaleType
		{
			Matrix = 0,
			FitXy = 1,
			FitStart = 2,
			FitCenter = 3,
			FitEnd = 4,
			Center = 5,
			CenterCrop = 6,
			CenterInside = 7
		}

		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public Drawable Drawable { get; private set; }
		public int ImageAlpha { get; private set; } = 255;

		public virtual void SetImageDrawable(Drawable drawable) => Drawable = drawable;
		public virtual void SetImageResource(int resId) => Drawable = resId == 0 ? null : Resources.GetDrawable(resId);
		public virtual void SetImageURI(Android.Net.Uri uri) => Drawable = uri == null ? null : new Drawable(uri.ToString());
		/// <summary>
		/// The scale type is not stored here, unlike Android, which keeps it and uses it to scale
		/// the picture.
		/// </summary>
		public void SetScaleType(ScaleType scaleType) { }
		public void SetAlpha(int alpha) => ImageAlpha = alpha;

		internal override void Describe(List<string> parts)
		{
			if (Drawable != null)
				parts.Add("image=" + Drawable);
		}
	}

	public partial class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
	}

	public partial class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public Orientation Orientation { get; set; }
		/// <summary>
		/// This stub does nothing with the gravity, and the same holds for the other empty
		/// SetGravity and SetColumnWidth methods below; Android applies these values to the layout.
		/// </summary>
		public void SetGravity(GravityFlags gravity) { }
	}

	public partial class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		public void SetGravity(GravityFlags gravity) { }
	}

	public partial class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context) { }
		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
	}

	public partial class SearchView : LinearLayout
	{
		public interface IOnQueryTextListener
		{
			bool OnQueryTextChange(string newText);
			bool OnQueryTextSubmit(string query);
		}

		IOnQueryTextListener listener;

		public SearchView(Context context) : base(context) { }
		public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public string Query { get; private set; } = "";

		public void SetOnQueryTextListener(IOnQueryTextListener listener) => this.listener = listener;

		public void SetQuery(string query, bool submit)
		{
			Query = query ?? "";
			listener?.OnQueryTextChange(Query);
			if (submit)
				listener?.OnQueryTextSubmit(Query);
		}

		internal override void Describe(List<string> parts)
		{
			parts.Add(TextView.Quote(Query));
		}
	}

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

	public abstract partial class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		// The adapter views showing this adapter re-render on a change.
		internal event Action Changed;

		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public virtual int ViewTypeCount => 1;
		public virtual int GetItemViewType(int position) => 0;
		public virtual bool HasStableIds => false;
		public virtual bool IsEmpty => Count == 0;
		public virtual bool IsEnabled(int position) => true;

		public virtual void NotifyDataSetChanged()
		{
			Changed?.Invoke();
		}

		public virtual void NotifyDataSetInvalidated()
		{
			Changed?.Invoke();
		}
	}

	public partial class ArrayAdapter<T> : BaseAdapter
	{
		readonly Context context;
		readonly int resource, textViewResourceId;
		readonly List<T> items;

		public ArrayAdapter(Context context, int resource) : this(context, resource, 0, new List<T>()) { }
		public ArrayAdapter(Context context, int resource, T[] objects) : this(context, resource, 0, (IList<T>)objects) { }
		public ArrayAdapter(Context context, int resource, IList<T> objects) : this(context, resource, 0, objects) { }
		public ArrayAdapter(Context context, int resource, int textViewResourceId, T[] objects) : this(context, resource, textViewResourceId, (IList<T>)objects) { }

		public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects)
		{
			this.context = context;
			this.resource = resource;
			this.textViewResourceId = textViewResourceId;
			items = new List<T>(objects);
		}

		public Context Context => context;
		public override int Count => items.Count;
		public override Java.Lang.Object GetItem(int position) => items[position] as Java.Lang.Object ?? new Java.Lang.Object(items[position]);
		public override long GetItemId(int position) => position;
		public void Add(T item) { items.Add(item); NotifyDataSetChanged(); }
		public void Remove(T item) { items.Remove(item); NotifyDataSetChanged(); }
		public void Clear() { items.Clear(); NotifyDataSetChanged(); }

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var view = convertView ?? LayoutInflater.From(context).Inflate(resource, parent, false);
			var text = textViewResourceId == 0 ? view as TextView : view.FindViewById<TextView>(textViewResourceId);
			text.Text = items[position]?.ToString();
			return view;
		}
	}

	public abstract partial class AdapterView : ViewGroup
	{
		public partial class ItemClickEventArgs : EventArgs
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

		public partial class ItemLongClickEventArgs : EventArgs
		{
			public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id)
			{
				Handled = handled;
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public bool Handled { get; set; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public partial class AdapterContextMenuInfo : Java.Lang.Object, IContextMenuContextMenuInfo
		{
			public AdapterContextMenuInfo(View targetView, int position, long id)
			{
				TargetView = targetView;
				Position = position;
				Id = id;
			}

			public View TargetView { get; }
			public int Position { get; }
			public long Id { get; }
		}

		IListAdapter adapter;
		View emptyView;
		int first;

		protected AdapterView(Context context) : base(context) { }
		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public event EventHandler<ItemClickEventArgs> ItemClick;
		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

		public IListAdapter Adapter
		{
			get { return adapter; }
			set
			{
				if (adapter is BaseAdapter old)
					old.Changed -= Refresh;
				adapter = value;
				if (adapter is BaseAdapter now)
					now.Changed += Refresh;
				first = 0;
				Refresh();
			}
		}

		public View EmptyView
		{
			get { return emptyView; }
			set { emptyView = value; Refresh(); }
		}

		public int Count => adapter?.Count ?? 0;
		public int FirstVisiblePosition => first;
		public int LastVisiblePosition => Math.Min(first + Rows, Count) - 1;
		public virtual void SetSelection(int position) => ScrollTo(position);

		// The rows the screen has room for: every item, except in a ListView (ListView.Rows).
		internal virtual int Rows => Count;

		// Puts row position at the top of the window, or the window at the end when fewer rows follow.
		internal void ScrollTo(int position)
		{
			first = Math.Max(0, Math.Min(position, Count - Rows));
			OnMoved();
		}

		// Asks the adapter for every item's view (the stand-in keeps them all; the window stays where it was).
		void Refresh()
		{
			if (!Looper.MainLooper.IsCurrent)
			{
				Looper.MainLooper.Post(Refresh, 0, null);
				return;
			}
			RemoveAllViews();
			int n = Count;
			for (int i = 0; i < n; i++)
				AddView(adapter.GetView(i, null, this));
			if (emptyView != null)
				emptyView.Visibility = n == 0 ? ViewStates.Visible : ViewStates.Gone;
			ScrollTo(first);
		}

		internal virtual void OnMoved()
		{
		}

		public bool PerformItemClick(View view, int position, long id)
		{
			if (ItemClick == null)
				return false;
			ItemClick(this, new ItemClickEventArgs(this, view, position, id));
			return true;
		}

		// A long press on item N: ItemLongClick, else the context menu when one is registered.
		internal void PerformItemLongClick(int position)
		{
			var view = GetChildAt(position);
			long id = adapter.GetItemId(position);
			var e = new ItemLongClickEventArgs(true, this, view, position, id);
			ItemLongClick?.Invoke(this, e);
			if ((ItemLongClick == null || !e.Handled) && CreateContextMenu != null)
				Device.OpenContextMenu(this, new AdapterContextMenuInfo(view, position, id));
		}
	}

	public abstract partial class AbsListView : AdapterView
	{
		public interface IOnScrollListener
		{
			void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);
			void OnScrollStateChanged(AbsListView view, ScrollState scrollState);
		}

		public new partial class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
		}

		IOnScrollListener scrollListener;
		bool layoutDue;

		protected AbsListView(Context context) : base(context) { }
		protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected AbsListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public ChoiceMode ChoiceMode { get; set; }


		public void SetOnScrollListener(IOnScrollListener l)
		{
			scrollListener = l;
			OnMoved();
		}

		// Scrolls just far enough to bring the row into the window.
		public void SmoothScrollToPosition(int position)
		{
			if (position > LastVisiblePosition)
				ScrollTo(position - Rows + 1);
			else if (position < FirstVisiblePosition)
				ScrollTo(position);
		}

		// The window moved or the rows changed: as on a device, the next layout pass (one for all changes made
		// until then) tells the scroll listener which rows are in the window.
		internal override void OnMoved()
		{
			if (layoutDue)
				return;
			layoutDue = true;
			Post(() => {
				layoutDue = false;
				scrollListener?.OnScroll(this, FirstVisiblePosition, LastVisiblePosition - FirstVisiblePosition + 1, Count);
			});
		}
	}

	public partial class ListView : AbsListView
	{
		public ListView(Context context) : base(context) { }
		public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public int HeaderViewsCount => 0;
		/// <summary>
		/// The y offset is ignored in this stub, so the row goes to the top of the window; Android
		/// places the row y pixels below the list's top edge.
		/// </summary>
		public void SetSelectionFromTop(int position, int y) => SetSelection(position);

		// A phone's screen has room for this many rows of a list.
		internal override int Rows => 8;

		internal override void Describe(List<string> parts)
		{
			parts.Add(Count == 0 ? "no rows" : "rows " + FirstVisiblePosition + "-" + LastVisiblePosition + " of " + Count);
		}
	}

	public partial class GridView : AbsListView
	{
		public GridView(Context context) : base(context) { }
		public GridView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public GridView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public int NumColumns { get; set; } = 1;
		public StretchMode StretchMode { get; set; }
		public void SetColumnWidth(int columnWidth) { }
		public void SetGravity(GravityFlags gravity) { }
	}

	public partial class Toast : Java.Lang.Object
	{
		public Toast(Context context)
		{
		}

		public string Text { get; private set; }
		public ToastLength Duration { get; set; }

		public static Toast MakeText(Context context, string text, ToastLength duration)
		{
			return new Toast(context) { Text = text, Duration = duration };
		}

		public static Toast MakeText(Context context, int resId, ToastLength duration)
		{
			return MakeText(context, context.GetString(resId), duration);
		}

		public void SetText(string text) => Text = text;
		public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) { }

		public void Show()
		{
			Device.Toast(Text);
		}
	}
}
