// Stands in for Google Material: the bottom navigation bar (NavigationBarView) and Snackbar.
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.Navigation
{
    /// <summary>One AppCompatTextView per menu item (id = the item's id) stands for the item's view; clicking it selects the item.</summary>
    public abstract class NavigationBarView : FrameLayout
    {
        private readonly MenuImpl _menu = new MenuImpl();
        private IOnItemSelectedListener _listener;
        private int _selected;

        protected NavigationBarView(Context context) : base(context)
        {
        }

        public IMenu Menu => _menu;
        /// <summary>
        /// Here the value is only stored and no item view changes with it, unlike Material, where
        /// it decides which item labels are shown.
        /// </summary>
        public int LabelVisibilityMode { get; set; } = -1;

        /// <summary>Setting it selects the item as a tap does: the listener runs (also for the selected item) and decides.</summary>
        public int SelectedItemId
        {
            get => _selected;
            set => Select(value);
        }

        public void InflateMenu(int resId)
        {
            LayoutRegistry.InflateMenu(resId, _menu);
            foreach (var item in _menu.Items)
            {
                var view = new global::AndroidX.AppCompat.Widget.AppCompatTextView(Context) { Id = item.ItemId, Text = item.TitleFormatted };
                var id = item.ItemId;
                view.Click += (s, e) => Select(id);
                AddView(view);
            }

            if (_selected == 0 && _menu.Items.Count > 0)
            {
                _selected = _menu.Items[0].ItemId;
                _menu.Items[0].IsChecked = true;
            }
        }

        public void SetOnItemSelectedListener(IOnItemSelectedListener listener) => _listener = listener;

        private void Select(int id)
        {
            if (!(_menu.FindItem(id) is MenuItemImpl item))
                return;
            if (_listener != null && !_listener.OnNavigationItemSelected(item))
                return;
            _menu.Items.ForEach(i => i.IsChecked = i == item);
            _selected = id;
        }

        public interface IOnItemSelectedListener
        {
            bool OnNavigationItemSelected(IMenuItem item);
        }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    [Register("com/google/android/material/bottomnavigation/BottomNavigationView")]
    public class BottomNavigationView : Navigation.NavigationBarView
    {
        public BottomNavigationView(Context context) : base(context)
        {
        }
    }

    public sealed class LabelVisibilityMode
    {
        public const int LabelVisibilityAuto = -1;
        public const int LabelVisibilitySelected = 0;
        public const int LabelVisibilityLabeled = 1;
        public const int LabelVisibilityUnlabeled = 2;
    }
}

namespace Google.Android.Material.Snackbar
{
    /// <summary>The one snackbar on screen is DeviceOs.Snackbar; its View holds the message (TextView) and the action (Button).</summary>
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthShort = -1;
        public const int LengthLong = 0;

        private readonly TextView _text;
        private Button _action;
        private Action<View> _clickHandler;
        private int _shows;

        private Snackbar(View parent, string text, int duration)
        {
            // The view only lends its Context here, unlike Material, which attaches to a
            // CoordinatorLayout or the content frame found above the view and throws if there is
            // neither.
            View = new FrameLayout(parent.Context);
            _text = new TextView(parent.Context) { Text = text };
            ((ViewGroup)View).AddView(_text);
            Duration = duration;
        }

        public View View { get; }
        public int Duration { get; set; }
        public bool IsShown => DeviceOs.Snackbar == this;

        public static Snackbar Make(View view, string text, int duration) => new Snackbar(view, text, duration);

        public Snackbar SetText(string message)
        {
            _text.Text = message;
            return this;
        }

        public Snackbar SetDuration(int duration)
        {
            Duration = duration;
            return this;
        }

        public Snackbar SetTextColor(Color color)
        {
            _text.SetTextColor(color);
            return this;
        }

        public Snackbar SetActionTextColor(Color color)
        {
            // A colour set before SetAction has no button to go to and is lost here, while
            // Material's action view always exists and keeps it.
            _action?.SetTextColor(color);
            return this;
        }

        public Snackbar SetAction(string text, Action<View> clickHandler)
        {
            if (_action == null)
            {
                _action = new Button(View.Context);
                _action.Click += (s, e) =>
                {
                    _clickHandler?.Invoke(_action);
                    Dismiss();
                };
                ((ViewGroup)View).AddView(_action);
            }

            // An empty text or a null handler still leaves the button shown here, unlike Material,
            // which then hides the action view.
            _action.Text = text;
            _clickHandler = clickHandler;
            return this;
        }

        public void Show() => DeviceOs.Post(() =>
        {
            DeviceOs.Snackbar = this;
            var show = ++_shows;
            var millis = Duration == LengthShort ? 1500 : Duration == LengthLong ? 2750 : Duration;
            if (Duration != LengthIndefinite)
                DeviceOs.PostDelayed(() =>
                {
                    if (show == _shows)
                        Dismiss();
                }, TimeSpan.FromMilliseconds(millis));
        });

        public void Dismiss()
        {
            if (DeviceOs.Snackbar == this)
                DeviceOs.Snackbar = null;
        }
    }
}
