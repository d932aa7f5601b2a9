/*
 * Asks the customer info service to validate a password and returns its reply string. The call
 * goes through a CustomerInfoClient over a freshly created HttpClient. Each call gets its own GUID
 * request id, which is attached to the Serilog context and sent with the request. IsBusy brackets
 * the call through try/finally.
 */
namespace RenraZo.Mobile.TalveTro.Services.Commands
{
    using System.Threading.Tasks;
    using Customer.Info.Nswag.Client.V4;
    using Http;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;
    using Serilog;

    public class ValidatePasswordCommand : ReactiveObject, IValidatePasswordCommand
    {
        private readonly IGarrilixHttpClientFactory _httpClientFactory;
        [Reactive]
        public bool IsBusy { get; private set; }

        public ValidatePasswordCommand(IGarrilixHttpClientFactory httpClientFactory) => _httpClientFactory = httpClientFactory;

        public async Task<string> ValidatePasswordAsync(string password)
        {
            IsBusy = true;
            string validatePasswordResponse = null;
            try
            {
                // Fresh for each call, so concurrent validations log under different ids.
                var requestId = System.Guid.NewGuid().ToString();
                var httpClient = _httpClientFactory.CreateClient();

                var requestLog = Log.ForContext<ValidatePasswordCommand>()
                    .ForContext("Request-Id", requestId);
                // Logs the target base address and leaves the password out of the log.
                requestLog.Debug("ValidatePasswordAsync {Url}", httpClient.BaseAddress);
                var client = new CustomerInfoClient(httpClient);

                validatePasswordResponse = await client.ValidatePasswordAsync(password, requestId)
                    .ConfigureAwait(false);

                requestLog.Debug("ValidatePasswordAsync response {@validatePasswordResponse}",
                    validatePasswordResponse);
            }
            finally
            {
                // Runs on success or failure, so a throwing validation never leaves IsBusy stuck
                // at true.
                IsBusy = false;
            }

            return validatePasswordResponse;
        }
    }
}
