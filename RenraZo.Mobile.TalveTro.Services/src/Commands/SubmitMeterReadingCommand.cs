/*
 * Sends one meter reading submission to the customer info service and returns its response. Each
 * call builds a CustomerInfoClient on a fresh HttpClient from the factory and logs the request and
 * the response under a new request id. IsBusy is a reactive property that is raised for the
 * duration of each call. If calls overlap, the first one to finish clears it.
 */
namespace RenraZo.Mobile.TalveTro.Services.Commands
{
    using Customer.Info.Nswag.Client.V4;
    using Http;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;
    using Serilog;
    using System.Threading.Tasks;

    public class SubmitMeterReadingCommand : ReactiveObject, ISubmitMeterReadingCommand
    {
        private readonly IGarrilixHttpClientFactory _httpClientFactory;
        [Reactive]
        public bool IsBusy { get; set; }

        public SubmitMeterReadingCommand(IGarrilixHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        public async Task<MeterReadingResponse> SubmitMeterReadingsAsync(MeterReadingSubmission meterReadingSubmission)
        {
            IsBusy = true;
            MeterReadingResponse meterReadingSuccess = null;
            try
            {
                // The same GUID string tags the log context and is passed with the request, so log
                // lines can be matched to that request.
                var requestId = System.Guid.NewGuid().ToString();
                var httpClient = _httpClientFactory.CreateClient();

                var requestLog = Log.ForContext<SubmitMeterReadingCommand>()
                    .ForContext("Request-Id", requestId);
                // The @ makes Serilog destructure the submission, so its fields appear in the
                // debug log.
                requestLog.Debug("SubmitMeterReadingsAsync request {@MeterReadingSubmission} {Url}", meterReadingSubmission, httpClient.BaseAddress);
                var client = new CustomerInfoClient(httpClient);

                meterReadingSuccess = await client.PostMeterReadingsAsync(meterReadingSubmission, requestId).ConfigureAwait(false);

                requestLog.Debug("SubmitMeterReadingsAsync response {@MeterReadingSuccess}",
                    meterReadingSuccess);
            }
            finally
            {
                // Runs on both success and failure, so an exception from the post still clears
                // IsBusy before it propagates to the caller.
                IsBusy = false;
            }

            return meterReadingSuccess;
        }
    }
}
