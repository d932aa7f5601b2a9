/*
 * Two outage kinds; Planned, listed first, is the enum's default value 0.
 */
namespace RenraZo.Mobile.TalveTro.Services.ServiceStatus
{
    public enum OutageType
    {
        Planned,
        Unplanned
    }
}
