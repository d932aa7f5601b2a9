using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace RenraZo.Mobile.TalveTro
{
    /// <summary>
    /// The page model a tabbed page shows; TabBarPage takes the current tab's model as its binding
    /// context.
    /// </summary>
    public class TalveTroViewModels : ReactiveObject
    {
        [Reactive]
        public object CurrentPageViewModel { get; set; }
    }
}
