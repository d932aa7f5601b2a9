/*
 * Sends an email-address update to the customer-info service and returns the string response. A
 * new request id tags both the debug logs and the request itself, and IsBusy reflects whether a
 * submission is in progress.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using RenraZo.Customer.Info.Nswag.Client.V4;
using RenraZo.Mobile.TalveTro.Services.Http;

public class UpdateEmailCommand : ReactiveObject, IUpdateEmailCommand
{
    private readonly IGarrilixHttpClientFactory _httpClientFactory;
    
    [Reactive]
    public bool IsBusy { get; private set; }
    
    
    public UpdateEmailCommand(IGarrilixHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }
    
    public async Task<string> SubmitUpdateEmailAsync(UserRequest request)
    {
        IsBusy = true;
        // The return after the finally block is reached only when the post succeeds. On failure
        // the exception propagates, so callers never receive this initial null from a failed call.
        string response = null;
        try
        {
            var requestId = Guid.NewGuid().ToString();
            var client = _httpClientFactory.CreateClient();
            var requestLog = Log.ForContext<UpdateEmailCommand>().ForContext("Request-Id", requestId);
            requestLog.Debug("SubmitUpdateEmailAsync request {@request} {Url}", request, client.BaseAddress);
            response = await new CustomerInfoClient(client).PostUpdateEmailAddressAsync(request, requestId).ConfigureAwait(false);
            requestLog.Debug("SubmitUpdateEmailAsync response {@updateEmailResponse}", response);
        }
        finally
        {
            // Cleared in finally so that a thrown request still ends the busy state.
            IsBusy = false;
        }
        return response;
    }
}
