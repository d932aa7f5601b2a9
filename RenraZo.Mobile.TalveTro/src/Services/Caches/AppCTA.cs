/*
 * Holds two text-and-destination pairs as ReactiveUI properties, and the [Reactive] attribute
 * weaves each setter to raise change notifications for bound views.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace RenraZo.Mobile.TalveTro.Services.Caches
{
    public class AppCTA : ReactiveObject
    {
        [Reactive] public string PrimaryCtaText { get; set; }
        [Reactive] public string PrimaryCtaDestination { get; set; }
        [Reactive] public string LinkCtaText { get; set; }
        [Reactive] public string LinkCtaDestination { get; set; }
    }
}
