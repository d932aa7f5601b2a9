/*
 * Posts a meter reading submission and returns the service's response. SubmitMeterReadingCommand
 * implements it.
 */
namespace RenraZo.Mobile.TalveTro.Services.Commands
{
    using System.Threading.Tasks;
    using Customer.Info.Nswag.Client.V4;

    public interface ISubmitMeterReadingCommand
    {
        Task<MeterReadingResponse> SubmitMeterReadingsAsync(MeterReadingSubmission body);
    }
}
