/*
 * Builds this page's visual tree at runtime from its XAML markup.
 */
using System.Reactive.Disposables;

using ReactiveUI;

using Syncfusion.XForms.Buttons;

using Xamarin.Forms;

using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.More
{
   public partial class MorePage: IViewFor<MorePageModel>
   {
      private void __InitComponentRuntime()
      {
         // Parses the XAML tied to the MorePage type and applies it to this instance.
         Xamarin.Forms.Xaml.Extensions.LoadFromXaml( this, typeof( MorePage ) );
      }
   }
}
