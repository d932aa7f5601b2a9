using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Autofac;
using RenraZo.Mobile.TalveTro.Framework;
using Xunit;

namespace TalveTro.Tests.App
{
    public class StateAwareDialogsTests
    {
        [Fact]
        public async Task AConfirmClosesWhenTheAppResumesButABaseConfirmStays()
        {
            var container = AppContainer.Build();
            var dialogs = container.Resolve<IStateAwareDialogs>();
            var confirm = dialogs.ConfirmAsync("Log out?", "Logging out");
            var baseConfirm = dialogs.BaseConfirmAsync("Turn the torch on?");

            container.Resolve<IApplicationLifecycleObserver>().SendLifecycleEvent(LifecycleEvent.Resumed);

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => confirm.WaitAsync(TimeSpan.FromSeconds(10)));
            var open = UserDialogs.Open.Single();
            Assert.Equal("Turn the torch on?", open.Message);
            open.Answer("Ok");
            Assert.True(await baseConfirm);
        }
    }
}
