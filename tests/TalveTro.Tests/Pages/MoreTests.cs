using System.Reactive.Linq;
using System.Threading.Tasks;
using Autofac;
using RenraZo.Mobile.TalveTro.Pages.More;
using RenraZo.Mobile.TalveTro.Services.Queries;
using TalveTro.Tests.App;
using TalveTro.Tests.Server;
using Xunit;

namespace TalveTro.Tests.Pages
{
    public class MoreTests
    {
        private static (ChangeEmailPageModel Page, TabsPlatform Platform, IContainer Container) ChangeEmail()
        {
            var container = AppContainer.Build(TabsPlatform.Register);
            var platform = container.Resolve<TabsPlatform>();
            var page = container.Resolve<ChangeEmailPageModel>();
            page.DialogPresenter = platform;
            // As the login details page opens it.
            page.CurrentEmail = SignedInServices.Email;
            page.SetState();
            return (page, platform, container);
        }

        private static async Task Submit(ChangeEmailPageModel page, string newEmail, string password)
        {
            page.NewEmail = newEmail;
            page.ConfirmEmail = newEmail;
            Assert.True(await page.OkNext.CanExecute.FirstAsync());
            await page.OkNext.Execute();
            page.Password = password;
            await page.Submit.Execute();
        }

        [Fact]
        public async Task ABadlyFormedEmailIsRefusedWithItsMessage()
        {
            var (page, _, _) = ChangeEmail();

            page.NewEmail = "alex.morgan.example.com";
            page.ConfirmEmail = "alex.morgan.example.com";

            Assert.Equal(ChangeEmailPageModel.EmailValidationError, page.NewEmailErrorText);
            Assert.True(page.NewEmailHasError);
            Assert.False(await page.OkNext.CanExecute.FirstAsync());
        }

        [Fact]
        public async Task AnUnmatchedConfirmationIsRefusedUntilItMatches()
        {
            var (page, _, _) = ChangeEmail();

            page.NewEmail = "alex.new@example.com";
            page.ConfirmEmail = "alex.old@example.com";

            Assert.Equal(ChangeEmailPageModel.ConfirmEmailValidationError, page.ConfirmEmailErrorText);
            Assert.False(await page.OkNext.CanExecute.FirstAsync());

            page.ConfirmEmail = "alex.new@example.com";

            Assert.False(page.ConfirmEmailHasError);
            Assert.True(await page.OkNext.CanExecute.FirstAsync());
        }

        [Fact]
        public async Task AnUpdatedEmailIsKeptAndAnnouncedOnTheLoginDetails()
        {
            await using var services = await SignedInServices.StartAsync();
            var (page, platform, container) = ChangeEmail();

            await Submit(page, "alex.new@example.com", SignedInServices.Password);

            Assert.Empty(platform.Alerts);
            Assert.Equal("Successfully updated email address", container.Resolve<LoginDetailsPageModel>().SuccessMessage);
            Assert.Equal("alex.new@example.com", (await container.Resolve<ILoginDetailsQuery>().GetLoginDetails("login")).EmailAddress);
        }

        [Fact]
        public async Task AWrongPasswordIsRefusedAndCleared()
        {
            await using var services = await SignedInServices.StartAsync();
            var (page, platform, _) = ChangeEmail();

            await Submit(page, "alex.new@example.com", "Meter-2023");

            Assert.Equal((ChangeEmailPageModel.InvalidLoginPasswordError, ChangeEmailPageModel.InvalidLoginPasswordErrorTitle), Assert.Single(platform.Alerts));
            Assert.Equal(string.Empty, page.Password);
        }

        [Fact]
        public async Task TheThirdWrongPasswordLocksTheAccount()
        {
            await using var services = await SignedInServices.StartAsync();
            var (page, platform, _) = ChangeEmail();

            for (var i = 0; i < 3; i++)
                await Submit(page, "alex.new@example.com", "Meter-2023");

            Assert.Equal((ChangeEmailPageModel.AccountLockedError, ChangeEmailPageModel.AccountLockedErrorTitle), platform.Alerts[2]);
        }

        [Fact]
        public async Task AnEmailInUseIsRefused()
        {
            await using var services = await SignedInServices.StartAsync();
            var (page, platform, _) = ChangeEmail();

            await Submit(page, "sam.taylor@example.com", SignedInServices.Password);

            Assert.Equal((ChangeEmailPageModel.ProfileExistsError, ChangeEmailPageModel.ProfileExistsErrorTitle), Assert.Single(platform.Alerts));
        }
    }
}
