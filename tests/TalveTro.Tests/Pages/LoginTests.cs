/*
 * Drives the first-run flow through the app container. It handles a sign-in redirect, enters and
 * confirms a PIN, and runs the completion page's LetsGo command. It then checks that the secure
 * store holds that PIN under "Pin". Until polls for the completion page because it is pushed some
 * time after the confirmation.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Autofac;
using RenraZo.Mobile.TalveTro.Pages.Login;
using RenraZo.Mobile.TalveTro.Services.FirstRun;
using RenraZo.Mobile.TalveTro.Services.Identity;
using RenraZo.Xamarin.Infrastructure.SecureStore;
using TalveTro.Tests.App;
using TalveTro.Tests.Server;
using Xunit;

namespace TalveTro.Tests.Pages
{
    public class LoginTests
    {
        [Fact]
        public async Task AConfirmedPinIsStoredThroughTheFirstRunServiceWhenTheFirstRunCompletes()
        {
            await using var services = await SignedInServices.StartAsync();
            var container = AppContainer.Build();
            var view = container.Resolve<RecordingView>();
            // The redirect URL comes from a new web sign-in against the server started above,
            // separate from the one StartAsync made.
            await container.Resolve<IFirstRunService>().HandleRedirectUrl(await SignedInServices.SignIn(new IdentityConfiguration()));

            container.Resolve<EnterPinPageModel>().OnPinEntered("2468");
            // The confirm page must be the only page pushed so far, and confirming with the same
            // PIN must return true.
            Assert.True(((ConfirmPinPageModel)view.Pushed.Single()).OnComplete("2468"));
            var firstRunComplete = await Until(() => view.Pushed.OfType<FirstRunCompletePageModel>().SingleOrDefault());
            await firstRunComplete.LetsGo.Execute();

            Assert.Equal("2468", await container.Resolve<ISecureStore>().Get("Pin"));
        }

        /// <summary>The condition's value once it holds, or a failure after ten seconds.</summary>
        private static async Task<T> Until<T>(Func<T> condition)
        {
            // The condition is checked every 20 ms, up to 500 times (10000 / 20). A default value
            // counts as not yet holding, so a condition that yields null, 0 or false keeps
            // waiting.
            for (var waited = 0; waited < 10000; waited += 20)
            {
                var value = condition();
                if (!Equals(value, default(T)))
                    return value;
                await Task.Delay(20);
            }

            throw new TimeoutException();
        }
    }
}
