// Stand-in for the generated customer-info REST client: real HTTP and JSON against HttpClient.BaseAddress.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace RenraZo.Customer.Info.Nswag.Client.V4
{
    public class CustomerInfoClient
    {
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            Converters = { new StringEnumConverter() },
            NullValueHandling = NullValueHandling.Ignore,
            DateParseHandling = DateParseHandling.DateTimeOffset
        };

        private readonly HttpClient _httpClient;

        public CustomerInfoClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public Task<ICollection<Site>> GetCustomerSitesAsync(string requestId) =>
            GetAsync<ICollection<Site>>("sites", requestId);

        public Task<ICollection<Alert>> AlertsAsync(IEnumerable<string> accountIds, string requestId) =>
            GetAsync<ICollection<Alert>>("alerts" + Query(accountIds), requestId);

        public Task<ICollection<PaymentMethodAccountSetup>> PaymentSetupAsync(IEnumerable<string> accountIds, string requestId) =>
            GetAsync<ICollection<PaymentMethodAccountSetup>>("payment-setup" + Query(accountIds), requestId);

        public Task<string> ReviewEligibiltyAsync(IEnumerable<string> accountIds, string requestId) =>
            GetAsync<string>("direct-debit-review/eligibility" + Query(accountIds), requestId);

        public Task<ReviewAmountView> DirectDebitReviewAsync(IEnumerable<string> accountIds, string requestId) =>
            GetAsync<ReviewAmountView>("direct-debit-review" + Query(accountIds), requestId);

        // Without a granularity the answer holds the meters' reading history; with one, the usage per period.
        public Task<ICollection<AccountMeters>> GetMeterDetailsAsync(IEnumerable<string> accountIds, string requestId,
            bool comparison, string dateFrom, string dateTo, string meterSerialNumber = null, Granularity? granularity = null)
        {
            var query = Query(accountIds, ("comparison", comparison ? "true" : "false"), ("dateFrom", dateFrom),
                ("dateTo", dateTo), ("meterSerialNumber", meterSerialNumber), ("granularity", granularity?.ToString()));
            return GetAsync<ICollection<AccountMeters>>("meter-details" + query, requestId);
        }

        public Task<ICollection<MeterMetaData>> GetMeterMetadataAsync(IEnumerable<string> accountIds, string requestId) =>
            GetAsync<ICollection<MeterMetaData>>("meter-metadata" + Query(accountIds), requestId);

        public Task<LoginDetails> LoginDetailsAsync(string requestId) =>
            GetAsync<LoginDetails>("login-details", requestId);

        public Task<ICollection<AccountMigrationStatus>> MigrationStatusAsync(string requestId) =>
            GetAsync<ICollection<AccountMigrationStatus>>("migration-status", requestId);

        public Task<ICollection<PaymentHistory>> PaymentHistoryAsync(IEnumerable<string> accountIds, string requestId,
            HistoryToShow2 historyToShow) =>
            GetAsync<ICollection<PaymentHistory>>(
                "payment-history" + Query(accountIds, ("historyToShow", historyToShow.ToString())), requestId);

        public Task<ICollection<Bill>> GetBillHistoryAsync(IEnumerable<string> accountIds, string requestId) =>
            GetAsync<ICollection<Bill>>("bills" + Query(accountIds), requestId);

        public async Task<FileResponse> GetBillDetailsAsync(string accountId, string billId, string requestId)
        {
            var request = NewRequest(HttpMethod.Get,
                $"bills/{Uri.EscapeDataString(accountId ?? "")}/{Uri.EscapeDataString(billId ?? "")}", requestId, null);
            var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                using (response)
                    throw await NewException(response).ConfigureAwait(false);
            }

            var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            return new FileResponse(stream, response);
        }

        public Task<ICollection<TaiffDetailSetup>> TaiffDetailsAsync(IEnumerable<string> accountIds, string requestId,
            CancellationToken cancellationToken) =>
            SendAsync<ICollection<TaiffDetailSetup>>(HttpMethod.Get, "tariff-details" + Query(accountIds), null, requestId,
                cancellationToken);

        // A rejected reading (422, or 400 with a reading response) throws CustomerInfoException<MeterReadingResponse>.
        public async Task<MeterReadingResponse> PostMeterReadingsAsync(MeterReadingSubmission body, string requestId)
        {
            try
            {
                return await SendAsync<MeterReadingResponse>(HttpMethod.Post, "meter-readings", body, requestId)
                    .ConfigureAwait(false);
            }
            catch (CustomerInfoException ex) when (ex.StatusCode == 422 || ex.StatusCode == 400)
            {
                var result = TryDeserialize<MeterReadingResponse>(ex.Response);
                if (result?.MeterReadingResult == null) throw;
                throw new CustomerInfoException<MeterReadingResponse>($"The meter reading was rejected ({ex.StatusCode}).",
                    ex.StatusCode, ex.Response, result);
            }
        }

        public Task<string> PostUpdatePasswordAsync(string password, string requestId) =>
            SendAsync<string>(HttpMethod.Post, "password", new { password }, requestId);

        public Task<string> ValidatePasswordAsync(string password, string requestId) =>
            SendAsync<string>(HttpMethod.Post, "password/validate", new { password }, requestId);

        public Task<string> PostUpdateEmailAddressAsync(UserRequest body, string requestId) =>
            SendAsync<string>(HttpMethod.Post, "email-address", body, requestId);

        private Task<T> GetAsync<T>(string path, string requestId) => SendAsync<T>(HttpMethod.Get, path, null, requestId);

        private async Task<T> SendAsync<T>(HttpMethod method, string path, object body, string requestId,
            CancellationToken cancellationToken = default)
        {
            using (var request = NewRequest(method, path, requestId, body))
            using (var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                    throw await NewException(response).ConfigureAwait(false);

                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                try
                {
                    return JsonConvert.DeserializeObject<T>(text, JsonSettings);
                }
                catch (JsonException e)
                {
                    throw new CustomerInfoException("Could not deserialize the response body.", (int)response.StatusCode, text, e);
                }
            }
        }

        private static HttpRequestMessage NewRequest(HttpMethod method, string path, string requestId, object body)
        {
            var request = new HttpRequestMessage(method, new Uri(path, UriKind.Relative));
            request.Headers.Add("Request-Id", requestId);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body, JsonSettings), Encoding.UTF8, "application/json");
            return request;
        }

        private static T TryDeserialize<T>(string text)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(text ?? "", JsonSettings);
            }
            catch (JsonException)
            {
                return default;
            }
        }

        private static async Task<CustomerInfoException> NewException(HttpResponseMessage response)
        {
            var text = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var status = (int)response.StatusCode;
            return new CustomerInfoException($"The HTTP status code of the response was not expected ({status}): {text}", status, text, null);
        }

        private static string Query(IEnumerable<string> accountIds, params (string Name, string Value)[] more)
        {
            var parts = (accountIds ?? Enumerable.Empty<string>())
                .Select(id => "accountIds=" + Uri.EscapeDataString(id ?? ""))
                .Concat(more.Where(p => p.Value != null).Select(p => p.Name + "=" + Uri.EscapeDataString(p.Value)))
                .ToList();
            return parts.Count == 0 ? "" : "?" + string.Join("&", parts);
        }
    }

    public class CustomerInfoException : Exception
    {
        public int StatusCode { get; }
        public string Response { get; }

        public CustomerInfoException(string message, int statusCode, string response, Exception innerException)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            Response = response;
        }
    }

    public class CustomerInfoException<TResult> : CustomerInfoException
    {
        public TResult Result { get; }

        public CustomerInfoException(string message, int statusCode, string response, TResult result)
            : base(message, statusCode, response, null)
        {
            Result = result;
        }
    }

    public class FileResponse : IDisposable
    {
        private readonly IDisposable _response;

        public Stream Stream { get; }

        public FileResponse(Stream stream, IDisposable response)
        {
            Stream = stream;
            _response = response;
        }

        public void Dispose()
        {
            Stream?.Dispose();
            _response?.Dispose();
        }
    }
}
