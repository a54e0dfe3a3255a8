/*
 * Helpers over HttpWebResponse: two check the status code and throw HttpResponseException with the
 * code and description when it differs, and one copies the response metadata and body text into a
 * WebRequestResult.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using PackageAssistant.Api.Models;

namespace App
{
    public static class HttpResponseExtensions
    {
		public static void EnsureOk(this HttpWebResponse response)
		{
            if (response.StatusCode != HttpStatusCode.OK)
                throw new HttpResponseException(response.StatusCode, response.StatusDescription);
        }

        public static void EnsureCreated(this HttpWebResponse response)
		{
            // Only 201 passes here; a 200 response also throws.
            if (response.StatusCode != HttpStatusCode.Created)
                throw new HttpResponseException(response.StatusCode, response.StatusDescription);
        }

        public static async Task<WebRequestResult<TResponse>> ReadResultAsync<TResponse>(
          this HttpWebResponse response)
        {
            WebRequestResult<TResponse> requestResult = new WebRequestResult<TResponse>()
            {
                ContentType = response.ContentType,
                Headers = response.Headers,
                Cookies = response.Cookies,
                StatusCode = response.StatusCode,
                StatusDescription = response.StatusDescription
            };
            // The whole body is read as one string into RawServerResponse; nothing is parsed into
            // TResponse here, and the response itself is left for the caller to dispose.
            using (Stream stream = response.GetResponseStream())
            {
                using (StreamReader streamReader = new StreamReader(stream))
                {
                    requestResult.RawServerResponse = await streamReader.ReadToEndAsync();
                    streamReader.Close();
                }
                stream.Close();
            }
            return requestResult;
        }
    }
}
