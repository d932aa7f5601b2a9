using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Controls
{
    /// <summary>
    /// The app's card: a white frame with rounded corners and a shadow; XAML sets its own corner,
    /// shadow and padding where a card differs.
    /// </summary>
    public class CardView : Frame
    {
        public CardView()
        {
            CornerRadius = 4;
            HasShadow = true;
            Padding = 0;
            BackgroundColor = Color.White;
        }
    }
}
