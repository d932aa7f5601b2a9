/*
 * Adds nothing to the Xamarin.Forms Switch; it is only a separate type derived from it.
 */
namespace RenraZo.Mobile.TalveTro.Controls
{
    using global::Xamarin.Forms;

    public class SwitchControl : Switch
    {
    }
}
