/*
 * Posts a new password to the customer info service and returns the service's reply string. The
 * call goes through a CustomerInfoClient built on a fresh HttpClient for each call. A new GUID
 * tags both the debug log context and the request, and IsBusy is raised while the call runs and
 * dropped in a finally block.
 */
namespace RenraZo.Mobile.TalveTro.Services.Commands
{
    using System.Threading.Tasks;
    using Customer.Info.Nswag.Client.V4;
    using Http;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;
    using Serilog;

    public class UpdatePasswordCommand : ReactiveObject, IUpdatePasswordCommand
    {
        private readonly IGarrilixHttpClientFactory _httpClientFactory;
        [Reactive]
        public bool IsBusy { get; private set; }

        public UpdatePasswordCommand(IGarrilixHttpClientFactory httpClientFactory) => _httpClientFactory = httpClientFactory;

        public async Task<string> SubmitUpdatePasswordAsync(string password)
        {
            IsBusy = true;
            string updatePasswordResponse = null;
            try
            {
                // One id per call lets the log entries and the request be correlated.
                var requestId = System.Guid.NewGuid().ToString();
                var httpClient = _httpClientFactory.CreateClient();

                var requestLog = Log.ForContext<UpdatePasswordCommand>()
                    .ForContext("Request-Id", requestId);
                // Only the base address is logged here, not the password.
                requestLog.Debug("SubmitUpdatePasswordAsync {Url}", httpClient.BaseAddress);
                var client = new CustomerInfoClient(httpClient);

                updatePasswordResponse = await client.PostUpdatePasswordAsync(password, requestId)
                    .ConfigureAwait(false);

                requestLog.Debug("SubmitUpdatePasswordAsync response {@updatePasswordResponse}",
                    updatePasswordResponse);
            }
            finally
            {
                // Clears the flag even when the post throws. The exception then reaches the
                // caller, and a null result is not returned.
                IsBusy = false;
            }

            return updatePasswordResponse;
        }
    }
}
