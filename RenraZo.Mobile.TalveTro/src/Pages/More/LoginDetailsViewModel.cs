/*
 * Holds the email and the real password, and derives a masked DisplayPassword from the password.
 * Setting the password recomputes the mask, with one dot per character; on Android each dot is
 * followed by a space.
 */
using ReactiveUI.Fody.Helpers;
using System.Linq;
using Device = Xamarin.Forms.Device;

namespace RenraZo.Mobile.TalveTro.Pages.More
{
    public class LoginDetailsViewModel : ReactiveUI.ReactiveObject
    {
        private string _password;

        [Reactive]
        public string EmailAddress { get; set; }

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                // Password itself is not reactive, so the view sees a new value only through
                // DisplayPassword's notification.
                DisplayPassword = SetPassword();
            }
        }

        [Reactive]
        public string DisplayPassword { get; set; }

        private string SetPassword()
        {
            string newString = "";
            // A null password counts as empty and gives an empty mask. For example, "abc" becomes
            // "● ● ● " on Android and "●●●" elsewhere.
            for (var i = 0; i < (Password ?? "").Count(); i++)
            {
                newString += Device.RuntimePlatform == "Android" ? "● " : "●";
            }

            return newString;
        }
    }
}
