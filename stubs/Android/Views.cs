// Stands in for Android.Views (View, ViewGroup, Window, menus, LayoutInflater) and the Android.Widget views the layouts use.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        LayoutInScreen = 0x100,
        LayoutNoLimits = 0x200,
        Fullscreen = 0x400,
        KeepScreenOn = 0x80,
        Secure = 0x2000,
        TranslucentStatus = 0x4000000,
        TranslucentNavigation = 0x8000000,
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000),
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LowProfile = 0x1,
        HideNavigation = 0x2,
        Fullscreen = 0x4,
        LayoutStable = 0x100,
        LayoutHideNavigation = 0x200,
        LayoutFullscreen = 0x400,
        LightStatusBar = 0x2000,
    }

    public enum StatusBarVisibility
    {
        Visible = 0,
        Hidden = 4,
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateHidden = 0x2,
        StateAlwaysHidden = 0x3,
        AdjustResize = 0x10,
        AdjustPan = 0x20,
    }

    public interface IViewParent
    {
    }

    [Register("android/view/View")]
    public class View : Java.Lang.Object
    {
        internal ViewGroup ParentGroup;
        internal AndroidX.Core.View.IOnApplyWindowInsetsListener InsetsListener;

        public View(Context context) => Context = context;

        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public IViewParent Parent => ParentGroup;
        public View RootView => ParentGroup?.RootView ?? this;
        public bool IsAttachedToWindow => RootView is DecorView decor && decor.Window.Attached;

        /// <summary>Visible itself and through all its parents, and on screen.</summary>
        public bool IsShown
        {
            get
            {
                for (var view = this; view != null; view = view.ParentGroup)
                    if (view.Visibility != ViewStates.Visible)
                        return false;
                return IsAttachedToWindow;
            }
        }

        /// <summary>Stand-in: the colour last given to SetBackgroundColor.</summary>
        public Color? BackgroundColor { get; private set; }

        public event EventHandler Click;

        public void SetBackgroundColor(Color color) => BackgroundColor = color;

        public bool PerformClick()
        {
            // A disabled view is skipped here and gives false, unlike Android, whose performClick
            // calls the click listener whether or not the view is enabled.
            if (Click == null || !Enabled)
                return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Every view starts with Id -1, so asking for -1 here returns the first view with that Id,
        /// often this one, unlike Android, which returns null for NO_ID.
        /// </summary>
        public View FindViewById(int id) => Find(id);

        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        internal virtual View Find(int id) => Id == id ? this : null;
    }

    [Register("android/view/ViewGroup")]
    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public void AddView(View child) => AddView(child, -1);

        /// <summary>
        /// A child keeps whatever LayoutParameters it had, possibly null, unlike Android, which
        /// gives a child without layout params the group's default ones; an index past the end
        /// throws from List.Insert here rather than Java's IndexOutOfBoundsException.
        /// </summary>
        public virtual void AddView(View child, int index)
        {
            if (child.ParentGroup != null)
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.ParentGroup = this;
            _children.Insert(index < 0 ? _children.Count : index, child);
        }

        public void AddView(View child, LayoutParams layoutParams)
        {
            child.LayoutParameters = layoutParams;
            AddView(child, -1);
        }

        public virtual void RemoveView(View view)
        {
            if (_children.Remove(view))
                view.ParentGroup = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in _children.ToList())
                RemoveView(child);
        }

        internal override View Find(int id) => base.Find(id) ?? _children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    /// <summary>The root of a window's views; its one child is the content frame (android.R.id.content).</summary>
    internal sealed class DecorView : Android.Widget.FrameLayout
    {
        public DecorView(Context context, Window window) : base(context) => Window = window;

        public Window Window { get; }
    }

    public class Window : Java.Lang.Object
    {
        private readonly Context _context;

        internal Window(Context context)
        {
            _context = context;
            DecorView = new DecorView(context, this);
            ContentParent = new Android.Widget.FrameLayout(context) { Id = Android.Resource.Id.Content };
            ((ViewGroup)DecorView).AddView(ContentParent);
        }

        public View DecorView { get; }
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();

        /// <summary>Stand-in: the colours last set, as recorded values.</summary>
        public Color StatusBarColor { get; private set; }
        public Color NavigationBarColor { get; private set; }

        internal Android.Widget.FrameLayout ContentParent { get; }
        internal bool DecorFitsSystemWindows { get; set; } = true;
        internal bool Attached => _context is Activity activity ? activity.WindowAttached : true;

        internal bool DrawsBehindStatusBar =>
            !DecorFitsSystemWindows
            || (Attributes.Flags & (WindowManagerFlags.LayoutNoLimits | WindowManagerFlags.TranslucentStatus)) != 0
            || ((SystemUiFlags)DecorView.SystemUiVisibility & SystemUiFlags.LayoutFullscreen) != 0;

        public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Attributes.Flags &= ~flags;

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Attributes.Flags = (Attributes.Flags & ~mask) | (flags & mask);

        public void SetStatusBarColor(Color color) => StatusBarColor = color;

        public void SetNavigationBarColor(Color color) => NavigationBarColor = color;

        public void SetSoftInputMode(SoftInput mode) => Attributes.SoftInputMode = mode;

        public void SetLayout(int width, int height)
        {
            Attributes.Width = width;
            Attributes.Height = height;
        }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent)
        {
        }

        public WindowManagerFlags Flags { get; set; }
        public SoftInput SoftInputMode { get; set; }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string TitleFormatted { get; }
        bool IsChecked { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        IMenuItem SetChecked(bool @checked);
    }

    public interface IMenu
    {
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem FindItem(int id);
    }

    internal sealed class MenuImpl : IMenu
    {
        internal readonly List<MenuItemImpl> Items = new List<MenuItemImpl>();

        public int Size() => Items.Count;
        public IMenuItem GetItem(int index) => Items[index];
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
    }

    internal sealed class MenuItemImpl : IMenuItem
    {
        public int ItemId { get; set; }
        public string TitleFormatted { get; set; }
        public bool IsChecked { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsEnabled { get; set; } = true;

        public IMenuItem SetChecked(bool @checked)
        {
            IsChecked = @checked;
            return this;
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private LayoutInflater(Context context) => Context = context;

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot) => LayoutRegistry.Inflate(Context, resource, root, attachToRoot);
    }
}

namespace Android.Widget
{
    using Android.Views;

    [Register("android/widget/TextView")]
    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; } = "";
        public string Hint { get; set; }
        public Typeface Typeface { get; set; }

        /// <summary>Stand-in: the colour last given to SetTextColor.</summary>
        public Color? TextColor { get; private set; }

        public void SetTextColor(Color color) => TextColor = color;
    }

    [Register("android/widget/Button")]
    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    [Register("android/widget/ImageView")]
    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }
    }

    [Register("android/widget/ProgressBar")]
    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }
    }

    [Register("android/widget/FrameLayout")]
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    [Register("android/widget/RelativeLayout")]
    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }
    }

    [Register("android/widget/LinearLayout")]
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, float weight) : base(width, height) => Weight = weight;

            public float Weight { get; set; }
        }
    }
}
