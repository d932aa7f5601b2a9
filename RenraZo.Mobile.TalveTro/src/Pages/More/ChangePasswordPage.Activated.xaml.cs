/*
 * Loads a compiled XAML view built on BaseView, and its constructor registers an empty ReactiveUI
 * activation callback.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenraZo.Mobile.TalveTro.Framework;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace RenraZo.Mobile.TalveTro.Pages.More
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPage : BaseView
    {
        public ChangePasswordPage()
        {
            InitializeComponent();

            // ReactiveUI runs this block on each activation and disposes whatever is added to the
            // disposable on deactivation.
            this.WhenActivated(disposable =>
            {
            });
        }
    }
}
