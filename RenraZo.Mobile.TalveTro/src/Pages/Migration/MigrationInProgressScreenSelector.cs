/*
 * Chooses a carousel item's template by its screen id. Two, Three and Four get their own
 * templates. One, any other id, and any item that is not a MigrationInProgressViewModel fall back
 * to ScreenOne.
 */
using Xamarin.Forms;

namespace RenraZo.Mobile.TalveTro.Pages.Migration
{
    /// <summary>
    /// Each screen of the in-progress carousel gets the template made for it.
    /// </summary>
    public class MigrationInProgressScreenSelector : DataTemplateSelector
    {
        public DataTemplate ScreenOne { get; set; }
        public DataTemplate ScreenTwo { get; set; }
        public DataTemplate ScreenThree { get; set; }
        public DataTemplate ScreenFour { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A null item or one of another type gives a null id, which lands in the default case.
            switch ((item as MigrationInProgressViewModel)?.ScreenId)
            {
                case MigrationInProgressScreenId.Two:
                    return ScreenTwo;
                case MigrationInProgressScreenId.Three:
                    return ScreenThree;
                case MigrationInProgressScreenId.Four:
                    return ScreenFour;
                default:
                    return ScreenOne;
            }
        }
    }
}
