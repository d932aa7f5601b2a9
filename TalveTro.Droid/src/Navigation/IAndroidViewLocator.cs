using System;
using ReactiveUI;

namespace TalveTro.Droid.Navigation
{
    /// <summary>
    /// Finds the Android screen for a page model: an Activity type for a page, a dialog fragment
    /// instance for a modal; null when there is none.
    /// </summary>
    public interface IAndroidViewLocator
    {
        Type ResolveViewType<T>(T viewModel, string contract = null)
            where T : class;

        IViewFor ResolveModal<T>(T viewModel, string contract = null)
            where T : class;
    }
}
