// Stands in for Rg.Plugins.Popup's popup stack: kept in memory, its changes raised as events for the device host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page, bool isAnimated)
        {
            Page = page;
            IsAnimated = isAnimated;
        }

        public PopupPage Page { get; }
        public bool IsAnimated { get; }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        event EventHandler<PopupNavigationEventArgs> Pushed;
        event EventHandler<PopupNavigationEventArgs> Popped;

        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; private set; } = new PopupNavigationImpl();

        public static void SetInstance(IPopupNavigation instance) => Instance = instance;

        /// <summary>
        /// A back press goes to the top popup first: true when a popup took it (the popup is closed
        /// unless its OnBackButtonPressed keeps it open); false when no popup is open.
        /// </summary>
        public static bool HandleBackPressed()
        {
            var top = Instance.PopupStack.LastOrDefault();
            if (top == null)
                return false;
            if (!top.SendBackButtonPressed())
                Instance.RemovePageAsync(top);
            return true;
        }
    }

    public class PopupNavigationImpl : IPopupNavigation
    {
        private readonly List<PopupPage> _stack = new List<PopupPage>();

        public event EventHandler<PopupNavigationEventArgs> Pushed;
        public event EventHandler<PopupNavigationEventArgs> Popped;

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (_stack) return _stack.ToList(); }
        }

        /// <summary>
        /// Completes at once and raises Pushed with the requested animate flag, without adding a
        /// platform view or running an animation. In Rg.Plugins.Popup the returned task, and the
        /// Pushed event, come only after the platform has shown the page.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (_stack)
            {
                if (_stack.Contains(page))
                    throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                _stack.Add(page);
            }
            if (page.Parent == null)
                page.Parent = Application.Current;
            page.SendAppearing();
            Pushed?.Invoke(this, new PopupNavigationEventArgs(page, animate));
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            var top = PopupStack.LastOrDefault();
            if (top == null)
                throw new IndexOutOfRangeException("No Page in PopupStack");
            return RemovePageAsync(top, animate);
        }

        /// <summary>
        /// Likewise completes at once, with no disappearing animation and no platform view removed,
        /// unlike the library.
        /// </summary>
        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            lock (_stack)
            {
                if (!_stack.Remove(page))
                    throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            }
            page.SendDisappearing();
            if (page.Parent == Application.Current)
                page.Parent = null;
            Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    // The app's files import this namespace and call none of its extensions.
    public static class NavigationExtensions
    {
    }
}
