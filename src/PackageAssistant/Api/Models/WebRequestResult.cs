/*
 * Carries the outcome of one HTTP call, with the generic form typing the parsed reply.
 */
using System.Net;
using App;

namespace PackageAssistant.Api.Models
{
    public class WebRequestResult
    {
        /// <summary>
        /// Success rests only on ErrorMessage being null or empty; StatusCode is not consulted.
        /// </summary>
        public bool Successful
        {
            get { return string.IsNullOrEmpty(ErrorMessage); }
        }
        public string ErrorMessage { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public string StatusDescription { get; set; }
        public string ContentType { get; set; }
        public WebHeaderCollection Headers { get; set; }
        public CookieCollection Cookies { get; set; }
        public string RawServerResponse { get; set; }
        public object ServerResponse { get; set; }

        public void ThrowIfNotSuccessful()
        {
            if (!Successful) throw new OperationException();
        }

        public bool IsAnyOfServerError
        {
            get { return (int)StatusCode >= 500 && (int)StatusCode < 600; }
        }
    }

    public class WebRequestResult<T> : WebRequestResult
    {
        /// <summary>
        /// The new property hides the base one and has its own storage, so code holding the base
        /// type sees the base ServerResponse, not this one.
        /// </summary>
        public new T ServerResponse { get; set; }
    }
}
