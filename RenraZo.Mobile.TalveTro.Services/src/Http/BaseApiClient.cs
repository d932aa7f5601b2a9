/*
 * Base for typed API clients: it fetches a URL with a client from the injected factory and wraps
 * the outcome in HttpResponse<TResult>. Only a 200 OK body is deserialised; any other status
 * returns a response holding just the status code, with Result at its default. Subclasses may
 * replace Settings to change the JSON rules.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RenraZo.Mobile.TalveTro.Services.Http
{
    public abstract class BaseApiClient
    {
        /// <summary>
        /// Strict by default: an unexpected JSON property raises an error, and dates without an
        /// offset are read as UTC.
        /// </summary>
        protected JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MissingMemberHandling = MissingMemberHandling.Error,
            DateParseHandling = DateParseHandling.DateTime,
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal } }
        };


        private readonly IHttpClientFactory _httpClientFactory;

        protected BaseApiClient(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        public virtual async Task<HttpResponse<TResult>> GetUrl<TResult>(string apiUrl)
        {

            var response = await _httpClientFactory.CreateClient().GetAsync(apiUrl);
            return await CreateResponse<TResult>(response).ConfigureAwait(false);
        }

        

        protected virtual async Task<HttpResponse<TResult>> CreateResponse<TResult>(HttpResponseMessage response)
        {
            var result = new HttpResponse<TResult>
            {
                HttpStatusCode = response.StatusCode
            };


            try
            {
                // Check if the response code is success
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    result.HttpStatusCode = response.StatusCode;
                    // Check if content body returned is null - if not then we will deserialise the json to Result
                    var resultJson = await response.Content.ReadAsStringAsync();
                    if (resultJson != null)
                    {
                        // Strings are deserialised without Settings, so the body must be a JSON
                        // string literal such as "\"abc\""; an unquoted body throws, and a body of
                        // null gives a null Result.
                        if (typeof(TResult) == typeof(string))
                        {
                            result.Result = JsonConvert.DeserializeObject<TResult>(resultJson);
                            if (result.Result == null)
                                return result;
                        }
                        else
                        {
                            var deserialisedResult = JsonConvert.DeserializeObject<TResult>(resultJson, Settings);

                            // A JSON null body leaves Result at its default.
                            if (deserialisedResult != null) result.Result = deserialisedResult;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The error fields are set but the exception is rethrown, so callers see the
                // exception, not this result.
                result.IsErrored = true;
                result.ErrorMessage = ex.Message;
                throw;
            }

            return result;
        }
    }
}
