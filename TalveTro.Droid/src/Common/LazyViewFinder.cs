using System.Collections.Generic;
using Android.App;
using Android.Views;

namespace TalveTro.Droid.Common
{
    /// <summary>
    /// Finds an activity's views by id on first use and keeps them.
    /// </summary>
    public class LazyViewFinder
    {
        private readonly Activity _activity;
        private readonly Dictionary<int, View> _views = new Dictionary<int, View>();

        public LazyViewFinder(Activity activity)
        {
            _activity = activity;
        }

        public T GetView<T>(int id) where T : View
        {
            if (!_views.TryGetValue(id, out var view))
            {
                view = _activity.FindViewById(id);
                // A view not found yet is looked for again next time.
                if (view != null)
                {
                    _views[id] = view;
                }
            }

            return (T)view;
        }
    }
}
