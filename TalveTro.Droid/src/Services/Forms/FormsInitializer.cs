using System.Threading.Tasks;
using Android.App;
using Android.OS;
using ReactiveUI;
using RenraZo.Mobile.TalveTro;
using RenraZo.Mobile.TalveTro.Framework;
using XamarinForms = Xamarin.Forms.Platform.Android.Forms;

namespace TalveTro.Droid.Services.Forms
{
    /// <summary>
    /// Starts Xamarin.Forms on the activity set before InitialiseForms, with the app's Forms
    /// application (its styles are the pages' resources). Forms must be started before any page is
    /// made.
    /// </summary>
    public class FormsInitializer : ReactiveObject, IFormsInitializer
    {
        private bool _isInitialized;

        public Activity Activity { get; set; }

        public Bundle Bundle { get; set; }

        public bool IsInitialized
        {
            get => _isInitialized;
            private set => this.RaiseAndSetIfChanged(ref _isInitialized, value);
        }

        public void InitialiseForms()
        {
            XamarinForms.Init(Activity ?? Application.Context, Bundle);
            if (Xamarin.Forms.Application.Current == null)
            {
                Xamarin.Forms.Application.Current = new App();
            }

            IsInitialized = true;
        }

        public Task PostInitialiseSetUp()
        {
            if (!IsInitialized)
            {
                InitialiseForms();
            }

            return Task.CompletedTask;
        }
    }
}
