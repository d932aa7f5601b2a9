/*
 * Defines a page derived from BaseView whose constructor only loads its XAML-declared layout.
 */
namespace RenraZo.Mobile.TalveTro.Pages.Login {
    
    
    public partial class OptInPage : global::RenraZo.Mobile.TalveTro.Framework.BaseView {
        public OptInPage() {
            InitializeComponent();
        }
    }
}
