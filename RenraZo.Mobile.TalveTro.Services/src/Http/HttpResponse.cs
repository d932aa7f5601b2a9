/*
 * Outcome of an API call: status code, deserialised body, and error details set just before a read
 * failure is rethrown.
 */
using System.Net;

namespace RenraZo.Mobile.TalveTro.Services.Http
{
    public class HttpResponse<T>
    {
        public bool IsErrored { get; set; }
        public string ErrorMessage { get; set; }
        public T Result { get; set; }
        public HttpStatusCode HttpStatusCode { get; set; }
    }
}
