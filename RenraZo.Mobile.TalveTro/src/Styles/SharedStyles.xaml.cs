/*
 * Code-behind that builds a resource dictionary from its paired XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenraZo.Mobile.TalveTro.Styles
{
    public partial class SharedStyles: ResourceDictionary
    {
        public SharedStyles()
        {
            // Without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
