/*
 * Code-behind for a BaseView page whose only logic is building its compiled XAML layout when
 * constructed.
 */
using CommonServiceLocator;
using ReactiveUI;
using XamEffects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

using RenraZo.Mobile.TalveTro.Converters;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Pages.Shared;
using RenraZo.Mobile.TalveTro.Styles;

namespace RenraZo.Mobile.TalveTro.Pages.FullscreenError
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FullscreenErrorPage : BaseView
    {
        public FullscreenErrorPage()
        {
            // Named XAML elements stay null until this call creates them, so any later constructor
            // code must follow it.
            InitializeComponent();
        }
    }
}
