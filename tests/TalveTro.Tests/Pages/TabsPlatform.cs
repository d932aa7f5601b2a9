using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using RenraZo.Mobile.TalveTro.Framework;
using RenraZo.Mobile.TalveTro.Services.Documents;
using RenraZo.Xamarin.Infrastructure.Reactive;

namespace TalveTro.Tests.Pages
{
    /// <summary>
    /// The platform's services that the Payments, Bills and More page models take, and the
    /// screen's dialog presenter, recording the alerts shown.
    /// </summary>
    public class TabsPlatform : ISnackbar, IPdfLauncher, IDialogPresenter
    {
        public List<(string Message, string Title)> Alerts { get; } = new List<(string, string)>();

        public static void Register(ContainerBuilder builder) =>
            builder.RegisterType<TabsPlatform>().AsSelf().As<ISnackbar>().As<IPdfLauncher>().SingleInstance();

        public void ShowAlert(string message, string title) => Alerts.Add((message, title));

        public void ShowLoadingDialog(string message) { }

        public void HideLoading() { }

        public void ShowMessage(string message, int seconds) { }

        public Task ShowMessageAsync(string message, int seconds) => Task.CompletedTask;

        public void ShowMessageSuccess(string message) { }

        public Task DownloadAndLaunch(string filePath, string title, Func<Task<bool>> download) => download();
    }
}
