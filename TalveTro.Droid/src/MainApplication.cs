using System;
using Android.App;
using Android.OS;
using Android.Runtime;

namespace TalveTro.Droid
{
    /// <summary>
    /// The activities host single Forms pages and never load the Forms application, so its start,
    /// sleep and resume follow the app's activities here: the first one started after none were is
    /// a start (then a resume), the last one stopped is a sleep.
    /// </summary>
    [Application]
    public class MainApplication : Application, Application.IActivityLifecycleCallbacks
    {
        private int _startedActivities;
        private bool _hasStarted;

        public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            RegisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityStarted(Activity activity)
        {
            if (_startedActivities++ > 0 || Xamarin.Forms.Application.Current == null)
            {
                return;
            }

            if (_hasStarted)
            {
                Xamarin.Forms.Application.Current.SendResume();
            }
            else
            {
                Xamarin.Forms.Application.Current.SendStart();
            }

            _hasStarted = true;
        }

        public void OnActivityStopped(Activity activity)
        {
            if (--_startedActivities == 0)
            {
                Xamarin.Forms.Application.Current?.SendSleep();
            }
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
        }

        public void OnActivityResumed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }
    }
}
