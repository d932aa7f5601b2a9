/*
 * Xamarin.Forms resource dictionary whose entries come from its paired XAML markup.
 */
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Pages.Dashboard
{
    public partial class ActivityTemplates : ResourceDictionary
    {
        /// <summary>
        /// Without InitializeComponent the XAML-declared resources are never added, leaving the
        /// dictionary empty.
        /// </summary>
        public ActivityTemplates() => this.InitializeComponent();
    }
}
