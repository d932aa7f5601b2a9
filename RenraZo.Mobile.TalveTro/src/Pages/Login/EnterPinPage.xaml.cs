using System.ComponentModel;
using RenraZo.Mobile.TalveTro.Framework;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnterPinPage : BaseView
    {
        public EnterPinPage()
        {
            InitializeComponent();
            PinBoxes.PropertyChanged += OnPinBoxesChanged;
        }

        /// <summary>
        /// The fourth digit hands the PIN to the page model; the boxes empty for another try.
        /// </summary>
        private void OnPinBoxesChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(PinView.PinEntered) || !PinBoxes.PinEntered)
                return;

            var pin = PinBoxes.Pin;
            PinBoxes.Clear();
            (BindingContext as EnterPinPageModel)?.OnPinEntered(pin);
        }
    }
}
