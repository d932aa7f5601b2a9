/*
 * Carries one settable Handled flag, which stays false until some code sets it.
 */
namespace RenraZo.Mobile.TalveTro.Services.Caches
{
    public class MeterRegistersDataError
    {
        public bool Handled { get; set; }
    }
}
