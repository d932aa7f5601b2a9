using System.Threading.Tasks;
using RenraZo.Mobile.TalveTro.Services.SecureStore;
using RenraZo.Xamarin.Infrastructure;

namespace TalveTro.Droid.Services.Identity
{
    /// <summary>
    /// The phone's secure storage, as the shared store keeps it; Android's refuses a null value,
    /// so setting null removes the key instead.
    /// </summary>
    public class AndroidSecureStore : SecureStore
    {
        public AndroidSecureStore(IErrorReporter errorReporter)
            : base(errorReporter)
        {
        }

        public override Task Set(string key, string value)
        {
            if (value == null)
            {
                Remove(key);
                return Task.CompletedTask;
            }

            return base.Set(key, value);
        }
    }
}
