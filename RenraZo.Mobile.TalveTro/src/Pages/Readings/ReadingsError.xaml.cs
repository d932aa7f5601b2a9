/*
 * A StackLayout whose content is defined entirely in its compiled XAML markup.
 */
using System.Runtime.CompilerServices;
using RenraZo.Mobile.TalveTro.Styles;

using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Pages.Readings
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ReadingsError : global::Xamarin.Forms.StackLayout
  {
    /// <summary>
    /// Loads the children defined in the XAML; without this call the layout stays empty.
    /// </summary>
    public ReadingsError() => this.InitializeComponent();
  }
}
