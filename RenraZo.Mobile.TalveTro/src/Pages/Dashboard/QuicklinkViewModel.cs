/*
 * Holds one dashboard quick link's title, URL and icon source, and raises change notifications
 * whenever one is set.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    public class QuicklinkViewModel : ReactiveObject
    {
        [Reactive] public string Title { get; set; }
        [Reactive] public string Url { get; set; }
        [Reactive] public string IconSource { get; set; }
    }
}
