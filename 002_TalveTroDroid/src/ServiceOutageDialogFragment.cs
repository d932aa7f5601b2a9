using RenraZo.Mobile.TalveTro.Pages.ServiceStatus;
using TalveTro.Droid.NativeForms;

namespace TalveTro.Droid
{
    public class ServiceOutageDialogFragment : XamarinFormsDialogFragment<ServiceOutagePage, ServiceOutagePageModel>
    {
    }
}
