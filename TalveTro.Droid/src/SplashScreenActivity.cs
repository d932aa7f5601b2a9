using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using CommonServiceLocator;
using Plugin.CurrentActivity;
using RenraZo.Mobile.TalveTro.Framework;
using TalveTro.Droid.Bootstrap;
using TalveTro.Droid.Services.Forms;

namespace TalveTro.Droid
{
    /// <summary>
    /// The launcher: builds the container once per process, initialises Forms before any page is
    /// made, then lets BootLoader choose the first screen, which replaces this one.
    /// </summary>
    [Activity(
        Label = "TalveTro",
        Theme = "@style/AppTheme.Splash",
        MainLauncher = true,
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class SplashScreenActivity : AppCompatActivity
    {
        // The process the container was built in; a later launch in the same process reuses it.
        private static Application _bootstrappedApplication;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (_bootstrappedApplication != Application)
            {
                CrossCurrentActivity.Current.Init(Application);
                AndroidBootstrapper.Bootstrap();
                _bootstrappedApplication = Application;
            }

            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            var formsInitializer = (FormsInitializer)ServiceLocator.Current.GetInstance<IFormsInitializer>();
            formsInitializer.Activity = this;
            formsInitializer.Bundle = savedInstanceState;
            formsInitializer.InitialiseForms();

            BootLoader.StartApp(this);
        }
    }
}
